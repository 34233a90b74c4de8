using System.Text.RegularExpressions;

namespace AlsaRex.Exts
{
    /// <summary>
    /// Input checks of the registration, device and command forms.
    /// </summary>
    public static class StringExt
    {
        /// <summary>
        /// International number: an optional "+" and 10 to 15 digits.
        /// </summary>
        public static bool IsPhoneNumber(this string s)
        {
            return Regex.IsMatch(s, @"^\+?[0-9]{10,15}$");
        }

        /// <summary>
        /// The tracker password: exactly 4 digits.
        /// </summary>
        public static bool IsPassword4(this string s)
        {
            return Regex.IsMatch(s, @"^[0-9]{4}$");
        }

        /// <summary>
        /// Latin letters, digits, "_", "-" and "."; starts with a letter.
        /// </summary>
        public static bool IsLoginValid(this string s)
        {
            return Regex.IsMatch(s, @"^[A-Za-z][A-Za-z0-9_.\-]*$");
        }

        public static bool IsEmailAddress(this string s)
        {
            return Regex.IsMatch(s, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
