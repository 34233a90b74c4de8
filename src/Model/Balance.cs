/*
 * Holds a balance value and its update time; the short title shows that time locally, day first.
 */
using System;

namespace AlsaRex.Model
{
    public class Balance
    {
        public double Value { get; set; }
        public DateTime LastUpdated { get; set; }

        public string LastUpdatedTitleShort
        {
            get { return LastUpdated.ToLocalTime().ToString("dd.MM.yy HH:mm"); }
        }
    }
}
