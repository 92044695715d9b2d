/*
 * Holds a code with its expiry time; activo starts true.
 */
using System;

namespace Velnobex.Models
{
    public class CodigoValidacionSMS
    {
        public string codigo { get; set; }
        public DateTime fechaVencimiento { get; set; }
        public bool activo { get; set; } = true;
    }
}
