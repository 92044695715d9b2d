/*
 * Holds bank account details for SPEI transfers; id_sucursal is a string here, not a Guid.
 */
using System;

namespace Velnobex.Models
{
    public class SpeiDatos
    {
        public int id { get; set; }
        public string id_sucursal { get; set; }
        public string titular { get; set; }
        public String clabe { get; set; }
        public string banco { get; set; }
        public bool active { get; set; }
    }
}
