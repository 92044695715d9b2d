// Stand-in for the Velnobex backend (not the real server): favors and deliveries (errands): zones, cost, status and ratings.
using Velnobex.Backend.Models;
namespace Velnobex.Backend
{
    public partial class Store
    {
        void CargarFavores(SeedData seed)
        {
        }
    }
}
