// Stand-in for the Velnobex backend (not the real server): the customers' orders: items, totals, status timeline and ratings.
using Velnobex.Backend.Models;
namespace Velnobex.Backend
{
    public partial class Store
    {
        void CargarPedidos(SeedData seed)
        {
        }

        // Turns one PedidoNuevo the app sends (as JSON) into the user's stored order; returns the order's new id.
        public long AgregarPedido(int idUsuario, Newtonsoft.Json.Linq.JObject pedidoNuevo) => throw new NotImplementedException();
    }
}
