/*
 * Entry with Design placeholder and text colors, centered text, and a Micro font on phones or
 * Small on tablets.
 */
using Xamarin.Forms;

using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class ExtendedEntry : Entry
	{
		public ExtendedEntry()
		{
			PlaceholderColor = Design.EntryPlaceholder;
			TextColor = Design.ControlText;

			HorizontalTextAlignment = TextAlignment.Center;
			FontSize = Device.GetNamedSize(Design.IsTablet ? NamedSize.Small : NamedSize.Micro, typeof(Entry));
		}
	}
}
