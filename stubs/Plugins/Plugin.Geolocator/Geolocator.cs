// Stand-in for Xam.Plugin.Geolocator 4.x (not the real package): CrossGeolocator answered from the stand-in phone (Xamarin.Essentials.StandIn.Phone).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Phone = Xamarin.Essentials.StandIn.Phone;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position() { }

        public Position(double latitude, double longitude)
        {
            Timestamp = DateTimeOffset.UtcNow;
            Latitude = latitude;
            Longitude = longitude;
        }

        public Position(Position position)
        {
            if (position == null) throw new ArgumentNullException(nameof(position));
            Timestamp = position.Timestamp;
            Latitude = position.Latitude;
            Longitude = position.Longitude;
            Altitude = position.Altitude;
            AltitudeAccuracy = position.AltitudeAccuracy;
            Accuracy = position.Accuracy;
            Heading = position.Heading;
            Speed = position.Speed;
        }

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }

    public class Address
    {
        public Address() { }

        public Address(Address address)
        {
            if (address == null) throw new ArgumentNullException(nameof(address));
            CountryCode = address.CountryCode;
            CountryName = address.CountryName;
            Latitude = address.Latitude;
            Longitude = address.Longitude;
            FeatureName = address.FeatureName;
            PostalCode = address.PostalCode;
            SubLocality = address.SubLocality;
            Thoroughfare = address.Thoroughfare;
            SubThoroughfare = address.SubThoroughfare;
            Locality = address.Locality;
            AdminArea = address.AdminArea;
            SubAdminArea = address.SubAdminArea;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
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
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool SupportsHeading { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly Lazy<IGeolocator> implementation = new Lazy<IGeolocator>(() => new GeolocatorImplementation());

        public static bool IsSupported => true;
        public static IGeolocator Current => implementation.Value;
    }

    sealed class GeolocatorImplementation : IGeolocator
    {
        /// <summary>
        /// DesiredAccuracy is stored but never read here; in the package it sets the accuracy asked
        /// of the location provider.
        /// </summary>
        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening => false;
        public bool SupportsHeading => false;
        public bool IsGeolocationAvailable => Phone.LocationAvailable;
        public bool IsGeolocationEnabled => Phone.LocationAvailable;

        static Position Here()
        {
            if (!Phone.LocationAvailable || Phone.Location == null) return null;
            var l = Phone.Location;
            return new Position(l.Latitude, l.Longitude) { Accuracy = l.Accuracy ?? 5, Altitude = l.Altitude ?? 0 };
        }

        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Here());

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();
            return Task.FromResult(Here());
        }

        public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null)
        {
            if (position == null) throw new ArgumentNullException(nameof(position));
            var found = Xamarin.Essentials.Geocoding.Near(position.Latitude, position.Longitude).Select(p => new Address
            {
                Latitude = p.Location.Latitude,
                Longitude = p.Location.Longitude,
                CountryCode = p.CountryCode,
                CountryName = p.CountryName,
                FeatureName = p.FeatureName,
                PostalCode = p.PostalCode,
                SubLocality = p.SubLocality,
                Thoroughfare = p.Thoroughfare,
                SubThoroughfare = p.SubThoroughfare,
                Locality = p.Locality,
                AdminArea = p.AdminArea,
                SubAdminArea = p.SubAdminArea
            }).ToList();
            return Task.FromResult<IEnumerable<Address>>(found);
        }
    }
}
