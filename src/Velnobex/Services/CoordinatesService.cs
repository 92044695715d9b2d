/*
 * Wraps device location, geocoding and zone checks for the rest of the app, turning failures into
 * null results or Spanish user messages instead of exceptions. GetDeviceLocation is the shared
 * core: it checks the device switch, then permission, then takes a single fix. GetCurrentPosition
 * and GetLocation only reshape its result. PointIsInside asks the server which urban zone contains
 * a point and compares it with the branch's zone.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Essentials;

namespace Velnobex.Services
{
    public static class CoordinatesService
    {
        /// <summary>
        /// Any failure returns null, dropping the error text that GetLocation keeps.
        /// </summary>
        public static async Task<Position> GetCurrentPosition()
        {
            var (success, location, _) = await GetDeviceLocation();
            if (!success)
                return null;

            return new Position { Latitude = location.Latitude, Longitude = location.Longitude };
        }

        /// <summary>
        /// Success yields "lat/lng" in current-culture number format, e.g. (true, "19.43/-99.13",
        /// null); failure yields (false, null, message).
        /// </summary>
        public static async Task<(bool, string, string)> GetLocation()
        {
            var (success, location, error) = await GetDeviceLocation();
            if (!success)
                return (false, null, error);

            return (true, $"{location.Latitude}/{location.Longitude}", null);
        }

        /// <summary>
        /// Only the first placemark is used; no match and any exception both give a null placemark
        /// with a user message.
        /// </summary>
        public static async Task<(Placemark, string)> GeoCodingCoordinate(double latitud, double longitud)
        {
            try
            {
                var placemarks = await Geocoding.GetPlacemarksAsync(latitud, longitud);
                var placemark = placemarks?.FirstOrDefault();
                if (placemark == null)
                    return (null, "No se encontró una dirección para tu ubicación, inténtalo de nuevo.");

                return (placemark, null);
            }
            catch (Exception)
            {
                return (null, "Ocurrió un error al obtener la dirección de tu ubicación, inténtalo de nuevo.");
            }
        }

        /// <summary>
        /// Returns the first match, or null both when nothing matches and on any exception, so
        /// callers cannot tell the two apart.
        /// </summary>
        public static async Task<Location> GeoCodingAddress(string address)
        {
            try
            {
                var locations = await Geocoding.GetLocationsAsync(address);
                return locations?.FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This makes two server calls, first for the zone that holds the point and then for the
        /// branch data. The point counts as inside only when the branch's id_zona_urbana equals
        /// that zone.
        /// </summary>
        public static async Task<(bool Result, string Error)> PointIsInside(double lat, double lng, Guid idSucursal)
        {
            var zona = await InformacionController.ValidateCoordinatesZone(Convert.ToDecimal(lat), Convert.ToDecimal(lng));
            // The outer result is the transport and the inner one the server's answer; the message
            // prefers the inner Log, then the outer one, then a fixed text.
            if (!zona.IsSuccess() || !zona.Result.IsSuccess())
                return (false, zona.Result?.Log ?? zona.Log ?? "Ocurrió un problema al validar tu dirección, reintenta más tarde");

            // A null zone means the point lies in no zone: the result is (false, null), with no
            // error message.
            if (zona.Result.Result == null)
                return (false, null);

            var sucursal = await InformacionController.GetSucursalInfo(idSucursal);
            // Without branch data, the check fails with the transport log or a fixed text.
            if (!sucursal.IsSuccess() || sucursal.Result == null)
                return (false, sucursal.Log ?? "Ocurrió un problema al validar tu dirección, reintenta más tarde");

            return (sucursal.Result.id_zona_urbana == zona.Result.Result, null);
        }

        /// <summary>
        /// Uses the Geolocator plugin rather than Essentials geocoding, returning the first address
        /// or null on no match or error.
        /// </summary>
        public static async Task<Address> GetCurrentAddressForPosition(Position position)
        {
            try
            {
                var addresses = await CrossGeolocator.Current.GetAddressesForPositionAsync(position);
                return addresses?.FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The order matters: the device switch is checked first, then permission, and only then is
        /// a fix taken with best accuracy and a 10-second limit.
        /// </summary>
        private static async Task<(bool, Location, string)> GetDeviceLocation()
        {
            try
            {
                if (!CrossGeolocator.Current.IsGeolocationEnabled)
                    return (false, null, "La ubicación de tu dispositivo está desactivada, actívala para continuar.");

                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                // A request is made only when the check is not granted, so an already granted
                // permission shows no prompt.
                if (status != PermissionStatus.Granted)
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                if (status != PermissionStatus.Granted)
                    return (false, null, "Necesitamos permiso para acceder a tu ubicación, actívalo en la configuración de tu dispositivo.");

                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(Xamarin.Essentials.GeolocationAccuracy.Best, TimeSpan.FromSeconds(10)));
                // A null location is reported as a failure with its own message rather than passed
                // on.
                if (location == null)
                    return (false, null, "No se pudo obtener tu ubicación, inténtalo de nuevo.");

                return (true, location, null);
            }
            catch (Exception)
            {
                // Any exception from the steps above gets this generic message about GPS and
                // coverage.
                return (false, null, "No se pudo obtener tu ubicación. Asegúrate de tener habilitado el GPS del dispositivo o tener mejor cobertura.");
            }
        }
    }
}
