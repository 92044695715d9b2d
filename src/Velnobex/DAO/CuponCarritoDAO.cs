/*
 * Keeps the single CuponCarrito store, keyed by id_sucursal with automatic id generation turned
 * off, so it holds at most one record per id_sucursal value.
 */
using LiteDB;
using Velnobex.Clases;
using Velnobex.Models.Carrito;

namespace Velnobex.DAO
{
    public class CuponCarritoDAO : LiteDBContext<CuponCarrito>
    {
        public static CuponCarritoDAO Instance { get; } = new CuponCarritoDAO();

        private CuponCarritoDAO()
        {
            BsonMapper.Global.Entity<CuponCarrito>().Id(x => x.id_sucursal, false);
        }
    }
}
