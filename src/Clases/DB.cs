/*
 * Holds the database file name constant NAME; the constructor sets no state.
 */
using Velnobex.Controller;
using Velnobex.Models;
using Xamarin.Forms;

namespace Velnobex.Clases
{
    public class DB
    {
        public const string NAME = "velnobex.db";
        public DB()
        {
        }

    }
}
