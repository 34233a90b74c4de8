/*
 * Switch subclass that adds nothing; its constructor is empty.
 */
using Xamarin.Forms;

namespace AlsaRex.Controls
{
	public class ExtendedSwitch : Switch
	{
		public ExtendedSwitch()
		{
		}
	}
}
