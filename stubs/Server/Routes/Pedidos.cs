// Stand-in for the Velnobex backend (not the real server): the customers' orders: items, totals, status timeline and ratings.
namespace Velnobex.Backend.Routes
{
    public static class PedidosRoutes
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
