/*
 * Notification payload with a title, body and image URL, plus a list of redirect entries naming a
 * branch, an ad type, and the ad's title and description.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class NotificacionAnuncio
    {
        public string title { get; set; }
        public string body { get; set; }
        public string imgUrl { get; set; }
        public List<RedireccionNotificacionAnuncio> data { get; set; }
    }

    public class RedireccionNotificacionAnuncio
    {
        /// <summary>
        /// The type is written as System.Guid because the file has no using System.
        /// </summary>
        public System.Guid Sucursal { get; set; }
        public int TipoAnuncio { get; set; }
        public string tituloAnuncio { get; set; }
        public string descripcionAnuncio { get; set; }
        /// <summary>
        /// Each redirect entry carries its own notification id.
        /// </summary>
        public int idNotificacion { get; set; }
    }
}
