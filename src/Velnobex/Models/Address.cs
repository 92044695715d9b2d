/*
 * Plain postal address made of city, postal code, first line, state and country code, all strings.
 */
namespace Velnobex.Models
{
    public class Address
    {
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Line1 { get; set; }
        public string State { get; set; }
        public string CountryCode { get; set; }
    }
}
