/*
 * Models a new order submission: the header with delivery and location data, its product, combo
 * and discount lines, coupon ids and payment details. ImporteTotal is recomputed on every read
 * from the three line lists, so it always follows the current lines. Products add their stored
 * final cost, while combos and discounts add unit price times quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnobex.Models
{
    public class PedidoNuevo
    {
        public int ID { get; set; }
        public int id_cliente { get; set; }
        public int id_socio { get; set; }
        public int id_ { get; set; }
        public Guid id_sucursal { get; set; }
        public bool entregaDomicilio { get; set; }
        public string direccion { get; set; }
        public string referencia { get; set; }
        public decimal clienteLatitud { get; set; }
        public decimal clienteLongitud { get; set; }
        public decimal kmNegocioCliente { get; set; }
        public decimal etaReparto { get; set; }
        public int? id_tipo_vehiculo { get; set; }
        /// <summary>
        /// Read-only and fixed at 1 for every new order, since there is no setter.
        /// </summary>
        public int id_estatus { get; } = 1;
        /// <summary>
        /// The lists start empty, so the ImporteTotal sums need no null checks unless a caller
        /// assigns null.
        /// </summary>
        public List<PedidoNuevoProducto> Productos { get; set; } = new List<PedidoNuevoProducto>();
        public List<PedidoNuevoCombo> Combos { get; set; } = new List<PedidoNuevoCombo>();
        public List<PedidoNuevoDescuento> Descuentos { get; set; } = new List<PedidoNuevoDescuento>();
        public List<int> Cupones { get; set; } = new List<int>();

        public decimal ImporteTotal
        {
            // Example: one product with costo_final 120, one combo priced 80 with cantidad 2 and
            // no discounts gives 120 + 160 = 280.
            get => Productos.Sum(p => p.Importe) + Combos.Sum(x => x.precioCombo * x.cantidad) + Descuentos.Sum(x => x.PrecioDescuento*x.cantidad);
            // Assignments are discarded, so the value always comes from the lists.
            set { }
        }

        public PedidoNuevoPago PedidoPago { get; set; }
    }

    public class PedidoNuevoProducto
    {
        public int id_pedido { get; set; }
        public int id_producto { get; set; }
        public int id_socio { get; set; }
        public string nombreProducto { get; set; }
        public decimal precio { get; set; }
        public int cantidad { get; set; }
        public decimal precioRegular { get; set; }
        public int? id_descuento { get; set; }
        public int? id_combo { get; set; }
        public double costo_final { get; set; }
        /// <summary>
        /// Converts the double final cost to decimal, and ImporteTotal sums this value rather than
        /// precio times cantidad.
        /// </summary>
        public decimal Importe => (decimal)costo_final;
        public string comentario { get; set; }
        public List<long?> Complementos { get; set; }
        public decimal costo_complementos { get; set; }
        /// <summary>
        /// Unit price including complements, e.g. precio 50 plus costo_complementos 12 gives 62;
        /// cantidad is not applied.
        /// </summary>
        public decimal precioUnitarioFinal => precio + costo_complementos;
    }

    public class PedidoNuevoCombo
    {
        public int id_pedido { get; set; }
        public int id_combo { get; set; }
        public string nombreCombo { get; set; }
        public decimal precioRegular { get; set; }
        public decimal precioCombo { get; set; }
        public int cantidad { get; set; }
    }

    public class PedidoNuevoDescuento
    {
        public int id_pedido { get; set; }
        public int id_descuento { get; set; }
        public string nombreDescuento { get; set; }
        public int descuento { get; set; }
        public int cantidad { get; set; }
        /// <summary>
        /// Only code in the same assembly can set this price, which ImporteTotal multiplies by
        /// cantidad.
        /// </summary>
        public decimal PrecioDescuento { get; internal set; }
    }

    public class PedidoNuevoPago
    {
        public int id_pedido { get; set; }
        public int tipoPago { get; set; }
        public decimal importe { get; set; }
        public decimal cambioEntregado { get; set; }
        public decimal propina { get; set; }
        public decimal costoEnvio { get; set; }
        public decimal totalPagado { get; set; }
        public string pagaCon { get; set; }
        public string ClientId { get; set; }
        public string CardId { get; set; }
        public string DeviceSessionId { get; set; }
        public string Cvv { get; set; }
        public string Currency { get; set; }
    }
}
