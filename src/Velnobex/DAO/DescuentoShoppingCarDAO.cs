using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class DescuentoShoppingCarDAO : LiteDBContext<DescuentoShoppingCar>
    {
        public static DescuentoShoppingCarDAO Instance { get; } = new DescuentoShoppingCarDAO();
    }
}
