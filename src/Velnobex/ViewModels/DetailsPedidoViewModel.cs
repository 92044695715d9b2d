/*
 * Builds a read-only order summary. The constructor hands the orders and the SucursalInfo to
 * SetInfo, which turns cart products, combos and order discounts into display rows. SetInfo also
 * fills the delivery, payment, coupon, shipping, subtotal and total strings. Each public property
 * forwards to a private lowercase property that notifies both names, so bindings on either one
 * refresh. Plain fields such as complCombos and tipoPago notify nothing. Amounts use the current
 * culture's currency format through ToString("C"), and SetInfo appends to the row list instead of
 * clearing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Models;
using Newtonsoft.Json;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using SucursalInfo = Velnobex.ViewModels.ShoppingCarViewModelV1_1.SucursalInfo;

namespace Velnobex.ViewModels
{
    public class DetailsPedidoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Scratch text for one combo's complement names; reset for each combo in SetInfo and left
        /// holding the last combo's text afterwards.
        /// </summary>
        public string complCombos = "";
        private List<DetailsPedido> _detailsPedidos = new List<DetailsPedido>();
        /// <summary>
        /// Private backing property; a change raises DetailsPedidos and detailsPedidos, and the
        /// public setter then raises DetailsPedidos once more.
        /// </summary>
        private List<DetailsPedido> detailsPedidos
        {
            get => _detailsPedidos;

            set
            {
                // List equality is by reference, so only assigning a different list instance
                // notifies.
                if (Equals(detailsPedidos, value))
                    return;

                _detailsPedidos = value;
                OnPropertyChanged(nameof(DetailsPedidos));
                OnPropertyChanged(nameof(detailsPedidos));
            }
        }
        /// <summary>
        /// SetInfo adds rows to this list in place, and List raises no change events. A view sees
        /// the rows only when it reads the property after they are added, which the constructor
        /// ensures by calling SetInfo before returning.
        /// </summary>
        public List<DetailsPedido> DetailsPedidos
        {
            get => detailsPedidos;

            set
            {
                if (Equals(DetailsPedidos, value))
                    return;

                detailsPedidos = value;
                OnPropertyChanged(nameof(DetailsPedidos));
            }
        }
        private string _costoPedido;
        private string costoPedido
        {
            get => _costoPedido;

            set
            {
                // Ordinal comparison treats only an exact character match, or two nulls, as
                // unchanged, so setting the same text again is silent.
                if (string.Equals(_costoPedido, value, StringComparison.Ordinal))
                    return;

                _costoPedido = value;
                OnPropertyChanged(nameof(CostoPedido));
                OnPropertyChanged(nameof(costoPedido));
            }
        }
        public string CostoPedido
        {
            get => costoPedido;

            set
            {
                if (string.Equals(CostoPedido, value, StringComparison.Ordinal))
                    return;

                costoPedido = value;
                OnPropertyChanged(nameof(CostoPedido));
            }
        }
        private string _costoEnvio;
        private string costoEnvio
        {
            get => _costoEnvio;

            set
            {
                if (string.Equals(_costoEnvio, value, StringComparison.Ordinal))
                    return;

                _costoEnvio = value;
                OnPropertyChanged(nameof(CostoEnvio));
                OnPropertyChanged(nameof(costoEnvio));
            }
        }
        public string CostoEnvio
        {
            get => costoEnvio;

            set
            {
                if (string.Equals(CostoEnvio, value, StringComparison.Ordinal))
                    return;

                costoEnvio = value;
                OnPropertyChanged(nameof(CostoEnvio));
            }
        }
        private string _metodoEntrega;
        private string metodoEntrega
        {
            get => _metodoEntrega;

            set
            {
                if (string.Equals(_metodoEntrega, value, StringComparison.Ordinal))
                    return;

                _metodoEntrega = value;
                OnPropertyChanged(nameof(MetodoEntrega));
                OnPropertyChanged(nameof(metodoEntrega));
            }
        }
        public string MetodoEntrega
        {
            get => metodoEntrega;

            set
            {
                if (string.Equals(MetodoEntrega, value, StringComparison.Ordinal))
                    return;

                metodoEntrega = value;
                OnPropertyChanged(nameof(MetodoEntrega));
            }
        }
        /// <summary>
        /// Raw payment code copied from PagoEnEfectivo; as a plain field, bindings are not told
        /// when it changes.
        /// </summary>
        public int tipoPago = 0;
        private string _metodoPago;
        private string metodoPago
        {
            get => _metodoPago;

            set
            {
                if (string.Equals(_metodoPago, value, StringComparison.Ordinal))
                    return;

                _metodoPago = value;
                OnPropertyChanged(nameof(MetodoPago));
                OnPropertyChanged(nameof(metodoPago));
            }
        }
        public string MetodoPago
        {
            get => metodoPago;

            set
            {
                if (string.Equals(MetodoPago, value, StringComparison.Ordinal))
                    return;

                metodoPago = value;
                OnPropertyChanged(nameof(MetodoPago));
            }
        }
        private string _pedido;
        private string pedido
        {
            get => _pedido;

            set
            {
                if (string.Equals(_pedido, value, StringComparison.Ordinal))
                    return;

                _pedido = value;
                OnPropertyChanged(nameof(Pedido));
                OnPropertyChanged(nameof(pedido));
            }
        }
        public string Pedido
        {
            get => pedido;

            set
            {
                if (string.Equals(Pedido, value, StringComparison.Ordinal))
                    return;

                pedido = value;
                OnPropertyChanged(nameof(Pedido));
            }
        }

        private string _cupon;
        private string cupon
        {
            get => _cupon;

            set
            {
                if (string.Equals(_cupon, value, StringComparison.Ordinal))
                    return;

                _cupon = value;
                OnPropertyChanged(nameof(Cupon));
                OnPropertyChanged(nameof(cupon));
            }
        }
        public string Cupon
        {
            get => cupon;

            set { 
                if (string.Equals(Cupon, value, StringComparison.Ordinal))
                    return;

                cupon = value;
                OnPropertyChanged(nameof(Cupon));
            }
        }

        private bool _hasCupon;
        private bool hasCupon
        {
            get => _hasCupon;

            set
            {
                if (_hasCupon == value)
                    return;

                _hasCupon = value;
                OnPropertyChanged(nameof(HasCupon));
                OnPropertyChanged(nameof(hasCupon));
            }
        }
        public bool HasCupon
        {
            get => hasCupon;

            set
            {
                if (HasCupon == value)
                    return;

                hasCupon = value;
                OnPropertyChanged(nameof(HasCupon));
            }
        }
        /// <summary>
        /// Label of the amount the coupon applies to; only ValidateTypeCupon sets it.
        /// </summary>
        private string _campoAfectado;
        private string campoAfectado
        {
            get => _campoAfectado;

            set
            {
                if (string.Equals(_campoAfectado, value, StringComparison.Ordinal))
                    return;

                _campoAfectado = value;
                OnPropertyChanged(nameof(CampoAfectado));
                OnPropertyChanged(nameof(campoAfectado));
            }
        }
        public string CampoAfectado
        {
            get => campoAfectado;

            set
            {
                if (string.Equals(CampoAfectado, value, StringComparison.Ordinal))
                    return;

                campoAfectado = value;
                OnPropertyChanged(nameof(CampoAfectado));
            }
        }

        /// <summary>
        /// The base amount named by CampoAfectado, formatted as currency; only ValidateTypeCupon
        /// sets it.
        /// </summary>
        private string _precioCampo;
        private string precioCampo
        {
            get => _precioCampo;

            set
            {
                if (string.Equals(_precioCampo, value, StringComparison.Ordinal))
                    return;

                _precioCampo = value;
                OnPropertyChanged(nameof(PrecioCampo));
                OnPropertyChanged(nameof(precioCampo));
            }
        }
        public string PrecioCampo
        {
            get => precioCampo;

            set
            {
                if (string.Equals(PrecioCampo, value, StringComparison.Ordinal))
                    return;

                precioCampo = value;
                OnPropertyChanged(nameof(PrecioCampo));
            }
        }
        private string _descuento;
        private string descuento
        {
            get => _descuento;

            set
            {
                if (string.Equals(_descuento, value, StringComparison.Ordinal))
                    return;

                _descuento = value;
                OnPropertyChanged(nameof(Descuento));
                OnPropertyChanged(nameof(descuento));
            }
        }
        public string Descuento
        {
            get => descuento;

            set
            {
                if (string.Equals(Descuento, value, StringComparison.Ordinal))
                    return;

                descuento = value;
                OnPropertyChanged(nameof(Descuento));
            }
        }
        /// <summary>
        /// Unlike the other strings, Total writes its field directly, so only Total is raised.
        /// </summary>
        private string total;
        public string Total
        {
            get => total;

            set
            {
                if (string.Equals(total, value, StringComparison.Ordinal))
                    return;

                total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName would supply the caller's name, but every call in this class passes
        /// nameof explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
               => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Fills everything at once, so the object is complete before any view reads it.
        /// </summary>
        public DetailsPedidoViewModel(List<PedidoNuevo> pedidoNuevos, SucursalInfo sucursal)
        {
            SetInfo(pedidoNuevos, sucursal);
        }

        /// <summary>
        /// Cart rows come from the SucursalInfo rather than from each order, so they are added once
        /// per entry in pedidos. The scalar properties are overwritten on each pass and keep the
        /// last order's values.
        /// </summary>
        public void SetInfo(List<PedidoNuevo> pedidos, SucursalInfo sucursal)
        {
            foreach (var pedido in pedidos)
            {
                foreach (var carritoDetalle in sucursal.CarritoDetalles)
                {
                    // Cart lines that are neither IsProduct nor IsCombo produce no row.
                    if (carritoDetalle.IsProduct)
                    {
                        // Product rows take their complement text directly from the product's
                        // complementosString.
                        DetailsPedidos.Add(new DetailsPedido
                        {
                            Price = carritoDetalle.importe.ToString("C"),
                            Product = carritoDetalle.nombre,
                            Quantity = carritoDetalle.cantidad.ToString(),
                            Complemento = carritoDetalle.producto.complementosString
                        });
                    }
                    else if (carritoDetalle.IsCombo)
                    {
                        // Reset per combo so an earlier combo's names do not carry into this row.
                        complCombos = "";
                        // Only the first product of the combo is read for complements, so
                        // productosCombo must hold at least one element or indexing throws.
                        if (carritoDetalle.comboCarrito.productosCombo[0].complementosCombo != null)
                        {
                            foreach (var complemento in carritoDetalle.comboCarrito.productosCombo[0].complementosCombo)
                            {
                                // The check counts products in the combo, not complements. With
                                // several products each name is appended after a space, so
                                // complements A and B give " A B". With one product each name
                                // replaces the previous one, so only "B" remains.
                                if (carritoDetalle.comboCarrito.productosCombo.Count > 1)
                                {
                                    complCombos = complCombos + " " + complemento.nombreComplemento;
                                }
                                else
                                {
                                    complCombos = complemento.nombreComplemento;
                                }

                            }
                        }
                        DetailsPedidos.Add(new DetailsPedido
                        {
                            Price = carritoDetalle.importe.ToString("C"),
                            Product = carritoDetalle.nombre,
                            Quantity = carritoDetalle.cantidad.ToString(),
                            Complemento = complCombos
                        });
                    }

                }

                // Each order-level discount becomes its own row with an empty complement, which
                // makes its Visible false.
                foreach (var pedidoDescuento in pedido.Descuentos)
                {
                    DetailsPedidos.Add(new DetailsPedido
                    {
                        Price = pedidoDescuento.PrecioDescuento.ToString("C"),
                        Product = pedidoDescuento.nombreDescuento,
                        Quantity = pedidoDescuento.cantidad.ToString(),
                        Complemento = ""
                    });
                }
                MetodoEntrega = pedido.entregaDomicilio ? "A domicilio" : "En sucursal";
                // The same code feeds the display name and tipoPago; for example, 6 shows
                // "Tarjeta" and stores 6.
                MetodoPago = GetPayMethod(sucursal.PagoEnEfectivo);
                tipoPago = sucursal.PagoEnEfectivo;
                Pedido = $"Pedido {pedido.ID}";
                HasCupon = sucursal.hasCupon;
                // Coupon fields are filled only when the sucursal has a coupon; otherwise Cupon,
                // Descuento, CampoAfectado and PrecioCampo keep earlier values, which are null on
                // a new instance.
                if (HasCupon)
                {
                    Cupon = sucursal.cuponHelper.nombreCupon;
                    ValidateTypeCupon(sucursal);
                }
                CostoEnvio = sucursal.costoEnvio.ToString("C");
                // Writes the private property, which still notifies CostoPedido. The subtotal is
                // the sum of every cart line's importe, so lines of 50 and 30 give 80 as currency.
                costoPedido = sucursal.CarritoDetalles.Sum(x => x.importe).ToString("C");
                // A null, empty or "0" tip leaves the total as is: the paid total from PedidoPago
                // without a coupon, or totalConDescuento with one.
                if (String.IsNullOrEmpty(sucursal.tip) || sucursal.tip == "0")
                    Total = !sucursal.hasCupon ? pedido.PedidoPago.totalPagado.ToString("C") : sucursal.totalConDescuento.ToString("C");
                else
                {
                    // A tip that is not an integer, such as "12.50", makes TryParse yield 0 and
                    // leaves the total unchanged. A tip of "20" with totalPagado 100 shows 120.
                    int.TryParse(sucursal.tip, out int tip);
                    Total = !sucursal.hasCupon ? (pedido.PedidoPago.totalPagado + tip).ToString("C") : (sucursal.totalConDescuento + tip).ToString("C");
                }
                
            }
            
        }

        /// <summary>
        /// Maps payment codes to names: 1 and 6 give Tarjeta, 0 Efectivo, 4 Terminal, 10
        /// Transferencia and 2 Mercado Pago. Any other code yields an empty string.
        /// </summary>
        private string GetPayMethod(int tipo_pago)
        {
            string name = "";
            try
            {
                if (tipo_pago == 1 || tipo_pago == 6) name = "Tarjeta";
                else if (tipo_pago == 0) name = "Efectivo";
                else if (tipo_pago == 4) name = "Terminal";
                else if (tipo_pago == 10) name = "Transferencia";
                else if (tipo_pago == 2) name = "Mercado Pago";
            }
            catch (Exception)
            {
                ;
            }
            return name;
        }

        /// <summary>
        /// Always sets the discount text, then picks the reduced amount by tipoCupon: the shipping
        /// cost, the sum of cart importes, or that sum plus shipping. Any other tipoCupon leaves
        /// CampoAfectado and PrecioCampo empty.
        /// </summary>
        private void ValidateTypeCupon(SucursalInfo sucursal)
        {
            string campo = "";
            string precio = "";
            if (sucursal.cuponHelper.tipoCupon == Models.Cupon.TipoCupon.CostoEnvio)
            {
                campo = "Costo de Envío";
                precio = sucursal.costoEnvio.ToString("C");
            }
            else if (sucursal.cuponHelper.tipoCupon == Models.Cupon.TipoCupon.TotalProductos)
            {
                campo = "Total en productos";
                precio = sucursal.CarritoDetalles.Sum(x => x.importe).ToString("C");
            }
            else if (sucursal.cuponHelper.tipoCupon == Models.Cupon.TipoCupon.TotalPagar)
            {
                campo = "Total a pagar";
                // Converts the cart sum to decimal before adding shipping; cart lines of 80 with
                // shipping of 25 give 105.
                precio = ((decimal)sucursal.CarritoDetalles.Sum(x => x.importe) + sucursal.costoEnvio).ToString("C");
            }
            Descuento = sucursal.Descuento.ToString("C");
            CampoAfectado = campo;
            PrecioCampo = precio;
        }

        /// <summary>
        /// One display row; Json.NET writes only Quantity, Product and Price, because the
        /// complement and its visibility flag are ignored.
        /// </summary>
        public class DetailsPedido
        {
            public string Quantity { get; set; }
            public string Product { get; set; }
            public string Price { get; set; }
            [JsonIgnore]
            public string Complemento { get; set; }
            [JsonIgnore]
            public bool Visible {
                // True only when there is complement text, so the view can hide the complement
                // line for discounts and for items without complements.
                get {
                    if (!string.IsNullOrEmpty(Complemento))
                        return true;
                    else
                        return false;
                }
            }
        }
    }
}
