/*
 * Shared layout sizes and the colour palette, some chosen per platform or device idiom when the
 * class is first initialised. GetColor and ToNColor convert colours between an integer RGB value,
 * Xamarin.Forms colours and NGraphics colours.
 */
using System;
using System.Text;
using Xamarin.Forms;

namespace AlsaRex.Helpers
{
    public static class Design
    {
        internal static bool IsDebug;
        public static int DP = 5;
        /// <summary>
        /// Tablets use 50, iOS phones use 40 and other phones use 42.
        /// </summary>
        public static int DH = Device.Idiom == TargetIdiom.Tablet? 50: ((Device.OS == TargetPlatform.iOS)?40: 42);
        public static double TabletOffset = 1.0 / 3.0;
        public static double TabletWidth = 1.0 / 3.0;
        public static int DPshadow = 2 * DP;
        /// <summary>
        /// OnPlatform picks its arguments in iOS, Android, WinPhone order, so the value is 20 on
        /// iOS and 0 elsewhere.
        /// </summary>
        public static int OffsetIos = Device.OnPlatform<int>(20, 0, 0);
        /// <summary>
        /// A suffix that is "_ios" on iOS and empty elsewhere.
        /// </summary>
        public static string IosPin { get { return Device.OnPlatform<string>("_ios", "", ""); } }
        public static double MapHeight { get; internal set; }
        public static bool IsTablet = Device.Idiom == TargetIdiom.Tablet;
        public static bool IsIos = Device.OS == TargetPlatform.iOS;

        /// <summary>
        /// Reads the low three bytes of rgb as blue, green and red, in that order, on little-endian
        /// platforms. The top byte is ignored and alpha stays at 1. For example, 0x336699 gives
        /// bytes[2]=0x33, so red is 51/255 = 0.2, green is 0x66/255 = 0.4 and blue is 0x99/255 =
        /// 0.6.
        /// </summary>
        public static Color GetColor(int rgb)
        {
            var bytes = BitConverter.GetBytes(rgb);
            return new Color(Convert.ToDouble(bytes[2]) / 255, Convert.ToDouble(bytes[1]) / 255, Convert.ToDouble(bytes[0]) / 255);
        }
        public static Color White = Color.FromRgb(255, 255, 255);
        public static Color TextAlarm = Color.FromRgb(219, 74, 61);
        public static Color PinRed = Color.FromHsla(0, 0.6980392156862745, 0.6509803921568628);
        public static Color PinGreen = Color.FromRgb(12, 135, 32);
        public static Color PinYellow = Color.FromRgb(255, 241, 0);
        public static Color TitleBack = Color.FromRgb(254, 245, 108);
        public static Color ExpandableBack = Color.FromRgba(255, 255, 255, 228);
        public static Color ButtonBorder = Color.FromRgb(46, 58, 77);
        public static Color ButtonBack = Color.FromRgb(255, 255, 255);
        public static Color ButtonBackYellow = Color.FromRgb(254, 245, 108);
        public static Color ButtonText = Color.FromRgb(46, 58, 77);
        public static Color ButtonTextLight = Color.FromRgb(123, 172, 204);
        public static Color EntryPlaceholder = Color.FromRgba(254, 245, 108, 128);
        public static Color ControlText = Color.FromRgb(254, 245, 108);
        public static Color PageBack = Color.FromRgb(74, 89, 110);
        public static Color PickerText = Color.FromRgb(74, 89, 110);
        public static Color UnitBack = Color.FromRgb(76, 87, 107);
        public static Color UnitBackLight = Color.FromRgb(86, 108, 151);
        public static Color C30 = Color.FromRgb(253, 93, 71);
        public static Color C3060 = Color.FromRgb(255, 221, 0);
        public static Color C6090 = Color.FromRgb(50, 205, 50);
        public static Color C90 = Color.FromRgb(0, 130, 50);
        public static Color CTrack = Color.FromRgb(0, 0, 139);
        /// <summary>
        /// Passes the four components, in R, G, B, A order, to the NGraphics constructor.
        /// </summary>
        public static NGraphics.Color ToNColor(this Color c)
        {
            return new NGraphics.Color(c.R, c.G, c.B, c.A);
        }
    }
}
