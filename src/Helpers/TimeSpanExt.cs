using System;

namespace AlsaRex.Helpers
{
    public static class TimeSpanExt
    {
        /// <summary>
        /// Duration as total hours and minutes ("26:05"), with seconds appended when asked
        /// ("26:05:09").
        /// </summary>
        public static string GetTimeString(this TimeSpan t, bool withSeconds = false)
        {
            var text = string.Format("{0}:{1:00}", (int)t.TotalHours, Math.Abs(t.Minutes));
            return withSeconds ? text + string.Format(":{0:00}", Math.Abs(t.Seconds)) : text;
        }

        /// <summary>
        /// Time of day as the tracker takes it, e.g. "08:00".
        /// </summary>
        public static string GetTimeHHmm(this TimeSpan t)
        {
            return t.ToString(@"hh\:mm");
        }

        /// <summary>
        /// Offset from UTC with its sign, e.g. "+03:00".
        /// </summary>
        public static string GetTimeHHmmForOffset(TimeSpan offset)
        {
            return (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");
        }
    }
}
