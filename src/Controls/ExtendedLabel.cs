/*
 * Label centered both ways in ButtonText color, with a Micro font on phones and Small on tablets;
 * IsUnderlined is a plain stored flag here.
 */
using Xamarin.Forms;
using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class ExtendedLabel : Label
	{
		public bool IsUnderlined { get; set; }

		public ExtendedLabel()
		{
			HorizontalTextAlignment = TextAlignment.Center;
			VerticalTextAlignment = TextAlignment.Center;

			FontSize = Device.GetNamedSize(Design.IsTablet ? NamedSize.Small : NamedSize.Micro, typeof(Label));
			TextColor = Design.ButtonText;
		}
	}
}
