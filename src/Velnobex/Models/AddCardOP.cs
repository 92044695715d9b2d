/*
 * Card registration data: client and card IDs, number, holder, CVV, and expiry month and year, all
 * as strings, plus a favourite flag.
 */
namespace Velnobex.Models
{
    public class AddCardOP
    {
        public string idCliente { get; set; }
        public string idCard { get; set; }
        public string card_number { get; set; }
        public string holder_name { get; set; }
        public string cvv2 { get; set; }
        public string expiration_month { get; set; }
        public string expiration_year { get; set; }
        public bool favorita { get; set; }
    }
}
