/*
 * Pairs an integer status id with a text description.
 */
namespace Velnobex.Models
{
    public class EstatusServicio
    {
        public int id_estatus { get; set; }
        public string descripcion { get; set; }
    }
}
