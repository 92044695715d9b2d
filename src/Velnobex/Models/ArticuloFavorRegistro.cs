/*
 * Item entry with a name, a quantity, and a photo as a string and as raw bytes.
 */
namespace Velnobex.Models
{
    public class ArticuloFavorRegistro
    {
        public string nombre { get; set; }
        public int cantidad { get; set; }
        public string foto { get; set; }
        public byte[] fotoByte { get; set; }
    }
}
