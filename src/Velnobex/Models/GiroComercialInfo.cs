/*
 * A business category reduced to its id and name.
 */
namespace Velnobex.Models
{
    public class GiroComercialInfo
    {
        public int ID { get; set; }
        public string giro { get; set; }
    }
}
