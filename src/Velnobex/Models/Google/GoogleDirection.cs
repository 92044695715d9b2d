/*
 * Maps a Google Directions JSON reply for Newtonsoft.Json: routes, each with an encoded overview
 * polyline string and legs. Each leg keeps only the integer value field of its distance and of its
 * duration. By default, other JSON members are skipped, and absent ones leave null or 0.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Velnobex.Models.Google
{
    public class GoogleDirection
    {
        [JsonProperty("routes")]
        public List<Route> Routes { get; set; }
    }

    public class Route
    {
        [JsonProperty("overview_polyline")]
        public OverviewPolyline OverviewPolyline { get; set; }

        [JsonProperty("legs")]
        public List<Leg> Legs { get; set; }
    }

    public class OverviewPolyline
    {
        [JsonProperty("points")]
        public string Points { get; set; }
    }

    public class Leg
    {
        [JsonProperty("distance")]
        public Distance Distance { get; set; }

        [JsonProperty("duration")]
        public Duration Duration { get; set; }
    }

    public class Distance
    {
        [JsonProperty("value")]
        public int Value { get; set; }
    }

    public class Duration
    {
        [JsonProperty("value")]
        public int Value { get; set; }
    }
}
