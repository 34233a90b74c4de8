// Stands in for NControl (NControl.Abstractions): a ContentView drawn through NGraphics and fed touches.
// No renderer exists here, so Draw is never called; the host delivers taps as TouchesBegan then TouchesEnded.
using System.Collections.Generic;
using Xamarin.Forms;

namespace NControl.Abstractions
{
    public class NControlView : ContentView
    {
        /// <summary>
        /// Paints the view; the base paints nothing.
        /// </summary>
        public virtual void Draw(NGraphics.ICanvas canvas, NGraphics.Rect rect)
        {
        }

        /// <summary>
        /// The touch handlers return whether the view handled the touch; the base handles none.
        /// </summary>
        public virtual bool TouchesBegan(IEnumerable<NGraphics.Point> points)
        {
            return false;
        }

        public virtual bool TouchesCancelled(IEnumerable<NGraphics.Point> points)
        {
            return false;
        }

        public virtual bool TouchesEnded(IEnumerable<NGraphics.Point> points)
        {
            return false;
        }

        /// <summary>
        /// Asks the renderer to call Draw again; with no renderer here there is nothing to repaint.
        /// </summary>
        public void Invalidate()
        {
        }
    }
}
