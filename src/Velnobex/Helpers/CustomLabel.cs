using Xamarin.Forms;

namespace Velnobex.Helpers
{
    // Etiqueta de la descripción de un producto (BusinessDetailPage): AddLineBreaks y Detail son para el dibujo de la plataforma
    public class CustomLabel : Label
    {
        public bool AddLineBreaks { get; set; }
        public int Detail { get; set; }
    }
}
