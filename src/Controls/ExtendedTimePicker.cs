/*
 * Time picker whose text is drawn in Design.ButtonBorder.
 */
using Xamarin.Forms;
using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class ExtendedTimePicker : TimePicker
	{
		public ExtendedTimePicker()
		{
			TextColor = Design.ButtonBorder;
		}
	}
}
