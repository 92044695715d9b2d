/*
 * Registration info: the registration type ID and whether registration was manual.
 */
namespace Velnobex.Models
{
    public class ClienteInfoRegistro
    {
        public int id_tipo_registro { get; set; }
        public bool registroManual { get; set; }
    }
}
