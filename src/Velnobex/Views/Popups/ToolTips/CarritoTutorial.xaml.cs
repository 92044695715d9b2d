/*
 * A shopping-cart popup runs a guided tour of the checkout. It exposes bindable commands for
 * removing items, applying, scanning and removing coupons, and entering a cash amount. It also
 * shows a chain of tooltips, where each tooltip opens when the previous one closes. The view model
 * comes from the page's BindingContext, and the constructor must obtain it before wiring events
 * and calling Load. Item removal updates both the local storage collections and the in-memory
 * branch summary in Sucursal, and closes this popup once that summary has no products left. Two
 * boolean flags keep the coupon scanner from being opened twice or handling a scan result
 * re-entrantly.
 */
using Acr.UserDialogs;
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using Color = Xamarin.Forms.Color;

namespace Velnobex.Views.Popups.ToolTips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarritoTutorial : PopupPage
    {

        /// <summary>
        /// Set from BindingContext in the constructor. DeleteProduct changes its Height,
        /// ShowTooltips reads its ExistData, and its ReturnValuesEvent is subscribed for the page's
        /// lifetime.
        /// </summary>
        ShoppingCarTutoViewModel VM;


        private List<AreasCobertura> AreasCobertura = new List<AreasCobertura>();
        private bool showTutoBotonEntrega = true;

        private bool showTutoBotonDom = true;
        /// <summary>
        /// Cleared when the last tooltip of the tour is created in ShowTooltips.
        /// </summary>
        private bool showTutoMetodosPago = true;
        private bool ExcecuteEvent = true;

        private List<ZonaUrbana> ZonasUrbanas = new List<ZonaUrbana>();
        public bool show = true;

        /// <summary>
        /// Branch summary that DeleteProduct edits in memory; while it is null, DeleteProduct only
        /// removes stored records and leaves the popup open.
        /// </summary>
        ShoppingCarViewModelV1_1.SucursalInfo Sucursal;

        List<VehiculosDeEntregaInterfaz> VehiculosList;

         /// <summary>
         /// Every command property follows the same pattern: assigning the instance it already
         /// holds does nothing, and a new instance raises PropertyChanged under the property's own
         /// name (Xamarin's OnPropertyChanged takes the caller member name) so XAML bindings pick
         /// it up.
         /// </summary>
         public ICommand DeleteCommand
        {
            get { return deleteCommand; }
            set
            {
                if (Equals(deleteCommand, value))
                {
                    return;
                }

                deleteCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand DeleteCuponCommand
        {
            get { return deleteCuponCommand; }
            set
            {
                if (Equals(deleteCuponCommand, value))
                {
                    return;
                }

                deleteCuponCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand RestCommand
        {
            get { return restCommand; }
            set
            {
                if (Equals(restCommand, value))
                {
                    return;
                }

                restCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand SumCommand
        {
            get { return sumCommand; }
            set
            {
                if (Equals(sumCommand, value))
                {
                    return;
                }

                sumCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DetailCommand
        {
            get { return detailCommand; }
            set
            {
                if (Equals(detailCommand, value))
                {
                    return;
                }

                detailCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenCards
        {
            get { return openCardsCommand; }
            set
            {
                if (Equals(openCardsCommand, value))
                {
                    return;
                }

                openCardsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand SucursalCommand
        {
            get { return sucursalCommand; }
            set
            {
                if (Equals(sucursalCommand, value))
                {
                    return;
                }

                sucursalCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand DomicilioCommand
        {
            get { return domicilioCommand; }
            set
            {
                if (Equals(domicilioCommand, value))
                {
                    return;
                }

                domicilioCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand DireccionesCommand
        {
            get { return direccionesCommand; }
            set
            {
                if (Equals(direccionesCommand, value))
                {
                    return;
                }

                direccionesCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand EfectivoCommand
        {
            get { return efectivoCommand; }
            set
            {
                if (Equals(efectivoCommand, value))
                {
                    return;
                }

                efectivoCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand CardCommand
        {
            get { return cardCommand; }
            set
            {
                if (Equals(cardCommand, value))
                {
                    return;
                }

                cardCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand PedirCommand
        {
            get { return pedirCommand; }
            set
            {
                if (Equals(pedirCommand, value))
                {
                    return;
                }

                pedirCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand VehiculosCommand
        {
            get { return vehiculosCommand; }
            set
            {
                if (Equals(vehiculosCommand, value))
                {
                    return;
                }

                vehiculosCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand ValidateCuponCommand
        {
            get { return validateCuponCommand; }
            set
            {
                if (Equals(validateCuponCommand, value))
                {
                    return;
                }

                validateCuponCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand ScanCuponCommand
        {
            get { return scanCuponCommand; }
            set
            {
                if (Equals(scanCuponCommand, value))
                {
                    return;
                }

                scanCuponCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand PagaConCommand
        {
            get { return pagaConCommand; }
            set
            {
                if (Equals(pagaConCommand, value))
                {
                    return;
                }

                pagaConCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand TerminalCommand
        {
            get { return terminalCommand; }
            set
            {
                if (Equals(terminalCommand, value))
                {
                    return;
                }

                terminalCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Backing fields for the command properties above; the constructor assigns them through
        /// the properties, never directly, so that change notification fires.
        /// </summary>
        private ICommand deleteCommand;
        private ICommand deleteCuponCommand;
        private ICommand restCommand;
        private ICommand sumCommand;
        private ICommand detailCommand;
        private ICommand openCardsCommand;
        private ICommand sucursalCommand;
        private ICommand domicilioCommand;
        private ICommand direccionesCommand;
        private ICommand efectivoCommand;
        private ICommand cardCommand;
        private ICommand pedirCommand;
        private ICommand vehiculosCommand;
        private ICommand validateCuponCommand;
        private ICommand scanCuponCommand;
        private ICommand pagaConCommand;
        private ICommand terminalCommand;

        const int BICICLETA = 3;

        const int MOTO = 4;
        const int AUTO = 5;

        const int EFECTIVO = 0;
        const int TARJETA = 1;
        const int TERMINAL = 4;

        /// <summary>
        /// ScanAction blocks a second ScanCupon while permission is requested and the scanner is
        /// pushed; IsScanning guards the scanner's result handler.
        /// </summary>
        bool ScanAction;
        bool IsScanning;

        bool openCards;
        bool acceptedPage;
        bool detailPage;
        bool showTutoBotonPedir;
        bool showTutoDirecciones;

        List<PedidoNuevo> pedidos;
        DireccionCliente direccionActual;

        List<RepartoCostosFijosLimites> RepartoCostosFijosLimites;

        public CarritoTutorial()
        {
            InitializeComponent();
            // Requires BindingContext to already be a ShoppingCarTutoViewModel when
            // InitializeComponent returns; otherwise VM is null and the subscription on the next
            // line throws.
            VM = BindingContext as ShoppingCarTutoViewModel;
            VM.ReturnValuesEvent += VM_ReturnValuesEvent;

            // Commands are created only after VM exists; handlers that take a parameter receive
            // the binding's CommandParameter as obj.
            RestCommand = new Command(RestarCantidadProducto);
            SumCommand = new Command(SumarCantidadProduto);
            DetailCommand = new Command(OpenDetailProduct);

            OpenCards = new Command(OpenPaymentMethods);

            SucursalCommand = new Command(SucursalTapped);
            DomicilioCommand = new Command(DomicilioTapped);

            EfectivoCommand = new Command(EfectivoTapped);
            TerminalCommand = new Command(TerminalTapped);
            CardCommand = new Command(CardTapped);
            PedirCommand = new Command(PedirTapped);
            VehiculosCommand = new Command(VehiculosTapped);
            ValidateCuponCommand = new Command(ValidateCupon);
            ScanCuponCommand = new Command(ScanCupon);
            DeleteCuponCommand = new Command(DeleteCupon);
            PagaConCommand = new Command(PagaCon);
            DeleteCommand = new Command(DeleteProduct);

            // The branch is cleared before Load runs, so anything Load assigns to Sucursal is kept
            // rather than overwritten.
            VM.Sucursal = null;
            VM.Load();
        }


        /// <summary>
        /// Removes a cart item first from storage and then from the in-memory Sucursal summary,
        /// recalculating its totals; obj must be a Producto, otherwise nothing happens.
        /// </summary>
        private void DeleteProduct(object obj)
        {
            Producto product = obj as Producto;
            if (product == null)
            {
                return;
            }


            // The storage collection depends on the item kind. A plain product also takes its
            // complements (matched by _IDProducto), while combos and discounts are deleted by the
            // _ID of their wrapped Combo or Descuento, and only when the runtime type is exactly
            // the matching cart-item class.
            if (product.IsProducto)
            {
                ProductoDAO.Instance.Collection.Delete(x => x._ID == product._ID);
                ComplementosDAO.Instance.Collection.Delete(x => x._IDProducto == product._ID);
            }
            else if (product.IsCombo && product.GetType() == typeof(ComboShoppingCarItem))
            {
                ComboShoppingCarItem item = product as ComboShoppingCarItem;
                ComboShoppingCarDAO.Instance.Collection.Delete(x => x._ID == item.Combo._ID);
            }
            else if (product.IsDescuento && product.GetType() == typeof(DescuentoShoppingCarItem))
            {
                DescuentoShoppingCarItem item = product as DescuentoShoppingCarItem;
                DescuentoShoppingCarDAO.Instance.Collection.Delete(x => x._ID == item.Descuento._ID);
            }


            if (Sucursal != null)
            {


                // The in-memory match uses IDServer, whereas the storage deletes above match on
                // the local _ID.
                Producto toDelete = Sucursal.Productos.First(x => x.IDServer == product.IDServer);
                if (toDelete != null)
                {
                    Sucursal.Productos.Remove(toDelete);
                }

                // Totals are rebuilt from the remaining items as currency strings; e.g. remaining
                // Importe values 50 and 30 with costoEnvio 20 give SubTotal 80 and Total 100 in
                // the current culture's currency format, and NumeroProductos is the sum of
                // cantidad, not the item count.
                Sucursal.SubTotal = Sucursal.Productos.Sum(x => x.Importe).ToString("C");
                Sucursal.Total = (Sucursal.Productos.Sum(x => x.Importe) + Sucursal.costoEnvio).ToString("C");
                Sucursal.NumeroProductos = (Sucursal.Productos.Sum(x => x.cantidad)).ToString();

                // An empty branch also loses its stored cart record; with exactly one item left
                // the view model height is set to 220.
                if (Sucursal.Productos.Count() == 0)
                {
                    SucursalCarritoDAO.Instance.Collection.Delete(x => x.IdSucursal == Sucursal.IdSucursal);

                }
                else if (Sucursal.Productos.Count() == 1)
                {
                    VM.Height = 220;
                }



            }

            // Once the branch has no products, the first CarritoTutorial in the popup stack is
            // removed; the removal is started without awaiting, so the method returns before the
            // popup has closed.
            if (Sucursal != null && Sucursal.Productos.Count == 0)
            {
                var popupToEliminate = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.First(page => page.GetType() == typeof(CarritoTutorial));
                if (popupToEliminate == null)
                {
                    return;
                }
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popupToEliminate);
                return;
            }

        }



        /// <summary>
        /// Runs the four-step tour only when the view model reports data. Each tooltip is
        /// positioned from a named layout element and pushed from the Disappearing handler of the
        /// previous one, so the steps always appear in order: product, delivery method, payment
        /// method, order button.
        /// </summary>
        private async void ShowTooltips()
        {
            if (!VM.ExistData)
            {
                return;
            }

            // The one-second wait happens before any element X/Y is read, so the positions come
            // from the page as laid out after that delay.
            await Task.Delay(1000);

            double x = stackBindable.X;
            double y = stackBindable.Y;

            var tooltipProducto = new PopUpToolTip(x, y, "Verifica que tu producto sea correcto", "productoCarrito");
            await PopupNavigation.Instance.PushAsync(tooltipProducto);

            // Each handler is attached after the push completes, and dismissing a tooltip is what
            // advances the tour to the next step.
            tooltipProducto.Disappearing += async (sender, e) =>
            {
                double xEntrega = stackpagos.X;
                // Vertical offsets move each tooltip above its anchor: 35 units above the payment
                // stack here, 160 and then 35 above the order button frame in the next steps.
                double yEntrega = stackpagos.Y - 35;
                var tooltipEntrega = new PopUpToolTip(xEntrega, yEntrega, "Selecciona tu método de entrega", "MetodoEntregaCarrito");
                await PopupNavigation.Instance.PushAsync(tooltipEntrega);

                tooltipEntrega.Disappearing += async (i, l) =>
                {
                    double xPago = frameBotonPedir.X;
                    double yPago = frameBotonPedir.Y - 160;

                    var tooltipMetodosPago = new PopUpToolTip(xPago, yPago, "Selecciona tu método de pago", "MetodoPagoCarrito");
                    await PopupNavigation.Instance.PushAsync(tooltipMetodosPago);

                    tooltipMetodosPago.Disappearing += async (f, h) =>
                    {
                        double xPedir = frameBotonPedir.X;
                        double yPedir = frameBotonPedir.Y - 35;

                        var tooltipPedir = new PopUpToolTip(xPedir, yPedir, "¡Listo!, ya puedes finalizar tu compra", "PedirCarrito");
                        showTutoMetodosPago = false;
                        await PopupNavigation.Instance.PushAsync(tooltipPedir);

                        tooltipPedir.Disappearing += (c, d) =>
                        {
                            // Closing the final tooltip marks the cart tutorial as done at the
                            // application level and clears the page's order-button flag.
                            App.ShowTutorialCarrito = false;
                            showTutoBotonPedir = false;
                        };
                    };

                };
            };
        }


        /// <summary>
        /// Sends the branch's typed coupon code, the user's stored address coordinates (narrowed to
        /// float) and the branch id to the server. A valid coupon is applied to the branch. An
        /// invalid one shows the server's log text in an error dialog. A failed transaction does
        /// nothing, and any exception is caught with no further action.
        /// </summary>
        private async void ValidateCupon(object obj)
        {
            try
            {
                var sucursalSelected = obj as ShoppingCarViewModelV1_1.SucursalInfo;

                // This local shadows the page's direccionActual field; the address is looked up
                // for the current user's id on every validation.
                var direccionActual = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);

                var transaction = await InformacionController.GetCupon(sucursalSelected.codigoCupon, (float)direccionActual.latitud, (float)direccionActual.longitud, sucursalSelected.IdSucursal.ToString(), null);


                if (transaction.IsSuccess())
                {
                    var cupon = transaction.Result.Result;

                    if (!cupon.valido)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(transaction.Result.Log, Type.Error, false), true);
                        return;
                    }

                    AplicarCupon(sucursalSelected, cupon.Cupon);
                }

            }
            catch (Exception except)
            {

            }
        }

        /// <summary>
        /// Opens the cash-amount popup for the view model's branch, seeded with the previously
        /// chosen amount and the order total truncated to int. For example, Importe sum 123.75 plus
        /// costoEnvio 20 gives 143.75, passed as 143.
        /// </summary>
        private async void PagaCon(object obj)
        {
            var viewModel = obj as ShoppingCarTutoViewModel;
            var sucursal = viewModel.Sucursal;

            PopUpAddEfectivo popupEfectivo = new PopUpAddEfectivo(sucursal.NumeroPagaCon, (int)(sucursal.Productos.Sum(x => x.Importe) + sucursal.costoEnvio));


            await PopupNavigation.Instance.PushAsync(popupEfectivo);

            // The result handler closes the popup before storing both the display text and the
            // numeric amount on the branch.
            popupEfectivo.efectivoResult += async (montoSelected, montoSelectedNum) =>
            {
                await PopupNavigation.Instance.RemovePageAsync(popupEfectivo);
                sucursal.PagaCon = montoSelected;
                sucursal.NumeroPagaCon = montoSelectedNum;

            };

        }


        /// <summary>
        /// Removes an applied coupon, both from the stored cart record for the branch and from the
        /// bound branch object, and re-enables the code entry. A null parameter or a branch without
        /// a coupon does nothing, and exceptions are caught with no further action.
        /// </summary>
        private void DeleteCupon(object obj)
        {
            try
            {
                var sucursalCupon = obj as ShoppingCarViewModelV1_1.SucursalInfo;

                if (sucursalCupon == null)
                {
                    return;
                }

                if (sucursalCupon.hasCupon)
                {



                    var SucCarrito = SucursalCarritoDAO.Instance.Collection.FindOne(x => x.IdSucursal == sucursalCupon.IdSucursal);


                    if (SucCarrito != null)
                    {
                        // Replacing the helper with a fresh CuponHelper and calling Update
                        // persists the removal, so a reload of the stored cart no longer carries
                        // the coupon.
                        SucCarrito.CuponHelper = new CuponHelper();
                        SucursalCarritoDAO.Instance.Collection.Update(SucCarrito);
                    }





                    // Resets every coupon-related bound value: discount and discounted total to
                    // zero, empty code, entry enabled at full opacity, and NonExistentCoupon set
                    // to true.
                    sucursalCupon.Descuento = 0;
                    sucursalCupon.totalConDescuento = 0;
                    sucursalCupon.cuponHelper = new CuponHelper();
                    sucursalCupon.hasCupon = false;
                    sucursalCupon.codigoCupon = string.Empty;
                    sucursalCupon.NonExistentCoupon = true;
                    sucursalCupon.enabledEntryCupon = true;
                    sucursalCupon.OpacityEntryCupon = decimal.One;
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Opens the camera scanner and writes the scanned text into the branch's coupon code,
        /// leaving validation to ValidateCupon. ScanAction is cleared as soon as the scanner has
        /// been pushed, or the permission path ends, so it guards only the setup and not the whole
        /// scan session.
        /// </summary>
        private async void ScanCupon(object obj)
        {
            if (!ScanAction)
            {
                ScanAction = true;
                try
                {
                    var sucursalSelected = obj as ShoppingCarViewModelV1_1.SucursalInfo;

                    // If camera permission is not granted, the user may jump to the app's system
                    // settings. The method then ends without opening the scanner, and the user has
                    // to start the scan again.
                    var permisos = await Methods.RequestAsync_Fixed<Permissions.Camera>();
                    if (permisos != PermissionStatus.Granted)
                    {

                        // Only iOS is named as iPhone; every other runtime platform is shown as
                        // Android in the message.
                        string deviceT = "Android";
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            deviceT = "iPhone";
                        }


                        var confirmSettings = await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", "En la configuración de " + deviceT + ", selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no");

                        if (confirmSettings)
                        {
                            DependencyService.Get<IAppSettings>().OpenAppSettings();
                        }

                        ScanAction = false;
                        return;
                    }

                    ScannerPage popup = new ScannerPage();
                    await PopupNavigation.Instance.PushAsync(popup);
                    popup.scanResult += (resultText) =>
                    {
                        // The flag is set and cleared inside the same synchronous handler and the
                        // popup removal is not awaited, so it only stops a result raised while
                        // this block is already running.
                        if (!IsScanning)
                        {
                            IsScanning = true;
                            sucursalSelected.codigoCupon = resultText;
                            PopupNavigation.Instance.RemovePageAsync(popup);
                            IsScanning = false;
                        }
                    };


                }
                catch (Exception e)
                {
                    // Errors during permission or scanner setup are sent to the remote log, and
                    // then both flags are cleared so another scan can start.
                    CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "ShoppingCarV2.xaml.cs", "ScanCupon"));
                    IsScanning = false;
                }

                ScanAction = false;
            }
        }

    }
}
