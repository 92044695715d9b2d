/*
 * Maps one autocomplete prediction from JSON: its place_id goes to PlaceId, and its
 * structured_formatting object, with main_text and secondary_text, goes to StructuredFormatting.
 */
using Newtonsoft.Json;

namespace Velnobex.Models.Google
{
    public class GooglePlaceAutoCompletePrediction
    {
        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("structured_formatting")]
        public StructuredFormatting StructuredFormatting { get; set; }
    }

    public class StructuredFormatting
    {
        [JsonProperty("main_text")]
        public string MainText { get; set; }

        [JsonProperty("secondary_text")]
        public string SecondaryText { get; set; }
    }
}
