/*
 * Relative layout holding one transparent list that fills the whole layout. It shows
 * ProgramData.Contacts with ContactTemplate rows, no separators, and rows of uneven height.
 */
using AlsaRex.Helpers;
using Xamarin.Forms;

namespace AlsaRex.Controls
{
    public class ViewUserInfo : RelativeLayout
    {

		public ViewUserInfo()
		{
			
			var userInfo = new ListView()
			{
				BackgroundColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				ItemTemplate = new DataTemplate(() => new ContactTemplate()),
				ItemsSource = ProgramData.Contacts
			};

			Children.Add(userInfo,
                Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height)
                );

		}
	}
}
