/*
 * Base for data classes whose constructor opens the collection for T on the shared LiteDBManager
 * connection and exposes it as Collection.
 */
using LiteDB;
using Velnobex.Services;

namespace Velnobex.Clases
{
    public abstract class LiteDBContext<T>
    {
        public ILiteCollection<T> Collection { get; }
        public LiteDBContext()
        {
            Collection = LiteDBManager.Instance.DbConnection.GetCollection<T>();
        }
    }
}
