/*
 * Decodes an encoded polyline string in the Google Maps format into a lazy sequence of positions.
 * Nothing is read until the result is enumerated. Each point is stored as a latitude delta
 * followed by a longitude delta from the previous point, and the running totals are yielded.
 */
using System.Collections.Generic;
using Xamarin.Forms.GoogleMaps;

namespace Velnobex.Helpers
{
    public static class PolylineHelper
    {
        public static IEnumerable<Position> Decode(string encodedPoints)
        {
            char[] polylineChars = encodedPoints.ToCharArray();
            int index = 0;
            int currentLat = 0;
            int currentLng = 0;

            while (index < polylineChars.Length)
            {
                int sum = 0;
                int shifter = 0;
                int next5Bits;
                do
                {
                    // Each character minus 63 carries 5 data bits plus a continuation bit (32).
                    // The chunks are joined least-significant first.
                    next5Bits = polylineChars[index++] - 63;
                    sum |= (next5Bits & 31) << shifter;
                    shifter += 5;
                } while (next5Bits >= 32 && index < polylineChars.Length);

                // Input that ends in the middle of a value ends the sequence instead of yielding a
                // partial point.
                if (index >= polylineChars.Length && next5Bits >= 32)
                    break;

                // The low bit holds the sign. A sum of 4 adds 2, and a sum of 3 adds ~1, which is
                // -2.
                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                sum = 0;
                shifter = 0;
                do
                {
                    next5Bits = polylineChars[index++] - 63;
                    sum |= (next5Bits & 31) << shifter;
                    shifter += 5;
                } while (next5Bits >= 32 && index < polylineChars.Length);

                if (index >= polylineChars.Length && next5Bits >= 32)
                    break;

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                // Totals are integers in units of 1e-5 degree. For example, 3850000 becomes 38.5.
                yield return new Position(currentLat / 1E5, currentLng / 1E5);
            }
        }
    }
}
