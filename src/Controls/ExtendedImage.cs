/*
 * Image that keeps the string last assigned to StringSource and also sets it as Source through the
 * string-to-ImageSource conversion.
 */
using Xamarin.Forms;

namespace AlsaRex.Controls
{
	public class ExtendedImage : Image
	{
		string _stringSource;
		public string StringSource
		{
			get
			{
				return _stringSource;
			}
			set
			{
				_stringSource = value;
				Source = value;
			}
		}

		public ExtendedImage()
		{
		}
	}
}
