// Stand-in for the phone's IDBLite: the LiteDB file of the app, under the data folder.
using System.IO;
using Velnobex.Interfaces;
using Velnobex.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(DBLite))]
namespace Velnobex.Platform
{
    public class DBLite : IDBLite
    {
        public string DatabasePath() => Path.Combine(Phone.DataFolder, "Velnobex.db");
    }
}
