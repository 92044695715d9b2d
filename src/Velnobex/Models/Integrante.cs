/*
 * Holds an integer id, a user type string and a photo string.
 */
namespace Velnobex.Models
{
    public class Integrante
    {
        public int ID { get; set; }
        public string tipoUsuario { get; set; }
        public string foto { get; set; }
    }
}
