// Stand-in for the Velnobex backend (not the real server): combos, discounts and promotions of the businesses.
namespace Velnobex.Backend.Routes
{
    public static class PromocionesRoutes
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
