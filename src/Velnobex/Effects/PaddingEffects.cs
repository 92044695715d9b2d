/*
 * Declares a routing effect resolved by the name "Velnobex.PaddingEffects".
 */
using Xamarin.Forms;

namespace Velnobex.Effects
{
    public class PaddingEffects : RoutingEffect
    {
        public PaddingEffects() : base("Velnobex.PaddingEffects")
        {
        }
    }
}
