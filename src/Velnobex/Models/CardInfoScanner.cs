/*
 * Scanned card data: holder, number and CVV as text, and expiry month and year as integers.
 */
namespace Velnobex.Models
{
    public class CardInfoScanner
    {
        public string CardholderName { get; set; }
        public string CardNumber { get; set; }
        public string Cvv { get; set; }
        public int ExpiryMonth { get; set; }
        public int ExpiryYear { get; set; }
    }
}
