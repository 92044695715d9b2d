/*
 * Keeps the single Cliente store, keyed by id_usuario with automatic id generation turned off, and
 * converts an address's latitude and longitude to doubles.
 */
using System;
using LiteDB;
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class ClienteDAO : LiteDBContext<Cliente>
    {
        public static ClienteDAO Instance { get; } = new ClienteDAO();

        private ClienteDAO()
        {
            BsonMapper.Global.Entity<Cliente>().Id(x => x.id_usuario, false);
        }

        public (double latitud, double longitud) ConvertAddressToDouble(DireccionCliente address)
        {
            return (Convert.ToDouble(address.latitud), Convert.ToDouble(address.longitud));
        }
    }
}
