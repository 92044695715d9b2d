/*
 * Declares a routing effect resolved by the name "Velnobex.DropShadowEffect", with the shadow
 * settings as plain properties that raise no change notifications once the effect is attached.
 */
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class DropShadowEffect : RoutingEffect
    {
        public bool HasShadow { get; set; }
        public float BlurRadius { get; set; }
        public float VerticalOpacity { get; set; }
        public float HorizontalOpacity { get; set; }
        public float Xat { get; set; }
        public float Yat { get; set; }
        public Color ShadowColor { get; set; }
        public Color Color { get; set; }
        public bool IsVisible { get; set; }

        public DropShadowEffect() : base("Velnobex.DropShadowEffect")
        {
        }
    }
}
