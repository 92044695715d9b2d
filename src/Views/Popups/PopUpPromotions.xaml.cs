/*
 * Lists combos and discount coupons, lets the user switch between the two lists, and checks a
 * typed or QR-scanned code before redeeming or applying the chosen promotion to locally stored
 * cart records. The constructor wraps each tab and action in a command bound from the XAML, and
 * the PromotiosViewModel set as BindingContext loads the list contents. A combo is redeemed on the
 * server through InformacionController and the reply is written into the local DAO collections. A
 * coupon is applied by placing a CuponHelper on each matching cart record. Boolean flags stop the
 * async handlers from running twice on repeated taps, and network-dependent actions first swap the
 * main stack for a no-internet stack when there is no connection.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.DAO.CuponCarritoDAO;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpPromotions : PopupPage
    {
        /// <summary>
        /// Set around the write of a scan result into the code entry; the scanResult handler
        /// ignores any result that arrives while it is true.
        /// </summary>
        bool IsScanning { get; set; } = false;
        /// <summary>
        /// Re-entry guard for OpenScanQR. It is set on entry and cleared on the permission-refused
        /// path and after the try block, so a second tap during the permission request or scanner
        /// push does nothing.
        /// </summary>
        bool ScanAction { get; set; } = false;
        /// <summary>
        /// Re-entry guard for BtnValidar_Clicked. It is cleared before each early return that
        /// follows its being set, and again after the try block.
        /// </summary>
        bool ValidarAction { get; set; } = false;
        /// <summary>
        /// Shared by ShowDetails and UseCombo, so neither a details popup nor a combo redemption
        /// can start while the other is in progress.
        /// </summary>
        bool UsingAction { get; set; } = false;
        /// <summary>
        /// Backing field for CombosCommand. Like the other command properties, its setter raises
        /// PropertyChanged only when a different instance is assigned.
        /// </summary>
        ICommand _CombosCommand;
        /// <summary>
        /// Runs ShowCombos to switch to the combos tab.
        /// </summary>
        public ICommand CombosCommand
        {
            get => _CombosCommand;
            set
            {
                if (Equals(_CombosCommand, value))
                {
                    return;
                }
                _CombosCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _DescuentosCommand;
        /// <summary>
        /// Runs ShowDescuentos to switch to the discounts tab.
        /// </summary>
        public ICommand DescuentosCommand
        {
            get => _DescuentosCommand;
            set
            {
                if (Equals(_DescuentosCommand, value))
                {
                    return;
                }
                _DescuentosCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _UseDescuentoCommand;
        /// <summary>
        /// Runs UseDescuento. The command parameter must be a CuponInfo, or the handler returns at
        /// once.
        /// </summary>
        public ICommand UseDescuentoCommand
        {
            get => _UseDescuentoCommand;
            set
            {
                if (Equals(_UseDescuentoCommand, value))
                {
                    return;
                }
                _UseDescuentoCommand = value;
                OnPropertyChanged();
            }
        }
        ICommand _UseComboCommand;
        /// <summary>
        /// Runs UseCombo; its parameter is cast to ComboCliente.
        /// </summary>
        public ICommand UseComboCommand
        {
            get => _UseComboCommand;
            set
            {
                if (Equals(_UseComboCommand, value))
                {
                    return;
                }
                _UseComboCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand _OpenScanCommand;
        /// <summary>
        /// Runs OpenScanQR to fill the coupon entry from a QR code.
        /// </summary>
        public ICommand OpenScanCommand
        {
            get => _OpenScanCommand;
            set
            {
                if (Equals(_OpenScanCommand, value))
                {
                    return;
                }
                _OpenScanCommand = value;
                OnPropertyChanged();
            }
        }


        Command seeDetailsCommand;
        /// <summary>
        /// Typed as Command rather than ICommand, unlike the other command properties; it runs
        /// ShowDetails.
        /// </summary>
        public Command SeeDetailsCommand
        {
            get => seeDetailsCommand;
            set
            {
                if (Equals(seeDetailsCommand, value))
                {
                    return;
                }
                seeDetailsCommand = value;
                OnPropertyChanged();
            }
        }


        double startPosition = 0;
        /// <summary>
        /// The same instance as the BindingContext. The tab handlers call its loaders through this
        /// field to refresh the list for the selected tab.
        /// </summary>
        PromotiosViewModel VM;

        public PopUpPromotions()
        {
            InitializeComponent();
            // The view model is created and bound before the commands are assigned.
            BindingContext = VM = new PromotiosViewModel();
            // Each command passes its CommandParameter straight to its handler, which casts it to
            // the type it expects.
            CombosCommand = new Command(ShowCombos);
            DescuentosCommand = new Command(ShowDescuentos);
            UseComboCommand = new Command(UseCombo);
            UseDescuentoCommand = new Command(UseDescuento);
            OpenScanCommand = new Command(OpenScanQR);
            SeeDetailsCommand = new Command(ShowDetails);
        }

        /// <summary>
        /// Turns HasKeyboardOffset off when the coupon entry loses focus and back on 200 ms later.
        /// Returning false from the timer callback makes it run only once.
        /// </summary>
        private void EntryCodeCupon_Unfocused(object sender, FocusEventArgs e)
        {
            HasKeyboardOffset = false;
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                HasKeyboardOffset = true;
                return false;
            });
        }

        /// <summary>
        /// Pushes the combo details popup. UsingAction is released once the push completes, not
        /// when the details popup closes. A parameter that is not a ComboCliente is passed on as
        /// null.
        /// </summary>
        private async void ShowDetails(object obj)
        {
            if (UsingAction) return;
            UsingAction = true;
            ComboCliente combo = obj as ComboCliente;
            await PopupNavigation.Instance.PushAsync(new PopupDetailsComboV2(combo), true);
            UsingAction = false;
        }

        /// <summary>
        /// Reads the cart count and total from CarritoHelper and writes them into the shared cart
        /// button data. The total is currency-formatted with the current culture, so 125.5 becomes
        /// "$125.50" under en-US. On failure both are reset to zero, and exceptions are sent to the
        /// remote error log.
        /// </summary>
        private async void Listener_UpdateTotalsEvent()
        {
            try
            {
                (bool success, int count, double total) = await CarritoHelper.GetInfoGeneral();
                if (success)
                {
                    App.carritoButtonData.Cantidad = count.ToString();
                    App.carritoButtonData.Total = total.ToString("C");
                }
                else
                {
                    App.carritoButtonData.Cantidad = "0";
                    App.carritoButtonData.Total = 0.ToString("C");
                }

            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpPromotions.xaml.cs", "Listener_UpdateTotalsEvent"));
            }

        }
        /// <summary>
        /// Redeems a promotion by its short code and adds the result to the local cart. The server
        /// reply carries a Transaction inside Result, and TipoPromo chooses the payload type: 2 is
        /// parsed as Combo, 1 as Descuento. Any other TipoPromo, or an unsuccessful outer
        /// transaction, ends without any message.
        /// </summary>
        private async void UseCombo(object obj)
        {
            // The connectivity check runs before the UsingAction guard, so it swaps the visible
            // stacks even while another action is running.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackNoInternet.IsVisible = true;
                stackMain.IsVisible = false;
                return;
            }
            if (UsingAction) return;
            UsingAction = true;
            ComboCliente combo = obj as ComboCliente;
            // The loader is removed after the catch, so it is taken down whether or not redemption
            // throws.
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);
                // If combo is null here, the exception is logged by the catch below, and the flag
                // and loader are still cleared.
                Transaction<Object> transaction = await InformacionController.RedeemCupon(combo.codigo_corto);
                if (transaction.IsSuccess())
                {
                    // Result is typed as Object. Serializing it and parsing it back turns the
                    // untyped payload into a Transaction<Object> whose fields can be read.
                    Transaction<Object> res = JsonConvert.DeserializeObject<Transaction<Object>>(JsonConvert.SerializeObject(transaction.Result));
                    // A null inner Result means the server rejected the code, and its Log text is
                    // shown as the error message.
                    if (res.Result == null)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(res.Log, Type.Error, false), true);
                    }
                    else if (res.TipoPromo == 2)
                    {
                        // The inner Result is parsed a second time, now as the concrete Combo
                        // type.
                        Combo comboValidado = JsonConvert.DeserializeObject<Combo>(JsonConvert.SerializeObject(res.Result));
                        // Only a combo with at least one product goes into the cart; an empty one
                        // shows an error alert instead.
                        if (comboValidado.Productos.Count > 0)
                        {
                            AddItemPromotion(comboValidado);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("El combo no contiene productos", Type.Error, false), true);
                        }
                    }
                    else if (res.TipoPromo == 1)
                    {
                        Descuento desceuntoValidado = JsonConvert.DeserializeObject<Descuento>(JsonConvert.SerializeObject(res.Result));
                        // The same rule applies to discounts: only one with at least one product
                        // is added.
                        if (desceuntoValidado.Productos.Count > 0)
                        {
                            AddDescuento(desceuntoValidado);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("El descuento no contiene productos", Type.Error, false), true);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // The log call is not awaited, so the cleanup below does not wait on it.
                _ = CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpPromotions.xaml.cs", "UseCombo"));
            }

            // Cleared before the loader is removed, so a new action can start while the loader's
            // removal animation runs.
            UsingAction = false;
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        /// <summary>
        /// Adds one unit of a discount to the locally stored cart. It inserts a new record when its
        /// ID is not stored yet, and otherwise increments Cantidad. When stock is set and Cantidad
        /// already equals it, a notice is shown and nothing changes. With stock 3 and Cantidad 3
        /// the fourth add is refused; with null stock there is no limit. On success this popup is
        /// closed and a confirmation is shown.
        /// </summary>
        private async Task AddDescuento(Descuento descuento)
        {
            DescuentoShoppingCar descuentoShoppingCar = DescuentoShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == descuento.ID);
            if (descuentoShoppingCar == null)
            {
                DescuentoShoppingCarDAO.Instance.Collection.Insert(new DescuentoShoppingCar(descuento));
            }
            else
            {
                if (descuentoShoppingCar.stock != null && descuentoShoppingCar.Cantidad == descuentoShoppingCar.stock)
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Type.Success, false), true);
                    return;
                }
                descuentoShoppingCar.Cantidad++;
                DescuentoShoppingCarDAO.Instance.Collection.Update(descuentoShoppingCar);
            }

            // This page is removed before the confirmation is pushed, so the alert appears over
            // whatever lay beneath the promotions popup.
            PopupNavigation.Instance.RemovePageAsync(this, true);
            await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento agregado correctamente", Type.Success, false), true);
        }

        /// <summary>
        /// Uses the same insert-or-increment and stock rule as AddDescuento, applied to
        /// ComboShoppingCar records. The combo is converted first and stored only when the
        /// converted record has products. A null Productos list compares as false, so it takes the
        /// same path as an empty one.
        /// </summary>
        private async void AddCombo(Combo combo)
        {
            ComboShoppingCar comboShoppingCar = new ComboShoppingCar(combo);
            if (comboShoppingCar.Productos?.Count > 0)
            {
                // The lookup is by ID, so adding the same combo twice raises the stored quantity
                // instead of creating a second record.
                ComboShoppingCar comboShoppingCarFind = ComboShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == comboShoppingCar.ID);
                if (comboShoppingCarFind == null)
                {
                    ComboShoppingCarDAO.Instance.Collection.Insert(comboShoppingCar);
                }
                else
                {
                    if (comboShoppingCarFind.stock != null && comboShoppingCarFind.Cantidad == comboShoppingCarFind.stock)
                    {
                        PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Type.Success, false), true);
                        return;
                    }

                    comboShoppingCarFind.Cantidad++;
                    ComboShoppingCarDAO.Instance.Collection.Update(comboShoppingCarFind);
                }
                PopupNavigation.Instance.RemovePageAsync(this, true);
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Type.Success, false), true);
            }
            else
            {
                // Reached when the converted combo has no products; nothing is stored and this
                // popup stays open.
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Los productos de este combo no están disponibles.", Type.Error, false), true);
            }
        }

        /// <summary>
        /// Asks for camera permission. If it is refused, offers to open the app's system settings;
        /// if it is granted, pushes ScannerPage and listens to its scanResult event.
        /// </summary>
        private async void OpenScanQR(object obj)
        {
            if (!ScanAction)
            {
                ScanAction = true;
                try
                {
                    var status = await Methods.RequestAsync_Fixed<Permissions.Camera>();
                    if (status != Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        string settings = "Android";
                        // Only iOS gets different settings wording; every other runtime platform
                        // gets the Android label.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            settings = "iPhone";
                        }
                        var response = await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", "En la configuración de " + settings + ", selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no");
                        if (response)
                        {
                            // Opening the settings goes through the platform's IAppSettings
                            // implementation, found through DependencyService.
                            DependencyService.Get<IAppSettings>().OpenAppSettings();
                        }
                        ScanAction = false;
                        return;
                    }
                    ScannerPage scannerPage = new ScannerPage();

                    await PopupNavigation.Instance.PushAsync(scannerPage, true);
                    // The handler is attached after the push has completed. On a result it closes
                    // the scanner and puts the text in the coupon entry, ready for
                    // BtnValidar_Clicked; validation does not start on its own.
                    scannerPage.scanResult += (resultText) =>
                    {
                        if (!IsScanning)
                        {
                            PopupNavigation.Instance.RemovePageAsync(scannerPage, true);
                            IsScanning = true;
                            entryCodeCupon.Text = resultText;
                            IsScanning = false;
                        }
                    };
                }
                catch (Exception ex)
                {
                    _ = CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpPromotions.xaml.cs", "OpenScanQR"));
                }

                // Cleared once the scanner has been pushed, so the guard covers only the
                // permission request and the push, not the time the scanner is open.
                ScanAction = false;
            }

        }
        /// <summary>
        /// Refreshes the cart button totals both when the popup shows and when it leaves, so
        /// changes made inside it are reflected. The refresh is not awaited.
        /// </summary>
        protected override void OnAppearing()
        {
            this.Listener_UpdateTotalsEvent();
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            this.Listener_UpdateTotalsEvent();
            base.OnDisappearing();
        }
        /// <summary>
        /// Applies a coupon to cart records once the cart is known to be non-empty and to hold no
        /// combos. A coupon with no participating branches is set on every cart through SetCupon.
        /// Otherwise, only the stored CuponCarrito records whose branch is in the coupon's list
        /// receive it. IsBusy blocks re-entry and is cleared on each return path after it has been
        /// set.
        /// </summary>
        private async void UseDescuento(object obj)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    stackNoInternet.IsVisible = true;
                    stackMain.IsVisible = false;
                    return;
                }
                CuponInfo cuponSelected = obj as CuponInfo;
                if (cuponSelected == null) return;
                if (IsBusy) return;
                IsBusy = true;
                (bool success, List<Carrito> Carritos, CarritoHelper.STATUS_CODE code) carritos = await CarritoHelper.GetCarrito();


                // The call goes on only when the flag is true and the code is SUCCESS. An empty or
                // null cart list then ends it with a prompt to add products first.
                if (carritos.success && carritos.code == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    if (carritos.Carritos == null || carritos.Carritos.Count == 0)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, para poder usar un descuento primero debes agregar productos a tu carrito", Type.Car, false), true);
                        IsBusy = false;
                        return;
                    }
                }
                else
                {
                    // The two known failure codes end the call after a console message, without
                    // any popup for the user.
                    if (carritos.success == false && carritos.code == CarritoHelper.STATUS_CODE.ERROR_WITH_INTERNET)
                    {
                        Console.WriteLine("ERROR AL DESCARGAR LOS CARRITOS DE LAS SUCURSALES");
                        IsBusy = false;
                        return;
                    }

                    if (carritos.success == false && carritos.code == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("ERROR AL INTENTAR DESCARGAR LOS CARRITOS DE LAS SUCURSALES");
                        IsBusy = false;
                        return;
                    }
                }

                // The coupon is refused while any cart line is not a product, which blocks mixing
                // coupons with combos.
                if (ExistsCombos(carritos.Carritos))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("No fue posible aplicar tu cupón. Tienes un combo agregado en tu carrito.", Type.Error, false), true);
                    IsBusy = false;
                    return;
                }

                // An empty SucursalesParticipantes list means the coupon applies to every branch.
                if (cuponSelected.SucursalesParticipantes.Count.Equals(0))
                {
                    SetCupon(carritos.Carritos, cuponSelected);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento aplicado correctamente", Type.Success, false), true);

                }
                else
                {
                    List<Guid> listSucursalesMatch = new List<Guid>();
                    // Matching is done against the locally stored CuponCarrito records, not the
                    // carts just downloaded. If the coupon lists branches A and B and only A has a
                    // stored record, only A's record is updated.
                    List<CuponCarrito> sucursalesParticipantes = CuponCarritoDAO.Instance.Collection.FindAll().ToList();
                    cuponSelected.SucursalesParticipantes.ForEach(sp =>
                    {
                        CuponCarrito carritoFind = sucursalesParticipantes.Find(x => x.id_sucursal == sp.id_sucursal);
                        if (carritoFind != null)
                        {
                            listSucursalesMatch.Add(carritoFind.id_sucursal);
                        }
                    });
                    if (listSucursalesMatch.Count.Equals(0))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, para poder usar este descuento primero debes agregar productos de las sucursales participantes", Type.Car, false), true);
                        IsBusy = false;
                        return;
                    }
                    listSucursalesMatch.ForEach(s =>
                    {
                        // Find always succeeds here, because each id in listSucursalesMatch was
                        // taken from this same list.
                        CuponCarrito carritoChange = sucursalesParticipantes.Find(x => x.id_sucursal == s);
                        ShoppingCarViewModelV1_1.CuponHelper cuponHelper = new ShoppingCarViewModelV1_1.CuponHelper()
                        {
                            idCupon = cuponSelected.ID,
                            nombreCupon = cuponSelected.nombre,
                            valor = cuponSelected.valor,
                            tipoCupon = cuponSelected.id_tipo_cupon_aplicable,
                            tipoMontoCupon = cuponSelected.id_tipo_monto,
                            codigoCupon = cuponSelected.codigo
                        };
                        carritoChange.Cupon = cuponHelper;
                        CuponCarritoDAO.Instance.Collection.Update(carritoChange);
                    });
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento aplicado correctamente", Type.Success, false), true);
                }
            }
            catch (Exception ex)
            {
            }
            IsBusy = false;
        }


        /// <summary>
        /// Returns true at the first detail line, in any cart, whose IsProduct is false. Any
        /// exception while walking the lists, such as a null list, gives false.
        /// </summary>
        private bool ExistsCombos(List<Carrito> carritos)
        {
            try
            {
                foreach (var c in carritos)
                {
                    foreach (var detalle in c.carritoDetalle)
                    {
                        if (!detalle.IsProduct)
                        {
                            return true;
                        }

                    }
                }
            }
            catch (Exception e)
            {

            }

            return false;
        }

        /// <summary>
        /// Places the same coupon data on every cart, with each cart's own ID as id_carrito, then
        /// writes them all back in one Update on the CuponCarrito collection. If a cart has no ID,
        /// ID.Value throws and nothing is written, because the Update comes after the loop.
        /// </summary>
        private void SetCupon(List<Carrito> carritos, CuponInfo cupon)
        {
            try
            {
                foreach (var c in carritos)
                {
                    {
                        c.Cupon = new ShoppingCarViewModelV1_1.CuponHelper()
                        {
                            idCupon = cupon.ID,
                            nombreCupon = cupon.nombre,
                            valor = cupon.valor,
                            tipoCupon = cupon.id_tipo_cupon_aplicable,
                            tipoMontoCupon = cupon.id_tipo_monto,
                            codigoCupon = cupon.codigo,
                            id_carrito = c.ID.Value
                        };
                    }
                }
                CuponCarritoDAO.Instance.Collection.Update(carritos);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Switches to the discounts tab. It shows the code-entry grid, highlights the discounts
        /// header with the GreenVelnobex resource colour, hides the combo list and asks the view
        /// model for coupons. ShowCombos mirrors it and hides the code-entry grid, so codes can be
        /// typed only on the discounts tab.
        /// </summary>
        void ShowDescuentos(object obj)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackNoInternet.IsVisible = true;
                stackMain.IsVisible = false;
                return;
            }
            gridCodeVal.IsVisible = true;
            stackCombos.BackgroundColor = Color.Transparent;
            stackDescuentos.BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"];
            lblCombos.TextColor = Color.Black;
            lblDescuentos.TextColor = Color.White;
            scrollCombos.IsVisible = false;
            scrollDescuentos.IsVisible = true;
            VM.GetSetCupones();
        }
        void ShowCombos(object obj)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackNoInternet.IsVisible = true;
                stackMain.IsVisible = false;
                return;
            }
            gridCodeVal.IsVisible = false;
            stackCombos.BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"];
            stackDescuentos.BackgroundColor = Color.Transparent;
            lblCombos.TextColor = Color.White;
            lblDescuentos.TextColor = Color.Black;
            scrollCombos.IsVisible = true;
            scrollDescuentos.IsVisible = false;
            VM.GetSetCombos();
        }

        /// <summary>
        /// Removes this popup from the popup stack.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        /// <summary>
        /// Looks up the entered code on the server and passes a valid result to UseCombo or
        /// UseDescuento, depending on its type. Those handlers are not awaited, so ValidarAction is
        /// released as soon as they start; each relies on its own guard.
        /// </summary>
        private async void BtnValidar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    stackNoInternet.IsVisible = true;
                    stackMain.IsVisible = false;
                    return;
                }
                if (!ValidarAction)
                {
                    ValidarAction = true;
                    if (string.IsNullOrEmpty(entryCodeCupon.Text))
                    {

                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa un código de cupón", Type.Error, false), true);
                        ValidarAction = false;
                        return;
                    }
                    // The search coordinates come from the current user's saved address and are
                    // narrowed to float for the request.
                    DireccionCliente direccionCliente = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);
                    Transaction<Transaction<CuponBusqueda>> transaction = await InformacionController.BuscarCupon(entryCodeCupon.Text, (float)direccionCliente.latitud, (float)direccionCliente.longitud);
                    if (transaction.IsSuccess())
                    {
                        Transaction<CuponBusqueda> resBuscarResult = transaction.Result;
                        // An invalid code shows the server's Log text as the error.
                        if (!resBuscarResult.Result.valido)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog(resBuscarResult.Log, Type.Error, false), true);
                            ValidarAction = false;
                            return;
                        }
                        CuponBusqueda busquedaCupon = resBuscarResult.Result;
                        // Any type other than COMBO is handled as a discount coupon.
                        if (busquedaCupon.tipo == TIPO_CODIGO.COMBO)
                        {
                            var comboSingle = busquedaCupon.Combo;
                            UseCombo(comboSingle);
                        }
                        else
                        {
                            var desceuntoSingle = busquedaCupon.Cupon;
                            UseDescuento(desceuntoSingle);
                        }

                    }
                }

            }
            catch (Exception)
            {
            }
            ValidarAction = false;
        }

        /// <summary>
        /// Applies a coupon to SucursalCarrito records rather than the CuponCarrito records that
        /// UseDescuento uses. It needs at least one locally stored product. If the coupon lists no
        /// branches, every branch cart gets a CuponHelper; otherwise, only branch carts whose
        /// IdSucursal is in the coupon's list get one.
        /// </summary>
        private async void AplicarDescuento(CuponInfo cupon)
        {

            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackNoInternet.IsVisible = true;
                stackMain.IsVisible = false;
                return;
            }
            var infoDescuento = cupon;
            var totalCount = ProductoDAO.Instance.Collection.FindAll().ToList();
            if (totalCount.Count().Equals(0) || totalCount == null)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, para poder usar un descuento primero debes agregar productos a tu carrito", Type.Car, false), true);
                return;
            }
            var sucursalesCarrito = SucursalCarritoDAO.Instance.Collection.FindAll().ToList();
            if (infoDescuento.SucursalesParticipantes.Count.Equals(0))
            {
                sucursalesCarrito.ForEach(s =>
                {
                    ShoppingCarViewModelV1_1.CuponHelper cuponHelper = new ShoppingCarViewModelV1_1.CuponHelper()
                    {
                        idCupon = infoDescuento.ID,
                        nombreCupon = infoDescuento.nombre,
                        valor = infoDescuento.valor,
                        tipoCupon = infoDescuento.id_tipo_cupon_aplicable,
                        tipoMontoCupon = infoDescuento.id_tipo_monto,
                        codigoCupon = infoDescuento.codigo
                    };
                    s.CuponHelper = cuponHelper;

                });
                // All branch carts are written back in a single Update call.
                SucursalCarritoDAO.Instance.Collection.Update(sucursalesCarrito);

                await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento aplicado correctamente", Type.Success, false), true);
                return;
            }
            List<Guid> listSucursalesMatch = new List<Guid>();
            infoDescuento.SucursalesParticipantes.ForEach(sp =>
            {
                // Branches in the coupon's list that have no local branch cart are skipped.
                SucursalCarrito carritoFind = sucursalesCarrito.Find(x => x.IdSucursal == sp.id_sucursal);
                if (carritoFind != null)
                {
                    listSucursalesMatch.Add(carritoFind.IdSucursal);
                }
            });
            if (listSucursalesMatch.Count.Equals(0))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Lo sentimos, para poder usar este descuento primero debes agregar productos de las sucursales participantes", Type.Car, false), true);
                return;
            }
            // Each matched branch cart gets its own CuponHelper and is updated one at a time.
            listSucursalesMatch.ForEach(s =>
            {
                SucursalCarrito carritoChange = sucursalesCarrito.Find(x => x.IdSucursal == s);
                ShoppingCarViewModelV1_1.CuponHelper cuponHelper = new ShoppingCarViewModelV1_1.CuponHelper()
                {
                    idCupon = infoDescuento.ID,
                    nombreCupon = infoDescuento.nombre,
                    valor = infoDescuento.valor,
                    tipoCupon = infoDescuento.id_tipo_cupon_aplicable,
                    tipoMontoCupon = infoDescuento.id_tipo_monto,
                    codigoCupon = infoDescuento.codigo
                };
                carritoChange.CuponHelper = cuponHelper;
                SucursalCarritoDAO.Instance.Collection.Update(carritoChange);
            });
            await PopupNavigation.Instance.PushAsync(new AlertDialog("Descuento aplicado correctamente", Type.Success, false), true);
        }
    }
}
