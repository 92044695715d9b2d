/*
 * Pairs a chat id with a user id.
 */
namespace Velnobex.Models
{
    public class IntegranteInfo
    {
        public int id_chat { get; set; }
        public int id_usuario { get; set; }
    }
}
