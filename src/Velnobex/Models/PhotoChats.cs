/*
 * A chat photo string kept in LiteDB, with idMessage as the document key.
 */
using LiteDB;

namespace Velnobex.Models
{
    public class PhotoChats
    {
        [BsonId]
        public int idMessage { get; set; }
        public int idChat { get; set; }
        public string Photo { get; set; }
    }
}
