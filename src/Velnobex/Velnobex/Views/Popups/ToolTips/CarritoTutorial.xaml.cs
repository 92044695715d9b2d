/*
 * Switches a cart tutorial branch between pickup at the branch and home delivery, and fetches
 * per-vehicle shipping costs from the server. The two tap handlers restyle the view model's
 * Sucursal and flip its RecibirEnSucursal and RecibirEnDomicilio flags. SucursalTapped also zeroes
 * shipping and vehicle choice and recomputes totals, while DomicilioTapped enables the picker and
 * dims the vehicles until an entry is chosen. CalcularCostoEnvio shows a loader popup, sends
 * branch and client coordinates plus the order amount, applies each returned cost entry to the
 * matching vehicle, then runs UpdateCostos and SetCostosVehiculo. Both SucursalTapped and
 * CalcularCostoEnvio read the shared VehiculosList, and errors are logged through
 * CoreController.SendLogError instead of being rethrown.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using static Velnobex.Models.EntregaHelper;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using Color = Xamarin.Forms.Color;
using Location = Xamarin.Essentials.Location;
using SucursalInfo = Velnobex.ViewModels.ShoppingCarViewModelV1_1.SucursalInfo;

namespace Velnobex.Views.Popups.ToolTips
{
    public partial class CarritoTutorial : PopupPage
    {
        /// <summary>
        /// Any argument that is not a ShoppingCarTutoViewModel, or one whose Sucursal is null,
        /// leaves all state untouched.
        /// </summary>
        public async void SucursalTapped(object obj)
        {
            try
            {
                if (obj is ShoppingCarTutoViewModel view)
                {
                    if (view.Sucursal != null)
                    {
                        view.Sucursal.EnabledPicker = false;
                        view.Sucursal.VisiblePicker = false;
                        view.Sucursal.BackGroundColorDomicilio = Color.White;
                        view.Sucursal.BackGroundColorSucursal = (Color)Application.Current.Resources["GreenVelnobex"];
                        view.Sucursal.TextColorSucursal = Color.White;
                        view.Sucursal.TextColorDomicilio = Color.FromHex("#939597");
                        view.Sucursal.RecibirEnDomicilio = false;
                        view.Sucursal.RecibirEnSucursal = true;
                        // SubTotal is formatted with the current culture's currency format, while
                        // CostoEnvio is set to a fixed literal.
                        view.Sucursal.SubTotal = view.Sucursal.Productos.Sum(x => x.Importe).ToString("C");
                        view.Sucursal.CostoEnvio = "$0.00";
                        view.Sucursal.OpacityFrame = (decimal)0.5;
                        // These -1 values mean nothing is selected. DomicilioTapped checks
                        // SelectedIndexPicker for -1 to decide whether to disable the vehicles.
                        view.Sucursal.SelectedIndexPicker = -1;
                        view.Sucursal.costoVehiculo = 0;
                        view.Sucursal.costoEnvio = 0;
                        view.Sucursal.idVehiculoSelected = -1;
                        // costoEnvio must be zeroed before this line so pickup carries no
                        // shipping. For example, products of 150 and a Descuento of 20 give 150 +
                        // 0 - 20 = 130, shown as currency.
                        view.Sucursal.Total = ((view.Sucursal.Productos.Sum(x => x.Importe) + view.Sucursal.costoEnvio - view.Sucursal.Descuento)).ToString("C");

                        // Only vehicles in the shared VehiculosList whose IdSucursal matches this
                        // branch are restyled back to the unselected colors.
                        var vehiculosList = VehiculosList.Where(x => x.IdSucursal == view.Sucursal.IdSucursal).ToList();
                        vehiculosList.ForEach(x =>
                        {
                            x.TextColorCostoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                            x.TextColorTiempoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                            x.BackGroundFrameVehiculo = Color.White;
                            x.BorderColorFrameVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];


                            // Vehicle ids 3, 4 and 5 each map to an embedded SVG resource. Any
                            // other id gets an empty string, which clears its icon.
                            string icon = "";
                            switch (x.idVehiculo)
                            {
                                case 3:
                                    icon = "resource://Velnobex.Svg.bici-a.svg";

                                    break;
                                case 4:
                                    icon = "resource://Velnobex.Svg.moto-a.svg";

                                    break;
                                case 5:
                                    icon = "resource://Velnobex.Svg.carro-a.svg";


                                    break;
                            }
                            x.icon = icon;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry is tagged with the file label and method name passed here.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", "SucursalTapped"));
            }
        }

        public async void DomicilioTapped(object obj)
        {
            try
            {
                if (obj is ShoppingCarTutoViewModel view)
                {
                    if (view.Sucursal != null)
                    {
                        view.Sucursal.EnabledPicker = true;
                        view.Sucursal.VisiblePicker = true;
                        view.Sucursal.BackGroundColorDomicilio = (Color)Application.Current.Resources["GreenVelnobex"];
                        view.Sucursal.BackGroundColorSucursal = Color.White;
                        view.Sucursal.TextColorDomicilio = Color.White;
                        view.Sucursal.TextColorSucursal = Color.FromHex("#939597");
                        view.Sucursal.RecibirEnDomicilio = true;
                        view.Sucursal.RecibirEnSucursal = false;
                        view.Sucursal.OpacityFrame = 1;
                        var indexSelected = view.Sucursal.SelectedIndexPicker;

                        // Vehicles are disabled and shown at 0.5 opacity only while no picker
                        // entry is chosen. If an index is already selected, the vehicle state is
                        // kept as it is.
                        if (indexSelected.Equals(-1))
                        {
                            view.Sucursal.VehiculosDeEntrega.ForEach(x =>
                            {
                                x.EnabledVehiculo = false;
                                x.OpacityVehiculo = (decimal)0.5;
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", "DomicilioTapped"));
            }
        }

        /// <summary>
        /// The address coordinates are read unconditionally when building the request.
        /// selectedIndex is committed to SelectedIndexPicker only when at least one returned entry
        /// is valid.
        /// </summary>
        private async Task CalcularCostoEnvio(SucursalInfo sucursalSelected, DireccionCliente address = null, int selectedIndex = -1)
        {
            var loader = Methods.Loader();
            try
            {
                // The loader is pushed before any work. It is removed after the try/catch, so it
                // goes away on success, on server failure and after a logged exception.
                await PopupNavigation.Instance.PushAsync(loader);


                var vehiculosList = VehiculosList.Where(x => x.IdSucursal == sucursalSelected.IdSucursal).ToList();

                vehiculosList.ForEach(x =>
                {
                    x.TextColorCostoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    x.TextColorTiempoVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    x.BackGroundFrameVehiculo = Color.White;
                    x.BorderColorFrameVehiculo = (Color)Application.Current.Resources["SkyBlueVelnobex"];

                    if (sucursalSelected.idVehiculoSelected == -1)
                    {
                        sucursalSelected.idVehiculoSelected = -1;

                    }

                });
                var Orden = new EntregaDistancia();
                Orden.clienteLatitud = address.latitud;
                Orden.clienteLongitud = address.longitud;
                Orden.id_sucursal = sucursalSelected.IdSucursal;
                Orden.MontoPedido = sucursalSelected.Productos.Sum(x => x.Importe);

                Orden.sucursalLatitud = sucursalSelected.latitud;
                Orden.sucursalLongitud = sucursalSelected.longitud;
                Orden.TipoVehiculo = 0;
                sucursalSelected.direccionCliente = address;
                // Each entry in the result is matched to a delivery vehicle by id_tipo_vehiculo.
                var resultado = await InformacionController.GetCostoEnvio2(Orden);
                if (resultado.IsSuccess())
                {
                    foreach (var itemCosto in resultado.Result)
                    {
                        // An invalid entry disables and dims its vehicle. Entries with no matching
                        // vehicle are skipped in both branches.
                        if (!itemCosto.valido)
                        {
                            var vehiculo = sucursalSelected.VehiculosDeEntrega.Find(x => x.idVehiculo == itemCosto.id_tipo_vehiculo);
                            if (vehiculo != null)
                            {
                                vehiculo.EnabledVehiculo = false;
                                vehiculo.OpacityVehiculo = (decimal)0.5;
                                vehiculo.EnvioIsValid = itemCosto.valido;

                            }
                        }
                        else
                        {
                            // A single valid entry is enough to mark the whole branch's shipping
                            // cost as valid.
                            sucursalSelected.CostoEnvioValido = true;
                            sucursalSelected.SelectedIndexPicker = selectedIndex;

                            var vehiculo = sucursalSelected.VehiculosDeEntrega.Find(x => x.idVehiculo == itemCosto.id_tipo_vehiculo);
                            if (vehiculo == null)
                                continue;
                            // Travel minutes are truncated, then 1 is added, and then the
                            // preparation minutes. For example, TiempoKM 2 and a distance of 3.4
                            // give (int)6.8 = 6, plus 1, plus 15 preparation minutes, which yields
                            // "22min".
                            vehiculo.Tiempo = $"{(int)(vehiculo.TiempoKM * itemCosto.distanciaEnvio) + 1 + sucursalSelected.TiemposPreparacion.minutes}min";
                            vehiculo.EnabledVehiculo = itemCosto.isEnabled;
                            // Full opacity requires both the server's isEnabled and local
                            // availability. Otherwise the opacity is 0.3, dimmer than the 0.5 used
                            // for invalid entries.
                            vehiculo.OpacityVehiculo = (itemCosto.isEnabled && vehiculo.disponible) ? 1 : (decimal)0.3;
                            vehiculo.eta = vehiculo.TiempoKM * itemCosto.distanciaEnvio;
                            vehiculo.distanciaCliente = itemCosto.distanciaEnvio;
                            // The cost is truncated to whole units and suffixed with ".00", so
                            // 45.9 displays as "$45.00".
                            vehiculo.CostoInterfaz = $"${(int)itemCosto.costoEnvio}.00";
                            vehiculo.EnvioIsValid = itemCosto.valido;

                        }
                    }

                    // These run only after every entry has been applied, and only on a successful
                    // response.
                    UpdateCostos(sucursalSelected, resultado.Result);
                    SetCostosVehiculo();
                }
                else
                {
                    // On failure the branch is flagged invalid, an error alert is pushed without
                    // awaiting, and the picker selection is reset.
                    sucursalSelected.CostoEnvioValido = false;
                    _ = PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo calcular el costo de envio.", Type.Error, false));
                    sucursalSelected.SelectedIndexPicker = -1;
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", "CalcularCostoEnvio"));
            }

            // Removal is not awaited, so the method returns while the loader may still be closing.
            _ = PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

    }
}
