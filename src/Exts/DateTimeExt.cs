using System;
using AlsaRex.Helpers;

namespace AlsaRex.Exts
{
    public static class DateTimeExt
    {
        /// <summary>
        /// Despite the name, returns milliseconds, not ticks; negative when time is before start.
        /// </summary>
        public static double TicksFrom(this DateTime time, DateTime start)
        {
            return (time - start).TotalMilliseconds;
        }

        /// <summary>
        /// Milliseconds since the Unix epoch; no Kind conversion is applied.
        /// </summary>
        public static double TicksFromStart(this DateTime time)
        {
            return (time - ProgramData.StartDate).TotalMilliseconds;
        }
    }
}
