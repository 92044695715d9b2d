/*
 * Shows a side menu popup with the signed-in user's name and photo, and opens the screen each menu
 * row names. The constructor wires three bindable commands, fills in the user header from the
 * global AppEnvironment session, and shows or hides the invitation-code row from the locally
 * stored service configuration. Menu_ItemSelected routes each row by its exact text to a popup or
 * page, guarded by one bool flag per target so repeated taps are ignored while a push is in
 * progress. The QR flow runs OpenQR, then an action sheet, then OpenCameraQR or OpenGalery; both
 * resolve the scanned code through GetMenu and open a business detail or menu page. Signing out
 * runs ExitApp, which leaves LoginPage as the only page and starts CleanAppData to end the server
 * session and wipe local data.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using LiteDB;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Each of these holds the instance most recently created for its menu target; every
        /// selection replaces it with a new one.
        /// </summary>
        private MyOrdersPage orderPage;
        private ShippingAddressesPage adressPage;
        private Redesign.MyProfilePage profilePage;
        private MyFavoritesPage favoritePage;
        private CouponsPage couponsPage;
        private PrivacyPoliciesPage legalPage;
        private Conekta.PaymentMethods paymentMethods;
        private PopUpContacto popUpContacto;
        private VelnobexPoints velnobexPoints;
        private Favors.MyFavors myFavors;
        private Taxi.MyTrips myTrips;
        private ConfirmDialog confirm;
        private Redesign.TutorialV4 TutorialV4;
        /// <summary>
        /// Reentrancy flags: each is set to true before an awaited push and reset afterwards, and
        /// while it is true the matching entry does nothing. Profilepage is shared by "Mi perfil"
        /// and OpenCodeReference, CloseSesionPage by CloseSesion and "Cerrar sesión", and tutorial
        /// by OpenHelp and "Ayuda".
        /// </summary>
        private bool Orderpage=false;
        private bool Adresspage = false;
        private bool Profilepage = false;
        private bool Favoritepage = false;
        private bool Couponspage = false;
        private bool VelnobexPoints = false;
        private bool Legalpage = false;
        private bool PaymentsPage = false;
        private bool ContactPage = false;
        /// <summary>
        /// Read only in Confirm_Confirm, where true makes the "Si" branch return without cleaning
        /// anything.
        /// </summary>
        private bool CloseSession=false;
        /// <summary>
        /// QRPage blocks a second OpenQR while the permission check and action sheet run;
        /// ScannerPage_Disappearing also resets it.
        /// </summary>
        private bool isPageOpen;
        private bool QRPage = false;
        private bool CloseSesionPage;
        private bool MyFavors;
        private bool MyTrips;
        private bool tutorial;
        /// <summary>
        /// Lets the scanner result handler resolve only one code at a time; every exit path of that
        /// handler sets it back to false.
        /// </summary>
        private bool IsScanning = false;
        //Commands
        private ICommand _OpenCodeCommand;
        /// <summary>
        /// Bindable command for the XAML. The setter raises OnPropertyChanged only when the value
        /// changes, so the assignment in the constructor reaches bindings made during
        /// InitializeComponent.
        /// </summary>
        public ICommand OpenCodeCommand
        {
            get { return _OpenCodeCommand; }
            set
            {
                if (object.Equals(_OpenCodeCommand, value))
                    return;
                _OpenCodeCommand = value;
                OnPropertyChanged("OpenCodeCommand");
            }
        }
        private ICommand _HelpCommand;
        /// <summary>
        /// Same change-checked pattern as OpenCodeCommand. Bound to OpenHelp.
        /// </summary>
        public ICommand HelpCommand
        {
            get { return _HelpCommand; }
            set
            {
                if (object.Equals(_HelpCommand, value))
                    return;
                _HelpCommand = value;
                OnPropertyChanged("HelpCommand");
            }
        }
        private ICommand _CloseSesionCommand;
        /// <summary>
        /// Same change-checked pattern. Bound to CloseSesion, which shares its guard flag with the
        /// "Cerrar sesión" menu row.
        /// </summary>
        public ICommand CloseSesionCommand
        {
            get { return _CloseSesionCommand; }
            set
            {
                if (object.Equals(_CloseSesionCommand, value))
                    return;
                _CloseSesionCommand = value;
                OnPropertyChanged("CloseSesionCommand");
            }
        }
        /// <summary>
        /// ExitApp only queues its navigation work on the main thread and returns at once, so the
        /// flag is cleared before that work has run. The guard covers only the synchronous part.
        /// </summary>
        void CloseSesion(object obj)
        {
            if (CloseSesionPage==false)
            {
                CloseSesionPage = true;
                ExitApp();
                CloseSesionPage = false;
            }
        }
        /// <summary>
        /// A new TutorialV4 is built on every call, even when the flag blocks the push; the field
        /// keeps the latest one.
        /// </summary>
        async void OpenHelp(object obj)
        {
            TutorialV4 = new Redesign.TutorialV4();
            if (tutorial == false)
            {
                tutorial = true;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(TutorialV4, true);
                tutorial = false;
            }
        }
        /// <summary>
        /// Used only to fill MenuInterno coordinates. When it is null, the report sends 0 for both
        /// latitude and longitude.
        /// </summary>
        private Plugin.Geolocator.Abstractions.Position position = null;
        private Services.NetworkService NetworkService;
        private Models.DireccionCliente direccionCliente;

        /// <summary>
        /// setValuesUser and RenderViews write to named XAML elements (lblUserName, imgUser,
        /// CodigoInvitado, lblVersion), so they must run after InitializeComponent. The commands
        /// are assigned afterwards through the setters, which notify the bindings.
        /// </summary>
        public MenuPage(Models.DireccionCliente direccionCliente)
        {
            this.direccionCliente = direccionCliente;
            InitializeComponent();
            OpenCodeCommand = new Command(OpenCodeReference);
            HelpCommand = new Command(OpenHelp);
            CloseSesionCommand = new Command(CloseSesion);
            NetworkService = Services.NetworkService.Instance;
            setValuesUser();
            RenderViews();
        }

        /// <summary>
        /// Guests get a fixed label and the default icon, and MiUsuario is not read for them.
        /// Otherwise the name and avatar come from AppEnvironment.MiUsuario, which must be set.
        /// </summary>
        void setValuesUser()
        {
            if (Clases.AppEnvironment.UserInvitado == true)
            {
                lblUserName.Text = "Invitado";
                imgUser.Source = "ic_userdef";
            }
            else
            {
                // This avoids showing the surname twice when nombre already contains it. With
                // nombre "Ana López" and apellidos "López", the label is "Ana López". With nombre
                // "Ana", it becomes "Ana López". A null apellidos becomes "", which every string
                // contains, so nombre is shown alone.
                if ((Clases.AppEnvironment.MiUsuario.Usuario.nombre ?? "").Contains(Clases.AppEnvironment.MiUsuario.Usuario.apellidos ?? ""))
                {
                    lblUserName.Text = Clases.AppEnvironment.MiUsuario.Usuario.nombre ?? "";
                }
                else
                {
                    lblUserName.Text = Clases.AppEnvironment.MiUsuario.Usuario.nombre + " " + Clases.AppEnvironment.MiUsuario.Usuario.apellidos;
                }
                // For manually registered users, foto is a relative path that is joined to the API
                // base URL with "/", or the default icon when it is empty. For other users, foto
                // is used as given. The same rule is repeated in ProfilePage_Disappearing and
                // OnAppearing.
                if (Clases.AppEnvironment.MiUsuario.registroManual == true)
                {
                    imgUser.Source = string.IsNullOrEmpty(Clases.AppEnvironment.MiUsuario.foto) ? "ic_userdef" : Services.APIService.URL + "/" + Clases.AppEnvironment.MiUsuario.foto;
                }
                else
                {
                    imgUser.Source = Clases.AppEnvironment.MiUsuario.foto;
                }
            }
        }
        void RenderViews()
        {
            // Looks up the local configuration record whose ID equals IdSocio. The row is shown
            // only when that record exists and its service list has an active entry with
            // idTipoServicio 5. A missing record, a missing entry or an inactive entry hides it.
            var idConfig = DAO.ConfiguracionesAppDAO.Instance.Collection.FindOne(x => x.ID == Clases.AppEnvironment.IdSocio);
            var check = idConfig?.listaServicios.Find(x => x.idTipoServicio == 5);
            if (check != null && check.activo == true)
                CodigoInvitado.IsVisible = true;
            else
                CodigoInvitado.IsVisible = false;

            var mainDisplayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            if (Device.RuntimePlatform == "iOS")
            {
                var width = mainDisplayInfo.Width;
                var height = mainDisplayInfo.Height;
            }
            // The version label shows the platform's app version string behind a fixed prefix.
            lblVersion.Text = $"Versión " + Xamarin.Essentials.AppInfo.VersionString;
        }
        /// <summary>
        /// Setting SelectedItem to null raises ItemSelected again with a null selection. The null
        /// check ends that second call without doing anything, which is why every branch can clear
        /// the selection first.
        /// </summary>
        private async void Menu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Models.MenuApp;

            if (item != null)
            {

                // Without internet access, the tap only clears the selection: nothing opens and no
                // message is shown.
                if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    ((ListView)sender).SelectedItem = null;
                }
                else
                {
                    // Rows are matched by their exact display text. Text that matches no case
                    // reaches default, which leaves the row selected.
                    switch (item.Item)
                    {
                        case "Ver menú del negocio":
                            ((ListView)sender).SelectedItem = null;
                            OpenQR();

                            break;

                        case "Mis pedidos":
                            ((ListView)sender).SelectedItem = null;

                            // The page and its animation are built before the flag check, so a
                            // blocked tap still creates an instance.
                            orderPage = new MyOrdersPage(false);
                            orderPage.Animation = orderPageAnimation();
                            if (Orderpage == false)
                            {
                                Orderpage = true;
                                // The flag is reset before return, so a guest can tap again later.
                                // The return leaves the whole handler, not just the switch.
                                if (Clases.AppEnvironment.UserInvitado == true)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                                    Orderpage = false;
                                    return;
                                }

                                // Awaiting the push ends once the popup is shown, so the flag only
                                // blocks taps made while it is being pushed.
                                await PopupNavigation.Instance.PushAsync(orderPage, true);
                                Orderpage = false;
                            }
                            break;

                        case "Direcciones de envío":
                            ((ListView)sender).SelectedItem = null;

                            // This entry has no guest check, so guests can open it too; the same
                            // is true of "Legales", "Contacto", "Ayuda" and "Ver menú del
                            // negocio".
                            adressPage = new ShippingAddressesPage();
                            adressPage.Animation = Animation();
                            if (Adresspage == false)
                            {

                                Adresspage = true;
                                await PopupNavigation.Instance.PushAsync(adressPage, true);

                                Adresspage = false;

                            }


                            break;

                        // Same flag-then-guest-check pattern as "Mis pedidos", with the
                        // bottom-entry animation.
                        case "Mis métodos de pago":
                            ((ListView)sender).SelectedItem = null;
                            paymentMethods = new Conekta.PaymentMethods();
                            paymentMethods.Animation = orderPageAnimation();
                            if (PaymentsPage == false)
                            {
                                PaymentsPage = true;
                                if (Clases.AppEnvironment.UserInvitado == true)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                                    PaymentsPage = false;
                                    return;
                                }
                                await PopupNavigation.Instance.PushAsync(paymentMethods, true);

                                PaymentsPage = false;

                            }




                            break;

                        // The profile goes onto the regular navigation stack, not the popup stack.
                        // The menu removes itself only after that push so the profile appears
                        // without the menu over it. Disappearing is hooked so the avatar reflects
                        // changes made on the profile page.
                        case "Mi perfil":
                            ((ListView)sender).SelectedItem = null;
                            if (Profilepage == false)
                            {
                                Profilepage = true;
                                if (Clases.AppEnvironment.UserInvitado == true)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                                    Profilepage = false;
                                    return;
                                }
                                profilePage = new Redesign.MyProfilePage();
                                profilePage.Disappearing += ProfilePage_Disappearing;
                                await Navigation.PushAsync(profilePage);
                                await PopupNavigation.Instance.RemovePageAsync(this, true);

                                Profilepage = false;

                                // This inner break leaves the switch just as the outer one does.
                                break;
                            }
                            break;

                        case "Favoritos":
                            ((ListView)sender).SelectedItem = null;


                            if (Favoritepage == false)
                            {
                                Favoritepage = true;
                                if (Clases.AppEnvironment.UserInvitado == true)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                                    Favoritepage = false;
                                    return;
                                }
                                favoritePage = new MyFavoritesPage(Clases.AppEnvironment.MiUsuario.id_usuario);
                                favoritePage.Animation = Animation();

                                await PopupNavigation.Instance.PushAsync(favoritePage, true);

                                Favoritepage = false;

                            }
                            break;

                        case "Promociones":
                            ((ListView)sender).SelectedItem = null;

                            // Unlike the other entries, the guest check comes before the flag
                            // check, and a new PopUpPromotions is pushed on each tap.
                            if (Clases.AppEnvironment.UserInvitado == true)
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                                Couponspage = false;
                                return;
                            }
                            if (Couponspage == false)
                            {

                                Couponspage = true;
                                await PopupNavigation.Instance.PushAsync(new PopUpPromotions(), true);

                                Couponspage = false;

                            }

                            break;

                        case "Mis recompensas":
                            ((ListView)sender).SelectedItem = null;

                            // The bool flag VelnobexPoints and the type it constructs share a
                            // name; in the new expression the name resolves to the type.
                            if (VelnobexPoints == false)
                            {

                                VelnobexPoints = true;
                                if (Clases.AppEnvironment.UserInvitado == true)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                                    VelnobexPoints = false;
                                    return;
                                }
                                velnobexPoints = new VelnobexPoints();

                                await PopupNavigation.Instance.PushAsync(velnobexPoints, true);

                                VelnobexPoints = false;

                            }


                            break;
                        // Same guarded pattern; the page is built only after the guest check
                        // passes.
                        case "Mis favores":
                            ((ListView)sender).SelectedItem = null;

                            if (MyFavors == false)
                            {

                                MyFavors = true;
                                if (Clases.AppEnvironment.UserInvitado == true)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                                    MyFavors = false;
                                    return;
                                }
                                myFavors = new Favors.MyFavors();
                                myFavors.Animation = orderPageAnimation();
                                await PopupNavigation.Instance.PushAsync(myFavors, true);
                                MyFavors = false;

                            }

                            break;
                        // Same guarded pattern as "Mis favores", with the bottom-entry animation.
                        case "Mis viajes":
                            ((ListView)sender).SelectedItem = null;

                            if (MyTrips == false)
                            {

                                MyTrips = true;
                                if (Clases.AppEnvironment.UserInvitado == true)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                                    MyTrips = false;
                                    return;
                                }
                                myTrips = new Taxi.MyTrips();
                                myTrips.Animation = orderPageAnimation();
                                await PopupNavigation.Instance.PushAsync(myTrips, true);
                                MyTrips = false;

                            }

                            break;
                        case "Legales":
                            ((ListView)sender).SelectedItem = null;

                            legalPage = new PrivacyPoliciesPage();
                            legalPage.Animation = Animation();
                            if (Legalpage == false)
                            {
                                Legalpage = true;

                                await PopupNavigation.Instance.PushAsync(legalPage, true);

                                Legalpage = false;

                            }

                            break;

                        case "Contacto":
                            ((ListView)sender).SelectedItem = null;

                            // Passes along the address given to this menu's constructor.
                            popUpContacto = new PopUpContacto(direccionCliente);
                            popUpContacto.Animation = Animation();
                            if (ContactPage == false)
                            {

                                ContactPage = true;
                                await PopupNavigation.Instance.PushAsync(popUpContacto, true);

                                ContactPage = false;

                            }
                            break;

                        // Same behaviour as OpenHelp and shares its tutorial flag.
                        case "Ayuda":
                            ((ListView)sender).SelectedItem = null;

                            TutorialV4 = new Redesign.TutorialV4();
                            if (tutorial == false)
                            {
                                tutorial = true;
                                await PopupNavigation.Instance.PushAsync(TutorialV4, true);
                                tutorial = false;
                            }
                            break;

                        // Same path as CloseSesionCommand; both go through ExitApp.
                        case "Cerrar sesión":
                            ((ListView)sender).SelectedItem = null;
                            if (CloseSesionPage == false)
                            {
                                CloseSesionPage = true;
                                ExitApp();
                                CloseSesionPage = false;
                            }


                            break;

                        default:
                            break;

                    }



                }
            }
        }
        /// <summary>
        /// Clears Preferences and the stored "pass" entry at once. Then, on the main thread, it
        /// closes all popups, pushes a new LoginPage and starts CleanAppData without awaiting it.
        /// Last, it removes every other page so LoginPage is the only page left on the stack.
        /// </summary>
        void ExitApp()
        {

            Xamarin.Essentials.Preferences.Clear();
            Xamarin.Essentials.SecureStorage.Remove("pass");


            Device.BeginInvokeOnMainThread(async () =>
            {

                await PopupNavigation.Instance.PopAllAsync(true);

                LoginPage loginPage = new LoginPage();
                await Application.Current.MainPage.Navigation.PushAsync(loginPage);

                CleanAppData();
                // ToList takes a snapshot because RemovePage changes NavigationStack, and changing
                // a collection while enumerating it throws.
                foreach (var item in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                {
                    if (item != loginPage)
                    {
                        try
                        {
                            Application.Current.MainPage.Navigation.RemovePage(item);
                        }
                        catch (Exception ex)
                        {

                            throw;
                        }

                    }
                }

            });
        }
        /// <summary>
        /// A guest's session is deleted with its token, and the guest flag is cleared before that
        /// await. A registered user is logged out with the stored email and password. Both paths
        /// read AppEnvironment, so this must run before those fields are nulled.
        /// </summary>
        async Task LogOut()
        {
            if (Clases.AppEnvironment.UserInvitado == true)
            {
                Clases.AppEnvironment.UserInvitado = false;
                await Controller.UsuariosController.DeleteSesionOfInvited(Clases.AppEnvironment.LogInCliente.MiSesion.Token);
            }
            else
            {
                await Controller.UsuariosController.LogOut
                (new Models.UsuarioLogOut()
                {
                    correo = Clases.AppEnvironment.MiUsuario.Usuario.correo,
                    contraseña = Clases.AppEnvironment.MiUsuario.Usuario.contraseña
                }
                );
            }
        }
        /// <summary>
        /// LogOut is awaited first because it dereferences MiUsuario and LogInCliente, which are
        /// set to null right after; doing it the other way round would throw. Next come the
        /// preferences, the stored password, the global session fields, seven local collections and
        /// the singleton state. Callers do not await this method, so it runs alongside their own
        /// work.
        /// </summary>
        async void CleanAppData()
        {
            await LogOut();

            App.IsLogediOS = false;

            Xamarin.Essentials.Preferences.Clear();
            Xamarin.Essentials.SecureStorage.Remove("pass");

            Clases.AppEnvironment.LogInCliente = null;
            Clases.AppEnvironment.TimelinePedido = null;
            Clases.AppEnvironment.MiUsuario = null;
            Clases.AppEnvironment.UserInvitado = false;

            // Query.All matches every document, so each collection is emptied but still exists.
            DAO.ProductoDAO.Instance.Collection.Delete(Query.All());
            DAO.ClienteDAO.Instance.Collection.Delete(Query.All());
            DAO.ChatMensajesInfoDAO.Instance.Collection.Delete(Query.All());
            DAO.ComboShoppingCarDAO.Instance.Collection.Delete(Query.All());
            DAO.ComplementosDAO.Instance.Collection.Delete(Query.All());
            DAO.DescuentoShoppingCarDAO.Instance.Collection.Delete(Query.All());
            DAO.SucursalCarritoDAO.Instance.Collection.Delete(Query.All());

            Singleton.SingletonClass.getInstance.Clean();

        }
        /// <summary>
        /// Flow: check camera permission; when it is denied, offer the app settings and stop. On
        /// Android the menu is closed first. Then a bottom-sheet action sheet offers the camera or
        /// the gallery. ActionSheet returns without waiting for a choice, so the flag is reset once
        /// the sheet is shown. Exceptions are passed to GetInfoDevice.
        /// </summary>
        async void OpenQR()
        {
            try
            {
                if (QRPage == false)
                {
                    QRPage = true;
                    var status = await Clases.Methods.RequestAsync_Fixed<Xamarin.Essentials.Permissions.Camera>();

                    if (status != Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        // Only the wording of the settings message depends on the platform:
                        // "iPhone" on iOS and "Dispositivo" on the rest.
                        string sistemaO = "Dispositivo";
                        if (Device.RuntimePlatform == "iOS")
                        {
                            sistemaO = "iPhone";
                        }
                        if (await DisplayAlert("Esta función requiere acceso a la cámara.", "En la configuración del " + sistemaO + ", selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no"))
                        {
                            DependencyService.Get<Interfaces.IAppSettings>().OpenAppSettings();
                        }
                        QRPage = false;
                        return;
                    }
                    if (Device.RuntimePlatform == "Android")
                    {
                        PopupNavigation.Instance.RemovePageAsync(this, true);
                    }

                    var config = new Acr.UserDialogs.ActionSheetConfig().SetUseBottomSheet(true);
                    config.Message = "Opciones";
                    config.Title = "Escoge una opción";
                    config.SetCancel("Cancelar");
                    config.Add("Escanear QR con cámara", OpenCameraQR, "camera_icon.png");
                    config.Add("Escanear QR con imagen", OpenGalery, "photo_icon.png");
                    Acr.UserDialogs.UserDialogs.Instance.ActionSheet(config);
                    QRPage = false;

                }
            }
            catch (Exception ex)
            {
                Clases.Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "OpenQr");
            }
        }
        /// <summary>
        /// Asks for photo-library access, lets the user pick an image, and scans it for a code. The
        /// first result's DisplayValue is sent to GetMenu. A cancelled pick returns null and ends
        /// the method quietly. The loader is created before the try so the catch can remove it.
        /// </summary>
        async void OpenGalery()
        {
            string sistemaO = "Dispositivo";
            if (Device.RuntimePlatform == "iOS")
            {
                sistemaO = "iPhone";
            }
            var result = await Clases.Methods.RequestAsync_Fixed<Xamarin.Essentials.Permissions.Photos>();
            if (result != Xamarin.Essentials.PermissionStatus.Granted)
            {
                if (await DisplayAlert("Esta función requiere acceso a la geleria.", "En la configuración del " + sistemaO + ", selecciona Velnobex y activa la galeria.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<Interfaces.IAppSettings>().OpenAppSettings();
                }
                return;
            }
            var loader = Clases.Methods.Loader();
            try
            {
                var mediaImage = await Plugin.Media.CrossMedia.Current.PickPhotoAsync();
                if (mediaImage != null)
                {
                    Stream stream = mediaImage.GetStream();
                    // The buffer is sized from stream.Length and handed to the scanner as raw
                    // image bytes.
                    byte[] buffer = new byte[stream.Length];
                    int bytesRead = stream.Read(buffer, 0, buffer.Length);
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    var results = await GoogleVisionBarCodeScanner.Methods.ScanFromImage(buffer);
                    // With no code found, the method returns before the loader is pushed, so there
                    // is nothing to remove.
                    if (results.Count.Equals(0))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El código QR es incorrecto", Type.Error), true);
                        return;
                    }
                    else
                    {
                        // Guests are reported with id_cliente 0; registered users are reported
                        // with their user ID.
                        var menuExterno = new Models.MenuInterno()
                        {
                            id_cliente = Clases.AppEnvironment.UserInvitado == false ? Clases.AppEnvironment.MiUsuario.id_usuario : 0,
                            latitud = position == null ? Convert.ToDecimal(0.0m) : Convert.ToDecimal(position.Latitude),
                            longitud = position == null ? Convert.ToDecimal(0.0m) : Convert.ToDecimal(position.Longitude)
                        };
                        await PopupNavigation.Instance.PushAsync(loader, true);
                        var transMenu = await Controller.InformacionController.GetMenu(results[0].DisplayValue);
                        if (transMenu.IsSuccess())
                        {
                            // A successful call with no branch in its result counts as an invalid
                            // code. The loader is removed here because this return skips the
                            // removal further down.
                            if (transMenu.Result.Result == null)
                            {
                                PopupNavigation.Instance.PushAsync(new AlertDialog("Código de sucursal inválido", Type.Error), true);
                                PopupNavigation.Instance.RemovePageAsync(loader, true);
                                IsScanning = false;
                                return;
                            }
                            // The branch ID must be set before the report is sent.
                            menuExterno.id_sucursal_negocio = transMenu.Result.Result.ID;
                            await Controller.CoreController.SendInfoMenuInterno(menuExterno);
                            if (transMenu.Result.Result.MenuInfo == null)
                            {
                                // When the response has no menu, the branch stored in the login
                                // data is preferred if its ID matches; otherwise the branch object
                                // from the server response is shown. A response with a menu opens
                                // BusinessMenu instead.
                                var xxx = Clases.AppEnvironment.LogInCliente.Sucursales.Find(x => x.ID.Equals(transMenu.Result.Result.ID));
                                if (xxx != null)
                                {
                                    await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(xxx), true);
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(transMenu.Result.Result), true);
                                }
                               
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new BusinessMenu(transMenu.Result.Result), true);
                               
                            }
                        }
                        else
                        {
                            PopupNavigation.Instance.PushAsync(new AlertDialog("Código de sucursal inválido", Type.Error), true);
                           
                        }
                    }
                    // This removes the loader on the success and error-alert paths; the early
                    // returns above handle it themselves.
                    PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
            catch (Exception ex)
            {
                 PopupNavigation.Instance.RemovePageAsync(loader, true);
                await Controller.CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "LoginPage.xaml.cs", "BusinessQR"));
            }
        }
        /// <summary>
        /// The scanner page is pushed first and scanResult is subscribed afterwards. Each result is
        /// handled on the main thread, and IsScanning discards results that arrive while one is
        /// still being resolved. Every path through the handler removes the scanner page and the
        /// loader. Disappearing resets QRPage.
        /// </summary>
        async void OpenCameraQR()
        {
            var scannerPage = new ScannerPage();
            await PopupNavigation.Instance.PushAsync(scannerPage, true);
            scannerPage.scanResult += (resultText) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (IsScanning == false)
                    {
                        IsScanning = true;
                        // Same request shape as in OpenGalery: guests report id 0, and a null
                        // position reports zero coordinates.
                        var menuExterno = new Models.MenuInterno()
                        {
                            id_cliente = Clases.AppEnvironment.UserInvitado == false ? Clases.AppEnvironment.MiUsuario.id_usuario : 0,
                            latitud = position == null ? Convert.ToDecimal(0.0m) : Convert.ToDecimal(position.Latitude),
                            longitud = position == null ? Convert.ToDecimal(0.0m) : Convert.ToDecimal(position.Longitude)
                        };
                        var loader = Clases.Methods.Loader();
                        try
                        {
                            // The inner block is awaited, so an exception thrown inside it reaches
                            // the catch below, which resets the flag and removes both pages.
                            await Device.InvokeOnMainThreadAsync(async () =>
                            {
                                await PopupNavigation.Instance.PushAsync(loader, true);
                                var transMenu = await Controller.InformacionController.GetMenu(resultText);
                                if (transMenu.IsSuccess())
                                {
                                    // An empty result means an invalid code. This path alerts,
                                    // closes both the loader and the scanner, and frees IsScanning
                                    // before returning.
                                    if (transMenu.Result.Result == null)
                                    {
                                        PopupNavigation.Instance.PushAsync(new AlertDialog("Código de sucursal inválido", Type.Error), true);
                                        PopupNavigation.Instance.RemovePageAsync(loader, true);
                                        PopupNavigation.Instance.RemovePageAsync(scannerPage, true);
                                        IsScanning = false;
                                        return;

                                    }
                                    menuExterno.id_sucursal_negocio = transMenu.Result.Result.ID;
                                    await Controller.CoreController.SendInfoMenuInterno(menuExterno);
                                    if (transMenu.Result.Result.MenuInfo == null)
                                    {

                                        // Same choice as in OpenGalery: the locally stored branch
                                        // is used when IDs match, otherwise the server's branch
                                        // object.
                                        var xxx = Clases.AppEnvironment.LogInCliente.Sucursales.Find(x => x.ID.Equals(transMenu.Result.Result.ID));
                                        if (xxx != null)
                                        {
                                            await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(xxx), true);
                                        }
                                        else
                                        {
                                            await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(transMenu.Result.Result), true);
                                        }
                                        
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new BusinessMenu(transMenu.Result.Result), true);
                                    }
                                }
                                else
                                {
                                    PopupNavigation.Instance.PushAsync(new AlertDialog("Código de sucursal inválido", Type.Error), true);
                                }
                                // Reached after the detail page, the menu page or the failure
                                // alert. The scanner and loader close, and the next scan can be
                                // handled.
                                PopupNavigation.Instance.RemovePageAsync(scannerPage, true);
                                PopupNavigation.Instance.RemovePageAsync(loader, true);
                                IsScanning = false;
                            });
                        }
                        catch (Exception ex)
                        {
                            IsScanning = false;
                            PopupNavigation.Instance.RemovePageAsync(loader, true);
                            PopupNavigation.Instance.RemovePageAsync(scannerPage, true);
                            await Controller.CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "LoginPage.xaml.cs", "BusinessQR"));
                        }
                    }
                });
            };
            scannerPage.Disappearing += ScannerPage_Disappearing;
        }
        /// <summary>
        /// Runs when the scanner page goes away, so a new OpenQR can start.
        /// </summary>
        private void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            QRPage = false;
        }
        /// <summary>
        /// Shares the Profilepage flag with "Mi perfil", so the two cannot push at the same time.
        /// Guests see PopUpInvitado instead. Disappearing is hooked to refresh the avatar when the
        /// reference-code popup closes.
        /// </summary>
        async void OpenCodeReference(object obj)
        {
            if (Profilepage == false)
            {
                Profilepage = true;
                if (Clases.AppEnvironment.UserInvitado == true)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                    Profilepage = false;
                    return;
                }
                var referenceCode = new ReferenceCode();
                referenceCode.Disappearing += ProfilePage_Disappearing;
                referenceCode.Animation = Animation();
                await PopupNavigation.Instance.PushAsync(referenceCode, true);

                Profilepage = false;

            }
        }

        /// <summary>
        /// This may run after CleanAppData has set MiUsuario to null, which the early return
        /// handles. Otherwise the avatar uses the same manual-registration rule as setValuesUser.
        /// </summary>
        private void ProfilePage_Disappearing(object sender, EventArgs e)
        {
            if (Clases.AppEnvironment.MiUsuario == null)
                return;
            if (Clases.AppEnvironment.MiUsuario.registroManual == true)
            {
                imgUser.Source = string.IsNullOrEmpty(Clases.AppEnvironment.MiUsuario.foto) ? "ic_userdef" : Services.APIService.URL + "/" + Clases.AppEnvironment.MiUsuario.foto;
            }
            else
            {
                imgUser.Source = Clases.AppEnvironment.MiUsuario.foto;
            }
        }

        /// <summary>
        /// Handles the answer from a confirmation dialog. "No" removes the dialog held in confirm.
        /// "Si" starts CleanAppData without awaiting it, closes all popups and returns to the root
        /// page, unless CloseSession is true.
        /// </summary>
        async void Confirm_Confirm(Evento ev)
        {

            switch (ev)
            {
                case Evento.No:

                    await PopupNavigation.Instance.RemovePageAsync(confirm, true);

                    break;

                case Evento.Si:

                    if (CloseSession) return;
                    CleanAppData();
                    Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                    await Navigation.PopToRootAsync();

                    break;


                default:
                    break;
            }
        }

        /// <summary>
        /// Scale animation that enters and leaves at the top: 1.2 scale, 400 ms each way, spring
        /// easing, and no background animation. Used for addresses, favorites, legal, contact and
        /// the reference code.
        /// </summary>
        private Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation Animation()
        {
            var animation = new Rg.Plugins.Popup.Animations.ScaleAnimation()
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
            };
            animation.DurationIn = 400;
            animation.DurationOut = 400;
            animation.EasingIn = Easing.SpringIn;
            animation.EasingOut = Easing.SpringOut;
            animation.HasBackgroundAnimation = false;
            return animation;
        }

        /// <summary>
        /// Same as Animation except that it enters and leaves at the bottom. Used for orders,
        /// payment methods, favors and trips.
        /// </summary>
        private Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation orderPageAnimation()
        {
            var animation = new Rg.Plugins.Popup.Animations.ScaleAnimation()
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
            };
            animation.DurationIn = 400;
            animation.DurationOut = 400;
            animation.EasingIn = Easing.SpringIn;
            animation.EasingOut = Easing.SpringOut;
            animation.HasBackgroundAnimation = false;
            return animation;
        }

        /// <summary>
        /// The back button also closes this menu. Its removal is not awaited, and the base result
        /// is returned unchanged.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
            return base.OnBackButtonPressed();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only a left swipe closes the menu; other directions are ignored.
        /// </summary>
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Left)
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        /// <summary>
        /// Refreshes the avatar every time the menu appears, because the photo can change while the
        /// menu is hidden. For non-guests MiUsuario must be set, since it is read without a null
        /// check.
        /// </summary>
        protected override void OnAppearing()
        {
            if (Clases.AppEnvironment.UserInvitado == false)
            {
                if (Clases.AppEnvironment.MiUsuario.registroManual == true)
                {
                    imgUser.Source = string.IsNullOrEmpty(Clases.AppEnvironment.MiUsuario.foto) ? "ic_userdef" : Services.APIService.URL + "/" + Clases.AppEnvironment.MiUsuario.foto;
                }
                else
                {
                    imgUser.Source = Clases.AppEnvironment.MiUsuario.foto;
                }
            }
            else
            {
                imgUser.Source = "ic_userdef";
            }
            base.OnAppearing();
        }
    }
}
