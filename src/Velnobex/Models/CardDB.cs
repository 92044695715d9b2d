/*
 * Stored card summary: card ID, type, number text and a default-card flag.
 */
namespace Velnobex.Models
{
    public class CardDB
    {
        public string idCard { get; set; }
        public string type { get; set; }
        public string numberCard { get; set; }
        public bool isDefault { get; set; }
    }
}
