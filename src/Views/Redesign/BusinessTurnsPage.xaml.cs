/*
 * Lists the branches found by a location search for one business line and lets the user open a
 * branch, see its weekly hours, get driving directions, open the cart or search, and add a product
 * with a comment. DownloadSucursales passes the search result to LoadSucursales, which prepares
 * each branch for display (photo URL, address, star icons, hours, open state) and binds the list
 * to lstSuc with open branches first; Vm_UpdateListEvent appends later batches. A tap goes from
 * lstSuc_SelectionChanged to ViewSucursal, which either shows a menu popup or pushes NegocioPage.
 * Boolean flags on the page stop several tap handlers from running twice while their awaits are
 * pending, and UpdateTotalsEvent is raised whenever a pushed page or the cart closes so the shared
 * cart button totals can be refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.Services;
using Velnobex.Views.Popups;
using Type = Velnobex.Views.Popups.Type;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Velnobex.Views.Redesign
{
    public partial class BusinessTurnsPage : ContentPage
    {
        /// <summary>
        /// Opens the add-product popup for one branch product and wires its callbacks; the cart is
        /// written only when the popup reports a confirmed result that passes the stock check.
        /// </summary>
        private async Task ShowPopUpComentario(SucursalProducto producto, Carrito carrito)
        {
            // Guest users get the guest popup instead and cannot add products.
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                return;
            }
            // Looks up whether this product is already in the cart, matching cart detail
            // id_producto against the branch product ID; null when the cart or its detail list is
            // null. The lookup is taken once, when the popup opens.
            CarritoDetalle existProduct = carrito?.carritoDetalle?.Find(detalle => detalle.id_producto == producto.ID);
            PopUpAddProduct addProduct = new PopUpAddProduct(producto.nombre, producto.stock, producto.venderSinStock, 
                producto.ID, producto.esFavorito, producto.id_sucursal);

            // Declining closes the popup and clears App.isPageOpen.
            addProduct.Evento += ev =>
            {
                if (ev == PopUpAddProduct.Event.No)
                {
                    PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                    App.isPageOpen = false;
                }
            };

            // Runs when the popup sends a comment, quantity and favorite choice; nothing happens
            // unless resultSended is true.
            addProduct.insertComentario += (comentario, cantidad, resultSended, isFavorite)=>{
                if (!resultSended)
                {
                    return;
                }
                resultSended = false;
                producto.comentario = comentario;
                producto.esFavorito = isFavorite;

                // Stock check only for products that cannot be sold without stock and are already
                // in the cart: with 3 in the cart, 2 requested and stock 4, 3 + 2 = 5 > 4, so a
                // warning is shown and nothing is added.
                if (!producto.venderSinStock && existProduct != null && existProduct.producto.cantidad + cantidad > producto.stock)
                {
                    AlertDialog alert = new AlertDialog("La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto", Type.Warning, false);
                    PopupNavigation.Instance.PushAsync(alert, true);
                    PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                    App.isPageOpen = false;
                    return;
                }

                AddProduct(carrito, producto, cantidad);
                App.isPageOpen = false;
                PopupNavigation.Instance.RemovePageAsync(addProduct, true);
            };
            // Keeps the favorite flag on the branch product in step with toggles made inside the
            // popup.
            addProduct.UpdateProductFavorite += IsFavorite => producto.esFavorito = IsFavorite;


            await PopupNavigation.Instance.PushAsync(addProduct, true);
        }

        /// <summary>
        /// Adds one product to the cart behind a loader popup. The loader is pushed before the try
        /// block and removed after the catch, so it is removed both on success and when AgregarItem
        /// or the logging path throws.
        /// </summary>
        private async void AddProduct(Carrito carrito, SucursalProducto _producto, int cantidad)
        {

            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader, true);

            try
            {
                // A new GUID becomes the local _ID, while the server ID of the branch product goes
                // into IDServer.
                string id = Guid.NewGuid().ToString();
                Producto producto = new Producto
                {
                    _ID = id,
                    IDServer = _producto.ID,
                    idProducto = _producto.idProducto,
                    id_sucursal = _producto.id_sucursal,
                    nombre = _producto.nombre,
                    descripcion = _producto.descripcion,
                    id_categoria = _producto.id_categoria,
                    precio = _producto.precio,
                    stock = _producto.stock,
                    calificacion = _producto.calificacion,
                    foto = _producto.foto,
                    id_socio = _producto.id_socio,
                    comentario = _producto.comentario,
                    cantidad = cantidad
                };

                bool Success = false;
                string Resultado = "";
                // Starts as ERROR so that only an explicit SUCCESS from AgregarItem counts as
                // added.
                CarritoHelper.STATUS_CODE status = CarritoHelper.STATUS_CODE.ERROR;
                (Success, Resultado, status) = await CarritoHelper.AgregarItem(producto, null);

                // On success the branch is recorded for coupons, the cart totals are refreshed and
                // a confirmation is shown; the two failure combinations are only written to the
                // console.
                if (Success && status == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    SaveCarritoSucursal(carrito, producto);
                    UpdateTotalsEvent?.Invoke();

                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Type.Success, false), true);
                }
                else if (!Success && status == CarritoHelper.STATUS_CODE.ERROR)
                {
                    //ERROR DURANTE UNA PETICION
                    Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + Resultado);
                }
                else if (Success && status == CarritoHelper.STATUS_CODE.ERROR)
                {
                    //ERROR DURANTE EL PROCESO DE GUARDAR PRODUCTO VS CARRITO
                    Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " + Resultado);

                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "AddProduct"));
            }

            await PopupNavigation.Instance.RemovePageAsync(loader);

        }

        /// <summary>
        /// Ensures there is one CuponCarrito row per branch: a row is inserted only when none
        /// exists yet for the product's id_sucursal, so adding more products from the same branch
        /// inserts nothing.
        /// </summary>
        private void SaveCarritoSucursal(Carrito carrito, Producto producto)
        {
            // With a null cart, id_carrito takes its type's default value.
            var _cupon = new CuponCarrito
            {
                id_sucursal = producto.id_sucursal,
                id_carrito = carrito?.ID ?? default
            };
            var cuponCarrito = CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal);
            if (cuponCarrito == null)
            {
                CuponCarritoDAO.Instance.Collection.Insert(_cupon);
            }
        }
        /// <summary>
        /// Opens a branch chosen from a banner: fetches the branch info and the distance from the
        /// current address, then pushes NegocioPage. OpenBannerAction is cleared on every exit path
        /// so the banner can be tapped again.
        /// </summary>
        private async void OpenSucursalFromBanner(Guid? idSucursal, Guid? idSocio)
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);
                // A null idSucursal throws here; the exception is caught below, and the loader is
                // still removed after the catch.
                var transSucursal = await InformacionController.GetSucursalInfo(idSucursal.Value);
                var distanceTransaction = await InformacionController.GetDistanceBySuc((double)Direccion.latitud, (double)Direccion.longitud, idSucursal.Value);
                // The distance result decides the path; on failure an error alert replaces the
                // page, and the loader is removed before the early return because the final
                // removal is skipped.
                if (!distanceTransaction.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al descargar los datos de la sucursal, reintenta más tarde", Type.Error, false), true);
                    OpenBannerAction = false;
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    return;
                }

                var busDetailPage = new NegocioPage(transSucursal.Result, distanceTransaction.Result.Result);
                // When the branch page closes, the cart totals are refreshed.
                busDetailPage.Disappearing += (sender, e) =>
                {
                    UpdateTotalsEvent?.Invoke();
                };

                await Navigation.PushAsync(busDetailPage);
                OpenBannerAction = false;
            }
            catch (Exception ex)
            {
                OpenBannerAction = false;
            }
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        /// <summary>
        /// Opens a tapped branch. OpenSucursal blocks a second run while this one awaits and is set
        /// back to true on every exit, including the caught exception.
        /// </summary>
        private async void ViewSucursal(object obj)
        {
            var laoder = Methods.Loader();
            try
            {
                if (!OpenSucursal)
                    return;
                OpenSucursal = false;
                // Only a SucursalSearchResponse is handled; any other object resets the flag and
                // returns.
                var sucursal = obj as SucursalSearchResponse;


                if (sucursal == null)
                {
                    OpenSucursal = true;
                    return;
                }
                var sucursalLogin = new SucursalClienteLogIn
                {
                    ID = sucursal.ID,
                    id_socio = sucursal.id_socio,
                    sucursal = sucursal.sucursal,
                    telefono = sucursal.telefono,
                    foto = sucursal.foto,
                };
                // The list stores photos as APIService.URL + "/" + path (see LoadSucursales), so
                // the prefix is stripped here to keep the relative path.
                sucursalLogin.foto = sucursal.foto.Replace(APIService.URL + "/", string.Empty);
                await PopupNavigation.Instance.PushAsync(laoder, true);

                // The product list is copied only when the request succeeds; otherwise Productos
                // keeps its default.
                var transProductsSuc = await InformacionController.GetSucursalInfo(sucursal.id_socio, sucursal.ID);
                if (transProductsSuc.IsSuccess())
                {
                    sucursalLogin.Productos = transProductsSuc.Result.Productos;
                }

                // Branches with a digital menu show a menu popup instead of the branch page; both
                // the outer and inner transactions must succeed before MenuInfo is checked.
                if (sucursal.menu)
                {
                    var transMenu = await InformacionController.GetMenu(sucursal.codigoVinculacion);
                    if (transMenu.IsSuccess() && transMenu.Result.IsSuccess())
                    {
                        if (transMenu.Result.Result.MenuInfo != null)
                        {
                            // The menu popup is pushed on the main thread without awaiting it, so
                            // the loader removal below can run before the menu appears.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await PopupNavigation.Instance.PushAsync(new BusinessMenu(transMenu.Result.Result), true);
                            });
                        }
                        else
                        { //Sin Productos Ni Menu
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("La sucursal seleccionada no cuenta con menú digital ni productos disponibles", Type.Error, false), true);
                        }
                    }
                }
                else
                {
                    // The open state computed for the list row overrides the fetched branch's
                    // active flag and schedule, so the branch page shows the same state as the
                    // list.
                    transProductsSuc.Result.activa = sucursal.negAbierto.Value;
                    transProductsSuc.Result.Horario.abierto = sucursal.negAbierto.Value;
                    var negocioPage = new NegocioPage(transProductsSuc.Result, sucursal.distancia);
                    negocioPage.Disappearing += (sender, e) =>
                    {
                        UpdateTotalsEvent?.Invoke();
                    };
                    // Marks that navigation left for a branch page, which makes the page's swipe
                    // handler ignore swipes until OnAppearing resets it.
                    SwipeFromSucursal = true;
                    await Navigation.PushAsync(negocioPage);
                }
                await PopupNavigation.Instance.RemovePageAsync(laoder, true);
            }
            catch (Exception ex)
            {
                // The loader is removed only if it is still on the popup stack, because the
                // exception may come before it was pushed or after it was removed.
                if (PopupNavigation.Instance.PopupStack.Contains(laoder))
                    await PopupNavigation.Instance.RemovePageAsync(laoder, true);
            }
            OpenSucursal = true;

        }

        /// <summary>
        /// Shows the weekly schedule popup for a branch, only when the branch has at least one
        /// schedule entry and no HorarioSucursal popup is already open.
        /// </summary>
        private async void ShowSchedule(object obj)
        {
            try
            {
                if (!OpenShowSchedule)
                    return;
                OpenShowSchedule = false;
                var sucursal = obj as SucursalSearchResponse;
                if (sucursal == null)
                { OpenShowSchedule = true; return; }
                if (sucursal.HorarioSemanal != null && sucursal.HorarioSemanal.Count > 0)
                {
                    // Stops a second schedule popup from stacking on top of an open one; the flag
                    // is reset before returning.
                    if (PopupNavigation.Instance.PopupStack.FirstOrDefault(x => x.GetType() == typeof(HorarioSucursal)) != null)
                    { OpenShowSchedule = true; return; }

                    await PopupNavigation.Instance.PushAsync(new HorarioSucursal(sucursal), true);

                }

            }

            catch (Exception ex)
            {

            }
            OpenShowSchedule = true;

        }

        /// <summary>
        /// Opens the device map app at the branch coordinates in driving mode through
        /// Xamarin.Essentials; OpenGoogleMaps guards against double taps and is reset after the
        /// call or after an error is logged.
        /// </summary>
        private async void OpenGoogleMapsLocation(object obj)
        {
            try
            {
                if (!OpenGoogleMaps)
                    return;
                OpenGoogleMaps = false;
                var sucursal = obj as SucursalSearchResponse;


                if (sucursal == null)
                { OpenGoogleMaps = true; return; }
                var location = new Location((double)sucursal.latitud, (double)sucursal.longitud);
                var options = new MapLaunchOptions { Name = "Maps", NavigationMode = NavigationMode.Driving };
                await Map.OpenAsync(location, options);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessTurnsPage.xaml.cs", "OpenGoogleMapsLocation"));
            }
            OpenGoogleMaps = true;

        }

        /// <summary>
        /// Searches branches of one business line around the given coordinates and loads them when
        /// the request succeeds. The loader flags on vm are turned off whatever the outcome,
        /// including a caught exception.
        /// </summary>
        public async void DownloadSucursales(int id_giro, double lat, double lng)
        {
            try
            {
                var transactionSearch = await InformacionController.Search(lat, lng, "giro",
                1, 80, id_giro);
                if (transactionSearch.IsSuccess())
                {
                    LoadSucursales(transactionSearch);
                }
            }
            catch (Exception ex)
            {

            }
            vm.LoaderVisible = false;
            vm.LoaderRunning = false;

        }

        /// <summary>
        /// Rebuilds Sucursales from a search result and binds it to lstSuc; with no branches it
        /// shows the no-data message instead. Every branch is changed in place before it is added.
        /// </summary>
        public void LoadSucursales(Transaction<PaginationClass<SearchResponse>> transaction)
        {
            Sucursales = new List<Sucursal>();

            if (transaction.Result.Result.Sucursals.Count > 0)
            {
                vm.ShowSucursals = true;
                vm.ShowMessageNotData = false;
                foreach (var sucursal in transaction.Result.Result.Sucursals)
                {
                    // A branch without its own photo takes the photo of its socio, matched by
                    // id_socio; the result stays null when no socio matches.
                    if (string.IsNullOrEmpty(sucursal.foto))
                    {
                        var socio = transaction.Result.Result.Socio.Find(x => x.ID == sucursal.id_socio);
                        sucursal.foto = socio?.foto;
                    }
                    // Dims the image with the open flag as it came from the server;
                    // GetHorarioSucursal below may change negAbierto afterwards, and the sort uses
                    // the updated value.
                    if (!sucursal.negAbierto.Value)
                    {
                        sucursal.OpacityImage = 0.8m;
                    }
                    // The address is the street, exterior number, neighborhood, municipality and
                    // state joined by single spaces.
                    sucursal.direccion = sucursal.calle + " " + sucursal.noExt + " " + sucursal.colonia + " " + sucursal.municipio +
            " " + sucursal.estado;
                    sucursal.TiempoPreparacionUI = "Tiempo de preparación: " + sucursal.TiempoPreparacion;
                    SetQualifySucursal(sucursal, sucursal.calificacion);
                    // Distance keeps two decimals, e.g. 3.14159 becomes 3.14.
                    sucursal.distancia = Math.Round(sucursal.distancia, 2);
                    // A relative photo path gets APIService.URL + "/" in front, and a missing
                    // photo becomes an empty string.
                    sucursal.foto = string.IsNullOrEmpty(sucursal.foto) ? string.Empty : APIService.URL + "/" + sucursal.foto;
                    GetHorarioSucursal(sucursal);
                    Sucursales.Add(sucursal);
                }
                // Sorting on the nullable bool in descending order places open branches (true)
                // before closed ones (false), and branches with null last.
                var Scursales = Sucursales.OrderByDescending(sucursal => sucursal.negAbierto).ToList();
                // ItemsSource is cleared first so that the CollectionView rebinds even when it
                // gets an equal list.
                lstSuc.ItemsSource = null;
                lstSuc.ItemsSource = Scursales;
            }
            else
            {
                vm.ShowSucursals = false;
                vm.ShowMessageNotData = true;
            }
        }

        /// <summary>
        /// Builds one HorariosHelper row per weekly schedule entry and recomputes negAbierto.
        /// Nothing changes when HorarioSemanal is null or empty, and any conversion error is
        /// swallowed, leaving the rows built so far.
        /// </summary>
        private void GetHorarioSucursal(Sucursal sucursal)
        {
            try
            {
                sucursal.HorarioSemanal?.ForEach(horario =>
                {
                    // Each hour is parsed from its string form and converted to local time.
                    var horaInicio = Convert.ToDateTime(horario.horaInicio.ToString()).ToLocalTime();
                    var horaFin = Convert.ToDateTime(horario.horaFin.ToString()).ToLocalTime();
                    var horaInicioT = horaInicio.ToString("hh:mm tt");
                    var horaFinT = horaFin.ToString("hh:mm tt");
                    // Dots and spaces are removed and one space goes back in at index 5: "09:30 p.
                    // m." becomes "09:30pm" and then "09:30 pm". Insert throws on a string shorter
                    // than five characters, which the catch swallows.
                    if (horaInicioT.Contains("."))
                    {
                        horaInicioT = horaInicioT.Replace(".", "");
                    }
                    if (horaInicioT.Contains(" "))
                    {
                        horaInicioT = horaInicioT.Replace(" ", "");
                    }
                    if (horaFinT.Contains("."))
                    {
                        horaFinT = horaFinT.Replace(".", "");
                    }
                    if (horaFinT.Contains(" "))
                    {
                        horaFinT = horaFinT.Replace(" ", "");
                    }
                    horaInicioT = horaInicioT.Insert(5, " ");
                    horaFinT = horaFinT.Insert(5, " ");
                    // An open branch is always marked open; a closed one is marked open only when
                    // AbiertoDiaFestivo is 1. Every schedule entry sets the same value.
                    if (sucursal.abierta.Value)
                    {
                        if (sucursal.AbiertoDiaFestivo == 0)
                        {
                            sucursal.negAbierto = true;
                        }
                        else
                        {
                            sucursal.negAbierto = true;
                        }

                    }
                    else
                    {
                        if (sucursal.AbiertoDiaFestivo == 1)
                        {
                            sucursal.negAbierto = true;
                        }
                        else
                        {
                            sucursal.negAbierto = false;
                        }
                    }
                    // The row text uses 24-hour times, e.g. "09:00 - 18:30", or "Cerrado" for
                    // closed days. Today's row (numeroDia equal to DayOfWeek, with Sunday as 0)
                    // gets the bold style.
                    sucursal.HorariosHelper.Add(
                        new ViewModels.HorariosHelper
                        {
                            Dia = horario.dia,
                            Texto = horario.abierto ? $"{horaInicio:HH:mm} - {horaFin:HH:mm}" : "Cerrado",
                            StyleText = horario.numeroDia.Equals((int)DateTime.Now.DayOfWeek) ? (Style)Application.Current.Resources["Label-Palanquin-Bold"] : (Style)Application.Current.Resources["Label-Palanquin-Regular"]
                        });
                });
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Turns a 0–10 rating into five star icons, one star per two points, with odd values
        /// counting as the lower star: 1–2 gives one star, 3–4 two, 5–6 three, 7–8 four, 9–10 five.
        /// Any other value, including 0 and negatives, gives five empty stars.
        /// </summary>
        private void SetQualifySucursal(Sucursal sucursal, int calificacion)
        {
            switch (calificacion)
            {
                case 1:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_empty";
                        sucursal.star3 = "star_empty";
                        sucursal.star4 = "star_empty";
                        sucursal.star5 = "star_empty";
                    }
                    break;
                case 2:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_empty";
                        sucursal.star3 = "star_empty";
                        sucursal.star4 = "star_empty";
                        sucursal.star5 = "star_empty";
                    }
                    break;
                case 3:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_full";
                        sucursal.star3 = "star_empty";
                        sucursal.star4 = "star_empty";
                        sucursal.star5 = "star_empty";
                    }
                    break;
                case 4:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_full";
                        sucursal.star3 = "star_empty";
                        sucursal.star4 = "star_empty";
                        sucursal.star5 = "star_empty";
                    }
                    break;
                case 5:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_full";
                        sucursal.star3 = "star_full";
                        sucursal.star4 = "star_empty";
                        sucursal.star5 = "star_empty";
                    }
                    break;
                case 6:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_full";
                        sucursal.star3 = "star_full";
                        sucursal.star4 = "star_empty";
                        sucursal.star5 = "star_empty";
                    }
                    break;
                case 7:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_full";
                        sucursal.star3 = "star_full";
                        sucursal.star4 = "star_full";
                        sucursal.star5 = "star_empty";
                    }
                    break;
                case 8:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_full";
                        sucursal.star3 = "star_full";
                        sucursal.star4 = "star_full";
                        sucursal.star5 = "star_empty";
                    }
                    break;
                case 9:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_full";
                        sucursal.star3 = "star_full";
                        sucursal.star4 = "star_full";
                        sucursal.star5 = "star_full";
                    }
                    break;
                case 10:
                    {
                        sucursal.star1 = "star_full";
                        sucursal.star2 = "star_full";
                        sucursal.star3 = "star_full";
                        sucursal.star4 = "star_full";
                        sucursal.star5 = "star_full";
                    }
                    break;
                default:
                    {
                        sucursal.star1 = "star_empty";
                        sucursal.star2 = "star_empty";
                        sucursal.star3 = "star_empty";
                        sucursal.star4 = "star_empty";
                        sucursal.star5 = "star_empty";
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds a further batch of branches from the view model, replacing the list when it is
        /// empty and appending otherwise, then rebinds lstSuc on the main thread because the event
        /// may be raised off the UI thread.
        /// </summary>
        private void Vm_UpdateListEvent(List<Sucursal> sucursals)
        {
            if (Sucursales.Count == 0)
            {
                Sucursales = sucursals;
            }
            else
            {
                Sucursales.AddRange(sucursals);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                lstSuc.ItemsSource = null;
                lstSuc.ItemsSource = Sucursales;
            });
        }

        /// <summary>
        /// Collects the Categoria text of each group in vm.Groups; exceptions while reading the
        /// groups are swallowed.
        /// </summary>
        private void Vm_UpdateCategoriesEvent()
        {

            try
            {
                List<string> CategoriesText = new List<string>();
                foreach (var categoria in vm.Groups)
                {
                    CategoriesText.Add(categoria.Categoria);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Drops the event subscriptions when the page is hidden; OnAppearing subscribes again.
        /// </summary>
        protected override void OnDisappearing()
        {
            Unsuscribe();
            base.OnDisappearing();
        }

        /// <summary>
        /// Asks the cart for its item count and total and writes them to the shared cart button
        /// data, formatted as currency with the current culture. A failed query shows 0 items and a
        /// zero total.
        /// </summary>
        private async void Listener_UpdateTotalsEvent()
        {
            try
            {

                var (Success, Cantidad, Total) = await CarritoHelper.GetInfoGeneral();

                if (Success)
                {
                    App.carritoButtonData.Cantidad = Cantidad.ToString();
                    App.carritoButtonData.Total = Total.ToString("C");
                }
                else
                {
                    App.carritoButtonData.Cantidad = "0";
                    App.carritoButtonData.Total = 0.ToString("C");
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessTurnsPage.xaml.cs", "Listener_UpdateTotalsEvent"));
            }
        }

        /// <summary>
        /// Shows the main content only when there is internet access, and the no-internet panel
        /// otherwise.
        /// </summary>
        private void NetworkService_NetworkListenerEvent()
        {
            if (NetworkService.NetworkStatus == NetworkAccess.Internet)
            {
                ContentMain.IsVisible = true;
                NoInternet.IsVisible = false;
            }
            else
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
            }
        }

        #region Callbacks
        private void SearchPage_SwitchCategorie(string categoria)
        {
        }
        #endregion

        /// <summary>
        /// Fills Giros with the giro name of each business line, sorted with the default string
        /// ordering; errors are swallowed.
        /// </summary>
        private void PushGiros()
        {
            try
            {
                Giros = girosComerciales.Select(gr => gr.giro).ToList();
                Giros.Sort();
            }
            catch (Exception ex)
            {

            }
        }

        private void SetGesture()
        {

        }

        /// <summary>
        /// Removes this page from the navigation stack. IsBusy makes a second quick tap return
        /// early, so the page is removed only once.
        /// </summary>
        private void Close(object sender, EventArgs e)
        {
            if (IsBusy) //VALIDAR CON EL IF PARA EVITAR ENTRAR DOS VECES SEGUIDAS
                return;
            IsBusy = true;
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// The first selection change after the page opens is ignored and only clears
        /// IsFirstOpenedPage.
        /// </summary>
        private void GirosComerciales_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (IsFirstOpenedPage)
                {
                    IsFirstOpenedPage = false;
                    return;
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Opens the cart popup. Guests get the guest popup instead; otherwise OpenShopCar blocks
        /// repeat taps until 500 ms after the push, and closing the cart refreshes the totals.
        /// </summary>
        private async void GoToShop(object sender, EventArgs e)
        {
            if (!OpenShopCar)
                return;
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                OpenShopCar = true;
                return;
            }
            OpenShopCar = false;
            var cart = new ShoppingCarV2();
            cart.Disappearing += (cartSender, args) =>
            {
                UpdateTotalsEvent?.Invoke();
            };
            await PopupNavigation.Instance.PushAsync(cart, true);
            await Task.Delay(500);
            OpenShopCar = true;
        }

        /// <summary>
        /// Opens the search popup at the current address for this business line, only when online
        /// and not already opening, and guests get the guest popup instead.
        /// </summary>
        private async void Search_Tapped(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
                return;

            if (!OpenSearch)
                return;
            if (AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                OpenSearch = true;
                return;
            }
            OpenSearch = false;
            await PopupNavigation.Instance.PushAsync(new Popups.ResultSearchPage(Direccion.latitud, Direccion.longitud, id_actividad_comercial), true);
            OpenSearch = true;


        }

        /// <summary>
        /// Hands the selected branch to ViewSucursal, then clears the selection so the same row can
        /// be tapped again. Clearing raises this handler again with a null item, which the check
        /// above ignores. Nothing happens while a schedule popup is opening (OpenShowSchedule
        /// false).
        /// </summary>
        private void lstSuc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!OpenShowSchedule)
                return;
            if (IsSelectedItem || lstSuc.SelectedItem == null)
            {
                return;
            }
            IsSelectedItem = true;
            var sucursal = lstSuc.SelectedItem as Sucursal;
            ViewSucursal(sucursal);
            lstSuc.SelectedItem = null;
            IsSelectedItem = false;
        }

        /// <summary>
        /// While still offline, retry only runs the shake animation; the content panels switch when
        /// the network listener reports a connection.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
                return;
            }
        }

        /// <summary>
        /// A right swipe removes the page on iOS only, and ExecuteSwipe makes it a single use.
        /// Swipes are ignored after a branch page was opened from this list, until OnAppearing
        /// clears SwipeFromSucursal.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (SwipeFromSucursal)
                return;

            if (e.Direction == SwipeDirection.Right)
            {


                if (!ExecuteSwipe)
                    return;
                ExecuteSwipe = false;


                if (Device.RuntimePlatform == Device.iOS)
                {
                    Navigation.RemovePage(this);
                }

            }
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps handlers from being attached twice when the page
        /// appears again. The total is reset to zero first and then refreshed by the asynchronous,
        /// not-awaited totals update.
        /// </summary>
        protected override void OnAppearing()
        {
            Unsuscribe();
            subscribe();
            CheckDelayTime();
            SwipeFromSucursal = false;
            App.carritoButtonData.Total = 0.ToString("C");
            Listener_UpdateTotalsEvent();
            base.OnAppearing();
        }

        /// <summary>
        /// The first call only records the search time. Later calls compare times of day, so the
        /// date is ignored, and record a new time when the Minutes part of the difference is at
        /// least 1.
        /// </summary>
        private async void CheckDelayTime()
        {
            if (AppEnvironment.IsFirstTimeSearch)
            {
                AppEnvironment.HourLastSearch = DateTime.Now;
                AppEnvironment.IsFirstTimeSearch = false;
                return;
            }
            var diff = DateTime.Now.TimeOfDay - AppEnvironment.HourLastSearch.TimeOfDay;
            if (diff.Minutes >= 1)
            {

                AppEnvironment.HourLastSearch = DateTime.Now;

            }

        }
    }
}
