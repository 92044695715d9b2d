using LiteDB;
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class DescuentoShoppingCarDAO : LiteDBContext<DescuentoShoppingCar>
    {
        public static DescuentoShoppingCarDAO Instance { get; } = Mapear();

        // LiteDB 5 names fields case-insensitively: the local _ID is stored apart so that ID stays the _id.
        static DescuentoShoppingCarDAO Mapear()
        {
            BsonMapper.Global.ResolveMember += (tipo, miembro, campo) => { if (miembro.DeclaringType == typeof(DescuentoShoppingCar) && miembro.Name == "_ID") campo.FieldName = "idLocal"; };
            return new DescuentoShoppingCarDAO();
        }
    }
}
