/*
 * Handles the home page's events and helpers. Two methods fetch a combo or a discount from the
 * server and add one unit of it to the locally stored cart, returning a (success, message) pair.
 * SetProductsValue recomputes the cart count and total labels from the local collections and runs
 * after each cart change and when certain popups close. The other handlers open popups (menu,
 * orders, search, categories, close session) with scale animations and refresh the avatar and
 * greeting afterwards. Boolean fields such as MenuPage, PedidoPage and ActionTryConnection stop a
 * second tap from starting the same action while the first is still running.
 */
using Acr.UserDialogs;
using BarcodeScanner.XF;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.Text.Json;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Views
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Pushes a loader, asks the server for the discount by branch and ID, then adds one unit
        /// to the DescuentoShoppingCar collection. If no entry with that ID exists, a new one is
        /// inserted; otherwise its Cantidad goes up by one. Every return path requests removal of
        /// the loader. The result is false with a Spanish reason for an inactive discount,
        /// exhausted stock, a failed transaction or an exception.
        /// </summary>
        private async Task<(bool, string)> GetDescuento(ComboClienteLogIn combo)
        {
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                var transaction = await InformacionController.GetDescuento(combo.id_sucursal, combo.ID);
                var transCombo = transaction;
                if (transCombo.IsSuccess())
                {
                    // Only an explicit activo of false rejects the discount here; a null activo is
                    // not treated as inactive.
                    if (transCombo.Result?.activo == false)
                    {
                        PopupNavigation.Instance.RemovePageAsync(loader);

                        return (false, "El descuento ya no esta disponible");
                    }

                    var existe = DescuentoShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == transCombo.Result.ID);

                    if (existe == null)
                    {
                        var nuevo = new DescuentoShoppingCar(transCombo.Result);
                        DescuentoShoppingCarDAO.Instance.Collection.Insert(nuevo);
                    }
                    else
                    {
                        // Stock is checked only when increasing an existing entry, and a null
                        // stock never blocks. Example: with stock 3 and Cantidad 3 the add is
                        // refused; with Cantidad 2 it goes ahead and Cantidad becomes 3.
                        if (transCombo.Result.stock <= existe.Cantidad && transCombo.Result.stock != null)
                        {
                            PopupNavigation.Instance.RemovePageAsync(loader);

                            return (false, "Sin más productos en existencia");
                        }

                        existe.Cantidad = existe.Cantidad + 1;
                        DescuentoShoppingCarDAO.Instance.Collection.Update(existe);
                    }

                    // Refreshes the header labels so they include the unit just stored.
                    SetProductsValue();

                    PopupNavigation.Instance.RemovePageAsync(loader);
                }
                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    return (false, "Ocurrió un problema con el servidor");
                }

                return (true, "Descuento añadido al carrito");
            }
            catch (Exception e)
            {
                // If PushAsync itself threw, the loader is not on the stack, so it is removed only
                // when it is still there.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    PopupNavigation.Instance.RemovePageAsync(loader);
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "HomePage.xaml.cs", "GetDescuento"));
            }
            // Reached only after an exception, because every other path returns inside the try.
            return (false, "Ocurrió un error en la operación");
        }

        /// <summary>
        /// Same flow and stock rule as GetDescuento, but it calls the combo endpoint and stores the
        /// result in the ComboShoppingCar collection.
        /// </summary>
        private async Task<(bool, string)> GetComboSelected(ComboClienteLogIn combo)
        {
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                var transaction = await InformacionController.GetCombo(combo.id_sucursal, combo.ID);
                var transCombo = transaction;
                if (transCombo.IsSuccess())
                {
                    if (transCombo.Result?.activo == false)
                    {
                        PopupNavigation.Instance.RemovePageAsync(loader);

                        return (false, "El combo ya no esta disponible");
                    }

                    var existe = ComboShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == transCombo.Result.ID);

                    if (existe == null)
                    {
                        var nuevo = new ComboShoppingCar(transCombo.Result);
                        ComboShoppingCarDAO.Instance.Collection.Insert(nuevo);
                    }
                    else
                    {
                        // A null stock means no limit; otherwise the entry cannot grow past the
                        // stock the server reports.
                        if (transCombo.Result.stock <= existe.Cantidad && transCombo.Result.stock != null)
                        {
                            PopupNavigation.Instance.RemovePageAsync(loader);

                            return (false, "Sin más productos en existencia");
                        }

                        existe.Cantidad = existe.Cantidad + 1;
                        ComboShoppingCarDAO.Instance.Collection.Update(existe);
                    }

                    SetProductsValue();

                    PopupNavigation.Instance.RemovePageAsync(loader);
                }
                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    return (false, "Ocurrió un problema con el servidor");
                }

                return (true, "Combo añadido al carrito");
            }
            catch (Exception e)
            {
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    PopupNavigation.Instance.RemovePageAsync(loader);
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "HomePage.xaml.cs", "GetComboSelected"));
            }
            return (false, "Ocurrió un error en la operación");
        }

        /// <summary>
        /// The flag is cleared as soon as PushAsync completes, so it only blocks taps that arrive
        /// while the popup is still being pushed, not for as long as it stays open.
        /// </summary>
        private async void Menu_Clicked(object sender, EventArgs e)
        {
            if (!CloseSesionPage)
            {
                CloseSesionPage = true;
                await PopupNavigation.Instance.PushAsync(new PopUpCloseSesion());
                CloseSesionPage = false;
            }
        }

        /// <summary>
        /// Same guard as Menu_Clicked: PedidoPage resets once the push finishes, not when the
        /// orders page closes.
        /// </summary>
        private async void Pedido_Clicked(object sender, EventArgs e)
        {
            if (!PedidoPage)
            {
                PedidoPage = true;
                var page = new MyOrdersPage(false, 0);
                page.Animation = orderPageAnimation();
                await PopupNavigation.Instance.PushAsync(page);
                PedidoPage = false;
            }
        }

        /// <summary>
        /// Bottom entry and exit at 1.2 scale with spring easing, 400 ms each way; used by
        /// Pedido_Clicked.
        /// </summary>
        Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation orderPageAnimation()
        {
            return new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 400,
                DurationOut = 400,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };
        }

        /// <summary>
        /// Attached to the menu popup's Disappearing event in TapGestureRecognizer_Tapped. It
        /// reopens the menu button by clearing MenuPage, then re-reads the avatar, greeting and
        /// cart totals from AppEnvironment.MiUsuario and the local collections.
        /// </summary>
        private async void Menu_Disappearing(object sender,
           EventArgs e)
        {
            try
            {
                MenuPage = false;


                // MenuPage is reset before this check, so the menu can be opened again even when
                // there is no current user.
                if (AppEnvironment.MiUsuario == null)
                    return;

                // For manually registered users, foto is joined to APIService.URL with a slash,
                // and an empty value falls back to the bundled ic_userdef image; for other users,
                // foto is used as the image source unchanged.
                if (AppEnvironment.MiUsuario.registroManual)
                {
                    imgUser.Source = string.IsNullOrEmpty(AppEnvironment.MiUsuario.foto) ? "ic_userdef" :
              APIService.URL + "/" + AppEnvironment.MiUsuario.foto;
                }
                else
                {
                    imgUser.Source = AppEnvironment.MiUsuario.foto;
                }

                lblSaludo.Text = AppEnvironment.MiUsuario.Usuario.nombre + " " + AppEnvironment.MiUsuario.Usuario.apellidos;

                SetProductsValue();
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "Menu_Disappearing"));
            }
        }

        /// <summary>
        /// Refreshes the totals first, then updates the avatar only when the session is not a
        /// guest; unlike Menu_Disappearing, it leaves the greeting alone.
        /// </summary>
        private void ShoppingCarPage_Disappearing(object sender, EventArgs e)
        {
            SetProductsValue();
            if (!AppEnvironment.UserInvitado)
            {
                if (AppEnvironment.MiUsuario.registroManual)
                {
                    imgUser.Source = string.IsNullOrEmpty(AppEnvironment.MiUsuario.foto) ? "ic_userdef" :
                       APIService.URL + "/" + AppEnvironment.MiUsuario.foto;
                }
                else
                {
                    imgUser.Source = AppEnvironment.MiUsuario.foto;
                }
            }
        }

        /// <summary>
        /// Same shape as orderPageAnimation but slower, 600 ms each way.
        /// </summary>
        Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation scaleAnimationBottom()
        {
            var scaleAnimation = new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 600,
                DurationOut = 600,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };

            return scaleAnimation;
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the search popup for the current Direccion from the top. The push is not awaited
        /// and there is no busy flag, so repeated taps can stack several popups.
        /// </summary>
        private void Search_Tap(object sender, EventArgs e)
        {
            PopUpSearch popup = new PopUpSearch(Direccion);
            var scaleAnimation = new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 600,
                DurationOut = 600,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };

            popup.Animation = scaleAnimation;

            PopupNavigation.Instance.PushAsync(popup, true);
        }

        /// <summary>
        /// Inverts the base result. When the base page does not handle the press, true is returned
        /// so the press is consumed and the home page stays; when the base handles it, false is
        /// returned.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (base.OnBackButtonPressed() is false)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The user fields are read without a null check. If that throws, the catch still clears
        /// App.isPageOpen, but base.OnAppearing is skipped on that path.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                if (AppEnvironment.MiUsuario.registroManual)
                {
                    imgUser.Source = string.IsNullOrEmpty(AppEnvironment.MiUsuario.foto) ? "ic_userdef" :
               APIService.URL + "/" + AppEnvironment.MiUsuario.foto;
                }
                else
                {
                    imgUser.Source = AppEnvironment.MiUsuario.foto;
                }

                App.Vista = "Home";
                App.isPageOpen = false;

                base.OnAppearing();
            }
            catch (Exception ex)
            {
                App.isPageOpen = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "OnAppearing"));
            }
        }

        /// <summary>
        /// The count adds product cantidad, combo Cantidad and discount Cantidad. The total takes
        /// each product's import as it stands, each combo's precioCombo times Cantidad, and for
        /// each discount the sum of its products' precioDescuento times cantidad multiplied by the
        /// discount's Cantidad. Example: a discount with items 50×1 and 30×2 is 110 per unit, so a
        /// Cantidad of 2 adds 220. The total is formatted as currency in the current culture.
        /// Because the method is async void, callers continue without waiting and errors are only
        /// logged.
        /// </summary>
        private async void SetProductsValue()
        {
            try
            {
                var productos = ProductoDAO.Instance.Collection.FindAll().ToList();
                var combos = ComboShoppingCarDAO.Instance.Collection.FindAll().ToList();
                var descuentos = DescuentoShoppingCarDAO.Instance.Collection.FindAll().ToList();

                lblCantidad.Text = string.Format("{0}", productos.Sum(x => x.cantidad) + combos.Sum(x => x.Cantidad) + descuentos.Sum(x => x.Cantidad));

                lblTotal.Text = (productos.Sum(x => x.import) + combos.Sum(x => x.precioCombo * x.Cantidad) + descuentos.Sum(x => x.Productos.Sum(a => a.precioDescuento * a.cantidad) * x.Cantidad)).ToString("C");
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "HomePage.xaml.cs", "SetProductsValue"));
            }
        }

        #region Metodos Consulta
        /// <summary>
        /// Searches for branches of the given commercial category near Direccion. When none come
        /// back, it shows SadPage with the category name, or "Seleccionada" if the category is not
        /// found; otherwise it opens CategoriesPage. The incoming giro argument is overwritten
        /// before use. CategoriasInfo is cleared on every path except the offline early return.
        /// </summary>
        private async void GetCategorias(int id_GiroComeercial, string giro = null)
        {
            // When offline, only the no-internet view is shown; no loader is pushed and
            // CategoriasInfo is left unchanged.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                vm.VisibleNoInternet = true;
                vm.VisibleMain = false;
                return;
            }

            var loader = Methods.Loader();

            try
            {
                var scaleAnimation = new Rg.
                    Plugins.Popup.Animations.ScaleAnimation
                {
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                    ScaleIn = 1.2,
                    ScaleOut = 1.2,
                    DurationIn = 400,
                    DurationOut = 400,
                    EasingIn = Easing.SpringIn,
                    EasingOut = Easing.SpringOut,
                    HasBackgroundAnimation = false
                };

                await PopupNavigation.Instance.PushAsync(loader);

                var transaction = await InformacionController.Search((double)Convert.ToDouble(Direccion.latitud), (double)Convert.ToDouble(Direccion.longitud),"giro", 1, 80,id_GiroComeercial);

                if (transaction.IsSuccess())
                {
                    // This lookup can return null. Only the empty-result branch substitutes a
                    // fallback name; the CategoriesPage branch reads giro directly.
                    var giroComercial = AppEnvironment.LogInCliente.GirosComerciales.Find(x => x.ID == id_GiroComeercial);
                    

                    PopupNavigation.Instance.RemovePageAsync(loader);

                    if (transaction.Result.Result.Sucursals.Count == 0)
                    {
                        giro = giroComercial == null ? "Seleccionada" : giroComercial.giro;
                        await PopupNavigation.Instance.PushAsync(new SadPage(giro));
                        CategoriasInfo = false;
                        return;
                    }

                    var categoriasPage = new CategoriesPage(giroComercial.giro, transaction, id_GiroComeercial)
                    {
                        Animation = scaleAnimation
                    };

                    await PopupNavigation.Instance.PushAsync(categoriasPage);
                    // The handler is attached after the push completes; it reloads the home data
                    // when the categories page closes.
                    categoriasPage.Disappearing += CategoriasPage_Disappearing;
                    CategoriasInfo = false;
                }
                else
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Error al obtener lugares cerca de tu ubicación", Popups.Type.Error));
                    CategoriasInfo = false;
                }
            }
            catch (Exception e)
            {
                PopupNavigation.Instance.RemovePageAsync(loader);
                CategoriasInfo = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "HomePage.xaml.cs", "GetCategorias"));
            }
        }

        /// <summary>
        /// When online, it gives the current Direccion back to the view model and reloads the home
        /// data from its coordinates, which are converted to float here. When offline, it switches
        /// to the no-internet view.
        /// </summary>
        private void CategoriasPage_Disappearing(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                var aux = DireccionClienteDAO.Instance.Collection.FindOne(x => x.favorita && x.id_cliente == AppEnvironment.MiUsuario.id_usuario);

                vm.Direccion = Direccion;

                vm.GetInfo((float)Convert.ToDouble(Direccion.latitud), (float)Convert.ToDouble(Direccion.longitud), false);
                vm.VisibleMain = true;
                vm.VisibleNoInternet = false;
            }
            else
            {
                vm.VisibleMain = false;
                vm.VisibleNoInternet = true;
            }
        }
        #endregion
        /// <summary>
        /// Opens the side menu sliding in from the left, with a short vibration on Android only.
        /// Unlike the other busy flags, MenuPage stays set for as long as the menu is open, because
        /// only Menu_Disappearing clears it.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!MenuPage)
            {
                MenuPage = true;

                if (Device.RuntimePlatform == "Android")
                    Vibration.Vibrate(TimeSpan.FromMilliseconds(100));

                MenuPage menuPage = new MenuPage(vm.Direccion);

                var scaleAnimation = new Rg.Plugins.Popup.Animations.ScaleAnimation
                {
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Left,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Left,
                    ScaleIn = 1.2,
                    ScaleOut = 1.2,
                    DurationIn = 400,
                    DurationOut = 400,
                    EasingIn = Easing.SpringIn,
                    EasingOut = Easing.SpringOut,
                    HasBackgroundAnimation = false
                };

                menuPage.Animation = scaleAnimation;

                menuPage.Disappearing += Menu_Disappearing;

                await PopupNavigation.Instance.PushAsync(menuPage, true);
            }
        }

        /// <summary>
        /// Setting SelectedItem back to null lets the same row be tapped again. That reset raises
        /// ItemSelected once more with a null item, which the null check ignores.
        /// </summary>
        private async void ListProduct_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (((ListView)sender).SelectedItem != null)
                {
                    ViewInfoSucursal(e.SelectedItem);
                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                // Clears the InfoSucursal flag so a failed attempt does not leave branch details
                // blocked.
                InfoSucursal = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "ViewInfoSucursal"));
            }
        }

        /// <summary>
        /// Calls ListProduct.OnDestroy each time the page disappears, before the base handling
        /// runs.
        /// </summary>
        protected override void OnDisappearing()
        {
            ListProduct.OnDestroy();
            base.OnDisappearing();
        }

        /// <summary>
        /// ActionTryConnection stops overlapping retries. With a connection, GetAddress reloads the
        /// data and the main view is shown. Without one, the loader is pushed and its removal
        /// requested at once, and the no-internet view stays visible. The loader is created even
        /// when a retry is already running, but it is only pushed in the offline branch.
        /// </summary>
        private async void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            var loader = Methods.Loader();

            if (!ActionTryConnection)
            {
                ActionTryConnection = true;

                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    GetAddress();
                    vm.VisibleNoInternet = false;
                    vm.VisibleMain = true;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(loader);
                    vm.VisibleNoInternet = true;
                    vm.VisibleMain = false;
                    PopupNavigation.Instance.RemovePageAsync(loader);
                }

                ActionTryConnection = false;
            }
        }
    }
}
