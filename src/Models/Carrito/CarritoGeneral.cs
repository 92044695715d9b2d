/*
 * Pairs an item count with a total cost.
 */
namespace Velnobex.Models.Carrito
{
    public class CarritoGeneral
    {
        public int cantidad { get; set; }
        public double costo { get; set; }
    }
}
