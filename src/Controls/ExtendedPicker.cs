/*
 * Picker whose text is drawn in Design.ControlText.
 */
using Xamarin.Forms;
using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class ExtendedPicker : Picker
	{
		public ExtendedPicker()
		{
			TextColor = Design.ControlText;
		}
	}
}
