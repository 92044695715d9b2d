/*
 * Sets a client's card favorite flag; client and card ids are strings.
 */
namespace Velnobex.Models
{
   public class EditFavoriteCard
    {
        public int ID { get; set; }
        public string id_cliente { get; set; }
        public string id_tarjeta { get; set; }
        public bool favorita { get; set; }
    }
}
