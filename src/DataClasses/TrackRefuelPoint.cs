/*
 * Holds one refuelling or steady fuel-level interval. Its times are stored as OLE automation date
 * numbers and exposed as DateTime through the platform ISqLite service.
 */
using System;
using AlsaRex.Helpers;
using Xamarin.Forms;

namespace AlsaRex.DataClasses
{
    public class TrackRefuelPoint
    {
        public Double StartTime { get; set; }
        public Double EndTime { get; set; }

        public float StartLevelAvg { get; set; }
        public float EndLevelAvg { get; set; }

        public Double StartLevel { get; set; }
        public Double EndLevel { get; set; }

        public bool IsRefueling { get; set; }
        
        public Point Point { get; set; }

        /// <summary>
        /// The setters discard assigned values, so these always mirror StartTime and EndTime.
        /// </summary>
        public DateTime StartDateTime
        {
            get { return DependencyService.Get<ISqLite>().FromOADate(StartTime); }
            set { }
        }

        public DateTime EndDateTime
        {
            get { return DependencyService.Get<ISqLite>().FromOADate(EndTime); }
            set { }
        }
    }
}
