/*
 * Holds a person type id, a name and a relationship.
 */
namespace Velnobex.Models
{
    public class ServicioClienteRegistro
    {
        public int id_tipo_persona { get; set; }
        public string nombre { get; set; }
        public string parentesco { get; set; }
    }
}
