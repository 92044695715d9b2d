/*
 * Queries directions, place autocomplete and place details over HTTP. The base URL comes from an
 * environment variable that falls back to the app API URL, and the key comes from another variable
 * that is empty when unset. All three calls share one static HttpClient. A non-success status
 * gives an empty object for directions and autocomplete, and null for details.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velnobex.Interfaces;
using Velnobex.Models.Google;

namespace Velnobex.Services
{
    public class GoogleMapsApiService : IGoogleMapsApiService
    {
        private static readonly HttpClient client = new HttpClient();

        private static string BaseUrl => (Environment.GetEnvironmentVariable("VELNOBEX_GOOGLE_URL") ?? APIService.API_URL).TrimEnd('/');

        private static string ApiKey => Environment.GetEnvironmentVariable("VELNOBEX_GOOGLE_KEY") ?? string.Empty;

        public async Task<GoogleDirection> GetDireccion(string originLatitude, string originLongitude, string destinationLatitude, string destinationLongitude)
        {
            // The coordinate strings are inserted unescaped, so callers must pass plain numeric
            // text.
            var response = await client.GetAsync($"{BaseUrl}/maps/api/directions/json?mode=driving&origin={originLatitude},{originLongitude}&destination={destinationLatitude},{destinationLongitude}&key={ApiKey}");
            if (!response.IsSuccessStatusCode)
                return new GoogleDirection();

            var json = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<GoogleDirection>(json) ?? new GoogleDirection();
        }

        public async Task<GooglePlaceAutoCompleteResult> GetPlaces(string text)
        {
            // Null text is sent as an empty input; the text is escaped so spaces and symbols
            // survive in the query.
            var response = await client.GetAsync($"{BaseUrl}/maps/api/place/autocomplete/json?input={Uri.EscapeDataString(text ?? string.Empty)}&key={ApiKey}");
            if (!response.IsSuccessStatusCode)
                return new GooglePlaceAutoCompleteResult();

            var json = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<GooglePlaceAutoCompleteResult>(json) ?? new GooglePlaceAutoCompleteResult();
        }

        public async Task<GooglePlace> GetPlaceDetails(string placeId)
        {
            // Unlike GetPlaces, a null placeId is not defaulted, and EscapeDataString throws on
            // it.
            var response = await client.GetAsync($"{BaseUrl}/maps/api/place/details/json?placeid={Uri.EscapeDataString(placeId)}&key={ApiKey}");
            if (!response.IsSuccessStatusCode)
                return null;

            var json = await response.Content.ReadAsStringAsync();
            // A non-JSON body makes Parse throw, and that exception reaches the caller.
            var result = JObject.Parse(json);
            // A missing or empty result object means nothing was found and is returned as null;
            // otherwise the whole response is handed to GooglePlace.
            if (result["result"] == null || !result["result"].HasValues)
                return null;

            return new GooglePlace(result);
        }
    }
}
