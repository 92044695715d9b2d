/*
 * Exposes a shared LiteDBContext for ComboShoppingCar records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class ComboShoppingCarDAO : LiteDBContext<ComboShoppingCar>
    {
        public static ComboShoppingCarDAO Instance { get; } = new ComboShoppingCarDAO();
    }
}
