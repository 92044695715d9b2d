/*
 * Notification payload with a title, body and redirect list. Unlike NotificacionAnuncio, it has no
 * image URL and no ad title or description.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class NotificacionInformativa
    {
        public string title { get; set; }
        public string body { get; set; }
        public List<RedireccionNotificacion> data { get; set; }
    }

    public class RedireccionNotificacion
    {
        /// <summary>
        /// Written as System.Guid because the file has no using System.
        /// </summary>
        public System.Guid Sucursal { get; set; }
        public int TipoAnuncio { get; set; }
        public int idNotificacion { get; set; }
    }

}
