/*
 * Shares one LiteDB database across the app. It is opened the first time Instance is read, at the
 * platform path supplied by the IDBLite service. DbConnection returns null if it is read before
 * Instance has ever been accessed.
 */
using LiteDB;
using Velnobex.Interfaces;
using Xamarin.Forms;

namespace Velnobex.Services
{
    public class LiteDBManager
    {
        private static LiteDatabase dbConnection { get; set; }

        public static LiteDBManager Instance
        {
            get
            {
                if (dbConnection == null)
                    dbConnection = new LiteDatabase(DependencyService.Get<IDBLite>().DatabasePath());
                return _LiteDBManager;
            }
        }
        public LiteDatabase DbConnection
        {
            get
            {
                return dbConnection;
            }
        }

        private LiteDBManager()
        {

        }
        static readonly LiteDBManager _LiteDBManager = new LiteDBManager();
    }
}
