/*
 * Item entry that holds only a name and a quantity.
 */
namespace Velnobex.Models
{
    public class ArticuloRegistro
    {
        public string nombre { get; set; }
        public int cantidad { get; set; }
    }
}
