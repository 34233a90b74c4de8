using Xamarin.Forms;

namespace AlsaRex.Controls
{
    /// <summary>
    /// Label drawn in the FontAwesome icon font; the constants are its glyphs.
    /// </summary>
    public class FontAwesomeLabel : Label
    {
        public const string FACheck = "\uf00c";
        public const string FASquare = "\uf0c8";

        public FontAwesomeLabel()
        {
            FontFamily = "FontAwesome";
        }
    }
}
