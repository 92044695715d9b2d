// Stand-in for the Velnobex backend (not the real server): the cart's checkout: shipping by distance and vehicle, coupons, payment choices and sending orders.
namespace Velnobex.Backend.Routes
{
    public static class CarritoRoutes
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
