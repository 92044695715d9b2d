/*
 * Exposes a shared LiteDBContext for the nested ListComplementosSelected records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class ComplementosDAO : LiteDBContext<ProductoComplementos.ListComplementosSelected>
    {
        public static ComplementosDAO Instance { get; } = new ComplementosDAO();
    }
}
