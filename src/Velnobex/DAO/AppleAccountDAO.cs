/*
 * Exposes a shared LiteDBContext for AppleAccount records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class AppleAccountDAO : LiteDBContext<AppleAccount>
    {
        public static AppleAccountDAO Instance { get; } = new AppleAccountDAO();
    }
}
