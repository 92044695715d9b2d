/*
 * A requested item: its name, quantity, comments, cost kept as text, two image byte arrays and an
 * ImageSource for display.
 */
using Xamarin.Forms;

namespace Velnobex.Models
{
    public class ProductoServicioSolicitadoModel
    {
        public string Nombre { get; set; }
        public int Cantidad { get; set; }
        public string Comentarios { get; set; }
        public string CostoAPagar { get; set; }
        public byte[] ImagenOriginal { get; set; }
        public byte[] Imagen { get; set; }
        public ImageSource ImageSource { get; set; }
    }
}
