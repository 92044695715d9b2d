/*
 * Maps an autocomplete reply's predictions array into AutoCompletePlaces; when the array is
 * missing, the property stays null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Velnobex.Models.Google
{
    public class GooglePlaceAutoCompleteResult
    {
        [JsonProperty("predictions")]
        public List<GooglePlaceAutoCompletePrediction> AutoCompletePlaces { get; set; }
    }
}
