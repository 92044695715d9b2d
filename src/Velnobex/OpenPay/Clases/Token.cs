/*
 * Receives the JSON that CreateToken deserializes on success: an Id and a Favorite flag.
 */
namespace Velnobex.OpenPay.Clases
{
    public class Token
    {
        public string Id { get; set; }
        public bool Favorite { get; set; }
    }
}
