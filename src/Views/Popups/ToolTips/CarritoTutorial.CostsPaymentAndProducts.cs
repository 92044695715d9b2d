/*
 * Handles the cart tutorial popup's delivery costs, payment choice, checkout validation and
 * product quantity and detail actions. VM_ReturnValuesEvent copies VM.Sucursal and
 * VM.VehiculosEntrega into Sucursal and VehiculosList, which SetCostosVehiculo and
 * UpdateCostos(int) read, so that event has to fire before those run. The payment tap handlers
 * rewrite PagoEnEfectivo and the visibility flags on the sucursal, and Validations later reads
 * those values in a fixed order, showing one warning per failure. The quantity handlers change
 * cantidad, save it through ProductoDAO and recompute the totals from Productos, while the
 * openCards and detailPage flags keep a popup from being opened twice.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.ViewModels;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Velnobex.Controller;
using Velnobex.Models;
using Rg.Plugins.Popup.Services;
using Plugin.Geolocator;
using Velnobex.Clases;
using Velnobex.Helpers;
using Velnobex.DAO;
using System.Collections.ObjectModel;
using static Velnobex.Models.VehiculoInfo;
using static Velnobex.Models.EntregaHelper;
using SucursalInfo = Velnobex.ViewModels.ShoppingCarViewModelV1_1.SucursalInfo;

namespace Velnobex.Views.Popups.ToolTips
{
    public partial class CarritoTutorial : PopupPage
    {
        /// <summary>
        /// Sums the Importe of every product in Sucursal, then for each fixed-cost limit whose
        /// inclusive monto_inicial..monto_final range holds that sum, copies the matching rows'
        /// costs onto the delivery vehicles. For example, a total of 250 inside a 200–300 limit
        /// with ID 3 takes the rows with id_reparto_costo_fijo_limites 3. If several limits match,
        /// the last one in the list wins because it overwrites. A vehicle with no matching row
        /// keeps its previous cost.
        /// </summary>
        void SetCostosVehiculo()
        {
            // Starts at 0 and is only replaced by the ID of a limit whose range holds the cart
            // total.
            int? rango = 0;
            foreach (var item in RepartoCostosFijosLimites)
            {
                // Recomputed on each pass of the loop, but the value is the same every time
                // because the products do not change inside the loop.
                var carroTotal = Sucursal.Productos.Sum(x => x.Importe);
                if (carroTotal >= item.monto_inicial)
                {
                    if(carroTotal <= item.monto_final)
                    {
                        rango = item.ID;
                        List<RepartoCostoFijoSucursalVehiculoInfo> repartoVehiculosInfo = Sucursal.repartoCostoFijoSucursalVehiculos.Where(x => x.id_reparto_costo_fijo_limites == rango).ToList();
                        foreach (var vehiculo in Sucursal.VehiculosDeEntrega)
                        {
                            var costo = repartoVehiculosInfo.Find(y => y.id_tipo_vehiculo == vehiculo.idVehiculo);
                            if(costo != null)
                            {
                                // The int cast drops the fractional part, so a cost of 49.90
                                // becomes 49. CostoInterfaz is formatted from that truncated value
                                // using the current culture's currency format.
                                vehiculo.Costo = (int)costo.costo;
                                vehiculo.CostoInterfaz = vehiculo.Costo.ToString("C");
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the vehicle with this id in VehiculosList, which is filled by
        /// VM_ReturnValuesEvent, and runs VehiculosCommand on it again. An id that is not in the
        /// list does nothing.
        /// </summary>
        void UpdateCostos(int id_vehiculo)
        {
            var vehiculo = VehiculosList.Find(x => x.idVehiculo == id_vehiculo);
            if (vehiculo != null)
            {
                VehiculosCommand.Execute(vehiculo);
            }
        }

        /// <summary>
        /// For each cost returned by the server, overwrites costo on every reparto row of the same
        /// vehicle type, across all limits. When that type is the selected vehicle, it also
        /// refreshes the branch's numeric and formatted shipping cost. After each cost entry that
        /// matched at least one row, VehiculosCommand runs again for the custom vehicle, but only
        /// if that vehicle is present and its EnvioIsValid is true. This means the command can run
        /// once per matching entry.
        /// </summary>
        void UpdateCostos(SucursalInfo sucursalSelected, List<EntregaCostoEnvioV2> costosEnvio)
        {
            foreach (var costo in costosEnvio)
            {
                List<RepartoCostoFijoSucursalVehiculoInfo> vehiculos = sucursalSelected.repartoCostoFijoSucursalVehiculos.FindAll(x => x.id_tipo_vehiculo == costo.id_tipo_vehiculo);
                if (vehiculos.Count > 0)
                {
                    foreach (RepartoCostoFijoSucursalVehiculoInfo vehiculo in vehiculos)
                    {
                        vehiculo.costo = costo.costoEnvio;
                        if (sucursalSelected.idVehiculoSelected == vehiculo.id_tipo_vehiculo)
                        {
                            sucursalSelected.costoEnvio = vehiculo.costo.Value;
                            sucursalSelected.CostoEnvio = vehiculo.costo.Value.ToString("C");
                        }
                    }
                    VehiculosDeEntregaInterfaz vehiculoCustom = sucursalSelected.VehiculosDeEntrega.Find(x => x.idVehiculo == (int)VehiculoInfo.VehiculoServer.VehiculoPersonalizado);

                    if (vehiculoCustom != null)
                    {
                        if (vehiculoCustom.EnvioIsValid)
                        {
                            VehiculosCommand.Execute(vehiculoCustom);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Choosing pickup (RecibirEnDomicilio false) passes without needing a vehicle. Otherwise,
        /// whether the value is true or null, the selected vehicle must exist in VehiculosDeEntrega
        /// and its EnvioIsValid must not be false. An idVehiculoSelected of -1 finds no vehicle
        /// unless one has that id, so it returns false.
        /// </summary>
        private bool EnvioIsValid(SucursalInfo sucursal)
        {
            if (sucursal.RecibirEnDomicilio.HasValue)
            {
                if (sucursal.RecibirEnDomicilio == false)
                {
                    return true;
                }
            }
            var vehiculoSelected = sucursal.VehiculosDeEntrega.Find(vehiculo => vehiculo.idVehiculo == sucursal.idVehiculoSelected);
            if (vehiculoSelected != null)
            {
                if (vehiculoSelected.EnvioIsValid == false)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the checks in order and stops at the first one that fails, pushing a warning popup
        /// and returning false. The order affects which message the user sees. With home delivery
        /// chosen and idVehiculoSelected at -1, EnvioIsValid already fails, so the invalid-shipping
        /// message appears instead of the later vehicle message.
        /// </summary>
        private async Task<bool> Validations(SucursalInfo sucursal)
        {
            if (!EnvioIsValid(sucursal))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, el envío no es valido.", Type.Warning), true);
                return false;
            }
            if (!sucursal.SucursalHorario.abierto)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, el negocio se encuentra cerrado en este momento.", Type.Warning), true);
                return false;
            }
            if (!sucursal.disponible)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, el negocio no se encuentra disponible en este momento.", Type.Warning), true);
                return false;
            }
            if (!sucursal.RecibirEnDomicilio.HasValue)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione un método de entrega.", Type.Warning), true);
                return false;
            }
            else if (sucursal.direccionCliente == null && sucursal.RecibirEnDomicilio.Value)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione una dirección de entrega.", Type.Warning), true);
                return false;
            }
            else if (sucursal.idVehiculoSelected == -1 && sucursal.RecibirEnDomicilio.Value)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione un vehículo de entrega.", Type.Warning), true);
                return false;
            }
            else if (sucursal.PagoEnEfectivo == (int)PaymentMethod.Tarjeta && string.IsNullOrWhiteSpace(sucursal.CVV))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa el CVV de tu tarjeta.", Type.Warning), true);
                return false;
            }
            else if (sucursal.PagoEnEfectivo == (int)PaymentMethod.Efectivo &&
                     sucursal.PagaCon.Equals("$0.00"))
            {
                // The suggested total is the products' Importe plus costoEnvio, cast to int
                // without the Descuento. For example, 199.50 plus 35 gives 234.
                var popupEfectivo = new PopUpAddEfectivo(sucursal.NumeroPagaCon, (int)(sucursal.Productos.Sum(x => x.Importe) + sucursal.costoEnvio));
                await PopupNavigation.Instance.PushAsync(popupEfectivo, true);
                // The handler is attached only after PushAsync has returned. When it fires, it
                // closes the popup and stores both the amount text and its number on the branch.
                popupEfectivo.efectivoResult += async (montoSelected, montoSelectedNum) =>
                {
                    await PopupNavigation.Instance.RemovePageAsync(popupEfectivo, true);
                    sucursal.PagaCon = montoSelected;
                    sucursal.NumeroPagaCon = montoSelectedNum;
                };
                return false;
            }
            else if (sucursal.PagoEnEfectivo == (int)PaymentMethod.Ninguno)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione su método de pago.", Type.Warning), true);
                return false;
            }
            else if (sucursal.PagoEnEfectivo == (int)PaymentMethod.Ninguno && VM.CardDB == null)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione su método de pago.", Type.Warning), true);
                return false;
            }
            else if (sucursal.CostoEnvioValido == false)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo calcular el costo de envío.", Type.Warning), true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// If cash is currently selected or there is no saved card, opens the card management page
        /// instead of selecting the card. Otherwise it highlights the card frame, sets
        /// PaymentMethod.CardOnline and shows and enables the CVV entry while hiding the pay-with
        /// field.
        /// </summary>
        private void CardTapped(object obj)
        {
            var sucursal = ((ShoppingCarTutoViewModel)obj).Sucursal;
            if (sucursal != null)
            {
                if (sucursal.PagoEnEfectivo == (int)PaymentMethod.Efectivo || sucursal.CardDB == null)
                {
                    OpenPaymentMethods(null);
                    return;
                }
                // The chosen frame gets #E3E8F0 and the other two are reset to white. The terminal
                // and cash handlers follow the same pattern.
                sucursal.BackGroundFrameCard = Color.FromHex("#E3E8F0");
                sucursal.BackGroundFrameEfectivo = Color.White;
                sucursal.VisibleIconEfectivo = false;
                sucursal.BackGroundFrameTerminal = Color.White;
                sucursal.VisibleIconTerminal = false;
                sucursal.VisibleIconTarjeta = true;
                sucursal.PagoEnEfectivo = (int)PaymentMethod.CardOnline;
                sucursal.EnabledEntryCVV = true;
                sucursal.ShowPayWith = false;
                sucursal.ShowCvv = true;
            }
        }

        /// <summary>
        /// Selects payment by card at the terminal (PaymentMethod.CardOffline) and hides both the
        /// CVV and pay-with fields. It leaves CVV and EnabledEntryCVV unchanged.
        /// </summary>
        private void TerminalTapped(object obj)
        {
            var sucursal = ((ShoppingCarTutoViewModel)obj).Sucursal;
            if (sucursal != null)
            {
                sucursal.BackGroundFrameCard = Color.White;
                sucursal.BackGroundFrameEfectivo = Color.White;
                sucursal.BackGroundFrameTerminal = Color.FromHex("#E3E8F0");
                sucursal.VisibleIconEfectivo = false;
                sucursal.VisibleIconTarjeta = false;
                sucursal.VisibleIconTerminal = true;
                sucursal.ShowCvv = false;
                sucursal.ShowPayWith = false;
                sucursal.PagoEnEfectivo = (int)PaymentMethod.CardOffline;
            }
        }

        /// <summary>
        /// Selects cash, shows the pay-with field, disables the CVV entry and clears CVV.
        /// </summary>
        private void EfectivoTapped(object obj)
        {
            var sucursal = ((ShoppingCarTutoViewModel)obj).Sucursal;
            if (sucursal != null)
            {
                sucursal.BackGroundFrameEfectivo = Color.FromHex("#E3E8F0");
                sucursal.BackGroundFrameCard = Color.White;
                sucursal.BackGroundFrameTerminal = Color.White;
                sucursal.VisibleIconTerminal = false;
                sucursal.VisibleIconEfectivo = true;
                sucursal.VisibleIconTarjeta = false;
                sucursal.PagoEnEfectivo = (int)PaymentMethod.Efectivo;
                sucursal.EnabledEntryCVV = false;
                sucursal.ShowCvv = false;
                sucursal.ShowPayWith = true;
                // Clearing CVV means a value typed earlier is not kept after switching to cash.
                sucursal.CVV = null;
            }
        }

        /// <summary>
        /// openCards stops a second card page from being pushed while the first push is still
        /// running. The flag is reset as soon as PushAsync returns.
        /// </summary>
        private async void OpenPaymentMethods(object obj)
        {
            if (!openCards)
            {
                openCards = true;
                var webView = new Conekta.PaymentMethods();
                // The card list reloads when the page closes, so a card added or chosen there
                // shows up in the cart.
                webView.Disappearing += (object o, EventArgs e) =>
                {
                    RefreshCard();
                };
                await PopupNavigation.Instance.PushAsync(webView, true);
                openCards = false;
            }
        }

        /// <summary>
        /// Reloads the favorite card into VM.Sucursal. CardIsSelected and ShowAddCard are always
        /// set as opposites, based on whether a card was found.
        /// </summary>
        private void RefreshCard()
        {
            VM.Sucursal.CardDB = VM.SetFavoriteCard();
            VM.Sucursal.CardIsSelected = VM.Sucursal.CardDB != null;
            VM.Sucursal.ShowAddCard = VM.Sucursal.CardDB == null;
        }

        /// <summary>
        /// detailPage guards against a double tap and is reset on every exit path. The method
        /// fetches the product's complements from the server and shows a warning if that fails. It
        /// then builds the detail model from the stored cart entry, the tapped item and the
        /// complements stored locally for that entry's _ID.
        /// </summary>
        private async void OpenDetailProduct(object obj)
        {
            if (!detailPage)
            {
                detailPage = true;
                Producto product = obj as Producto;
                SucursalInfo sucursalProducto = VM.Sucursal;
                if (sucursalProducto == null)
                {
                    detailPage = false;
                    return;
                }
                // Matching on both IDServer and _ID picks the exact cart entry rather than any
                // entry for the same server product.
                Producto productSelected = sucursalProducto.Productos.First(x => x.IDServer == product.IDServer && x._ID == product._ID);
                if (productSelected != null)
                {
                    List<ProductoComplementos> complementos = new List<ProductoComplementos>();

                    var complementosResult = await InformacionController.GetComplementosProducto(product.IDServer);
                    if (!complementosResult.IsSuccess())
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Type.Warning), true);
                        detailPage = false;
                        return;
                    }

                    complementos.AddRange(complementosResult.Result);

                    // Text fields, price and stock come from the stored entry, while quantity,
                    // comment and favorite flag come from the tapped item.
                    var productoDetalle = new ProductoDetalle()
                    {
                        Calificacion = productSelected.calificacion,
                        DescripcionProducto = productSelected.descripcion,
                        Precio = productSelected.precio,
                        NameProducto = productSelected.nombre,
                        Foto = productSelected.foto,
                        Stock = productSelected.stock,
                        FotoSucursal = sucursalProducto.FotoSucursal ?? String.Empty,
                        id_producto = product.IDServer,
                        id_sucursal = product.id_sucursal,
                        VenderSinStock = product.venderSinStock,
                        Cantidad = product.cantidad,
                        _ID = product._ID,
                        esFavorito = product.esFavorito,
                        complementosProductos = complementos,
                        Comentario = product.comentario,
                        ListcomplementosProductos = ComplementosDAO.Instance.Collection.Find(x => x._IDProducto == productSelected._ID).ToList()
                    };
                    var pageDetail = new ProductDetailPage(productoDetalle, true);
                    await PopupNavigation.Instance.PushAsync(pageDetail, true);
                    // Copies the favorite flag edited on the detail page back to the cart item
                    // when that page closes.
                    pageDetail.Disappearing += (object sender, EventArgs e) =>
                    {
                        product.esFavorito = productoDetalle.esFavorito;
                    };
                    // Closes the tutorial popup without awaiting it, leaving the detail page on
                    // screen.
                    PopupNavigation.Instance.RemovePageAsync(this);
                }
                detailPage = false;
            }
        }

        /// <summary>
        /// Copies the edited comment onto the cart entry with the same IDServer, then reloads its
        /// complements through VM.GetComplementosProductos. Any exception is caught and discarded,
        /// so the update simply stops.
        /// </summary>
        private void UpdateProductEvent(Producto producto)
        {
            try
            {
                var sucursalSelected = VM.Sucursal;
                if (sucursalSelected == null)
                {
                    return;
                }
                var productoSelected = sucursalSelected.Productos.First(p => p.IDServer == producto.IDServer);
                if (productoSelected == null)
                {
                    return;
                }
                productoSelected.comentario = producto.comentario;
                productoSelected = VM.GetComplementosProductos(productoSelected);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds one unit when the quantity differs from stock or the product can be sold without
        /// stock. For example, stock 5 and cantidad 5 stays at 5 unless venderSinStock is set.
        /// Errors are reported through CoreController.SendLogError.
        /// </summary>
        private async void SumarCantidadProduto(object obj)
        {
            Producto producto = obj as Producto;
            if (producto == null)
            {
                return;
            }
            try
            {
                var sucursalSelected = VM.Sucursal;
                if (sucursalSelected != null)
                {
                    var productoServer = GetTypeElement(producto, sucursalSelected);
                    if (productoServer != null)
                    {
                        if (productoServer.cantidad != productoServer.stock || productoServer.venderSinStock)
                        {
                            productoServer.cantidad++;
                            // Importe is kept equal to cantidad times precio, so 3 × 40 gives 120,
                            // and every total below is summed from it.
                            productoServer.Importe = productoServer.cantidad * productoServer.precio;
                            // Saving the change keeps the stored cart in step with the on-screen
                            // quantity.
                            ProductoDAO.Instance.Collection.Update(productoServer);
                            sucursalSelected.TotalProductos = sucursalSelected.Productos.Sum(x => x.Importe).ToString("C");
                            sucursalSelected.SubTotal = sucursalSelected.Productos.Sum(x => x.Importe).ToString("C");
                            // Total is the products' Importe plus costoEnvio minus Descuento. For
                            // example, 120 + 35 − 10 = 145.
                            sucursalSelected.Total = ((sucursalSelected.Productos.Sum(x => x.Importe) + sucursalSelected.costoEnvio) - sucursalSelected.Descuento).ToString("C");
                            // The favorite card and payment text are reloaded after every quantity
                            // change.
                            sucursalSelected.CardDB = VM.SetFavoriteCard();
                            sucursalSelected.TextMetodoPago = VM.SetText();
                            sucursalSelected.CardIsSelected = VM.CardDB != null;
                            sucursalSelected.ShowAddCard = VM.CardDB == null;
                            sucursalSelected.NumeroProductos = sucursalSelected.Productos.Sum(x => x.cantidad).ToString();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", "SumarCantidadProducto"));
            }
        }

        /// <summary>
        /// Finds the stored entry that matches the tapped one. Combos are matched by _ID and
        /// IsCombo, and discounted items by _ID and IsDescuento. All other products are matched by
        /// _ID and comentario, so entries with the same _ID but different comments stay separate.
        /// </summary>
        private Producto GetTypeElement(Producto producto, SucursalInfo sucursal)
        {
            Producto productoServer = null;
            if (producto.IsCombo)
            {
                productoServer = sucursal.Productos.First(x => x._ID == producto._ID && x.IsCombo == producto.IsCombo);
            }
            else if (producto.IsDescuento)
            {
                productoServer = sucursal.Productos.First(x => x._ID == producto._ID && x.IsDescuento == producto.IsDescuento);
            }
            else { productoServer = sucursal.Productos.First(x => x._ID == producto._ID && x.comentario == producto.comentario); }
            return productoServer;
        }

        /// <summary>
        /// Removes one unit only while the quantity is above 1, so the quantity never goes below 1
        /// here. Importe and the totals are then recomputed and saved the same way as when adding a
        /// unit.
        /// </summary>
        private async void RestarCantidadProducto(object obj)
        {
            Producto producto = obj as Producto;
            if (producto == null)
            {
                return;
            }
            try
            {
                var sucursalSelected = VM.Sucursal;
                if (sucursalSelected != null)
                {

                    var productoServer = GetTypeElement(producto, sucursalSelected);
                    if (productoServer != null)
                    {
                        if (productoServer.cantidad > 1)
                        {
                            productoServer.cantidad--;
                            productoServer.Importe = productoServer.cantidad * productoServer.precio;
                            ProductoDAO.Instance.Collection.Update(productoServer);
                            sucursalSelected.TotalProductos = sucursalSelected.Productos.Sum(x => x.Importe).ToString("C");
                            sucursalSelected.SubTotal = sucursalSelected.Productos.Sum(x => x.Importe).ToString("C");
                            sucursalSelected.Total = ((sucursalSelected.Productos.Sum(x => x.Importe) + sucursalSelected.costoEnvio) - sucursalSelected.Descuento).ToString("C");
                            sucursalSelected.CardDB = VM.SetFavoriteCard();
                            sucursalSelected.TextMetodoPago = VM.SetText();
                            sucursalSelected.CardIsSelected = VM.CardDB != null;
                            sucursalSelected.ShowAddCard = VM.CardDB == null;
                            sucursalSelected.NumeroProductos = sucursalSelected.Productos.Sum(x => x.cantidad).ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", "RestarCantidadProducto"));
            }
        }

        /// <summary>
        /// Copies the view model's branch and vehicle list into the fields the cost methods read.
        /// On the first call with the cart tutorial flag on, it shows the tooltips after a
        /// one-second delay.
        /// </summary>
        private async void VM_ReturnValuesEvent()
        {
            Sucursal = VM.Sucursal;
            VehiculosList = VM.VehiculosEntrega;

            if (App.ShowTutorialCarrito && show)
            {
                // show is cleared before the delay, so events that arrive during the wait do not
                // show the tooltips a second time.
                show = false;
                await Task.Delay(1000);
                ShowTooltips();
            }
        }

        /// <summary>
        /// Tapping closes this popup without awaiting the removal.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        private void btnTryConnection_Clicked(object sender, EventArgs e)
        {
        }
    }
}
