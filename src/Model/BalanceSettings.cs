/*
 * Holds two strings, Ussd and UssdCorrect, as plain settable properties.
 */
namespace AlsaRex.Model
{
    public class BalanceSettings
    {
        public string Ussd { get; set; }
        public string UssdCorrect { get; set; }
    }
}
