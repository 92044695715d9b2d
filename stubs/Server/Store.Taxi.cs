// Stand-in for the Velnobex backend (not the real server): taxi trips: price by vehicle and distance, requested and scheduled trips, driver's status and ratings.
using Velnobex.Backend.Models;
namespace Velnobex.Backend
{
    public partial class Store
    {
        void CargarTaxi(SeedData seed)
        {
        }
    }
}
