/*
 * Minimal pair of an int ID and a string tipo, with no behaviour.
 */
namespace Velnobex.Models
{
    public class TipoFormaPago
    {
        public int ID { get; set; }
        public string tipo { get; set; }
    }
}
