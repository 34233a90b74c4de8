/*
 * Draws a round status dot with a grey outline two units wide, filled with DotColor, which starts
 * as white. A colour set directly or through the two-way bindable property is stored in the
 * backing field, and the control is invalidated so Draw repaints it.
 */
using NControl.Abstractions;
using NGraphics;
using AlsaRex.Helpers;
using Xamarin.Forms;
using Color = NGraphics.Color;
using Rect = NGraphics.Rect;

namespace AlsaRex.Controls
{

	public class ViewNStatus : NControlView
	{

	    public static BindableProperty DotColorProperty = BindableProperty.Create<ViewNStatus, Color>(p => p.DotColor, Design.ToNColor(Design.White), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
	    {
	        var control = (ViewNStatus)bindable;
	        control.DotColor = newValue;
	        control.Invalidate();
	    });


	    private Color _color = Design.ToNColor(Design.White);

	    public Color DotColor
	    {
	        get { return _color; }
	        set
	        {
	            _color = value;
	            Invalidate();
	        }
	    }

	    public override void Draw(ICanvas c, Rect r)
	    {
	        base.Draw(c, r);
	        // The rect is inset by 1 so the stroke, centred on the ellipse edge, stays inside the
	        // bounds. A 20x20 area gives an 18x18 ellipse whose outline spans 0 to 20.
	        c.DrawEllipse(new Rect(1, 1, r.Width - 2, r.Height - 2), new Pen(Design.ToNColor(Xamarin.Forms.Color.FromRgb(192, 192, 192)), 2), new SolidBrush(DotColor));
	    }
	}
}
