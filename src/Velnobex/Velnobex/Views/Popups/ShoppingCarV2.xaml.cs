/*
 * Backs the shopping-cart popup. The constructor takes its view model from the BindingContext that
 * the XAML sets, subscribes to the view model's events and binds every command to a handler here.
 * It then downloads the cart only when a network is available, and otherwise shows the no-internet
 * panel. For coupons, a code is typed or scanned into a branch, ValidateCupon checks it with the
 * server and AplicarCupon works out the discount by coupon type, capped by
 * ValidarMontoMaximoCupon. DeleteCupon reverses a coupon after confirmation, both in the local
 * coupon collection and on the branch. VM_ReturnValuesEvent caches the branch and vehicle lists
 * whenever the view model reports new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Lottie.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.DAO;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.ViewModels.ShoppingCarViewModelV1_1;
using SucursalInfo = Velnobex.ViewModels.ShoppingCarViewModelV1_1.SucursalInfo;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingCarV2 : PopUpRender
    {
        #region global members
        /// <summary>
        /// Backing fields for the commands the XAML binds to; each is assigned once in the
        /// constructor through its public property.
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
        private Command pedirCommand;
        private ICommand vehiculosCommand;
        private ICommand validateCuponCommand;
        private ICommand scanCuponCommand;
        private ICommand pagaConCommand;
        private ICommand terminalCommand;
        private ICommand transferenciaCommand;
        private ICommand mercadoCommand;
        private ICommand showContentCommand;
        private ICommand seeDetailsCommand;
        
        /// <summary>
        /// Raised again with the same partner and branch ids each time the view model raises its
        /// own UpdateProdutosListener, so code that holds the page does not need to know about the
        /// view model.
        /// </summary>
        public event UpdateProductos UpdateProdutosListener;
        private List<PedidoNuevo> pedidos;
        private DireccionCliente direccionMap;
        private List<SucursalInfo> Sucursals;
        private List<VehiculosDeEntregaInterfaz> VehiculosList;
        private List<Producto> Productos;
        private List<Models.RepartoCostosFijosLimites> RepartoCostosFijosLimites;
        /// <summary>
        /// Read from BindingContext with "as", so the XAML must set a ShoppingCarViewModelV1_1; any
        /// other context leaves this null, and the constructor's first event subscription then
        /// throws NullReferenceException.
        /// </summary>
        public ViewModels.ShoppingCarViewModelV1_1 VM;
        private bool openCards;
        private bool acceptedPage;
        private bool detailPage;
        private DireccionCliente direccionActual;
        private NewPreference newPreference;
        private bool ActionTryConnect;
        /// <summary>
        /// IsScanning is raised only while a scan result is being written into the coupon entry and
        /// the scanner popup is being removed. ScanAction is held from the start of ScanCupon until
        /// the scanner is pushed, so repeated taps during the permission check do not open a second
        /// scanner.
        /// </summary>
        private bool IsScanning = false;
        private bool ScanAction = false;
        private bool TapMap = false;

        /// <summary>
        /// Every command property raises OnPropertyChanged only when the new value differs under
        /// Equals, so assigning the same command again causes no binding refresh.
        /// </summary>
        public ICommand DeleteCommand { get => deleteCommand; set { if (Equals(deleteCommand, value)) return; deleteCommand = value; OnPropertyChanged(); } }
        public ICommand DeleteCuponCommand { get => deleteCuponCommand; set { if (Equals(deleteCuponCommand, value)) return; deleteCuponCommand = value; OnPropertyChanged(); } }
        public ICommand RestCommand { get => restCommand; set { if (Equals(restCommand, value)) return; restCommand = value; OnPropertyChanged(); } }
        public ICommand SumCommand { get => sumCommand; set { if (Equals(sumCommand, value)) return; sumCommand = value; OnPropertyChanged(); } }
        public ICommand DetailCommand { get => detailCommand; set { if (Equals(detailCommand, value)) return; detailCommand = value; OnPropertyChanged(); } }
        public ICommand OpenCards { get => openCardsCommand; set { if (Equals(openCardsCommand, value)) return; openCardsCommand = value; OnPropertyChanged(); } }


        public ICommand SucursalCommand { get => sucursalCommand; set { if (Equals(sucursalCommand, value)) return; sucursalCommand = value; OnPropertyChanged(); } }
        public ICommand DomicilioCommand { get => domicilioCommand; set { if (Equals(domicilioCommand, value)) return; domicilioCommand = value; OnPropertyChanged(); } }
       
        public ICommand DireccionesCommand { get => direccionesCommand; set { if (Equals(direccionesCommand, value)) return; direccionesCommand = value; OnPropertyChanged(); } }

        public ICommand EfectivoCommand { get => efectivoCommand; set { if (Equals(efectivoCommand, value)) return; efectivoCommand = value; OnPropertyChanged(); } }
        public ICommand CardCommand { get => cardCommand; set { if (Equals(cardCommand, value)) return; cardCommand = value; OnPropertyChanged(); } }
        /// <summary>
        /// Typed as Command rather than ICommand, which lets code that holds it call
        /// ChangeCanExecute to re-query the button's enabled state.
        /// </summary>
        public Command PedirCommand { get => pedirCommand; set { if (Equals(pedirCommand, value)) return; pedirCommand = value; OnPropertyChanged(); } }

        public ICommand VehiculosCommand { get => vehiculosCommand; set { if (Equals(vehiculosCommand, value)) return; vehiculosCommand = value; OnPropertyChanged(); } }
        public ICommand ValidateCuponCommand { get => validateCuponCommand; set { if (Equals(validateCuponCommand, value)) return; validateCuponCommand = value; OnPropertyChanged(); } }
        public ICommand ScanCuponCommand { get => scanCuponCommand; set { if (Equals(scanCuponCommand, value)) return; scanCuponCommand = value; OnPropertyChanged(); } }
        
        public ICommand PagaConCommand { get => pagaConCommand; set { if (Equals(pagaConCommand, value)) return; pagaConCommand = value; OnPropertyChanged(); } }
        public ICommand TerminalCommand { get => terminalCommand; set { if (Equals(terminalCommand, value)) return; terminalCommand = value; OnPropertyChanged(); } }
        public ICommand TransferenciaCommand { get => transferenciaCommand; set { if (Equals(transferenciaCommand, value)) return; transferenciaCommand = value; OnPropertyChanged(); } }
        public ICommand MercadoCommand { get => mercadoCommand; set { if (Equals(mercadoCommand, value)) return; mercadoCommand = value; OnPropertyChanged(); } }
        public ICommand ShowContentCommand { get => showContentCommand; set { if (Equals(showContentCommand, value)) return; showContentCommand = value; OnPropertyChanged(); } }
        public ICommand SeeDetailsCommand { get => seeDetailsCommand; set { if (Equals(seeDetailsCommand, value)) return; seeDetailsCommand = value; OnPropertyChanged(); } }



        private bool ExcecuteEvent = true;
        private List<CarritoDetalle> _allproductosModify = new List<CarritoDetalle>();
        /// <summary>
        /// Equals on a List compares references, so only assigning a different list instance
        /// notifies bindings; adding to or removing from the current list raises nothing.
        /// </summary>
        public List<CarritoDetalle> allproductosModify { get => _allproductosModify; set { if (Equals(_allproductosModify, value)) return; _allproductosModify = value; OnPropertyChanged(); } }
        #endregion

        private const int BICICLETA = 3;
        private const int MOTO = 4;
        private const int AUTO = 5;

        private const int  EFECTIVO = 0;
        private const int TARJETA = 1;
        private const int MERCADOPAGO = 2;
        private const int TERMINAL = 4;
        private const int TRANSFERENCIA = 10;
        public bool actionClick;
        public bool sucursalTapp;
        public bool swipeiOS;

        public int countStack = 1;

        private List<AreasCobertura> AreasCobertura = new List<AreasCobertura>();
        private List<ZonaUrbana> ZonasUrbanas = new List<ZonaUrbana>();
        
        /// <summary>
        /// InitializeComponent must run first because the XAML creates the BindingContext that VM
        /// is read from. The view-model events are subscribed before DownloadCarrito is called, so
        /// values the download reports reach VM_ReturnValuesEvent.
        /// </summary>
        public ShoppingCarV2()
        {
            InitializeComponent();

            VM = BindingContext as ViewModels.ShoppingCarViewModelV1_1;

            HasKeyboardOffset = false;
            swipeiOS = false;

            VM.ReturnValuesEvent += VM_ReturnValuesEvent;
            RestCommand = new Command(RestarCantidadProducto);
            SumCommand = new Command(SumarCantidadProduto);
            DetailCommand = new Command(OpenDetailProduct);
            OpenCards = new Command(OpenPaymentMethods);

            SucursalCommand = new Command(SucursalTapped);
            DomicilioCommand = new Command(DomicilioTapped);
            EfectivoCommand = new Command(EfectivoTapped);
            TerminalCommand = new Command(TerminalTapped);
            TransferenciaCommand = new Command(TransferenciaTapped);
            MercadoCommand = new Command(MercadoPagoTapped);
            CardCommand = new Command(CardTapped);
            PedirCommand = new Command(PedirTapped);
            VehiculosCommand = new Command(VehiculosTapped);
            ValidateCuponCommand = new Command(ValidateCupon);
            ScanCuponCommand = new Command(ScanCupon);
            DeleteCuponCommand = new Command(DeleteCupon);
            PagaConCommand = new Command(PagaCon);
            DeleteCommand = new Command(DeleteProduct);
            ShowContentCommand = new Command(ShowContent);
            SeeDetailsCommand = new Command(ShowDetails);

            // Same branch as checkConnection: with no network the cart is not requested at all,
            // and only stackNoInternet is visible.
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                VM.DownloadCarrito();
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }

            VM.UpdateProdutosListener += VM_UpdateProdutosListener1;
        }

        /// <summary>
        /// Opens the combo detail popup for a cart line. obj must be a CarritoDetalle whose
        /// comboCarrito is set, and every precioCombo and precioRegular must hold a value. Reading
        /// .Value on an empty nullable throws InvalidOperationException, and this method has no
        /// try/catch. The cart's combo entries are copied one by one into ProductoCombo objects
        /// with decimal prices, and those are wrapped in a ComboCliente that carries the line's
        /// name and description and the combo price.
        /// </summary>
        private void ShowDetails(object obj)
        {
            if (obj == null) return;
            PopupPage popUp;
            CarritoDetalle detalle = (( obj) as CarritoDetalle);
            List<ProductoCombo> combos = new List<ProductoCombo>();
            foreach (ProductosCombo producto in detalle.comboCarrito.productosCombo)
            {
                ProductoCombo productoCombo = new ProductoCombo()
                {
                    cantidad = producto.cantidad,
                    descripcion = producto.descripcion,
                    nombreProducto = producto.nombreProducto,
                    precioCombo = (decimal)producto.precioCombo.Value,
                    precioRegular = (decimal)producto.precioRegular.Value
                };

                combos.Add(productoCombo);
            }
            
            ComboCliente comboCarrito = new ComboCliente()
            {
                descripcion = detalle.descripcion,
                nombre = detalle.nombre,
                Productos = combos,
                precioCombo = (decimal)detalle.comboCarrito.precioCombo.Value
            };

            popUp = new PopupDetailsComboV2(comboCarrito);
            PopupNavigation.Instance.PushAsync(popUp);
        }

        /// <summary>
        /// Flips the expanded state of one branch section; a parameter that is not a SucursalInfo
        /// is ignored.
        /// </summary>
        private void ShowContent(object obj)
        {
            SucursalInfo sucursal = (obj as SucursalInfo);
            if (sucursal == null) return;

            sucursal.ShowContent = !sucursal.ShowContent;
        }

        private void VM_UpdateProdutosListener1(Guid id_socio, Guid id_sucursal)
        {
            UpdateProdutosListener?.Invoke(id_socio, id_sucursal);
        }

        /// <summary>
        /// Removes a branch's coupon only after the user confirms, and does nothing when the branch
        /// has no coupon. The try block covers only building and pushing the dialog. The Confirm
        /// handler runs later, outside it.
        /// </summary>
        private void DeleteCupon(object obj)
        {
            try
            {
                SucursalInfo sucursalCupon = (obj as SucursalInfo);

                if (sucursalCupon == null) return;

                if (sucursalCupon.hasCupon)
                {
                    ConfirmDialog confirmPage = new ConfirmDialog("¿Estás seguro de eliminar el cupón de tu compra?");
                    PopupNavigation.Instance.PushAsync(confirmPage);

                    confirmPage.Confirm += (Evento evt) =>
                    {
                        // The dialog is closed for either answer; only Evento.Si goes on to clear
                        // the coupon.
                        PopupNavigation.Instance.RemovePageAsync(confirmPage);
                        if (evt == Evento.Si)
                        {
                            // The stored record for the branch is kept, and its coupon is replaced
                            // by an empty CuponHelper; the collection is searched by branch id, so
                            // a branch with no stored record skips straight to resetting the
                            // on-screen state.
                            CuponCarrito cuponCarrito = CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == sucursalCupon.IdSucursal);
                            if (cuponCarrito != null)
                            {
                                cuponCarrito.Cupon = new ViewModels.ShoppingCarViewModelV1_1.CuponHelper();
                                CuponCarritoDAO.Instance.Collection.Update(cuponCarrito);
                            }

                            // Puts the branch back in the no-coupon state, the opposite of the end
                            // of AplicarCupon: zero discount, no helper, an empty code, and the
                            // coupon entry enabled again at full opacity so a new code can be
                            // typed.
                            sucursalCupon.Descuento = 0m;
                            sucursalCupon.totalConDescuento = 0m;
                            sucursalCupon.cuponHelper = null;
                            sucursalCupon.hasCupon = false;
                            sucursalCupon.codigoCupon = string.Empty;
                            sucursalCupon.NonExistentCoupon = true;
                            sucursalCupon.enabledEntryCupon = true;
                            sucursalCupon.OpacityEntryCupon = 1;
                        }
                    };
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Repeats the constructor's network check, so every call made while online downloads the
        /// cart again and shows the main panel.
        /// </summary>
        public void checkConnection()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                VM.DownloadCarrito();
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }
        }

        /// <summary>
        /// Opens the camera scanner and puts the scanned text into the branch's coupon code.
        /// ScanAction is released on every exit: denied permission, an exception, or once the
        /// scanner popup has been pushed.
        /// </summary>
        private async void ScanCupon(object obj)
        {
            if (!ScanAction)
            {
                ScanAction = true;
                try
                {
                    SucursalInfo sucursalSelected = (obj as SucursalInfo);

                    // When camera permission is not granted, an alert names the platform ("iPhone"
                    // on iOS, "Android" otherwise). Choosing "Ir a Configuración" opens the app's
                    // settings through the platform IAppSettings service, and the method then
                    // returns without scanning.
                    if (await Methods.RequestAsync_Fixed<Xamarin.Essentials.Permissions.Camera>() != PermissionStatus.Granted)
                    {
                        string os = "Android";
                        if (Device.RuntimePlatform == "iOS")
                        {
                            os = "iPhone";
                        }

                        if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.",
                            $"En la configuración de {os}, selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no"))
                        {
                            DependencyService.Get<IAppSettings>().OpenAppSettings();
                        }

                        ScanAction = false;
                        return;
                    }

                    ScannerPage scannerPage = new ScannerPage();
                    await PopupNavigation.Instance.PushAsync(scannerPage);

                    // The handler captures the branch from obj. The scanned text only fills
                    // codigoCupon and is not checked here, so the coupon is applied only after
                    // ValidateCupon runs.
                    scannerPage.scanResult += (resultText) =>
                    {
                        if (!IsScanning)
                        {
                            IsScanning = true;
                            sucursalSelected.codigoCupon = resultText;
                            PopupNavigation.Instance.RemovePageAsync(scannerPage);
                            IsScanning = false;
                        }

                    };
                }
                catch (Exception ex)
                {
                    // Failures are logged with the file and method name so they can be traced;
                    // IsScanning is also cleared so a later scan is not blocked.
                    CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ShoppingCarV2.xaml.cs", "ScanCupon"));
                    IsScanning = false;
                }

                ScanAction = false;
            }
            
        }

        /// <summary>
        /// Validates the branch's typed or scanned code on the server. The current user's saved
        /// address supplies latitude and longitude, narrowed to float, and the branch id is sent as
        /// a string. The result is nested: the outer transaction reports whether the call
        /// succeeded, and the inner one carries CuponInfoCarrito plus a Log message. An outer
        /// failure shows nothing, and exceptions are swallowed.
        /// </summary>
        private async void ValidateCupon(object obj)
        {
            try
            {
                SucursalInfo sucursalSelected = (obj as SucursalInfo);
                DireccionCliente direccionCliente = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);

                Transaction<Transaction<CuponInfoCarrito>> transa =
                        await InformacionController.GetCupon(sucursalSelected.codigoCupon, (float)direccionCliente.latitud, (float)direccionCliente.longitud, sucursalSelected.IdSucursal.ToString(), null);

                if (transa.IsSuccess())
                {
                    var cupon = transa.Result.Result;

                    if (!cupon.valido)
                    {
                        // A coupon the server marks as not valid shows the server's own Log text
                        // as an error alert, and the branch is left unchanged.
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(transa.Result.Log, Type.Error, false));
                        return;
                    }

                    // AplicarCupon pushes its own warning when a coupon does not fit the branch's
                    // current choices, so no message is needed here for that case.
                    AplicarCupon(sucursalSelected, (cupon.Cupon as CuponInfo));
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Computes and stores a branch's discount. id_tipo_cupon_aplicable picks the base amount:
        /// 1 is the item subtotal, 2 is the shipping cost and 3 is subtotal plus shipping.
        /// id_tipo_monto 2 means a percentage, where valor is multiplied directly by the base, so
        /// it must be a fraction: for example, 0.1 on a 200 subtotal gives 20. Any other value
        /// means valor is a fixed amount. An unknown coupon type leaves the discount at 0, but the
        /// coupon is still recorded as applied. Returns false only when a warning was shown.
        /// </summary>
        private async Task<bool> AplicarCupon(SucursalInfo sucursalSelected, CuponInfo cupon)
        {
            decimal descuento = 0;
            switch ((int)cupon.id_tipo_cupon_aplicable)
            {
                case 2: // Costo de envio
                    {
                        // A shipping coupon first needs a delivery choice. Home delivery
                        // (RecibirEnDomicilio true) also needs an address and a vehicle, where -1
                        // means no vehicle chosen. When RecibirEnDomicilio is false, those two
                        // checks are skipped and the later RecibirEnSucursal check decides.
                        if (!sucursalSelected.RecibirEnDomicilio.HasValue)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione un método de entrega para activar el cupón de costo de envío.", Type.Warning, false));
                            return false;
                        }

                        if (sucursalSelected.direccionCliente == null)
                        {
                            if (sucursalSelected.RecibirEnDomicilio.Value)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione una dirección de entrega para activar el cupón de costo de envío.", Type.Warning, false));
                                return false;
                            }

                        }

                        if (sucursalSelected.idVehiculoSelected == -1)
                        {
                            if (sucursalSelected.RecibirEnDomicilio.Value)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione un vehículo de entrega para activar el cupón de costo de envío.", Type.Warning, false));
                                return false;
                            }
                        }


                        if (sucursalSelected.costoEnvio.Equals(0))
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("El costo de envío es gratis, no puedes aplicar este cupón", Type.Warning, false));
                            return false;
                        }

                        if (sucursalSelected.RecibirEnSucursal)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Seleccione una dirección de entrega para activar el cupón de costo de envío.", Type.Warning, false));
                            return false;
                        }

                        if (cupon.id_tipo_monto.Equals((byte)2)) //procentaje
                        {
                            descuento = ValidarMontoMaximoCupon(sucursalSelected.costoEnvio * cupon.valor, cupon);
                        }
                        else //monto
                        {
                            descuento = cupon.valor;
                        }

                        break;
                    }

                // Total-of-purchase example: subtotal 200, shipping 30, valor 0.1, montoMaximo 15
                // with the cap on gives 230 × 0.1 = 23, capped to 15.
                case 3: // Total de compra
                    {
                        if (cupon.id_tipo_monto.Equals((byte)2)) //procentaje
                        {
                            descuento = ValidarMontoMaximoCupon(((decimal)sucursalSelected.CarritoDetalles.Sum(x => x.importe) + sucursalSelected.costoEnvio) * cupon.valor, cupon);
                        }
                        else //monto
                        {
                            descuento = cupon.valor;
                        }

                        break;
                    }

                case 1: // Subtotal de compra
                    {
                        if (cupon.id_tipo_monto.Equals((byte)2)) //procentaje
                        {
                            descuento = ValidarMontoMaximoCupon((decimal)sucursalSelected.CarritoDetalles.Sum(x => x.importe) * cupon.valor, cupon);
                        }
                        else //monto
                        {
                            descuento = cupon.valor;
                        }

                        break;
                    }

                default:
                    break;
            }


            // totalConDescuento is always items plus shipping minus the discount, whatever the
            // coupon type. Example for a shipping coupon: subtotal 200 and shipping 40 at valor
            // 0.5 gives a discount of 20, so the total is 220.
            sucursalSelected.Descuento = descuento;
            sucursalSelected.totalConDescuento = (decimal)sucursalSelected.CarritoDetalles.Sum(x => x.importe) + sucursalSelected.costoEnvio - descuento;
            // The helper is created only if missing and then has every field overwritten, so
            // applying a second coupon replaces the first rather than stacking.
            if (sucursalSelected.cuponHelper == null)
            {
                sucursalSelected.cuponHelper = new CuponHelper();
            }
            sucursalSelected.cuponHelper.idCupon = cupon.ID;
            sucursalSelected.cuponHelper.nombreCupon = cupon.nombre;
            sucursalSelected.cuponHelper.tipoCupon = cupon.id_tipo_cupon_aplicable;
            sucursalSelected.cuponHelper.tipoMontoCupon = cupon.id_tipo_monto;
            sucursalSelected.cuponHelper.valor = cupon.valor;
            sucursalSelected.hasCupon = true;
            sucursalSelected.NonExistentCoupon = false;

            return true;
        }

        /// <summary>
        /// Caps a computed percentage discount at montoMaximo, but only when aplicableMontoMaximo
        /// is set. Example with a maximum of 15: 23 becomes 15 and 12 stays 12; a discount exactly
        /// equal to the maximum returns that same value. If reading the coupon throws, the catch
        /// returns 0, so no discount is given.
        /// </summary>
        private decimal ValidarMontoMaximoCupon(decimal descuentoPorcentaje, CuponInfo cupon)
        {
            decimal descuento = 0;
            try
            {

                if (cupon.aplicableMontoMaximo) //validar monto maximo
                {
                    if (descuentoPorcentaje >= cupon.montoMaximo)
                    {
                        descuento = cupon.montoMaximo; //asignar monto maximo
                    }
                    else
                    {
                        descuento = descuentoPorcentaje;
                    }
                }
                else
                {
                    descuento = descuentoPorcentaje;
                }
            }
            catch (Exception)
            {

            }

            return descuento;
        }

        /// <summary>
        /// ToList gives the page its own copy of the branch list, so later adds or removals in the
        /// view model's collection do not show here, though the SucursalInfo objects themselves are
        /// shared. VehiculosList is assigned by reference and does follow changes to the view
        /// model's list.
        /// </summary>
        private void VM_ReturnValuesEvent()
        {
            Sucursals = VM.Sucursals.ToList();
            VehiculosList = VM.VehiculosEntrega;
        }

    }
}
