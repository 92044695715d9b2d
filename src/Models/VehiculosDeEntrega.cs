/*
 * Delivery vehicle option with integer time, cost and vehicle id.
 */
namespace Velnobex.Models
{
    public class VehiculosDeEntrega
    {
        public int Tiempo { get; set; }
        public int Costo { get; set; }
        public int idVehiculo { get; set; }
    }
}
