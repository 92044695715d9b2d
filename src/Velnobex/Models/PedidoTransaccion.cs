/*
 * Record of a payment transaction linked to an order, holding the transaction id, card and
 * customer references, operation type, status, amounts and error text.
 */
using System;

namespace Velnobex.Models
{
    public class PedidoTransaccion
    {
        public int ID { get; set; }
        public string id_transaccion { get; set; }
        /// <summary>
        /// Nullable, so a transaction can exist without a linked order; conciliada and the amounts
        /// are likewise nullable when unknown.
        /// </summary>
        public int? id_pedido { get; set; }
        public string id_cliente { get; set; }
        public string id_tarjeta { get; set; }
        public string tipoOperacion { get; set; }
        public string estatus { get; set; }
        public bool? conciliada { get; set; }
        public DateTime? fechaCreacion { get; set; }
        public DateTime? fechaOperacion { get; set; }
        public string descripcion { get; set; }
        public string mensajeError { get; set; }
        public decimal? monto { get; set; }
        public decimal? comision { get; set; }
        public decimal? impuesto { get; set; }
        public string moneda { get; set; }
        public string metodo { get; set; }
        public string numeroTarjeta { get; set; }
        public string nombreBanco { get; set; }
    }
}
