using LiteDB;
using Velnobex.Services;

namespace Velnobex.Clases
{
    public abstract class LiteDBContext<T>
    {
        public LiteCollection<T> Collection { get; }
        public LiteDBContext()
        {
            Collection = LiteDBManager.Instance.DbConnection.GetCollection<T>();
        }
    }
}
