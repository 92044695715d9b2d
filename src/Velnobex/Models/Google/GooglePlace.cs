/*
 * The constructor reads result.geometry.location lat and lng from a JObject into doubles. If any
 * level of that path is missing, the constructor throws.
 */
using Newtonsoft.Json.Linq;

namespace Velnobex.Models.Google
{
    public class GooglePlace
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public GooglePlace(JObject jsonObject)
        {
            Latitude = (double)jsonObject["result"]["geometry"]["location"]["lat"];
            Longitude = (double)jsonObject["result"]["geometry"]["location"]["lng"];
        }
    }
}
