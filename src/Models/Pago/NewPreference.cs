/*
 * A request with an optional order id, an optional service id and a return URL string.
 */
namespace Velnobex.Models
{
    public class NewPreference
    {
        public int? idPedido { get; set; }
        public int? idServicio { get; set; }
        public string backURL { get; set; }
    }
}
