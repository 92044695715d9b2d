/*
 * Plain data holder pairing a Guid id_socio and a string sucursal with decimal latitud and
 * longitud.
 */
using System;

namespace Velnobex.Models
{
    public class ubicacionNegocioDelivery
    {
        public Guid id_socio { get; set; }
        public string sucursal { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
    }
}
