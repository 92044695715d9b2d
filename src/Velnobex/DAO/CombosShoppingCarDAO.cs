/*
 * Exposes a shared LiteDBContext for CombosShoppingCar records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class CombosShoppingCarDAO : LiteDBContext<CombosShoppingCar>
    {
        public static CombosShoppingCarDAO Instance { get; } = new CombosShoppingCarDAO();
    }
}
