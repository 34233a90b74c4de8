// Stands in for Xamarin.Forms.GoogleMaps: the map view and its geometry, written from the app's calls.
// No map is drawn here; the map holds its pins, lines and circles for the host to show, and the maths is real.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public Map(MapSpan region)
        {
            // With no renderer to report the camera, the initial region is what the map shows.
            VisibleRegion = region;
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public IList<Polyline> Polylines { get; } = new ObservableCollection<Polyline>();
        public IList<Circle> Circles { get; } = new ObservableCollection<Circle>();

        public MapSpan VisibleRegion { get; private set; }
        public bool IsTrafficEnabled { get; set; }
        public MapType MapType { get; set; }

        /// <summary>
        /// Nothing in this stub raises MapClicked, while the library raises it when the user taps
        /// the map.
        /// </summary>
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<PinClickedEventArgs> PinClicked;

        /// <summary>
        /// MoveToRegion sets VisibleRegion at once and ignores animate, while in the library the
        /// renderer moves the camera and VisibleRegion changes only when the new view is reported.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            VisibleRegion = mapSpan;
        }

        /// <summary>
        /// Raises PinClicked as a tap on the pin does; returns whether a handler marked it handled.
        /// </summary>
        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            return args.Handled;
        }
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point)
        {
            Point = point;
        }

        public Position Point { get; }
    }

    public sealed class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
        public bool Handled { get; set; }
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        const double EarthRadiusMeters = 6371008.8;

        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);

        /// <summary>
        /// Great-circle (haversine) distance between two positions.
        /// </summary>
        public static Distance BetweenPositions(Position a, Position b)
        {
            double lat1 = a.Latitude * Math.PI / 180, lat2 = b.Latitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (b.Longitude - a.Longitude) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return new Distance(2 * EarthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(h))));
        }
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);

        /// <summary>
        /// The span around the bounding box of the positions: its centre, and half its diagonal as the radius.
        /// </summary>
        public static MapSpan FromPositions(IEnumerable<Position> positions)
        {
            double minLat = double.MaxValue, minLon = double.MaxValue, maxLat = double.MinValue, maxLon = double.MinValue;
            foreach (var p in positions)
            {
                minLat = Math.Min(minLat, p.Latitude);
                minLon = Math.Min(minLon, p.Longitude);
                maxLat = Math.Max(maxLat, p.Latitude);
                maxLon = Math.Max(maxLon, p.Longitude);
            }
            var center = new Position((minLat + maxLat) / 2, (minLon + maxLon) / 2);
            var diagonal = Distance.BetweenPositions(new Position(minLat, minLon), new Position(maxLat, maxLon));
            return new MapSpan(center, Distance.FromMeters(diagonal.Meters / 2));
        }
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class Pin : BindableObject
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public Position Position { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public bool IsDraggable { get; set; }
        public PinType Type { get; set; }
        public object Tag { get; set; }
    }

    public class Polyline
    {
        public float StrokeWidth { get; set; }
        public Color StrokeColor { get; set; }
        public IList<Position> Positions { get; } = new List<Position>();
    }

    public class Circle
    {
        public float StrokeWidth { get; set; }
        public Color StrokeColor { get; set; }
        public Color FillColor { get; set; }
        public Position Center { get; set; }
        public Distance Radius { get; set; }
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromStream(Stream stream) => new BitmapDescriptor(stream);
    }

    public sealed class Geocoder
    {
        /// <summary>
        /// No address service is reachable here, so the one address line is the position's own coordinates.
        /// </summary>
        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            IEnumerable<string> lines = new[] { string.Format(CultureInfo.InvariantCulture, "{0:F5}, {1:F5}", position.Latitude, position.Longitude) };
            return Task.FromResult(lines);
        }
    }
}
