/*
 * List cell that shows a bound Title and Name on one row of height Design.DH, with the title
 * left-aligned in ButtonTextLight and the name right-aligned in ButtonText.
 */
using Xamarin.Forms;

using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class ContactTemplate : ViewCell
	{
		public ContactTemplate()
		{
			var lTitle = new ExtendedLabel
			{
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = Design.ButtonTextLight
			};

			var lName = new ExtendedLabel
			{
				HorizontalTextAlignment = TextAlignment.End,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = Design.ButtonText
			};

			var layout = new RelativeLayout();

			// Both labels get the same rectangle, inset by DP on each side, and only their
			// opposite text alignments keep them apart. For a 300-wide cell with a DP of 10, each
			// label spans x = 10 to 290.
			layout.Children.Add(lTitle,
				Constraint.RelativeToParent(p => Design.DP),
				Constraint.RelativeToParent(p => 0),
				Constraint.RelativeToParent(p => p.Width - 2 * Design.DP),
				Constraint.RelativeToParent(p => Design.DH));
			layout.Children.Add(lName,
				Constraint.RelativeToParent(p => Design.DP),
				Constraint.RelativeToParent(p => 0),
				Constraint.RelativeToParent(p => p.Width - 2 * Design.DP),
				Constraint.RelativeToParent(p => Design.DH));

			lTitle.SetBinding(Label.TextProperty, "Title");
			lName.SetBinding(Label.TextProperty, "Name");

			View = layout;
		}
	}
}
