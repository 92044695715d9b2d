/*
 * Handles the shopping-cart popup's item actions: raising a product or combo quantity, deleting a
 * line, opening the product detail editor and the payment-method picker, and recomputing each
 * branch's displayed totals. Quantity and delete actions find the matching line inside
 * VM.Sucursals, persist the change through CarritoHelper, and on success call UpdateCostosPedido
 * to refresh that branch's strings and the footer labels. The detailPage and openCards flags stop
 * a second tap from pushing a duplicate popup while a push is being awaited. OnAppearing loads fee
 * ranges and service zones in the background, and SetCostosVehiculo reads those fee ranges to
 * price delivery vehicles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.Helpers;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.Views.Popups.Conekta;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class ShoppingCarV2 : PopUpRender
    {
        /// <summary>
        /// Raises one cart line's quantity by one. The line is looked up again by cart id and line
        /// ID inside VM.Sucursals, so the edits land on the instance held by the view model rather
        /// than only on the object passed in.
        /// </summary>
        private async void SumarCantidadProduto(object obj)
        {
            CarritoDetalle detalle = obj as CarritoDetalle;
            if (detalle == null) return;
            try
            {
                
                var sucursalCarrito = VM.Sucursals.FirstOrDefault(x => x.id_carrito == detalle.id_carrito);
                if (sucursalCarrito != null)
                {

                    var res = sucursalCarrito.CarritoDetalles.FirstOrDefault(det => det.ID == detalle.ID);
                    if (res != null)
                    {
                        // Both values are filled by the UpdateCantidad call below.
                        bool result; CarritoHelper.STATUS_CODE STATUS_CODE;

                        if (res.IsProduct)
                        {
                            // A product at or above its stock is blocked only when venderSinStock
                            // is false. With venderSinStock true, the quantity may go past stock.
                            // Example: cantidad 5, stock 5, venderSinStock false shows the alert
                            // and nothing changes.
                            if (res.producto.cantidad >= res.producto.stock)
                            {
                                if (!res.producto.venderSinStock)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto", Type.Warning, false));
                                    return;
                                }                                
                            }

                            res.producto.cantidad = res.producto.cantidad + 1;
                            // The cost is recomputed from scratch as quantity times (unit price
                            // plus complements cost). Example: the new cantidad is 3, precio is 40
                            // and costo_complementos is 10, so costo_final and importe become 150.
                            // The complements cost is read from the passed detalle, not from res.
                            res.producto.costo_final = res.producto.cantidad * (res.producto.precio + detalle.producto.costo_complementos);
                            res.importe = (double)res.producto.costo_final;
                            // res.cantidad mirrors the product quantity because it is the value
                            // sent to the server and summed by UpdateCostosPedido.
                            res.cantidad = res.producto.cantidad;
                            allproductosModify.Add(detalle);
                        }
                        else
                        {
                            // Combos are blocked only when the quantity equals the stock exactly.
                            if (res.comboCarrito.cantidad == res.comboCarrito.stock)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("La cantidad deseada es mayor a la cantidad disponible por el negocio para este combo", Type.Warning, false));
                                return;
                            }
                            res.comboCarrito.cantidad = res.comboCarrito.cantidad + 1;
                            // Example: 2 combos at precioCombo 99 become cantidad 3 and importe
                            // 297.
                            res.importe = (double)(res.comboCarrito.cantidad * res.comboCarrito.precioCombo);
                            res.cantidad = res.comboCarrito.cantidad;
                        }

                        (result, STATUS_CODE) = await CarritoHelper.UpdateCantidad(detalle.ID.Value, res.cantidad, res.IsProduct);

                        // The in-memory quantity was already raised before the server call. On
                        // failure it stays raised, only a console message is written, and the
                        // totals are not refreshed.
                        if (result)
                        {
                            UpdateCostosPedido(sucursalCarrito);
                        }
                        else
                        {
                            if (!result && STATUS_CODE == CarritoHelper.STATUS_CODE.UNKNOWN)
                            {
                                Console.WriteLine("Ocurrio un error con la petición");
                            }
                            else if (!result && STATUS_CODE == CarritoHelper.STATUS_CODE.ERROR)
                            {
                                Console.WriteLine("Ocurrio un error al ejecutar la petición");
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // async void has no caller to receive an exception, so errors are sent to the
                // remote error log instead.
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, nameof(ShoppingCarV2) + ".xaml.cs", "SumarCantidadProducto"));
            }
        }

        /// <summary>
        /// Deletes a line on the server first and removes it locally only after success. If the
        /// branch is left with no lines, its whole cart is deleted, its stored coupons are removed,
        /// and the branch is dropped from VM.Sucursals. When no branch remains, the popup closes
        /// itself.
        /// </summary>
        private async void DeleteProduct(object obj)
        {
            try
            {
                var typeCarousel = carouselMain.ItemTemplate;
                CarritoDetalle detalle = obj as CarritoDetalle;
                if (detalle == null) return;

                var (result, STATUS_CODE) = await CarritoHelper.DeleteDetalleCarrito(detalle.ID.Value);

                if (result)
                {
                    var sucursalCarrito = VM.Sucursals.FirstOrDefault(sucu => sucu.id_carrito == detalle.id_carrito);
                    if (sucursalCarrito == null)
                        return;
                    var IDRemove = sucursalCarrito.CarritoDetalles.FirstOrDefault(det => det.ID == detalle.ID);
                    if (IDRemove == null) return;
                    sucursalCarrito.CarritoDetalles.Remove(IDRemove);
                    allproductosModify.Add(detalle);

                    // An empty branch cart is deleted on the server as well, not just left with
                    // zero lines.
                    if (sucursalCarrito.CarritoDetalles.Count == 0)
                    {
                        (result, STATUS_CODE) = await CarritoHelper.DeleteCarrito(sucursalCarrito.id_carrito);
                        if (result)
                        {
                            // The parent cart supplies id_sucursal, which keys the coupon records
                            // that must go along with the cart.
                            var carritoPadre = VM.Carritos.Find(car => car.ID == detalle.id_carrito.Value);
                            if (carritoPadre != null)
                            {
                                // Coupons saved for this branch are removed from the local store,
                                // because the branch no longer has a cart to apply them to.
                                DAO.CuponCarritoDAO.Instance.Collection.Delete(x => x.id_sucursal == carritoPadre.id_sucursal);
                                VM.Sucursals.Remove(sucursalCarrito);
                            }
                        }
                        else if (!result && STATUS_CODE == CarritoHelper.STATUS_CODE.UNKNOWN)
                        {
                            Console.WriteLine("Ocurrio un error con la petición");
                            return;
                        }
                        else if (!result && STATUS_CODE == CarritoHelper.STATUS_CODE.ERROR)
                        {
                            Console.WriteLine("Ocurrio un error al ejecutar la petición");
                            return;
                        }
                    }

                    // This also runs after the branch was just emptied and removed. Its sums are
                    // then zero, so the footer shows 0 items and the shipping cost alone.
                    UpdateCostosPedido(sucursalCarrito);

                }
                else
                {
                    if (!result && STATUS_CODE == CarritoHelper.STATUS_CODE.UNKNOWN)
                    {
                        Console.WriteLine("Ocurrio un error con la petición");
                        return;
                    }
                    else if (!result && STATUS_CODE == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("Ocurrio un error al ejecutar la petición");
                        return;
                    }
                }


                // With no branch left there is nothing to show, so the popup removes itself and
                // resets ExcecuteEvent before returning.
                if (VM.Sucursals.Count == 0)
                {
                    bool exists = PopupNavigation.Instance.PopupStack.First(page => page.GetType() == typeof(ShoppingCarV2)) != null;
                    if (!exists) return;
                    PopupNavigation.Instance.RemovePageAsync(this);
                    ExcecuteEvent = false;
                    return;
                }


            }
            catch (Exception) { }
            // Early returns above, other than the empty-cart close, leave ExcecuteEvent unchanged.
            // A swallowed exception still reaches this reset.
            ExcecuteEvent = false;
        }
        /// <summary>
        /// Rebuilds a branch's display strings from its line amounts and copies them to the footer
        /// labels, so the footer reflects whichever branch was updated last. Example: importes 150
        /// and 297, quantities 4 and 3, and costoEnvio 30 give SubTotal 447 and Total 477 in the
        /// current culture's currency format, and NumeroProductos "7". Exceptions are swallowed,
        /// which leaves the previous text in place.
        /// </summary>
        private void UpdateCostosPedido(ViewModels.ShoppingCarViewModelV1_1.SucursalInfo sucursal)
        {
            try
            {
                var total = sucursal.CarritoDetalles.Sum(x => x.importe);
                var cantidad = sucursal.CarritoDetalles?.Sum(det => det.cantidad);
                sucursal.TotalProductos = sucursal.CarritoDetalles.Sum(d => d.importe).ToString("C");
                sucursal.SubTotal = total.ToString("C");
                sucursal.Total = (total + (double)sucursal.costoEnvio).ToString("C");
                sucursal.NumeroProductos = cantidad.ToString();
                lblCantidad.Text = cantidad.ToString();
                lblTotal.Text = (total + (double)(double)sucursal.costoEnvio).ToString("C");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the product editor for a cart line. detailPage blocks re-entry and is reset on
        /// every exit path. A copy with its own product object and complement list is built so the
        /// editor works on a separate object from the bound line; the complement items themselves
        /// are shared references.
        /// </summary>
        private async void OpenDetailProduct(object obj)
        {

            if (!detailPage)
            {
                detailPage = true;
                CarritoDetalle detalle = obj as CarritoDetalle;

                var _detalle = new CarritoDetalle()
                {
                    cantidad = detalle.cantidad,
                    comentario = detalle.comentario,
                    descripcion = detalle.descripcion,
                    eliminar = detalle.eliminar,
                    foto = detalle.foto,
                    ID = detalle.ID,
                    id_carrito = detalle.id_carrito,
                    id_producto = detalle.id_producto,
                    importe = detalle.importe,
                    nombre = detalle.nombre,
                    nuevo = detalle.nuevo,
                    producto = new ProductoCarrito()
                    {
                        descripcion = detalle.producto.descripcion,
                        calificacion = detalle.producto.calificacion,
                        cantidad = detalle.producto.cantidad,
                        comentario = detalle.producto.comentario,
                        complementos = new List<Complemento>(),
                        complementosString = detalle.producto.complementosString,
                        costo_complementos = detalle.producto.costo_complementos,
                        costo_final = detalle.producto.costo_final,
                        eliminar = detalle.producto.eliminar,
                        ExistsComentario = detalle.producto.ExistsComentario,
                        ExistsComplemento = detalle.producto.ExistsComplemento,
                        IsEditable = detalle.producto.IsEditable,
                        IsFavorite = detalle.producto.IsFavorite,
                        ID = detalle.producto.ID,
                        id_detalle = detalle.producto.id_detalle,
                        foto = detalle.producto.foto,
                        nombre = detalle.producto.nombre,
                        nuevo = detalle.producto.nuevo,
                        precio = detalle.producto.precio,
                        precioRegular = detalle.producto.precioRegular,
                        ShowDescripcion = detalle.producto.ShowDescripcion,
                        stock = detalle.producto.stock,
                        venderSinStock = detalle.producto.venderSinStock,
                    },
                };

                _detalle.producto.complementos.AddRange(detalle.producto.complementos);
                // If no branch matches the line's cart, the flag is released and nothing opens.
                var sucursalCarrito = Sucursals.Find(x => x.id_carrito == detalle.id_carrito);
                if (sucursalCarrito == null)
                {
                    detailPage = false;
                    return;
                }

                List<ProductoComplementos> complementos = new List<ProductoComplementos>();

                // Fetches the product's full complement catalog from the server. On failure an
                // alert is shown and the flag is released.
                var resComplementos = await InformacionController.GetComplementosProducto((int)detalle.id_producto.Value);
                if (!resComplementos.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Type.Warning, false));
                    detailPage = false;
                    return;
                }

                complementos.AddRange(resComplementos.Result);

                var carritoPadre = VM.Carritos.Find(car => car.ID == detalle.id_carrito);



                // Precio is the unit price plus the complements cost, for example 40 + 10 = 50.
                // The quantity and the selected complements come from the copy, so the editor
                // opens with the line's current state.
                var productoDetalle = new ProductoDetalle()
                {
                    Calificacion = _detalle.producto.calificacion,
                    DescripcionProducto = _detalle.producto.descripcion,
                    Precio = (decimal)(_detalle.producto.precio + _detalle.producto.costo_complementos).Value,
                    NameProducto = _detalle.producto.nombre,
                    Foto = _detalle.producto.foto,
                    Stock = _detalle.producto.stock,
                    FotoSucursal = sucursalCarrito.FotoSucursal ?? string.Empty,
                    id_producto = (int)_detalle.id_producto.Value,
                    id_sucursal = carritoPadre.id_sucursal,
                    VenderSinStock = _detalle.producto.venderSinStock,
                    Cantidad = _detalle.cantidad,
                    esFavorito = _detalle.producto.IsFavorite,
                    complementosProductos = complementos,
                    Comentario = _detalle.producto.comentario,
                    ListcomplementosProductos = _detalle.producto.CastComplementosCarrito(_detalle.producto.complementos),
                    carrito = carritoPadre,
                    complementos = _detalle.producto.complementos,

                };


                // The line ID is passed so the editor works against this existing cart line.
                var page = new ProductDetailPage(productoDetalle, true, false, _detalle.ID.Value);
                // When the editor reports actualizarcarrito, this popup and any open alerts are
                // removed, and a fresh ShoppingCarV2 is pushed so the list reloads, followed by a
                // success alert. The favorite flag is copied back in either case. After an update,
                // detalle already points to the copy, so that write lands on the copy.
                page.Disappearing += async (o, e) =>
                {
                    if (((ProductDetailPage)o).actualizarcarrito)
                    {
                        detalle = _detalle;
                        PopupNavigation.Instance.RemovePageAsync(this);
                        PopupNavigation.Instance.PopupStack.OfType<AlertDialog>().ToList().ForEach(a => PopupNavigation.Instance.RemovePageAsync(a));
                        await PopupNavigation.Instance.PushAsync(new ShoppingCarV2());
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Type.Success, false));
                    }
                    detalle.producto.IsFavorite = productoDetalle.esFavorito;

                };
                await PopupNavigation.Instance.PushAsync(page);
                // The flag is reset once the push completes, not when the editor closes, so it
                // only guards against overlapping pushes.
                detailPage = false;
            }
        }

        /// <summary>
        /// Opens the payment-method picker, with openCards guarding against duplicate pushes. When
        /// the picker closes, RefreshCard runs so a newly chosen card appears.
        /// </summary>
        private async void OpenPaymentMethods(object obj)
        {
            if (!openCards)
            {
                openCards = true;
                var page = new PaymentMethods();
                page.Disappearing += (object o, EventArgs e) =>
                {
                    RefreshCard();
                };
                await PopupNavigation.Instance.PushAsync(page);


                openCards = false;
            }
        }

        /// <summary>
        /// Every branch gets the same result from VM.SetFavoriteCard. CardIsSelected and
        /// ShowAddCard are opposite flags derived from whether that card is null.
        /// </summary>
        private void RefreshCard()
        {
            VM.Sucursals.ToList().ForEach(x =>
            {
                x.CardDB = VM.SetFavoriteCard();
                x.CardIsSelected = x.CardDB != null;
                x.ShowAddCard = x.CardDB == null;
            });
        }

        /// <summary>
        /// The fee ranges and zones load on a background task that is not awaited, so the page
        /// appears before the data arrives. Code that reads RepartoCostosFijosLimites or
        /// ZonasUrbanas sees whatever has loaded so far.
        /// </summary>
        protected override void OnAppearing()
        {
            Task.Run(async () =>
            {
                var res = await InformacionController.GetRangosCostosFijos();
                RepartoCostosFijosLimites = res.Result.Result;

                var respuestaZonasServicio = await InformacionController.GetPoligonos();
                // ZonasUrbanas becomes an empty list when a successful response carries no data. A
                // failed request keeps its previous value.
                if (respuestaZonasServicio.IsSuccess() && respuestaZonasServicio.Result.IsSuccess())
                {
                    ZonasUrbanas = respuestaZonasServicio.Result.Result ?? new List<ZonaUrbana>();
                }
            });
            base.OnAppearing();
        }

        /// <summary>
        /// For each branch, every fee range whose inclusive bounds contain the branch total selects
        /// the vehicle costs tied to that range. Example: a total of 447 falls in a range of 300 to
        /// 500 with ID 2, so vehicles take the costs whose id_reparto_costo_fijo_limites is 2. The
        /// cost is cast to int, so 45.90 becomes 45. Vehicles without a matching entry keep their
        /// previous cost, and when ranges share a boundary, the later matching range wins.
        /// </summary>
        void SetCostosVehiculo()
        {

            int rango;
            foreach (var suc in Sucursals)
            {
                foreach (var item in RepartoCostosFijosLimites)
                {
                    var total = (decimal)suc.CarritoDetalles.Sum(x => x.importe);
                    if (total >= item.monto_inicial && total <= item.monto_final)
                    {
                        rango = item.ID;
                        var r = suc.repartoCostoFijoSucursalVehiculos.Where(x => x.id_reparto_costo_fijo_limites == rango).ToList();
                        foreach (var vehiculo in suc.VehiculosDeEntrega)
                        {
                            var findVehiculo = r.Find(y => y.id_tipo_vehiculo == vehiculo.idVehiculo);
                            if (findVehiculo is null) continue;
                            vehiculo.Costo = (int)findVehiculo.costo.Value;
                            vehiculo.CostoInterfaz = vehiculo.Costo.ToString("C");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On close, resets ExcecuteEvent, broadcasts "Actualizar" through MessagingCenter, and
        /// refreshes the cart button totals.
        /// </summary>
        protected override void OnDisappearing()
        {
            ExcecuteEvent = false;
            base.OnDisappearing();
            MessagingCenter.Send("Actualizar", "Actualizar");
            Listener_UpdateTotalsEvent();
        }

        /// <summary>
        /// Pulls the cart's item count and total from CarritoHelper.GetInfoGeneral into
        /// App.carritoButtonData, showing zero for both when the call reports failure. It is async
        /// void, so OnDisappearing does not wait for it.
        /// </summary>
        private async void Listener_UpdateTotalsEvent()
        {
            try
            {
                var (result, Count, Total) = await CarritoHelper.GetInfoGeneral();
                if (result)
                {
                    App.carritoButtonData.Cantidad = Count.ToString();
                    App.carritoButtonData.Total = Total.ToString("C");
                }
                else
                {
                    App.carritoButtonData.Cantidad = 0.ToString();
                    App.carritoButtonData.Total = 0.ToString("C");
                }

            }
            catch (Exception ex)
            {
                // Exceptions go to the remote error log, since no caller can observe them.
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, nameof(PopUpPromotions) + ".xaml.cs", nameof(Listener_UpdateTotalsEvent)));
            }
        }
    }
}
