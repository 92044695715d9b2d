/*
 * Handles the address picker and cart actions of the shopping cart popup, per branch
 * (SucursalInfo). A picker change either opens a map to drop a pin, reuses the pinned map address,
 * or loads a saved address. The chosen address is checked against the branch's coverage area
 * before shipping costs are fetched and applied. The ExcecuteEvent flag is shared across these
 * handlers: code clears it before changing the picker itself, so the SelectedIndexChanged event
 * that change raises is swallowed. The file also covers the retry-connection, cash-payment,
 * swipe-to-close and iOS keyboard-offset handlers.
 */
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using static Velnobex.Models.EntregaHelper;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using IG = ImageCircle.Forms.Plugin.Abstractions;
using Address = Plugin.Geolocator.Abstractions.Address;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace Velnobex.Views.Popups
{
    public partial class ShoppingCarV2 : Controls.PopUpRender
    {
        private async void direccionesPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Controls.DropDownIcon picker = sender as Controls.DropDownIcon;
            try
            {
                // A cleared flag means this change came from code, not the user. The flag is
                // restored and the event is ignored, so programmatic resets such as SelectedItem =
                // null don't start the address flow again.
                if (!ExcecuteEvent)
                {
                    ExcecuteEvent = true;
                    picker.Unfocus();
                    return;
                }
                // The picker's Attributes carry the branch it belongs to. The matching instance is
                // then taken from Sucursals by IdSucursal, so changes land on the object the page
                // keeps.
                ShoppingCarViewModelV1_1.SucursalInfo _sucursalSelected = (ShoppingCarViewModelV1_1.SucursalInfo)picker.Attributes;
                ShoppingCarViewModelV1_1.SucursalInfo sucursalSelected = Sucursals.Find((ShoppingCarViewModelV1_1.SucursalInfo x) => x.IdSucursal == _sucursalSelected.IdSucursal);
                if (sucursalSelected == null) return;
                string selectedItemSplit = picker.SelectedItem as string;
                // Picker entries look like a name followed by details in parentheses. Only the
                // text before the first '(' is kept and trimmed, so the branches below compare
                // against the bare name, such as "Ubicación mapa".
                selectedItemSplit = selectedItemSplit?.Split(new char[] { '(' })[0].Trim();
                // Without network the main view is swapped for the no-internet view and the
                // selection is cleared. Nothing else in the handler runs.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    stackMain.IsVisible = false;
                    stackNoInternet.IsVisible = true;
                    picker.SelectedItem = null;
                    ExcecuteEvent = true;
                    return;
                }
                if (selectedItemSplit != null)
                {
                    if (selectedItemSplit.Equals("Abrir mapa"))
                    {
                        // Clearing ExcecuteEvent here means any picker change raised while the
                        // loader and map are shown is ignored until a callback or the end of the
                        // handler sets it again.
                        this.ExcecuteEvent = false;
                        this.TapMap = true;
                        Rg.Plugins.Popup.Pages.PopupPage loader = Velnobex.Clases.Methods.Loader();
                        await PopupNavigation.Instance.PushAsync(loader, true);
                        (bool, string, string) locationResult = await Services.CoordinatesService.GetLocation();
                        bool isCoordinatesValid = locationResult.Item1;
                        var coordinates = locationResult.Item2;
                        var mensajeError = locationResult.Item3;
                        if (!isCoordinatesValid)
                        {
                            picker.SelectedItem = null;
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(mensajeError, Type.Error, false), true);
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            ExcecuteEvent = true;
                            return;
                        }
                        actionClick = true;
                        string lat = coordinates.Split(new char[] { '/' })[0];
                        string lng = coordinates.Split(new char[] { '/' })[1];

                        // The map opens only if this popup is on the stack and exactly one page
                        // (the loader just pushed) sits above the count recorded in countStack.
                        // This keeps a second tap or an extra popup from stacking another map.
                        if (PopupNavigation.Instance.PopupStack
                            .ToList()
                            .Find(x => x.GetType() == typeof(ShoppingCarV2)) != null
                            && PopupNavigation.PopupStack.Count == countStack + 1
                            && this.actionClick && this.TapMap == true)
                        {
                            var popMap = new PopUpMap(Convert.ToDouble(lat), Convert.ToDouble(lng), ZonasUrbanas, false);
                            if (PopupNavigation.Instance.PopupStack.Contains(popMap))
                            {
                                this.ExcecuteEvent = true;
                                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                return;
                            }

                            // Runs when the user confirms a point on the map. It builds the
                            // address, inserts a "Ubicación mapa" entry at index 1 of the branch
                            // list, rebinds the picker and selects that entry. Shipping is
                            // recalculated only when the branch cart has items.
                            popMap.adressComplete += async (Address placemark, Position position, DireccionHelper direccionHelper) =>
                            {
                                if (placemark != null)
                                {
                                    var addressCustomer = new DireccionCliente();
                                    AdressComplete(addressCustomer, sucursalSelected, placemark, position, direccionHelper);
                                    direccionMap = addressCustomer;
                                    var direcciones = new List<string>();
                                    sucursalSelected.Direcciones.ForEach(x => direcciones.Add(x));
                                    picker.ItemsSource = direcciones;
                                    // Selecting index 1 from code raises SelectedIndexChanged; the
                                    // cleared flag makes that event return early instead of
                                    // reopening the map.
                                    this.ExcecuteEvent = false;
                                    picker.SelectedIndex = 1;
                                    sucursalSelected.SelectedIndexPicker = 1; // Last Selected
                                    sucursalSelected.direccionCliente = addressCustomer;
                                    if (sucursalSelected.CarritoDetalles.Count > 0)
                                        await this.CalcularCostoEnvio(sucursalSelected, addressCustomer, picker.SelectedIndex, isMap: true);

                                    picker.Unfocus();
                                }

                                this.ExcecuteEvent = true;
                            };

                            // Cancelling the map clears the picker selection and re-arms the
                            // handler, so the user can pick again.
                            popMap.CancellTaskAdressEvent += () =>
                            {
                                picker.SelectedItem = null;
                                this.ExcecuteEvent = true;
                                picker.Unfocus();
                                return;
                            };

                            await PopupNavigation.Instance.PushAsync(popMap, true);
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        }

                        actionClick = false;
                        this.TapMap = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    }
                    else if (selectedItemSplit.Contains("Ubicación mapa"))
                    {
                        this.ExcecuteEvent = false;
                        if (await PointIsInside((double)direccionMap.latitud, (double)direccionMap.longitud, sucursalSelected.IdSucursal))
                        {
                            await this.CalcularCostoEnvio(sucursalSelected, sucursalSelected.direccionCliente, sucursalSelected.SelectedIndexPicker);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Type.Error, false), true);
                            picker.SelectedItem = null;
                            // -1 marks that no delivery vehicle is selected for this branch, since
                            // the pinned point is outside coverage.
                            sucursalSelected.idVehiculoSelected = -1;
                            picker.Unfocus();
                        }
                        this.ExcecuteEvent = true;
                    }
                    else
                    {
                        this.ExcecuteEvent = false;
                        // Any other entry is a saved address looked up by name. If no address
                        // matches, the selection is cleared and no cost is computed.
                        var direccion = GetAddressClient(selectedItemSplit);
                        if (direccion == null)
                        {
                            picker.SelectedItem = null;
                            this.ExcecuteEvent = true;
                            return;
                        }
                        sucursalSelected.direccionCliente = direccion;
                        if (await PointIsInside((double)direccion.latitud, (double)direccion.longitud, sucursalSelected.IdSucursal))
                        {
                            picker.Unfocus();
                            await this.CalcularCostoEnvio(sucursalSelected, sucursalSelected.direccionCliente, picker.SelectedIndex);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Type.Error, false), true);
                            picker.SelectedItem = null;
                            picker.Unfocus();
                        }
                    }
                }
                else if (sucursalSelected.SelectedIndexPicker > -1)
                {
                    picker.SelectedIndexChanged -= direccionesPicker_SelectedIndexChanged;
                    var direcciones = new List<string>();
                    sucursalSelected.Direcciones.ForEach(x => direcciones.Add(x));
                    picker.ItemsSource = direcciones;
                    picker.SelectedIndex = sucursalSelected.SelectedIndexPicker;
                    picker.SelectedIndexChanged += direccionesPicker_SelectedIndexChanged;
                    this.ExcecuteEvent = true;
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", "SucursalTapped"));
            }
            // Reached only when the try block runs to its end or throws; the early returns above
            // leave before these lines.
            picker.Unfocus();
            this.ExcecuteEvent = true;
        }

        /// <summary>
        /// Asks the coordinates service whether the point lies in the branch's delivery area. On a
        /// service error it shows the no-coverage alert itself and reports false; otherwise it
        /// returns the service's answer.
        /// </summary>
        private async Task<bool> PointIsInside(double lat, double lng, Guid idSucursal)
        {
            var response = await Services.CoordinatesService.PointIsInside(lat, lng, idSucursal);
            if (response.Error != null)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Type.Error, false), true);
                return false;
            }
            return response.Result;
        }

        /// <summary>
        /// Copies the map placemark and pin position into a DireccionCliente and refreshes the
        /// branch's picker entries. The saved address is named "Ubicación mapa", which is the text
        /// the picker handler later matches on.
        /// </summary>
        private void AdressComplete(DireccionCliente address, ShoppingCarViewModelV1_1.SucursalInfo sucursalSelected, Address placemark, Position position, DireccionHelper direccionHelper)
        {
            // A PostalCode that is not numeric leaves postalCodeInt at 0, while the raw text is
            // still kept in CP.
            int.TryParse(placemark.PostalCode, out int postalCodeInt);

            if (placemark != null)
            {
                // '#' characters are removed from the street number so the formatted strings below
                // don't carry them.
                placemark.SubThoroughfare = string.IsNullOrEmpty(placemark.SubThoroughfare) ? string.Empty : placemark.SubThoroughfare.Replace("#", string.Empty);
                address.latitud = (decimal)position.Latitude;
                address.longitud = (decimal)position.Longitude;
                address.calle = placemark.Thoroughfare;
                address.colonia = placemark.SubLocality;
                address.numeroExterior = placemark.SubThoroughfare;
                address.ciudad = placemark.Locality;
                address.estado = placemark.AdminArea;
                address.codigoPostal = postalCodeInt;
                address.CP = placemark.PostalCode;
                address.nombre = "Ubicación mapa";
                address.referencia = direccionHelper.Referencias;
                address.direccion = $"{placemark.Thoroughfare} {placemark.SubThoroughfare}, {placemark.SubLocality}, {placemark.Locality}, {placemark.AdminArea}, {placemark.PostalCode}";
                address.codigoPais = placemark.CountryCode;

                // Any earlier map entry is removed before inserting the new one. This keeps at
                // most one "Ubicación mapa" item in the list, always at index 1 after the first
                // entry.
                var removeItemFind = sucursalSelected.Direcciones.Find(x => x.Contains("Ubicación mapa"));
                if (removeItemFind != null)
                    sucursalSelected.Direcciones.Remove(removeItemFind);
                string addressShoppingFormat = $"{address.nombre} ({placemark.Thoroughfare} {placemark.SubThoroughfare} {placemark.SubLocality})";
                sucursalSelected.Direcciones.Insert(1, addressShoppingFormat);
            }
        }

        /// <summary>
        /// Fetches shipping prices for the branch cart at the given address and writes them into
        /// the branch's vehicle costs and displayed shipping cost. Results are applied only when
        /// the popup stack is back at countStack, meaning no loader, map or alert sits on top of
        /// this popup.
        /// </summary>
        private async Task CalcularCostoEnvio(ShoppingCarViewModelV1_1.SucursalInfo sucursalSelected, DireccionCliente address, int selectedIndex, bool isMap = false)
        {
            try
            {
                this.VM.IsEditableEnvio = true;
                var precioEnvio = selectedIndex;
                var addressConvert = ClienteDAO.Instance.ConvertAddressToDouble(address);
                var costosEnvio = await this.VM.GetPriceSend(sucursalSelected.CarritoDetalles, sucursalSelected.IdSucursal, sucursalSelected, addressConvert);

                if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count == this.countStack)
                {
                    // A null result or an empty cost list is treated as no coverage: an alert is
                    // shown and the branch costs are left unchanged.
                    if (costosEnvio == null || costosEnvio.Value.costos.Count == 0)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento no tenemos cobertura en tu zona.", Type.Error, false), true);
                        this.ExcecuteEvent = true;
                        return;
                    }

                    if (isMap)
                    {
                        if (costosEnvio != null)
                        {
                            var zonaUrbana = costosEnvio.Value.zonaUrbana;
                            if (zonaUrbana != null)
                            {
                                this.ActionTryConnect = false;
                            }
                        }
                    }

                    var msjError = string.Empty;
                    if (costosEnvio == null && costosEnvio.Value.costos.Count == 0)
                    {
                        msjError = "Ocurrió un error, no se pudo calcular el costo del envio, espera unos minutos e intentalo nuevamente.";
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(msjError, Type.Error, false), true);
                        this.ExcecuteEvent = true;
                        this.ActionTryConnect = false;
                        return;
                    }

                    UpdateCostos(sucursalSelected, costosEnvio.Value.costos);

                    // The message is cleared when the vehicle with idVehiculo 4 is absent or its
                    // EnvioIsValid is true. Only an explicit false shows the unavailability text
                    // naming that vehicle.
                    if (sucursalSelected.VehiculosDeEntrega.Find(x => x.idVehiculo == 4)?.EnvioIsValid != false)
                    {
                        this.VM.ShowMesageEnvio = string.Empty;
                    }
                    else
                    {
                        msjError = $"No tenemos disponibilidad al momento para el envio con {sucursalSelected.VehiculosDeEntrega.Find(x => x.idVehiculo == 4).Vehiculo}";
                        this.VM.ShowMesageEnvio = msjError;
                        msjError = string.Empty;
                    }

                    // CostoEnvio holds display text, which UpdateCostos may have just set.
                    // "GRATIS!!!" is mapped to "$0.00" so the currency parse succeeds; for example
                    // "$45.00" parses to 45.00 under a culture whose currency symbol is "$".
                    string costoEnvio = sucursalSelected.CostoEnvio.Replace("GRATIS!!!", "$0.00");
                    sucursalSelected.costoEnvio = decimal.Parse(costoEnvio, System.Globalization.NumberStyles.Currency);
                    this.ActionTryConnect = false;
                    this.ExcecuteEvent = true;
                    this.RefreshList();
                }
            }
            catch (Exception ex)
            {
                await Controller.CoreController.SendLogError(Methods.GetInfoDevice(ex.StackTrace, "PopUpShopping.xmal.cs", "DireccionesPickerSelectedIndexChanged"));
            }
        }

        /// <summary>
        /// For each returned cost, every fixed-cost entry with the same vehicle type gets that
        /// price. If an entry's type equals the branch's selected vehicle, the numeric and
        /// "C"-formatted shipping costs are set too.
        /// </summary>
        private void UpdateCostos(ShoppingCarViewModelV1_1.SucursalInfo sucursalSelected, List<EntregaCostoEnvioV2> costosEnvio)
        {
            foreach (EntregaCostoEnvioV2 costo in costosEnvio)
            {
                var repartoCostoFijoVehiculos = sucursalSelected.repartoCostoFijoSucursalVehiculos.FindAll(x => x.id_tipo_vehiculo == costo.id_tipo_vehiculo);
                if (repartoCostoFijoVehiculos.Count > 0)
                {
                    var vehiculoDeEntregaScooteta = sucursalSelected.VehiculosDeEntrega.Find(x => x.idVehiculo == 4);
                    if (vehiculoDeEntregaScooteta != null)
                    {
                        if (vehiculoDeEntregaScooteta.EnvioIsValid)
                        {
                            // Runs the vehicle command for the vehicle with idVehiculo 4 when its
                            // shipment is valid. This happens once for every returned cost that
                            // has matching fixed-cost entries.
                            this.VehiculosCommand.Execute(vehiculoDeEntregaScooteta);
                        }
                    }

                    foreach (RepartoCostoFijoSucursalVehiculoInfo repartoCosto in repartoCostoFijoVehiculos)
                    {
                        repartoCosto.costo = costo.costoEnvio;
                        if (sucursalSelected.idVehiculoSelected == repartoCosto.id_tipo_vehiculo)
                        {
                            sucursalSelected.costoEnvio = (decimal)repartoCosto.costo;
                            // ToString("C") formats with the current culture, so the display text
                            // depends on the device's regional settings.
                            sucursalSelected.CostoEnvio = ((decimal)repartoCosto.costo).ToString("C");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a picker name to an address of the signed-in user, or null if none matches or a
        /// lookup throws.
        /// </summary>
        private DireccionCliente GetAddressClient(string nombreAddress)
        {
            try
            {
                // "Ubicación Actual" is looked up first in the local DireccionClienteDAO
                // collection for this user, then in the in-memory user addresses. The result is
                // also kept in direccionActual.
                if (nombreAddress.Contains("Ubicación Actual"))
                {
                    direccionActual = DireccionClienteDAO.Instance.Collection.FindOne(x => x.nombre.Contains("Ubicación Actual") && x.id_cliente == AppEnvironment.MiUsuario.id_usuario);
                    if (direccionActual == null)
                    {
                        return direccionActual = AppEnvironment.MiUsuario.Direcciones.Find(x => x.nombre.Contains("Ubicación Actual"));
                    }
                    return direccionActual;
                }
                else
                {
                    // Other names must equal a stored address name after trimming the stored side;
                    // the picker text was already cut at '(' and trimmed.
                    return AppEnvironment.MiUsuario.Direcciones.Find(x => x.nombre.Trim().Equals(nombreAddress));
                }
            }
            catch (Exception ex)
            {
                Controller.CoreController.SendLogError(Methods.GetInfoDevice(ex.StackTrace, "PopUpShopping.xmal.cs", "GetAddressClient"));
            }
            return null;
        }

        private async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        /// <summary>
        /// ActionTryConnect blocks re-entry while a retry is running. With network back the main
        /// view is restored; otherwise the no-internet view stays visible behind a brief loader.
        /// </summary>
        private async void btnTryConnection_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!ActionTryConnect)
            {
                ActionTryConnect = true;
                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    stackMain.IsVisible = true;
                    stackNoInternet.IsVisible = false;
                }
                else
                {
                    var loader = Clases.Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    stackMain.IsVisible = false;
                    stackNoInternet.IsVisible = true;
                    PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
                ActionTryConnect = false;
            }
        }

        /// <summary>
        /// Opens the cash-amount popup for a branch, passing the previous amount and the order
        /// total. The total is the sum of item importe plus shipping, cast to int; for example
        /// 120.50 + 45 gives 165.
        /// </summary>
        private async void PagaCon(object obj)
        {
            var sucursal = obj as ShoppingCarViewModelV1_1.SucursalInfo;
            var numberCalculate = (decimal)sucursal.CarritoDetalles.Sum(x => x.importe) + sucursal.costoEnvio;
            var popupEfectivo = new PopUpAddEfectivo(sucursal.NumeroPagaCon, (int)numberCalculate);
            await PopupNavigation.Instance.PushAsync(popupEfectivo, true);
            // The handler is attached after the push. When an amount is chosen, it closes the cash
            // popup and stores both the text and numeric amounts on the branch.
            popupEfectivo.efectivoResult += async (montoSelected, montoSelectedNum) =>
            {
                await PopupNavigation.Instance.RemovePageAsync(popupEfectivo, true);
                sucursal.PagaCon = montoSelected;
                sucursal.NumeroPagaCon = montoSelectedNum;
            };
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// On a worker task, refreshes the local Sucursals copy from the view model and assigns
        /// each branch the favorite card returned by SetFavoriteCard.
        /// </summary>
        private void AddressPage_Disappearing(object sender, EventArgs e)
        {
            Task.Run(async () => {
                Sucursals = VM.Sucursals.ToList();
                foreach (var sucursalInfo in Sucursals)
                {
                    sucursalInfo.CardDB = VM.SetFavoriteCard();
                }
            });
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // swipeiOS ignores further swipes until it is reset. It is reset only after a right
            // swipe on iOS closes the popup.
            if (swipeiOS)
                return;

            swipeiOS = true;

            if (e.Direction == SwipeDirection.Right)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    PopupNavigation.Instance.RemovePageAsync(this, true);
                    swipeiOS = false;
                }
            }
        }

        private void CustomEntry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Shifts the content up 70 units on iOS while this entry has focus; the unfocus
            // handler adds the same 70 back, so each focus must be paired with an unfocus.
            if (Device.RuntimePlatform == "iOS")
            base.Content.TranslationY = base.Content.TranslationY - 70;
        }

        private void CustomEntry_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
                base.Content.TranslationY = base.Content.TranslationY + 70;
        }

        private void Entry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Moves the content up by a quarter of its current height. The unfocus handler reads
            // Height again, so the two offsets cancel only if the height has not changed in
            // between.
            if (Device.RuntimePlatform == "iOS")
                base.Content.TranslationY = base.Content.TranslationY - base.Content.Height / 4;
        }

        private void Entry_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
                base.Content.TranslationY = base.Content.TranslationY + base.Content.Height / 4;
        }
    }
}
