/*
 * Data holder of an int ID with tipoVehiculo and descripcion strings.
 */
namespace Velnobex.Models
{
    public class TipoVehiculo
    {
        public int ID { get; set; }
        public string tipoVehiculo { get; set; }
        public string descripcion { get; set; }
    }
}
