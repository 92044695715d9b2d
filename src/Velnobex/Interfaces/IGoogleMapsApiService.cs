/*
 * Async contract for directions between two points, each given as latitude and longitude strings,
 * for place suggestions from a text, and for a place's details by ID.
 */
using System.Threading.Tasks;
using Velnobex.Models.Google;

namespace Velnobex.Interfaces
{
    public interface IGoogleMapsApiService
    {
        Task<GoogleDirection> GetDireccion(string originLatitude, string originLongitude, string destinationLatitude, string destinationLongitude);
        Task<GooglePlaceAutoCompleteResult> GetPlaces(string text);
        Task<GooglePlace> GetPlaceDetails(string placeId);
    }
}
