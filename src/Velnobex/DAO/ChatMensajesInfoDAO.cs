/*
 * Exposes a shared LiteDBContext for ChatMensajesInfo records through Instance.
 */
using Velnobex.Clases;
using Velnobex.Models;

namespace Velnobex.DAO
{
    public class ChatMensajesInfoDAO : LiteDBContext<ChatMensajesInfo>
    {
        public static ChatMensajesInfoDAO Instance { get; } = new ChatMensajesInfoDAO();
    }
}
