/*
 * Holds the bindable summary of one order for a detail screen: delivery and payment text,
 * shipping, tip, coupon, subtotal and total. SetInfo is the entry point. It copies values from a
 * PedidoResumenCliente and a PedidoInfo into the properties and flattens the order's products,
 * combos and discounts into one Producto list, which it returns without storing in Productos.
 * Every setter raises PropertyChanged only when the value differs, and money fields hold strings
 * in the current culture's currency format. Two private helpers translate coupon type ids and
 * payment type codes into display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class DetailPedidoVM : INotifyPropertyChanged
    {
        private List<Producto> productos = new List<Producto>();

        private PedidoPago pedidoPago;

        public PedidoPago PedidoPago
        {
            get => pedidoPago;
            set
            {
                // The return belongs to the if; the assignment after it on the same line runs only
                // when the value differs.
                if (Equals(pedidoPago, value))
                    return; pedidoPago = value;
                OnPropertyChanged();
            }
        }

        public List<Producto> Productos
        {
            get => productos;
            set
            {
                if (Equals(Productos, value))
                    return;

                productos = value;
                OnPropertyChanged();
            }
        }

        private string costoPedido;

        public string CostoPedido
        {
            get => costoPedido;
            set
            {
                if (string.Equals(costoPedido, value)) return;
                costoPedido = value;
                OnPropertyChanged();
            }
        }

        private string costoEnvio;

        public string CostoEnvio
        {
            get => costoEnvio;
            set
            {
                if (string.Equals(costoEnvio, value)) return;
                costoEnvio = value;
                OnPropertyChanged();
            }
        }

        private string metodoEntrega;

        public string MetodoEntrega
        {
            get => metodoEntrega;
            set
            {
                if (string.Equals(metodoEntrega, value)) return;
                metodoEntrega = value;
                OnPropertyChanged();
            }
        }

        private string metodoPago;

        public string MetodoPago
        {
            get => metodoPago;
            set
            {
                if (string.Equals(metodoPago, value)) return;
                metodoPago = value;
                OnPropertyChanged();
            }
        }

        private string pedido;

        public string Pedido
        {
            get => pedido;
            set
            {
                if (string.Equals(pedido, value)) return;
                pedido = value;
                OnPropertyChanged();
            }
        }

        private string direccion;

        public string Direccion
        {
            get => direccion;
            set
            {
                if (string.Equals(direccion, value)) return;
                direccion = value;
                OnPropertyChanged();
            }
        }

        private CuponesAplicados cuponAplicado;

        public CuponesAplicados CuponAplicado
        {
            get => cuponAplicado;
            set
            {
                // Casting to object forces reference comparison, so a different coupon instance
                // that looks equal still replaces the current one and notifies.
                if ((object)cuponAplicado == (object)value)
                    return;
                cuponAplicado = value;
                OnPropertyChanged();
            }
        }

        private bool hasCupon;

        public bool HasCupon
        {
            get => hasCupon;
            set
            {
                if (hasCupon == value)
                    return;
                hasCupon = value;
                OnPropertyChanged();
            }
        }

        private string total;

        public string Total
        {
            get => total;
            set
            {
                if (string.Equals(total, value)) return;
                total = value;

                OnPropertyChanged();
            }
        }

        private string propina;

        public string Propina
        {
            get => propina;
            set
            {
                if (string.Equals(propina, value)) return;
                propina = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true; SetInfo recalculates it from the tip amount.
        /// </summary>
        private bool propinaBool = true;

        public bool PropinaBool
        {
            get => propinaBool;
            set
            {
                if (propinaBool == value)
                    return;
                propinaBool = value;
                OnPropertyChanged();
            }
        }

        private string campoAfectado;

        public string CampoAfectado
        {
            get => campoAfectado;
            set
            {
                if (string.Equals(campoAfectado, value)) return;
                campoAfectado = value;
                OnPropertyChanged();
            }
        }

        private bool _isExpand;

        public bool isExpand
        {
            get => _isExpand;
            set
            {
                if (_isExpand == value)
                    return;
                _isExpand = value;
                OnPropertyChanged();
            }
        }


        // Llena el resumen del pedido y devuelve sus productos, combos y descuentos para la lista
        public List<Producto> SetInfo(PedidoResumenCliente pedidoResumen, PedidoInfo pedidoInfo)
        {
            // pedidoResumen and pedidoInfo must not be null, but PedidoPago may be. The lines
            // below use null-conditional access, so a missing payment yields cash, zero shipping
            // and zero tip instead of throwing.
            PedidoPago = pedidoInfo.PedidoPago;
            Pedido = $"Pedido {pedidoResumen.ID}";
            Direccion = pedidoInfo.direccion;
            MetodoEntrega = pedidoInfo.entregaDomicilio ? "A domicilio" : "En sucursal";
            // Only a payment explicitly flagged as card shows the card text; a false flag, a null
            // flag or a missing payment all fall back to "Efectivo".
            MetodoPago = pedidoInfo.PedidoPago?.IsCardPayment == true ? pedidoInfo.PedidoPago.Card : "Efectivo";
            CostoEnvio = (pedidoInfo.PedidoPago?.costoEnvio ?? 0).ToString("C");
            Propina = (pedidoInfo.PedidoPago?.propina ?? 0).ToString("C");
            // Tip visibility follows the amount: a tip of 0, or no payment record, hides it.
            PropinaBool = (pedidoInfo.PedidoPago?.propina ?? 0) > 0;
            // Only the first applied coupon is shown; a null or empty coupon list leaves
            // CuponAplicado null and HasCupon false.
            CuponAplicado = pedidoInfo.cupones?.FirstOrDefault();
            HasCupon = CuponAplicado != null;

            var productos = new List<Producto>();
            // Rows are appended in a fixed order: products, then combos, then discounts, and a
            // null collection is skipped. A product's cost includes its complements, e.g. precio
            // 50 plus costo_complementos 10 gives costo 60. A detail entry is attached only when
            // the complements text is non-empty.
            pedidoInfo.Productos?.ForEach(p => productos.Add(new Producto
            {
                nombre = p.nombreProducto,
                descripcion = p.descripcion,
                foto = p.foto,
                cantidad = p.cantidad,
                costo = p.precio + p.costo_complementos,
                HasComplementos = !string.IsNullOrEmpty(p.ComplementosString),
                DetalleComplementos = string.IsNullOrEmpty(p.ComplementosString) ? null : new List<ComplementoDetalle>
                {
                    new ComplementoDetalle { Titulo = "Complementos", ComplementosString = p.ComplementosString, costo = p.costo_complementos }
                }
            }));
            pedidoInfo.Combos?.ForEach(c => productos.Add(new Producto
            {
                nombre = c.nombreCombo,
                descripcion = c.descripcion,
                foto = c.foto,
                cantidad = c.cantidad,
                costo = c.precioCombo
            }));
            // Discount rows set no costo, so they carry whatever default Producto gives into the
            // subtotal below.
            pedidoInfo.Descuentos?.ForEach(d => productos.Add(new Producto
            {
                nombre = d.nombreDescuento,
                descripcion = d.descripcion,
                foto = d.foto,
                cantidad = d.cantidad
            }));
            // The subtotal is cost times quantity over every row: a 60×2 product and an 80×1 combo
            // give 200, shown in the current culture's currency format.
            CostoPedido = productos.Sum(p => p.costo * p.cantidad).ToString("C");
            // Total is not recomputed from the parts. It uses the recorded paid amount, or the
            // summary's total when no payment record supplies one.
            Total = (pedidoInfo.PedidoPago?.totalPagado ?? pedidoResumen.total).ToString("C");
            return productos;
        }

        public DetailPedidoVM()
        {

        }




        /// <summary>
        /// Maps the coupon's applicable-type id to the label of the cost it affects: 1 is products,
        /// 2 is shipping and 3 is the whole order. Any other id writes an empty label. cupon must
        /// not be null.
        /// </summary>
        void ValidateTypeCupon(CuponesAplicados cupon)
        {
            string cupon_name = "";
            if (cupon.id_tipo_cupon_aplicable == 2)
            {
                cupon_name = "Costo de envío";

            }
            else if (cupon.id_tipo_cupon_aplicable == 1)
            {
                cupon_name = "Costo total productos";
            }
            else if (cupon.id_tipo_cupon_aplicable == 3)
            {
                cupon_name = "Costo total del pedido";

            }
            CampoAfectado = cupon_name;
        }
        /// <summary>
        /// Translates a payment type code into display text. Code 6 also depends on id_estatus,
        /// where -1 marks a card payment still in process. Codes not listed, such as 3 or 5, return
        /// an empty string.
        /// </summary>
        string GetPayMethod(int tipo_pago, int id_estatus)
        {
            string rest = "";
            try
            {
                switch (tipo_pago)
                {
                    case 0:
                        rest = "Efectivo";
                        break;
                    case 1:
                        rest = "Tarjeta";
                        break;
                    case 2:
                        rest = "Mercado pago";
                        break;
                    case 4:
                        rest = "Terminal";
                        break;
                    case 6:
                        if (id_estatus == -1)
                        {
                            rest = "Tarjeta (pago en proceso)";
                        }
                        else
                        {
                            rest = "Tarjeta";
                        }

                        break;
                    case 10:
                        rest = "Transferencia";
                        break;
                    default:
                        rest = "";
                        break;

                }
            }
            catch (Exception e) { }
            return rest;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters call it with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this,
                                    new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only stores the coupon; the setter's reference check decides whether PropertyChanged
        /// fires.
        /// </summary>
        private void ModifyCosto1ForDesc(CuponesAplicados cupon)
        {
            CuponAplicado = cupon;

        }
    }
}
