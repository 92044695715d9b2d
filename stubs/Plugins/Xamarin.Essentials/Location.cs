// Stand-in for Xamarin.Essentials 1.6 (not the real package): Location, Geolocation and Geocoding answered from the stand-in phone (StandIn.Phone).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials.StandIn;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers, Miles }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public Location(double latitude, double longitude, DateTimeOffset timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }

        public Location(double latitude, double longitude, double altitude) : this(latitude, longitude) => Altitude = altitude;

        public Location(Location point)
        {
            if (point == null) throw new ArgumentNullException(nameof(point));
            Latitude = point.Latitude;
            Longitude = point.Longitude;
            Timestamp = point.Timestamp;
            Altitude = point.Altitude;
            Accuracy = point.Accuracy;
            VerticalAccuracy = point.VerticalAccuracy;
            Speed = point.Speed;
            Course = point.Course;
            IsFromMockProvider = point.IsFromMockProvider;
        }

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? VerticalAccuracy { get; set; }
        public double? Speed { get; set; }
        public double? Course { get; set; }
        public bool IsFromMockProvider { get; set; }

        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            const double earthRadiusKm = 6371.0;
            double rad(double d) => d * Math.PI / 180.0;
            var dLat = rad(latitudeEnd - latitudeStart);
            var dLon = rad(longitudeEnd - longitudeStart);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(rad(latitudeStart)) * Math.Cos(rad(latitudeEnd)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var km = earthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }

        public static double CalculateDistance(Location locationStart, double latitudeEnd, double longitudeEnd, DistanceUnits units) =>
            CalculateDistance(locationStart.Latitude, locationStart.Longitude, latitudeEnd, longitudeEnd, units);

        public static double CalculateDistance(double latitudeStart, double longitudeStart, Location locationEnd, DistanceUnits units) =>
            CalculateDistance(latitudeStart, longitudeStart, locationEnd.Latitude, locationEnd.Longitude, units);

        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units) =>
            CalculateDistance(locationStart.Latitude, locationStart.Longitude, locationEnd.Latitude, locationEnd.Longitude, units);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}, Altitude: {2}, Accuracy: {3}, Speed: {4}, Course: {5}, Timestamp: {6}",
                Latitude, Longitude, Altitude?.ToString(CultureInfo.InvariantCulture) ?? "null", Accuracy?.ToString(CultureInfo.InvariantCulture) ?? "null",
                Speed?.ToString(CultureInfo.InvariantCulture) ?? "null", Course?.ToString(CultureInfo.InvariantCulture) ?? "null", Timestamp);
    }

    public static class LocationExtensions
    {
        public static double CalculateDistance(this Location locationStart, Location locationEnd, DistanceUnits units) =>
            Location.CalculateDistance(locationStart, locationEnd, units);

        public static double CalculateDistance(this Location locationStart, double latitudeEnd, double longitudeEnd, DistanceUnits units) =>
            Location.CalculateDistance(locationStart, latitudeEnd, longitudeEnd, units);
    }

    public class GeolocationRequest
    {
        public GeolocationRequest() { Timeout = TimeSpan.Zero; DesiredAccuracy = GeolocationAccuracy.Default; }
        public GeolocationRequest(GeolocationAccuracy accuracy) { Timeout = TimeSpan.Zero; DesiredAccuracy = accuracy; }
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { Timeout = timeout; DesiredAccuracy = accuracy; }

        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        internal static Location Current()
        {
            if (!Phone.LocationAvailable) return null;
            var here = Phone.Location;
            if (here == null) return null;
            // Each call stamps the phone's location with the current time and reports accuracy 5
            // when the phone gives none, so GetLastKnownLocationAsync here never returns an older
            // fix, unlike Xamarin.Essentials, whose last known location keeps the time it was
            // taken.
            return new Location(here) { Timestamp = DateTimeOffset.UtcNow, Accuracy = here.Accuracy ?? 5 };
        }

        static void EnsurePermission()
        {
            // Only the current status is checked; Xamarin.Essentials asks for LocationWhenInUse
            // when it is not yet granted and throws only if it is still refused.
            if (Phone.PermissionStatus != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: " + Phone.PermissionStatus);
        }

        public static Task<Location> GetLastKnownLocationAsync()
        {
            EnsurePermission();
            return Task.FromResult(Current());
        }

        public static Task<Location> GetLocationAsync() => GetLocationAsync(new GeolocationRequest(), default);
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, default);

        /// <summary>
        /// DesiredAccuracy and Timeout are ignored and the result comes back at once, whereas
        /// Xamarin.Essentials hands them to the platform location service.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            cancelToken.ThrowIfCancellationRequested();
            EnsurePermission();
            return Task.FromResult(Current());
        }
    }

    public class Placemark
    {
        public Placemark() { }

        public Placemark(Placemark placemark)
        {
            if (placemark == null) throw new ArgumentNullException(nameof(placemark));
            Location = placemark.Location == null ? null : new Location(placemark.Location);
            CountryCode = placemark.CountryCode;
            CountryName = placemark.CountryName;
            FeatureName = placemark.FeatureName;
            PostalCode = placemark.PostalCode;
            Locality = placemark.Locality;
            SubLocality = placemark.SubLocality;
            Thoroughfare = placemark.Thoroughfare;
            SubThoroughfare = placemark.SubThoroughfare;
            SubAdminArea = placemark.SubAdminArea;
            AdminArea = placemark.AdminArea;
        }

        public Location Location { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string FeatureName { get; set; }
        public string PostalCode { get; set; }
        public string SubLocality { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
        public string SubAdminArea { get; set; }

        internal string Text => string.Join(" ", new[] { FeatureName, Thoroughfare, SubThoroughfare, SubLocality, Locality, SubAdminArea, AdminArea, PostalCode, CountryName, CountryCode }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        public override string ToString() =>
            $"Location: {Location}, CountryCode: {CountryCode}, CountryName: {CountryName}, FeatureName: {FeatureName}, PostalCode: {PostalCode}, SubLocality: {SubLocality}, " +
            $"Thoroughfare: {Thoroughfare}, SubThoroughfare: {SubThoroughfare}, Locality: {Locality}, AdminArea: {AdminArea}, SubAdminArea: {SubAdminArea}";
    }

    public static class Geocoding
    {
        const double NearKm = 1.0;

        internal static List<Placemark> Near(double latitude, double longitude) =>
            Phone.Places.Where(p => p?.Location != null)
                .Select(p => (p, d: Location.CalculateDistance(latitude, longitude, p.Location, DistanceUnits.Kilometers)))
                .Where(x => x.d <= NearKm)
                .OrderBy(x => x.d)
                .Select(x => new Placemark(x.p))
                .ToList();

        /// <summary>
        /// Forward geocoding matches normalized text, with either side containing the other: "Café,
        /// Main St" becomes "cafe main st", which is found in a place whose text is "Cafe Main St
        /// 12".
        /// </summary>
        internal static List<Placemark> Matching(string address)
        {
            if (string.IsNullOrWhiteSpace(address)) return new List<Placemark>();
            var q = Normalize(address);
            return Phone.Places.Where(p => p?.Location != null)
                .Where(p => { var t = Normalize(p.Text); return t.Length > 0 && (t.Contains(q) || q.Contains(t)); })
                .Select(p => new Placemark(p))
                .ToList();
        }

        static string Normalize(string s)
        {
            var d = (s ?? "").Normalize(System.Text.NormalizationForm.FormD);
            var chars = d.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                .Select(c => char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : ' ');
            return string.Join(" ", new string(chars.ToArray()).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            return GetPlacemarksAsync(location.Latitude, location.Longitude);
        }

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
            Task.FromResult<IEnumerable<Placemark>>(Near(latitude, longitude));

        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            if (address == null) throw new ArgumentNullException(nameof(address));
            return Task.FromResult<IEnumerable<Location>>(Matching(address).Select(p => new Location(p.Location)).ToList());
        }
    }
}
