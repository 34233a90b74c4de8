/*
 * Carries only a send timestamp, which Period reads for its bounds.
 */
using System;

namespace AlsaRex.DataClasses
{
    public class ReportTrackPoint
    {
        public DateTime SentOn { get; set; }
    }
}
