/*
 * Holds one timestamped telemetry sample: position, motion, power, door and ignition flags, fuel
 * and temperature readings, mileage, an address and a free-form string map. Clone builds a new
 * Point field by field, so the copy's Special map can be changed without touching the original's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using Xamarin.Forms;

namespace AlsaRex.DataClasses
{
    public class Point
    {
        public DateTime ReceivedOn { get; set; }

        public double ReceivedOnOLE { get; set; }

        public DateTime SentOn { get; set; }

        public double SentOnOLE { get; set; }

        private double _latitude;

        public double Latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }

        private double _longitude;

        public double Longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }

        public float Altitude { get; set; }

        public float Speed { get; set; }

        public float Course { get; set; }

        public int SatellitesVisible { get; set; }

        public int GsmSignal { get; set; }

        public float Power { get; set; }

        public float Battery { get; set; }

        public bool Ignition { get; set; }

        public bool OpenDoor { get; set; }

        public bool OpenHood { get; set; }

        public bool OpenTrunk { get; set; }

        public bool Panic { get; set; }

        public float FuelLeft { get; set; }

        public float FuelLeftOriginal { get; set; }

        public float FuelLeft2 { get; set; }

        public float Rpm { get; set; }

        public int Temperature { get; set; }

        public int Temperature2 { get; set; }

        public int Temperature3 { get; set; }

        public double Milage { get; set; }

        public double MilageEstimated { get; set; }

        public double DistanceFromPrevPoint { get; set; }

        public float FuelSpentGPS { get; set; }

        public float FuelSpentCAN { get; set; }

        public float FuelSpentLevel { get; set; }

        public int Uptime { get; set; }

        /// <summary>
        /// May be null on a Point; Clone always gives the copy a non-null map.
        /// </summary>
        public Dictionary<string, string> Special { get; set; }
        public string Address { get; set; }
        public ReportEvent ReportEvent { get; set; }

        /// <summary>
        /// Returns object, so callers cast the result back to Point.
        /// </summary>
        public object Clone()
        {
            Point newPoint = new Point();

            newPoint.ReceivedOn = ReceivedOn;
            newPoint.ReceivedOnOLE = ReceivedOnOLE;
            newPoint.SentOn = SentOn;
            // SentOnOLE is recomputed from SentOn through the ISqLite service rather than copied,
            // unlike ReceivedOnOLE, so the copy's value follows SentOn. This needs an ISqLite
            // implementation registered with DependencyService.
            newPoint.SentOnOLE = DependencyService.Get<ISqLite>().ToOADate(SentOn);
            newPoint.Latitude = Latitude;
            newPoint.Longitude = Longitude;
            newPoint.Altitude = Altitude;
            newPoint.Speed = Speed;
            newPoint.Course = Course;
            newPoint.SatellitesVisible = SatellitesVisible;
            newPoint.GsmSignal = GsmSignal;
            newPoint.Power = Power;
            newPoint.Battery = Battery;
            newPoint.Ignition = Ignition;
            newPoint.OpenDoor = OpenDoor;
            newPoint.OpenHood = OpenHood;
            newPoint.OpenTrunk = OpenTrunk;
            newPoint.Panic = Panic;
            newPoint.FuelLeft = FuelLeft;
            newPoint.FuelLeft2 = FuelLeft2;
            newPoint.Rpm = Rpm;
            newPoint.Temperature = Temperature;
            newPoint.Temperature2 = Temperature2;
            newPoint.Temperature3 = Temperature3;
            newPoint.Milage = Milage;
            newPoint.MilageEstimated = MilageEstimated;            
            newPoint.FuelSpentGPS = FuelSpentGPS;
            newPoint.FuelSpentCAN = FuelSpentCAN;
            newPoint.FuelSpentLevel = FuelSpentLevel;
            newPoint.Address = Address;
            // A fresh dictionary, so adding or removing keys on the copy leaves the source
            // untouched. It stays empty when the source map is null.
            newPoint.Special = new Dictionary<string, string>();
            if (Special != null)
            {
                // ToArray takes a snapshot of the keys before the loop reads each value by key.
                foreach (var key in Special.Keys.ToArray())
                {
                    newPoint.Special.Add(key, Special[key]);
                }
            }
            // FuelLeftOriginal, DistanceFromPrevPoint, Uptime and ReportEvent are not assigned
            // above, so the returned Point keeps their default values.
            return newPoint;
        }
    }
}
