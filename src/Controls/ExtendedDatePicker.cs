/*
 * Date picker whose text is drawn in Design.ButtonBorder.
 */
using Xamarin.Forms;

using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class ExtendedDatePicker : DatePicker
	{
		public ExtendedDatePicker()
		{
			TextColor = Design.ButtonBorder;
		}
	}
}
