/*
 * Describes a time span between two timestamped endpoints, built either from ReportTrackPoint
 * values or from Point values. Setting or extending an endpoint copies its SentOn into StartTime
 * or EndTime and then recomputes Time, so Time stays in step with those two bounds. Only the
 * endpoint pair of the type used is filled, and the other pair stays null. IsIntersectsWith looks
 * only at the Point pair.
 */
using System;

namespace AlsaRex.DataClasses
{
    public class Period
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimeSpan Time { get; set; }

        public System.Collections.Generic.List<ReportTrackPoint> Points { get; set; }

        public ReportTrackPoint StartTrackPoint { get; set; }

        public ReportTrackPoint EndTrackPoint { get; set; }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public Period(ReportTrackPoint start, ReportTrackPoint end)
        {
            SetPeriod(start, end);
        }

        public Period(Point start, Point end)
        {
            SetPeriod(start, end);
        }

        private void UpdateTime()
        {
            Time = EndTime - StartTime;
            // Rebuilds the span from its whole components to drop fractions of a second, so 1.75 s
            // becomes 1 s.
            Time = new TimeSpan(Time.Days, Time.Hours, Time.Minutes, Time.Seconds);
        }

        /// <summary>
        /// A null start or end throws when its SentOn is read, after the assignments before that
        /// line have already run.
        /// </summary>
        public void SetPeriod(ReportTrackPoint start, ReportTrackPoint end)
        {
            StartTrackPoint = start;
            EndTrackPoint = end;

            StartTime = start.SentOn;
            EndTime = end.SentOn;

            UpdateTime();
        }

        public void SetPeriod(Point start, Point end)
        {
            StartPoint = start;
            EndPoint = end;

            StartTime = start.SentOn;
            EndTime = end.SentOn;

            UpdateTime();
        }

        /// <summary>
        /// Moves only the end; StartTime and the start endpoint keep their values.
        /// </summary>
        public void ExtendToPeriod(ReportTrackPoint end)
        {
            EndTrackPoint = end;

            EndTime = end.SentOn;

            UpdateTime();
        }

        public void ExtendToPeriod(Point end)
        {
            EndPoint = end;

            EndTime = end.SentOn;

            UpdateTime();
        }

        public void ExtendFromPeriod(ReportTrackPoint start)
        {
            StartTrackPoint = start;

            StartTime = start.SentOn;

            UpdateTime();
        }

        public void ExtendFromPeriod(Point start)
        {
            StartPoint = start;

            StartTime = start.SentOn;

            UpdateTime();
        }

        public bool IsIntersectsWith(Period p)
        {
            // Bounds are inclusive, so periods that touch at one instant count as intersecting. A
            // period built from ReportTrackPoints always gives false here.
            return p.StartPoint != null &&
                   p.EndPoint != null &&
                   this.StartPoint != null &&
                   this.EndPoint != null &&
                   p.StartPoint.SentOn <= this.EndPoint.SentOn &&
                   p.EndPoint.SentOn >= this.StartPoint.SentOn;
        }
    }
}
