/*
 * Data holder for a discount entry. descuento is an int, so fractional values cannot be stored.
 */
namespace Velnobex.Models
{
    public class SucursalDescuento
    {
        public int ID { get; set; }
        public string nombre { get; set; }
        public int descuento { get; set; }
        public int stock { get; set; }
        public string codigo { get; set; }
        public string foto { get; set; }
    }
}
