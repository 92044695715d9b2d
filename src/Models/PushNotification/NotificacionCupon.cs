/*
 * Coupon notification payload: the coupon's code, type and value, and a list of description
 * entries that each repeat the coupon id.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class NotificacionCupon
    {
        public int idCupon { get; set; }
        public string nombreCupon { get; set; }
        public string codigo { get; set; }
        public int idTipoCupon { get; set; }
        public string nombreTipoCupon { get; set; }
        /// <summary>
        /// A double, unlike the decimal amounts used in the payment classes.
        /// </summary>
        public double valor { get; set; }
        public bool exclusivoUsuario { get; set; }
        public int existenciasUsuario { get; set; }
        /// <summary>
        /// No initializer, so this is null unless the payload supplies it.
        /// </summary>
        public List<InfoNotificacionCupon> infoNotificacionCupon { get; set; }

    }

    public class InfoNotificacionCupon
    {
        public int idCupon { get; set; }
        public int id_tipo_descripcion { get; set; }
        public string nombreDescripcion { get; set; }
        public string descripcion { get; set; }
    }
}
