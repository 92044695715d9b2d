/*
 * Keeps the single ZonaServicio store, keyed by id_tipo_servicio with automatic id generation
 * turned off, so it holds at most one record per service type value.
 */
using LiteDB;
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class ZonaServicioDAO : LiteDBContext<ZonaServicio>
    {
        public static ZonaServicioDAO Instance { get; } = new ZonaServicioDAO();

        private ZonaServicioDAO()
        {
            BsonMapper.Global.Entity<ZonaServicio>().Id(x => x.id_tipo_servicio, false);
        }
    }
}
