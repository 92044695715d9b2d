/*
 * Exposes a shared LiteDBContext for DireccionCliente records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class DireccionClienteDAO : LiteDBContext<DireccionCliente>
    {
        public static DireccionClienteDAO Instance { get; } = new DireccionClienteDAO();
    }
}
