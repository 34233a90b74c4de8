/*
 * Builds a vehicle trip summary for a report window from a time-ordered list of positions.
 * CalculateTrack is the entry point. It turns each position into a Point and drops repeats of the
 * same send time. In one pass it accumulates estimated distance, maximum speed, parking periods,
 * idling periods and speeding points. It then merges these into a time-sorted Events list and
 * derives lengths, fuel totals, moving time and average speed. The string properties format
 * whatever state CalculateTrack leaves, so before that call they show the constructor's defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlsaRex.Helpers;
using AlsaRex.Model;
using AlsaRex.Resx;
using Xamarin.Forms;

namespace AlsaRex.DataClasses
{
	public class Track
	{
        public User User { get; set; }
        public Unit Unit { get; set; }
		
		/// <summary>
		/// StartReport and EndReport are the requested window. StartTime and EndTime are the first
		/// and last position times, or the window itself when there are no positions.
		/// </summary>
		public DateTime StartReport { get; set; }
        public DateTime EndReport { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan Time { get; set; }
        public TimeSpan TotalTime { get; set; }
        public TimeSpan TimeOnMove { get; set; }
        public TimeSpan TripTime { get; set; }

        public double Length { get; set; }
        public double TripLength { get; set; }
        public double LengthGPS { get; set; }

        public double FuelGPS { get; set; }
        public double FuelCAN { get; set; }
        public double FuelLevel { get; set; }

        /// <summary>
        /// Picks the first non-zero fuel figure in the order CAN, level, GPS, so zero counts as no
        /// reading. For example, CAN 0, level 12.5 and GPS 14 gives 12.5.
        /// </summary>
        public double Fuel { get { return FuelCAN != 0 ? FuelCAN : (FuelLevel != 0 ? FuelLevel : FuelGPS); } }

        public double FuelCostGPS { get; set; }
        public double FuelCostCAN { get; set; }
        public double FuelCostLevel { get; set; }

        public List<Point> FuelPoints { get; set; }
        
        public List<Point> FuelPointsChart { get; set; }

        public double FuelFilled { get; set; }
        public double FuelSyphoned { get; set; }

        public double SpeedMax { get; set; }
        public double SpeedAvg { get; set; }
        public double TripSpeedAvg { get; set; }
        
		private float _fuelSpentBase;

        public List<Period> Parkings { get; set; }
        /// <summary>
        /// Sums the Time of each parking period. An empty list gives zero, and IdlingTime and
        /// PowerGearTime below work the same way.
        /// </summary>
        public TimeSpan ParkingsTime
        {
            get
            {
                var t = new TimeSpan(0);
                foreach (var period in Parkings)
                    t += period.Time;
                return t;
            }
        }

        public List<Point> Points { get; set; }

        public List<Point> Speeding { get; set; }

        public List<Period> Idling { get; set; }
        public TimeSpan IdlingTime 
        {
            get
            {
                var t = new TimeSpan(0);
                foreach (var period in Idling)
                    t += period.Time;
                return t;
            }
        }

        public List<Period> PowerGear { get; set; }
        public TimeSpan PowerGearTime 
        {
            get
            {
                var t = new TimeSpan(0);
                foreach (var period in PowerGear)
                    t += period.Time;
                return t;
            }
        }

        public List<Point> GeoZones { get; set; }

        public Exception Error { get; set; }

        public List<Point> Events { get; set; }

        public List<TrackRefuelPoint> RefuelPoints { get; set; }
        public List<TrackRefuelPoint> ConstantFuelLevels { get; set; }

        public double UserGeozonesTotalArea { get; set; }
        
        public Position LastPosition { get; set; }
		public DateTime NextSignalAt { get; set; }
		public string LastAddress { get; set; }

		/// <summary>
		/// Sets every time to DateTime.MinValue and creates the lists CalculateTrack adds to, so it
		/// and the count properties can use them straight away.
		/// </summary>
		public Track()
		{
			StartTime = EndReport = EndTime = StartReport = DateTime.MinValue;
            Time = TotalTime = new TimeSpan(0);
			Points = new List<Point>();
			Parkings = new List<Period>();
			Speeding = new List<Point>();
			Idling = new List<Period>();
			PowerGear = new List<Period>();
			GeoZones = new List<Point>();
            FuelPoints = new List<Point>();
            RefuelPoints = new List<TrackRefuelPoint>();
            ConstantFuelLevels = new List<TrackRefuelPoint>();
            Events = new List<Point>();
		}

        public string UnitName { get { return Unit.Name; } }

		/// <summary>
		/// Great-circle distance by the spherical law of cosines, returned in kilometres: degrees
		/// times 60 gives nautical miles, times 1.1515 gives statute miles and times 1.609344 gives
		/// km. One degree of longitude on the equator comes to about 111.2 km. When both points are
		/// the same, rounding can push the Acos argument a little above 1, so it is capped at 1.
		/// </summary>
		private static double LatLngDist(double lat1, double lon1, double lat2, double lon2)
		{
			double theta = lon1 - lon2;
			return rad2deg(Math.Acos(Math.Min(1, (Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2))) + (Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta)))))) * 60 * 1.1515 * 1.609344;
		}

		private static double deg2rad(double deg)
		{
			return deg * Math.PI / 180.0;
		}

		private static double rad2deg(double rad)
		{
			return rad * 180.0 / Math.PI;
		}

		/// <summary>
		/// Fills this track from positions, read in list order and expected to be sorted by SentOn.
		/// The from and to values bound the window used for parking stretching and time totals.
		/// Only RefuelPoints and ConstantFuelLevels are cleared here; the other lists are only
		/// appended to.
		/// </summary>
		public void CalculateTrack(User user, Unit unit, IList<Position> positions, DateTime from, DateTime to, bool useGeo)
		{
			User = user;
		    Unit = unit;

            StartReport = from;
            EndReport = to;

			// With no positions only the time bounds are set. Every total keeps its default, and
			// the later steps, which read Points[0], are never reached.
			if (positions == null || positions.Count == 0)
			{
				StartTime = from;
				EndTime = to;
				return;
			}
			StartTime = positions[0].SentOn;
			EndTime = positions.Last().SentOn;

		    // State carried across the loop: parkPointFirst is the start of an open parking,
		    // idlePoint is the start of possible idling, and stopping (starting true) controls
		    // whether a new parking may merge with the previous one.
		    Point parkPointFirst = null;
		    Point idlePoint = null;
		    var stopping = true;

		    RefuelPoints.Clear();
            ConstantFuelLevels.Clear();

		    for (int index = 0; index < positions.Count; index++)
		    {
		        var ap = positions[index];

                // Missing optional readings become 0, except satellites, which become -1. Ignition
                // counts as on when there is no reading or the unit lacks ignition capability. A
                // temperature of -100 is stored as 0, and Milage is the raw value divided by 1000.
                var p = new Point
                {
                    ReceivedOn = ap.ReceivedOn,
                    ReceivedOnOLE = DependencyService.Get<ISqLite>().ToOADate(ap.ReceivedOn),
                    SentOn = ap.SentOn,
                    SentOnOLE = DependencyService.Get<ISqLite>().ToOADate(ap.SentOn),
                    Latitude = ap.Latitude,
                    Longitude = ap.Longitude,
                    Altitude = ap.Altitude.HasValue ? (int)ap.Altitude.Value : 0,
                    Speed = ap.Speed,
                    Course = ap.Course,
                    SatellitesVisible = ap.SatellitesVisible != null ? ap.SatellitesVisible.Value : -1,
                    GsmSignal = ap.Gsm == null || ap.Gsm.Signal == null ? 0 : ap.Gsm.Signal.Value,
                    Power = ap.Power != null ? (float)ap.Power.Value : 0,
                    Battery = ap.Battery != null ? (float)ap.Battery.Value : 0,
                    Ignition = (ap.Ignition == null || !unit.Capabilities.Ignition.Value) || ap.Ignition.Value,
                    OpenDoor = ap.OpenDoor != null && ap.OpenDoor.Value,
                    OpenHood = ap.OpenHood != null && ap.OpenHood.Value,
                    OpenTrunk = ap.OpenTrunk != null && ap.OpenTrunk.Value,
                    Panic = ap.Panic != null && ap.Panic.Value,
                    Rpm = ap.Rpm != null ? (float)ap.Rpm.Value : 0,
                    Temperature = (ap.Temperature == null || ap.Temperature != -100) ? (ap.Temperature != null ? (int)ap.Temperature.Value : 0) : 0,
                    Temperature2 = (ap.Temperature2 == null || ap.Temperature2 != -100) ? (ap.Temperature2 != null ? (int)ap.Temperature2.Value : 0) : 0,
                    Temperature3 = (ap.Temperature3 == null || ap.Temperature3 != -100) ? (ap.Temperature3 != null ? (int)ap.Temperature3.Value : 0) : 0,
                    FuelLeft = ap.FuelLeft != null ? (float)ap.FuelLeft.Value : 0,
                    FuelSpentCAN = ap.FuelSpent != null ? (float)ap.FuelSpent.Value : 0,
                    Milage = (ap.Milage == null || ap.Milage == 0) ? 0 : ap.Milage.Value / 1000,
                    Uptime = ap.Uptime != null ? (int)ap.Uptime.Value : 0
                };

			  p.FuelLeft = (float)unit.GetTared(0, p.FuelLeft);

		        if (useGeo && p.Special != null && p.Special.Count > 0 && p.Special.ContainsKey("Address"))
		        {
		            p.Address = p.Special["Address"];
		        }

                // Points holds only accepted points, so its last entry is the previous kept point.
                var prevPoint = index == 0 ? null : Points.Last();

                // A point with the same SentOn as the previous kept point is dropped entirely and
                // adds nothing to distance, speed or periods.
                if (prevPoint != null && prevPoint.SentOn == p.SentOn) continue;

                p.DistanceFromPrevPoint = prevPoint == null ? 0 : LatLngDist(prevPoint.Latitude, prevPoint.Longitude, p.Latitude, p.Longitude);
                // A tared level above 200000 is treated as invalid and replaced by the previous
                // point's level, or by 0 on the first point.
                if (p.FuelLeft > 200000)
                {
                    p.FuelLeft = prevPoint == null ? 0 : prevPoint.FuelLeft;
                }

                // MilageEstimated is a running sum of great-circle steps. It skips steps where
                // both points stand still or both have ignition off. For example, a previous 3.2
                // km plus a 0.4 km step at speed 40 gives 3.6. The first point keeps its initial
                // value.
                if (prevPoint != null)
                {
                    if ((prevPoint.Speed == 0 && p.Speed == 0) || (!prevPoint.Ignition && !p.Ignition))
                    {
                        p.MilageEstimated = prevPoint.MilageEstimated;
                    }
                    else
                    {
                        p.MilageEstimated = prevPoint.MilageEstimated + p.DistanceFromPrevPoint;
                    }
                }

                // Uses the raw speed of every kept point; the result is floored after the loop.
                if (SpeedMax < ap.Speed)
                    SpeedMax = ap.Speed;

                Points.Add(p);

                //parking
                if (parkPointFirst == null && !stopping)
                    stopping = p.Speed > 5;

                // A first point with ignition off, or sent more than 10 minutes after StartReport,
                // means the vehicle was parked at the window start. The parking therefore opens on
                // a clone moved back to StartReport.
                if (index == 0 && (!p.Ignition || StartReport.AddMinutes(10) < p.SentOn))
                {
                    parkPointFirst = (Point)p.Clone();
                    parkPointFirst.SentOn = StartReport;
                    parkPointFirst.SentOnOLE = DependencyService.Get<ISqLite>().ToOADate(parkPointFirst.SentOn);
                }
                // Otherwise a parking opens at the previous point when its ignition was off or
                // more than 10 minutes passed before this point. For example, a previous point at
                // 10:00 and this one at 10:15 opens a parking at 10:00.
                if (parkPointFirst == null && prevPoint != null && (!prevPoint.Ignition || prevPoint.SentOn.AddMinutes(10) < p.SentOn))
                    parkPointFirst = prevPoint;

                // An open parking closes at the first later point with ignition on. It is kept
                // only if longer than one minute, and the open state resets either way. With the
                // 10:00 start above and ignition on at 10:15, a 15-minute period is added or
                // merged.
                if (parkPointFirst != null && p.Ignition && parkPointFirst != p)
                {
                    if (parkPointFirst.SentOn.AddMinutes(1) < p.SentOn)
                    {
                        if (Parkings.Count > 0 && Parkings.Last().EndTime.AddMinutes(2) > parkPointFirst.SentOn && !stopping)
                            Parkings.Last().ExtendToPeriod(p);
                        else
                            Parkings.Add(new Period(parkPointFirst, p));
                    }
                    parkPointFirst = null;
                    stopping = false;
                }

                // On the last position (or the first of a final run with the same time), an open
                // parking, or a trailing gap of more than 10 minutes, is stretched to EndReport
                // using a copy of the point.
                if (p.SentOn == positions.Last().SentOn)
                {
                    var p2 = (Point)p.Clone();
                    p2.SentOn = EndReport;
                    p2.SentOnOLE = DependencyService.Get<ISqLite>().ToOADate(p2.SentOn);
                    if (parkPointFirst == null && (!p.Ignition || p.SentOn.AddMinutes(10) < EndReport))
                    {
                        parkPointFirst = p;
                    }

                    if (parkPointFirst != null)
                    {
                        // Merging here compares the last parking's end with this point's time and
                        // skips the stopping check used above.
                        if (Parkings.Count > 0 && Parkings.Last().EndTime.AddMinutes(2) > p.SentOn)
                            Parkings.Last().ExtendToPeriod(p2);
                        else
                            Parkings.Add(new Period(parkPointFirst, p2));
                        parkPointFirst = null;
                    }
                }

                // Speed limit precedence: 90 by default, then the user's setting when positive,
                // then the unit's own limit when set and non-zero, which wins over both.
                double limit = 90.0;
                if (user.Settings != null && user.Settings.Speedlimit > 0 )
                {
                    limit = user.Settings.Speedlimit;
                }

                if (unit.SpeedLimit != 0)
                {
                    if (unit.SpeedLimit != null)
                        limit = (int) unit.SpeedLimit.Value;
                }

                    
                if (ap.Speed > limit)
                    Speeding.Add(p);

                // Idling opens at the previous point when both points are under speed 5, both have
                // ignition on, and they are less than 10 minutes apart.
                if (idlePoint == null && prevPoint != null && prevPoint.Speed < 5 && p.Speed < 5 && prevPoint.Ignition && p.Ignition && prevPoint.SentOn.AddMinutes(10) > p.SentOn)
                    idlePoint = prevPoint;
                // Idling closes when the previous point had ignition off, moved faster than 5, or
                // was followed by a gap of over 10 minutes. The period runs to the previous point
                // and is kept only if longer than 10 minutes.
                if (idlePoint != null && (!prevPoint.Ignition || (prevPoint.Ignition && prevPoint.Speed > 5) || (prevPoint.SentOn.AddMinutes(10) < p.SentOn)))
                {
                    if (idlePoint.SentOn.AddMinutes(10) < prevPoint.SentOn)
                        Idling.Add(new Period(idlePoint, prevPoint));
                    idlePoint = null;
                }
            }

            // Each parking and idling adds a start event of its own kind and a StartMoving event
            // at its end. Both are clones, so Parkings and Idling stay untagged.
            foreach (var parking in Parkings)
            {
                var start = (Point)parking.StartPoint.Clone();
                start.ReportEvent = ReportEvent.Parking;
                Events.Add(start);
                var end = (Point)parking.EndPoint.Clone();
                end.ReportEvent = ReportEvent.StartMoving;
                Events.Add(end);
            }

            foreach (var idling in Idling)
            {
                var start = (Point)idling.StartPoint.Clone();
                start.ReportEvent = ReportEvent.Idling;
                Events.Add(start);
                var end = (Point)idling.EndPoint.Clone();
                end.ReportEvent = ReportEvent.StartMoving;
                Events.Add(end);
            }
            Events.AddRange(GeoZones);
            // Speeding holds the same Point objects as Points, so this tagging also changes those
            // entries in Points.
            foreach (var speeding in Speeding)
            {
                speeding.ReportEvent = ReportEvent.Speeding;
            }
            Events.AddRange(Speeding);

            // After sorting by time, leading Parking events and trailing StartMoving events are
            // dropped. A track parked at the window start or end therefore does not open with a
            // parking or close with a start of movement.
            Events.Sort((item1, item2) => item1.SentOn.CompareTo(item2.SentOn));
            while (Events.FirstOrDefault() != null && Events.First().ReportEvent == ReportEvent.Parking)
                Events.RemoveAt(0);

            while (Events.LastOrDefault() != null && Events.Last().ReportEvent == ReportEvent.StartMoving)
                Events.RemoveAt(Events.Count - 1);

		    // LengthGPS comes from the estimated distance and Length from the device Milage
		    // values, each taken as last minus first kept point.
		    LengthGPS = Points.Last().MilageEstimated - Points[0].MilageEstimated;
            Length = Points.Last().Milage - Points[0].Milage;

            // When FuelPoints has entries, each fuel total is the last minus the first of its
            // cumulative spent value.
            if (FuelPoints.Count > 0)
		    {
                var lastPoint = FuelPoints.Last();
                var firstPoint = FuelPoints.First();
		        {
                    FuelGPS = lastPoint.FuelSpentGPS - firstPoint.FuelSpentGPS;
                    FuelCAN = lastPoint.FuelSpentCAN - firstPoint.FuelSpentCAN;
                    FuelLevel = lastPoint.FuelSpentLevel - firstPoint.FuelSpentLevel;
		        }
		    }
			TimeOnMove = new TimeSpan();
			// TotalTime is the report window minus parking time. Time also removes idling and is
			// the divisor for SpeedAvg. Both use the window, not the first and last position
			// times.
			TotalTime = EndReport - StartReport - ParkingsTime;
			Time = EndReport - StartReport - (ParkingsTime + IdlingTime);

            // Average speed is LengthGPS over Time in hours, floored. For example, 45.6 km over 90
            // minutes gives 30.4, stored as 30. A zero Time gives 0 instead of a division.
            if (Time.TotalSeconds == 0)
                SpeedAvg = 0;
            else
            {
                SpeedAvg = LengthGPS / (Time.TotalMinutes / 60);
                SpeedAvg = Math.Floor(SpeedAvg);
            }

            // Uses TripLength and TripTime as already set on the track, giving 0 when TripTime is
            // zero.
            if (TripTime.TotalMinutes != 0)
                TripSpeedAvg = TripLength / (TripTime.TotalMinutes / 60);
            else
                TripSpeedAvg = 0;

            
            SpeedMax = Math.Floor(SpeedMax);

            // Formats LengthGPS with two decimals. When the unit reports mileage and Length is a
            // number, Length rounded to one decimal is appended. For example, 12.346 and 12.36
            // give "12.35 / 12.4", with the decimal mark of the current culture.
            lengthTrack = String.Format("{0}", LengthGPS.ToString("N2"));
            if (unit.Capabilities.Milage == true && !Double.IsNaN(Length))
              lengthTrack += " / " + (Math.Round(Length * 10) / 10);
		}

        /// <summary>
        /// Averages FuelLeft from index up to, but not including, index + len, with that end capped
        /// at the last index, so the final point is never counted. For example, index 8 and len 5
        /// on 10 points averages only point 8. An empty range returns 0.
        /// </summary>
        private static float GetFuelLeftAvg(IList<Point> points, int index, int len)
        {
            if (index < 0) index = 0;
            var index2 = index + len;
            if (index2 > points.Count - 1) index2 = points.Count - 1;
            float sumFuelLeft = 0;
            int n = 0;
            for (int i = index; i < index2; i++)
            {
                if (i == points.Count) 
                    break;
                sumFuelLeft += points[i].FuelLeft;
                n++;
            }
            
            return n == 0 ? 0 : sumFuelLeft/n;
        }

        /// <summary>
        /// Finds the smallest FuelLeft over the same window as GetFuelLeftAvg. It is seeded with
        /// points[index], so the start point always counts even when the loop range is empty.
        /// </summary>
        private static float GetFuelLeftMin(IList<Point> points, int index, int len)
        {
            if (index < 0) index = 0;
            var index2 = index + len;
            if (index2 > points.Count - 1) index2 = points.Count - 1;
            float minFuelLeft = points[index].FuelLeft;
            for (int i = index+1; i < index2; i++)
            {
                if (i == points.Count) 
                    break;
                if (points[i].FuelLeft < minFuelLeft)
                    minFuelLeft = points[i].FuelLeft;
            }
            
            return minFuelLeft;
        }

        /// <summary>
        /// Finds the largest FuelLeft over that window, seeded the same way as GetFuelLeftMin.
        /// </summary>
        private static float GetFuelLeftMax(IList<Point> points, int index, int len)
        {
            if (index < 0) index = 0;
            var index2 = index + len;
            if (index2 > points.Count - 1) index2 = points.Count - 1;
            float maxFuelLeft = points[index].FuelLeft;
            for (int i = index+1; i < index2; i++)
            {
                if (i == points.Count) 
                    break;
                if (points[i].FuelLeft > maxFuelLeft)
                    maxFuelLeft = points[i].FuelLeft;
            }
             
            return maxFuelLeft;
        }

        /// <summary>
        /// Shows the report bounds in local time as hours:minutes followed by day:month:two-digit
        /// year.
        /// </summary>
        public string TrackStart
        {
            get { return StartReport.ToLocalTime().ToString("HH:mm dd:MM:yy"); }
        }

        public string TrackEnd
        {
            get { return EndReport.ToLocalTime().ToString("HH:mm dd:MM:yy"); }
        }

        public string Traveled 
        { 
            get { return Time.GetTimeString(false); } 
        }

        /// <summary>
        /// Formats as "count (duration)" using the summed parking time.
        /// </summary>
        public string ParkingCount 
        { 
            get { return String.Format("{0} ({1})", Parkings.Count, ParkingsTime.GetTimeString(false)); }
        }

        public string IdlingCount 
        { 
            get { return String.Format("{0} ({1})", Idling.Count, IdlingTime.GetTimeString(false)); }
        }

        public string FuelCount
        {
            get { return String.Format("{0}", FuelPoints.Count); }
        }

        public string SpeedingCount
        {
            get { return string.Format("{0}", Speeding.Count); }
        }

        public string Distance 
        { 
            get { return String.Format("{0} {1}", lengthTrack, AppResources.TitleKm); }
        }

        /// <summary>
        /// Shows only the GPS-based fuel figure, with one decimal, not the Fuel fallback.
        /// </summary>
        public string FuelSpended 
        { 
            get { return String.Format("{0} {1}", FuelGPS.ToString("N1"), AppResources.TitleLitre); }
        }

        /// <summary>
        /// The first slot is the fixed text 0, followed by maximum and average speed rounded to
        /// whole numbers.
        /// </summary>
        public string SpeedMMA 
        { 
            get { return String.Format("0 / {0} / {1} {2}", SpeedMax.ToString("N0"), SpeedAvg.ToString("N0"), AppResources.TitleSpeed); }
        }

        /// <summary>
        /// Set only at the end of CalculateTrack. Until then it is null, and Distance shows only
        /// the unit title.
        /// </summary>
        public string lengthTrack { get; private set; }
	}
}
