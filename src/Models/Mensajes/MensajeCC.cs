/*
 * Chat messages tied to an order and a branch, each with an optional list of file records that
 * point to URLs.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class MensajeCC
    {
        public int ID { get; set; }
        public int id_pedido { get; set; }
        public Guid id_sucursal { get; set; }
        public int id_remitente { get; set; }
        public string mensaje { get; set; }
        /// <summary>
        /// The local time when the object is built. A deserialized value replaces it, so it
        /// reflects creation time only for messages made in this app.
        /// </summary>
        public DateTime fechaCreacion { get; set; } = DateTime.Now;
        /// <summary>
        /// Has no initializer, so a message with no files may have this left null.
        /// </summary>
        public List<MensajeCCF> Archivos { get; set; }
    }
    public class MensajeCCF
    {
        public int ID { get; set; }
        public int id_mensaje { get; set; }
        public string fileUrl { get; set; }
    }

}
