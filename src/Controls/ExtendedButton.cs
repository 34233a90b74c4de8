/*
 * Button styled from Design colors, with a 1-unit border, a corner radius of half Design.DH, and a
 * free Data slot for any object the caller attaches. SetColor recolors the border and the text
 * together.
 */
using Xamarin.Forms;

using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class ExtendedButton : Button
	{
		public object Data { get; set;}

		public TextAlignment HorizontalTextAlignment { get; set; }

		public ExtendedButton(TextAlignment alignment = TextAlignment.Center)
		{
			HorizontalTextAlignment = alignment;

			TextColor = Design.ButtonText;
			BorderRadius = Design.DH/2;
			BorderWidth = 1;
			BorderColor = Design.ButtonBorder;
			BackgroundColor = Design.ButtonBack;
			// Android uses Small on phones and Default on tablets; other platforms use Micro on
			// phones and Small on tablets.
			FontSize = Device.OS == TargetPlatform.Android ? Device.GetNamedSize(Design.IsTablet ? NamedSize.Default : NamedSize.Small, typeof(Button)) : Device.GetNamedSize(Design.IsTablet ? NamedSize.Small : NamedSize.Micro, typeof(Button));
		}

		public void SetColor(Color c)
		{
			BorderColor = c;
			TextColor = c;
		}
	}
}
