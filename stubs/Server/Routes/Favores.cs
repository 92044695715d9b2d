// Stand-in for the Velnobex backend (not the real server): favors and deliveries (errands): zones, cost, status and ratings.
namespace Velnobex.Backend.Routes
{
    public static class FavoresRoutes
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
