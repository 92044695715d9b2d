/*
 * Exposes a shared LiteDBContext for PhotoChats records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class ChatImagesDAO : LiteDBContext<PhotoChats>
    {
        public static ChatImagesDAO Instance { get; } = new ChatImagesDAO();
    }
}
