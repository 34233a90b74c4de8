/*
 * A speed legend laid out as a translucent rounded box split into four equal rows. Top to bottom,
 * the rows read "< 30", "30-60", "60-90" and "> 90", each with a right-aligned label and a small
 * colored dot. All positions are constraints on the parent size, so the legend scales with
 * whatever size it is given. Each dot is an NDot that paints a white ring around its color, and
 * Invalidate asks every dot to repaint.
 */
using Xamarin.Forms;
using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
    public class ViewSpeedLegend : RelativeLayout
    {
        /// <summary>
        /// Holds the four dots in row order, so that Invalidate can reach them.
        /// </summary>
        System.Collections.Generic.List<NDot> dots;

        public ViewSpeedLegend ()
        {
            // Dot diameter is two DP units.
            var dSize = Design.DP * 2;

            dots = new System.Collections.Generic.List<NDot>();

            var dot30 = new NDot {
                Color = Design.C30.ToNColor()
            };
            var dot3060 = new NDot {
                Color = Design.C3060.ToNColor()
            };
            var dot6090 = new NDot {
                Color = Design.C6090.ToNColor()
            };
            var dot90 = new NDot {
                Color = Design.C90.ToNColor()
            };
            dots.Add(dot30);
            dots.Add(dot3060);
            dots.Add(dot6090);
            dots.Add(dot90);
            // The background is added first so it sits under the dots and labels, and it covers
            // the whole legend at 60% alpha.
            Children.Add(new RoundedBox { BackgroundColor=Color.FromRgba(.5,.5,.5,.6), CornerRadius=3},
                         Constraint.RelativeToParent((p) => 0),
                         Constraint.RelativeToParent((p) => 0),
                         Constraint.RelativeToParent((p) => p.Width),
                         Constraint.RelativeToParent((p) => p.Height));
            // Each dot sits one DP in from the right edge and is centred in its quarter row. For
            // example, with DP 4 and height 80, the second dot has y = 20 + (20 - 8) / 2 = 26.
            Children.Add(dot30,
                         Constraint.RelativeToParent((p) => p.Width - dSize - Design.DP),
                         Constraint.RelativeToParent((p) => (p.Height/4 - dSize)/2),
                         Constraint.RelativeToParent((p) => dSize),
                         Constraint.RelativeToParent((p) => dSize));
            Children.Add(dot3060,
                         Constraint.RelativeToParent((p) => p.Width - dSize - Design.DP),
                         Constraint.RelativeToParent((p) => p.Height/4 + (p.Height/4 - dSize)/2),
                         Constraint.RelativeToParent((p) => dSize),
                         Constraint.RelativeToParent((p) => dSize));
            Children.Add(dot6090,
                         Constraint.RelativeToParent((p) => p.Width - dSize - Design.DP),
                         Constraint.RelativeToParent((p) => 2*p.Height/4 + (p.Height/4 - dSize)/2),
                         Constraint.RelativeToParent((p) => dSize),
                         Constraint.RelativeToParent((p) => dSize));
            Children.Add(dot90,
                         Constraint.RelativeToParent((p) => p.Width - dSize - Design.DP),
                         Constraint.RelativeToParent((p) => 3*p.Height/4 + (p.Height/4 - dSize)/2),
                         Constraint.RelativeToParent((p) => dSize),
                         Constraint.RelativeToParent((p) => dSize));
            // A label starts one DP in from the left and has width = parent width minus (dSize + 3
            // DP). Its right edge therefore falls one DP short of the dot's left edge, and the
            // end-aligned text sits next to its dot.
            Children.Add(GetLabel("< 30"),
                         Constraint.RelativeToParent((p) => Design.DP),
                         Constraint.RelativeToParent((p) => 0),
                         Constraint.RelativeToParent((p) => p.Width - (dSize + 3 * Design.DP)),
                         Constraint.RelativeToParent((p) => p.Height/4));
            Children.Add(GetLabel("30-60"),
                         Constraint.RelativeToParent((p) => Design.DP),
                         Constraint.RelativeToParent((p) => p.Height/4),
                         Constraint.RelativeToParent((p) => p.Width - (dSize + 3 * Design.DP)),
                         Constraint.RelativeToParent((p) => p.Height/4));
            Children.Add(GetLabel("60-90"),
                         Constraint.RelativeToParent((p) => Design.DP),
                         Constraint.RelativeToParent((p) => 2*p.Height/4),
                         Constraint.RelativeToParent((p) => p.Width - (dSize + 3 * Design.DP)),
                         Constraint.RelativeToParent((p) => p.Height/4));
            Children.Add(GetLabel("> 90"),
                         Constraint.RelativeToParent((p) => Design.DP),
                         Constraint.RelativeToParent((p) => 3*p.Height/4),
                         Constraint.RelativeToParent((p) => p.Width - (dSize + 3 * Design.DP)),
                         Constraint.RelativeToParent((p) => p.Height/4));
        }



        FontAwesomeLabel GetLabel(string text) {
            return new FontAwesomeLabel {
                Text = text,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        /// <summary>
        /// Repaints only the dots, for example after their colors are changed.
        /// </summary>
        internal void Invalidate() {
            foreach (var dot in dots) {
                dot.Invalidate();
            }
        }
    }

    /// <summary>
    /// Circular swatch filled with Color inside a thin white ring.
    /// </summary>
    public class NDot : NControl.Abstractions.NControlView
    {
        NGraphics.Color _color;
        /// <summary>
        /// The setter stores the value without repainting, so a new color shows on the next Draw,
        /// such as after Invalidate.
        /// </summary>
        public NGraphics.Color Color { 
            get { return _color;}
            set {
                _color = value;
            } 
        }

        public override void Draw(NGraphics.ICanvas canvas, NGraphics.Rect rect)
        {
            base.Draw(canvas, rect);

            // Null pen means no outline. In an 8 by 8 rect, the white disc is 6 by 6 at (1,1).
            canvas.DrawEllipse(new NGraphics.Rect(1, 1, rect.Width - 2, rect.Height - 2), null, new NGraphics.SolidBrush(Xamarin.Forms.Color.White.ToNColor()));
            // Drawn one unit inside the white disc, 4 by 4 at (2,2) for an 8 by 8 rect, leaving a
            // one-unit white ring.
            canvas.DrawEllipse(new NGraphics.Rect(2, 2, rect.Width - 4, rect.Height - 4), null, new NGraphics.SolidBrush(Color));
        }
    }
}
