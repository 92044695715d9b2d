// Stand-in for the Velnobex backend (not the real server): taxi trips: price by vehicle and distance, requested and scheduled trips, driver's status and ratings.
namespace Velnobex.Backend.Routes
{
    public static class TaxiRoutes
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
