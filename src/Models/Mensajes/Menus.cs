/*
 * Two request shapes with nullable fields. One carries email and phone, the other a client id.
 */
using System;

namespace Velnobex.Models
{
    public class MenuExterno
    {
        /// <summary>
        /// Every field is nullable, so senders can leave any of them out.
        /// </summary>
        public Guid? id_sucursal_negocio { get; set; }
        public string correo { get; set; }
        public string telefono { get; set; }
        public decimal? latitud { get; set; }
        public decimal? longitud { get; set; }
    }

    public class MenuInterno
    {
        public int? id_cliente { get; set; }
        public Guid? id_sucursal_negocio { get; set; }
        public decimal? latitud { get; set; }
        public decimal? longitud { get; set; }
    }
}
