// Stand-in for the Velnobex backend (not the real server): combos, discounts and promotions of the businesses.
using Velnobex.Backend.Models;
namespace Velnobex.Backend
{
    public partial class Store
    {
        void CargarPromociones(SeedData seed)
        {
        }
    }
}
