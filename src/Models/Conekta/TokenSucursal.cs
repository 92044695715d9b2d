/*
 * Stores a partner's public and private payment keys, webhook id, timestamps and an active flag.
 */
using System;

namespace Velnobex.Models.Conekta
{
    public class TokenSucursal
    {
        public Int64? ID { get; set; }
        public Guid id_socio { get; set; }
        public string PublicKey { get; set; }
        public string Privatekey { get; set; }
        public string id_webHook { get; set; }
        public DateTime? fechaCreacion { get; set; }
        public DateTime? fechaEdicion { get; set; }
        public bool activo { get; set; }
    }
}
