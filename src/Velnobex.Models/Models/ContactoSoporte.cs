/*
 * One support contact entry: type code, description, prefix and number.
 */
namespace Velnobex.Models
{
    public class ContactoSoporte
    {
        public byte id_SoporteTipoContacto { get; set; }
        public string descripcion { get; set; }
        public string prefijo { get; set; }
        public string numero { get; set; }
    }
}
