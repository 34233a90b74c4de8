using System;
using Xamarin.Forms;
using AlsaRex.Helpers;

namespace AlsaRex.Model
{
    public class Message
    {
        public DateTime Created { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Local date as "dd.MM.yy", two spaces, then the text.
        /// </summary>
        public string MessageShown
        {
            get { return Created.ToLocalTime().ToString("dd.MM.yy") + "  " + Text; }
        }

        /// <summary>
        /// Messages of today (local date) are tinted, older ones keep the list's background.
        /// </summary>
        public Color Color
        {
            get { return Created.ToLocalTime().Date == DateTime.Today ? Design.TitleBack : Color.Transparent; }
        }
    }
}
