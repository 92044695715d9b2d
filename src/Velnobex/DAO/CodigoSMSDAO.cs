/*
 * Exposes a shared LiteDBContext for CodigoValidacionSMS records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class CodigoSMSDAO : LiteDBContext<CodigoValidacionSMS>
    {
        public static CodigoSMSDAO Instance { get; } = new CodigoSMSDAO();
    }
}
