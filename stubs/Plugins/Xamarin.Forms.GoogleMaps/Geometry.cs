// Stand-in for Xamarin.Forms.GoogleMaps 3.x (not the real package): Position, Distance, MapSpan, CameraPosition and CameraUpdate.
using System;
using System.Globalization;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Latitude, Longitude);
    }

    public struct Distance : IEquatable<Distance>
    {
        const double MetersPerMile = 1609.344;
        const double MetersPerKilometer = 1000.0;
        const double EarthRadiusMeters = 6371000.0;

        public Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;
        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);

        public static Distance BetweenPositions(Position position1, Position position2)
        {
            double rad(double d) => d * Math.PI / 180.0;
            var dLat = rad(position2.Latitude - position1.Latitude);
            var dLon = rad(position2.Longitude - position1.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(rad(position1.Latitude)) * Math.Cos(rad(position2.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return new Distance(EarthRadiusMeters * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }

        public bool Equals(Distance other) => Meters.Equals(other.Meters);
        public override bool Equals(object obj) => obj is Distance d && Equals(d);
        public override int GetHashCode() => Meters.GetHashCode();
        public static bool operator ==(Distance left, Distance right) => left.Equals(right);
        public static bool operator !=(Distance left, Distance right) => !left.Equals(right);
    }

    public sealed class MapSpan
    {
        const double EarthCircumferenceKm = 40075.0;
        const double MinimumRangeDegrees = 0.001 / 111.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, MinimumRangeDegrees), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumRangeDegrees), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public Distance Radius
        {
            get
            {
                var latKm = LatitudeDegrees / 360.0 * EarthCircumferenceKm;
                var lngKm = LongitudeDegrees / 360.0 * EarthCircumferenceKm * Math.Cos(Center.Latitude * Math.PI / 180.0);
                return Distance.FromKilometers(Math.Min(latKm, lngKm) / 2);
            }
        }

        public Position NorthEast => new Position(Center.Latitude + LatitudeDegrees / 2, Center.Longitude + LongitudeDegrees / 2);
        public Position SouthWest => new Position(Center.Latitude - LatitudeDegrees / 2, Center.Longitude - LongitudeDegrees / 2);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latDegrees = 2 * radius.Kilometers / EarthCircumferenceKm * 360.0;
            var cos = Math.Cos(center.Latitude * Math.PI / 180.0);
            var lngDegrees = cos <= 1e-9 ? 360.0 : 2 * radius.Kilometers / (EarthCircumferenceKm * cos) * 360.0;
            return new MapSpan(center, latDegrees, lngDegrees);
        }

        public MapSpan WithZoom(double zoomFactor)
        {
            var maxLat = Math.Min(90 - Center.Latitude, 90 + Center.Latitude) * 2;
            return new MapSpan(Center, Math.Min(LatitudeDegrees / zoomFactor, maxLat), LongitudeDegrees / zoomFactor);
        }

        public bool Contains(Position position) =>
            Math.Abs(position.Latitude - Center.Latitude) <= LatitudeDegrees / 2 && Math.Abs(position.Longitude - Center.Longitude) <= LongitudeDegrees / 2;

        public override bool Equals(object obj) =>
            obj is MapSpan o && Center.Equals(o.Center) && LatitudeDegrees.Equals(o.LatitudeDegrees) && LongitudeDegrees.Equals(o.LongitudeDegrees);

        public override int GetHashCode() => HashCode.Combine(Center, LatitudeDegrees, LongitudeDegrees);
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom) : this(target, zoom, 0, 0) { }

        public CameraPosition(Position target, double zoom, double bearing, double tilt)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }

        public Position Target { get; }
        public double Zoom { get; }
        public double Bearing { get; }
        public double Tilt { get; }

        // The visible part of a 392 x 851 dp phone map at this zoom (256 dp tiles).
        internal MapSpan ToSpan()
        {
            // Example: zoom 10 gives 256 × 1024 = 262144 dp of world width, so the span is 392 /
            // 262144 × 360 ≈ 0.538 degrees of longitude wide.
            var worldDp = 256.0 * Math.Pow(2, Zoom);
            var lng = 392.0 / worldDp * 360.0;
            var lat = 851.0 / worldDp * 360.0 * Math.Cos(Target.Latitude * Math.PI / 180.0);
            return new MapSpan(Target, lat, lng);
        }

        internal static CameraPosition FromSpan(MapSpan span)
        {
            // Zoom comes from the longitude width only, as the inverse of ToSpan, and is held to
            // 0..21: 0.538 degrees gives log2(1024) = 10; the latitude height is not used and
            // bearing and tilt are dropped.
            var zoom = Math.Log(392.0 / 256.0 * 360.0 / span.LongitudeDegrees, 2);
            return new CameraPosition(span.Center, Math.Max(0, Math.Min(21, zoom)));
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Target: {0}, Zoom: {1}, Bearing: {2}, Tilt: {3}", Target, Zoom, Bearing, Tilt);
    }

    public enum CameraUpdateType { LatLng, LatLngZoom, CameraPosition }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraUpdateType type, Position position, double zoom, CameraPosition cameraPosition)
        {
            UpdateType = type;
            Position = position;
            Zoom = zoom;
            CameraPosition = cameraPosition;
        }

        public CameraUpdateType UpdateType { get; }
        public Position Position { get; }
        public double Zoom { get; }
        public CameraPosition CameraPosition { get; }

        /// <summary>
        /// A NewPosition update keeps the current zoom, bearing and tilt; with no current camera
        /// this stub falls back to zoom 10 and no bearing or tilt.
        /// </summary>
        internal CameraPosition Apply(CameraPosition current) => UpdateType switch
        {
            CameraUpdateType.CameraPosition => CameraPosition,
            CameraUpdateType.LatLngZoom => new CameraPosition(Position, Zoom, current?.Bearing ?? 0, current?.Tilt ?? 0),
            _ => new CameraPosition(Position, current?.Zoom ?? 10, current?.Bearing ?? 0, current?.Tilt ?? 0),
        };
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPosition(Position position) => new CameraUpdate(CameraUpdateType.LatLng, position, 0, null);
        public static CameraUpdate NewPositionZoom(Position position, double zoom) => new CameraUpdate(CameraUpdateType.LatLngZoom, position, zoom, null);
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) =>
            new CameraUpdate(CameraUpdateType.CameraPosition, cameraPosition.Target, cameraPosition.Zoom, cameraPosition);
    }
}
