/*
 * Exposes a shared LiteDBContext for SucursalCarrito records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models.Carrito;

namespace Velnobex.DAO
{
    public class SucursalCarritoDAO : LiteDBContext<SucursalCarrito>
    {
        public static SucursalCarritoDAO Instance { get; } = new SucursalCarritoDAO();
    }
}
