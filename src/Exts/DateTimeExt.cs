/*
 * Converts times to millisecond offsets from a given start or from ProgramData.StartDate, ignoring
 * DateTime Kind. One second after StartDate gives 1000.
 */
using System;
using AlsaRex.Helpers;

namespace AlsaRex.Exts
{
    public static class DateTimeExt
    {
        /// <summary>
        /// Negative when time is before start.
        /// </summary>
        public static double MillisecondsFrom(this DateTime time, DateTime start)
        {
            return (time - start).TotalMilliseconds;
        }

        public static double MillisecondsFromStart(this DateTime time)
        {
            return (time - ProgramData.StartDate).TotalMilliseconds;
        }
    }
}
