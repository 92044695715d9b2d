/*
 * Holds an order's shipping data, product, combo and discount lines, and payment. PedidoPago
 * derives its transaction and card text from the transaction list. Transaccion is the first entry
 * or null. IsCardPayment needs that entry to have a non-blank card number. Card shows the bank
 * name and the last eight characters of that number, or a fixed fallback text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnobex.Models
{
    public class PedidoInfo
    {
        public int ID { get; set; }
        public int id_socio { get; set; }
        public Guid id_sucursal { get; set; }
        public string direccion { get; set; }
        public bool entregaDomicilio { get; set; }
        public PedidoPago PedidoPago { get; set; }
        public List<PedidoCombo> Combos { get; set; }
        public List<PedidoDescuento> Descuentos { get; set; }
        /// <summary>
        /// Only Productos starts as an empty list. Combos, Descuentos and cupones stay null unless
        /// they are assigned.
        /// </summary>
        public List<PedidoProducto> Productos { get; set; } = new List<PedidoProducto>();
        public List<CuponesAplicados> cupones { get; set; }
        public Carrito.Carrito carrito { get; set; }
    }

    public class PedidoProducto
    {
        public int ID { get; set; }
        public int id_pedido { get; set; }
        public int id_socio { get; set; }
        public int id_producto { get; set; }
        public string nombreProducto { get; set; }
        public string descripcion { get; set; }
        public string foto { get; set; }
        /// <summary>
        /// True for any non-null foto, even an empty string or one that is only whitespace.
        /// </summary>
        public bool imgExist
        {
            get
            {
                if (foto == null)
                    return false;
                return true;
            }
        }
        public decimal precio { get; set; }
        public int cantidad { get; set; }
        public decimal precioRegular { get; set; }
        public int? id_descuento { get; set; }
        public int? id_combo { get; set; }
        public int stock { get; set; }
        public bool venderSinStock { get; set; }
        public string ComplementosString { get; set; }
        public decimal costo_complementos { get; set; }
        public decimal costo_final { get; set; }
        public List<ComplementosPedProd> Complementos { get; set; }
    }

    public class PedidoCombo
    {
        public int id_pedido { get; set; }
        public int id_combo { get; set; }
        public string nombreCombo { get; set; }
        public string descripcion { get; set; }
        public decimal precioRegular { get; set; }
        public decimal precioCombo { get; set; }
        public string foto { get; set; }
        public int cantidad { get; set; }
        public bool activo { get; set; }
        public int stock { get; set; }
    }

    public class PedidoDescuento
    {
        public int id_pedido { get; set; }
        public int id_descuento { get; set; }
        public string nombreDescuento { get; set; }
        public int descuento { get; set; }
        public int cantidad { get; set; }
        public string descripcion { get; set; }
        public int stock { get; set; }
        public bool activo { get; set; }
        public string foto { get; set; }
    }
    public class PedidoPago
    {
        public int id_pedido { get; set; }
        public int tipoPago { get; set; }
        public decimal importe { get; set; }
        public decimal cambioEntregado { get; set; }
        public decimal propina { get; set; }
        public decimal costoEnvio { get; set; }
        public decimal totalPagado { get; set; }
        public DateTime fechaPago { get; set; }
        public string quienRecibe { get; set; }
        /// <summary>
        /// Starts as an empty list, so Transaccion is null and IsCardPayment is false until an
        /// entry is added.
        /// </summary>
        public List<PedidoTransaccion> PedidoTransacciones { get; set; } = new List<PedidoTransaccion>();
        /// <summary>
        /// The ?. operator also covers the list being set to null: the result is null instead of an
        /// exception.
        /// </summary>
        public PedidoTransaccion Transaccion => PedidoTransacciones?.FirstOrDefault();
        /// <summary>
        /// Checks Transaccion first, so the number is read only when a transaction exists. A blank
        /// or whitespace number counts as no card.
        /// </summary>
        public bool IsCardPayment => Transaccion != null && !string.IsNullOrWhiteSpace(Transaccion.numeroTarjeta);
        /// <summary>
        /// For card payments, the number must have at least eight characters, or Substring throws.
        /// With a 16-character number, Substring(8) gives characters 9 to 16. Otherwise the fixed
        /// fallback text is returned.
        /// </summary>
        public string Card => IsCardPayment ? Transaccion.nombreBanco + " " + Transaccion.numeroTarjeta.Substring(Transaccion.numeroTarjeta.Length - 8) : "Sin información de tarjeta";
    }
}
