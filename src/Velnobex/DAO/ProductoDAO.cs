/*
 * Exposes a shared LiteDBContext for Producto records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class ProductoDAO : LiteDBContext<Producto>
    {
        public static ProductoDAO Instance { get; } = new ProductoDAO();
    }
}
