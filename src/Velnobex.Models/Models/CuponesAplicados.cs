/*
 * Records one coupon applied to an order for a client: code, name, type codes and labels, coupon
 * value, the discount actually taken, and the time applied as a DateTimeOffset, which keeps the
 * UTC offset.
 */
using System;

namespace Velnobex.Models
{
    public class CuponesAplicados
    {
        public long ID { get; set; }
        public int id_cupon { get; set; }
        public int id_cliente { get; set; }
        public int id_pedido { get; set; }
        public byte id_tipo_monto { get; set; }
        public byte id_tipo_cupon_aplicable { get; set; }
        public string codigoCupon { get; set; }
        public string tipoMonto { get; set; }
        public string tipoCuponAplicable { get; set; }
        public string nombreCupon { get; set; }
        public decimal valorCupon { get; set; }
        public decimal montoDescuento { get; set; }
        public DateTimeOffset fechaAplicado { get; set; }
    }
}
