/*
 * Card details: ID, type, brand, holder, bank name and card number, all strings.
 */
namespace Velnobex.Models
{
    public class CardOP
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Brand { get; set; }
        public string HolderName { get; set; }
        public string BankName { get; set; }
        public string CardNumber { get; set; }
    }
}
