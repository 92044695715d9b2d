// Stand-in for the Velnobex backend (not the real server): the cart's checkout: shipping by distance and vehicle, coupons, payment choices and sending orders.
using Velnobex.Backend.Models;
namespace Velnobex.Backend
{
    public partial class Store
    {
        void CargarCarrito(SeedData seed)
        {
        }
    }
}
