// Stand-in for the Velnobex backend (not the real server): saved cards by token (Conekta customers, OpenPay cards); no payment is made.
namespace Velnobex.Backend.Routes
{
    public static class TarjetasRoutes
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
