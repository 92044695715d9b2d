// Stand-in for the Velnobex backend (not the real server): saved cards by token (Conekta customers, OpenPay cards); no payment is made.
using Velnobex.Backend.Models;
namespace Velnobex.Backend
{
    public partial class Store
    {
        void CargarTarjetas(SeedData seed)
        {
        }
    }
}
