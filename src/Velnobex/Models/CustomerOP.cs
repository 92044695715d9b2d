/*
 * Customer data: name, last name, phone, email and a nested Address.
 */
namespace Velnobex.Models
{
    public class CustomerOP
    {
        public string name { get; set; }
        public string last_name { get; set; }
        public string phone_number { get; set; }
        public string email { get; set; }
        public Address address { get; set; }
    }
}
