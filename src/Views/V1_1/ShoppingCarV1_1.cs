/*
 * Loads the signed-in user's carts and turns each cart into a per-branch SucursalInfo that the
 * cart view binds to. DownloadCarrito fetches the carts and groups them by branch. For each cart
 * it fetches the branch, fills in the cart lines from the branch catalog and works out vehicles,
 * payment options, coupon and saved addresses. It then replaces Sucursals in one step and raises
 * ReturnValuesEvent. After that it starts the Conekta setup and shows the cart change logs,
 * deleting any cart left with no lines. GetPriceSend is called later with a delivery point and
 * writes shipping cost and time into the branch's vehicle entries; state is shared through
 * Carritos, Sucursals, CardDB and the static AppEnvironment user data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using static Velnobex.Models.CreditCard;
using Velnobex.Services;
using Velnobex.ViewModels.Conekta;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Popups.Phone;
using Velnobex.Views.Popups.Tasks;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    /// <summary>
    /// Only setters that call OnPropertyChange notify the view. Carritos, NotDataFound,
    /// DeleteProductCommand and the plain auto-properties change silently, so the view must read
    /// them when ReturnValuesEvent fires.
    /// </summary>
    public class ShoppingCarViewModelV1_1 : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// ReturnValuesEvent fires once per load that returns carts, right after Sucursals has been
        /// replaced. The Conekta calls started just before it may still be running.
        /// </summary>
        public delegate void ReturnValues();
        public event ReturnValues ReturnValuesEvent;

        /// <summary>
        /// DownloadCarrito overwrites this once per cart. With several branches it ends up holding
        /// the vehicle list of the last branch processed.
        /// </summary>
        private List<VehiculosDeEntregaInterfaz> vehiculosEntrega { get; set; } = new List<VehiculosDeEntregaInterfaz>();
        public List<VehiculosDeEntregaInterfaz> VehiculosEntrega
        {
            get => vehiculosEntrega;
            set
            {
                if (Equals(vehiculosEntrega, value)) return;
                vehiculosEntrega = value;
                OnPropertyChange();
            }
        }

        /// <summary>
        /// One entry per cart whose branch lookup succeeded. DownloadCarrito replaces the whole
        /// collection, and DeleteCarrito removes single entries from it.
        /// </summary>
        private ObservableCollection<SucursalInfo> sucursals { get; set; } = new ObservableCollection<SucursalInfo>();

        public ObservableCollection<SucursalInfo> Sucursals
        {
            get => sucursals;
            set
            {
                if (Equals(sucursals, value)) return;
                sucursals = value;
                OnPropertyChange();
            }
        }

        /// <summary>
        /// Holds the raw server carts from the last load that returned any. AlterCarrito and
        /// DeleteCarrito look carts up here by ID to map a log or a deletion back to its branch.
        /// </summary>
        private List<Carrito> carritos = new List<Carrito>();

        public List<Carrito> Carritos
        {
            get => carritos;
            set
            {
                if (Equals(carritos, value)) return;
                carritos = value;
            }
        }

        private bool notDataFound;

        /// <summary>
        /// Set to true only when the server answers successfully with no carts. A failed request or
        /// an exception leaves it unchanged.
        /// </summary>
        public bool NotDataFound
        {
            get => notDataFound;
            set
            {
                if (notDataFound == value) return;
                notDataFound = value;
            }
        }

        private bool existData { get; set; }

        public bool existFoto { get; set; }

        /// <summary>
        /// DownloadCarrito sets this to true when carts arrive; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool ExistData
        {
            get => existData;
            set
            {
                if (ExistData == value) return;
                existData = value;
                OnPropertyChange();
            }
        }

        private InfoCard cardDB;

        /// <summary>
        /// The setter looks up the user's favorite card before it stores the value. It rewrites the
        /// value's TypeCard in place: "credit" becomes the credit label and any other text becomes
        /// the debit label. SetFavoriteCard assigns this only after it has found a favorite card.
        /// </summary>
        public InfoCard CardDB
        {
            get => cardDB;
            set
            {
                if (Equals(cardDB, value)) return;
                var card = AppEnvironment.LogInCliente.MiUsuario.Tarjetas?
                    .Find(x => x.isfavorite);

                cardDB = value;
                var typeCard = cardDB.TypeCard.Equals("credit") ? "Tarjeta de crédito" : "Tarjeta de débito";
                cardDB.CardImage = SelectImage(card.brand);
                cardDB.TypeCard = typeCard;
                OnPropertyChange();
            }
        }

        /// <summary>
        /// DownloadCarrito turns all three loader flags on before it loads and off at the end, even
        /// when an exception was swallowed in between.
        /// </summary>
        public bool LoaderVisible
        {
            get => loaderVisible;
            set
            {
                if (loaderVisible == value) return;
                loaderVisible = value;
                OnPropertyChange();
            }
        }

        private bool loaderVisible { get; set; }

        public bool LoaderEnable
        {
            get => loaderEnable;
            set
            {
                if (loaderEnable == value) return;
                loaderEnable = value;
                OnPropertyChange();
            }
        }

        private bool loaderEnable { get; set; }

        public string Tip
        {
            get => tip;
            set
            {
                if (tip == value) return;
                tip = value;
                OnPropertyChange();
            }
        }

        private string tip { get; set; }

        public bool LoaderRunning
        {
            get => loaderRunnig;
            set
            {
                if (loaderRunnig == value) return;
                loaderRunnig = value;
                OnPropertyChange();
            }
        }

        private bool loaderRunnig { get; set; }

        /// <summary>
        /// These four are filled only in the single-branch case of DownloadCarrito. They do not
        /// notify, so the view must read them after ReturnValuesEvent.
        /// </summary>
        public bool VisibleBotonSolo { get; set; }

        public string TotalSucursal { get; set; } = string.Empty;
        public string NumeroProductosSucursal { get; set; } = string.Empty;
        public bool IsEditableEnvio { get; set; }
        public string ShowMesageEnvio { get; set; } = string.Empty;

        /// <summary>
        /// Reads the view model's cardDB at call time. DownloadCarrito calls it after
        /// SetFavoriteCard in the same initializer, so the text reflects whichever card was last
        /// stored.
        /// </summary>
        public string SetText()
        {
            return cardDB == null ? "Agregar nueva tarjeta" : "Usar otro método de pago";
        }

        /// <summary>
        /// Maps a card brand to an image file name, which is converted implicitly into an
        /// ImageSource. An unknown or null brand falls back to the generic payment image.
        /// </summary>
        private ImageSource SelectImage(string typeCard)
        {
            switch (typeCard)
            {
                case "carnet":
                    return "carnet.png";
                case "american_express":
                    return "americanE.png";
                case "mastercard":
                    return "mastercard.png";
                case "visa":
                    return "visa.png";
                default:
                    return "pagar.png";
            }
        }

        private ICommand deleteProductCommand;

        public ICommand DeleteProductCommand
        {
            get => deleteProductCommand;
            set
            {
                if (Equals(deleteProductCommand, value)) return;
                deleteProductCommand = value;
            }
        }

        /// <summary>
        /// AlterCarrito raises this with the partner and branch IDs of the altered cart, so the
        /// owner can reload that branch's products.
        /// </summary>
        public delegate void UpdateProductos(Guid id_socio, Guid id_sucursal);
        public event UpdateProductos UpdateProdutosListener;

        public enum TipoCuponAplicable
        {
            NA = 0,
            PRODUCTO = 1,
            COSTOENVIO = 2,
            PEDIDO = 3
        }

        public enum TipoMonto
        {
            NA = 0,
            MONTOFIJO = 1,
            PORCENTAJE = 2
        }

        //Main Event
        public void OnPropertyChange([CallerMemberName] string property = null)
        {
            // CallerMemberName fills in the calling setter's name, so each setter raises a
            // notification for its own property without passing a string.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        //UI Methods
        public async void DownloadCarrito()
        {
            LoaderEnable = true;
            LoaderRunning = true;
            LoaderVisible = true;
            // Entries are collected here and published once at the end, so the view gets a single
            // collection replacement instead of one notification per branch.
            var Sucursales = new List<SucursalInfo>();
            try
            {
                (var success, var carritos, var code) = await CarritoHelper.GetCarrito();

                if (success)
                {
                    var carritoLogs = new List<CarritoLogs>();

                    if (carritos.Count > 0)
                    {
                        Carritos = carritos;
                        ExistData = true;
                        // GroupBy keeps branches in the order they first appear in the server
                        // list. The Select that follows returns each group unchanged.
                        var GroupCarrito = carritos.GroupBy(carrito => carrito.id_sucursal)
                            .Select(GroupCarritos => GroupCarritos);

                        // Example: three carts all from one branch give a count of 1, which is the
                        // single-branch case. Carts from two branches give a count of 2.
                        var hasOnlyBranch = GroupCarrito.Count().Equals(1);
                        if (hasOnlyBranch)
                        {
                            VisibleBotonSolo = true;
                            // Sum over nullable ints skips nulls, so product lines add
                            // producto.cantidad and combo lines add comboCarrito.cantidad.
                            // Example: products with quantities 1 and 3 plus one combo of 2 give 4
                            // + 2 = "6".
                            NumeroProductosSucursal = (carritos[0].carritoDetalle.Sum(detalle => detalle.producto?.cantidad) +
                                                       carritos[0].carritoDetalle.Sum(detalle => detalle.comboCarrito?.cantidad)).ToString();

                            // Reassigning the lambda parameter does not replace the list element.
                            // GetComplementosProductos changes the same object in place, so its
                            // effect still lands in the list. For combos, importe is price times
                            // quantity, for example 85.50 × 2 = 171.
                            carritos[0].carritoDetalle.ForEach(detail =>
                            {
                                if (detail.IsProduct)
                                {
                                    detail = GetComplementosProductos(detail);
                                }
                                else
                                {
                                    detail.cantidad = detail.comboCarrito.cantidad;
                                    detail.importe = (double)detail.comboCarrito.precioCombo.Value * detail.comboCarrito.cantidad;
                                }
                            });

                            // Product lines add costo_final, and combo lines add precioCombo ×
                            // comboCarrito.cantidad, with null counted as 0. The "C" format uses
                            // the current culture. Example: 120 + 85.50×2 = 291, shown as
                            // "$291.00" in a dollar culture.
                            TotalSucursal = ((carritos[0].carritoDetalle.Sum(x => x.producto?.costo_final ?? 0)) +
                                             carritos[0].carritoDetalle.Sum(x => (x.comboCarrito?.precioCombo * x.comboCarrito?.cantidad) ?? 0)).ToString("C");
                        }
                        else
                        {
                            VisibleBotonSolo = false;
                        }

                        // The branch is requested once per cart, not once per group. Two carts
                        // from the same branch therefore cause two requests and produce two
                        // SucursalInfo entries.
                        foreach (var grupoCarrito in GroupCarrito)
                        {
                            foreach (var carrito in grupoCarrito)
                            {
                                // Logs from every cart are gathered here and shown only after the
                                // new Sucursals list is published.
                                if (carrito.logs.Count > 0)
                                    carritoLogs.AddRange(carrito.logs);

                                var id_sucursal = carrito.id_sucursal;

                                var request = await InformacionController.GetSucursalInfo(id_sucursal);

                                // When the branch request fails, this cart is skipped without an
                                // entry or a message.
                                if (request.IsSuccess())
                                {
                                    var sucursalResult = request.Result;
                                    var vehicles = new List<VehiculosDeEntregaInterfaz>();
                                    ValidateVehiculos(sucursalResult.Vehiculos, vehicles, sucursalResult);
                                    var imagenSucursal = "";
                                    // A photo path that contains "http" is used as it is.
                                    // Otherwise it is prefixed with the API base, for example
                                    // "img/s.png" becomes "{URL}/img/s.png".
                                    if (sucursalResult.foto != null)
                                    {
                                        imagenSucursal = sucursalResult.foto.Contains("http")
                                            ? sucursalResult.foto
                                            : $"{APIService.URL}/{sucursalResult.foto}";
                                    }

                                    // Order matters here. Catalog name and photo are copied onto
                                    // the product first, and then SetValuesForUI copies them to
                                    // the line's display fields and prefixes the photo with the
                                    // API base.
                                    carrito.carritoDetalle.ForEach(detalle =>
                                    {
                                        if (detalle.IsProduct)
                                        {
                                            detalle = GetComplementosProductos(detalle);

                                            // Lines are matched to the branch catalog by casting
                                            // id_producto to int and comparing it with the catalog
                                            // ID.
                                            var producto = sucursalResult.Productos
                                                ?.Find(p => p.ID == (int) detalle.id_producto);

                                            if (detalle.producto != null)
                                            {
                                                detalle.producto.foto = producto?.foto;
                                                detalle.producto.nombre = producto?.nombre;
                                                detalle.producto.descripcion = producto?.descripcion;
                                                detalle.producto.stock = producto?.stock ?? 0;
                                                detalle.producto.venderSinStock = producto.venderSinStock;
                                                detalle.producto.calificacion = producto?.calificacion ?? 0;
                                                detalle.producto.IsFavorite = producto.esFavorito;
                                            }
                                        }
                                        SetValuesForUI(detalle);
                                    });

                                    // These are the defaults for an entry with no coupon. The
                                    // coupon entry stays enabled at full opacity, and an empty
                                    // CuponHelper is used.
                                    var payWith = true;
                                    
                                    var hasCupon = false;
                                    var descuentoHelper = 1.0M;
                                    var credtialsCuponHelper = new CuponHelper();
                                    var codigoCupon = "";

                                    // Coupons are stored locally, one per branch. A stored record
                                    // whose idCupon is 0 is treated as no coupon.
                                    var cupon = CuponCarritoDAO.Instance.Collection
                                        .FindOne(x => x.id_sucursal == carrito.id_sucursal);
                                    
                                    if (cupon != null && cupon.Cupon.idCupon != 0)
                                    {
                                        credtialsCuponHelper.idCupon = cupon.Cupon.idCupon;
                                        credtialsCuponHelper.nombreCupon = cupon.Cupon.nombreCupon;
                                        credtialsCuponHelper.tipoCupon = cupon.Cupon.tipoCupon;
                                        credtialsCuponHelper.tipoMontoCupon = cupon.Cupon.tipoMontoCupon;
                                        credtialsCuponHelper.valor = cupon.Cupon.valor;
                                        hasCupon = true;
                                        codigoCupon = cupon.Cupon.codigoCupon;
                                    }

                                    VehiculosEntrega = vehicles;

                                    // A payment option becomes visible only when the branch's
                                    // methods and the client's methods both contain the same
                                    // method ID. The card flag also needs
                                    // ConektaSDK.Conekta.PublicKey to be non-blank, and
                                    // InitConekta sets that key only after this loop has finished.
                                    bool cashAccept = sucursalResult.MetodoPagos.Exists(x => x.ID == 4);
                                    bool terminalAccept = sucursalResult.MetodoPagos.Exists(x => x.ID == 0);
                                    bool transactionAccept = sucursalResult.MetodoPagos.Exists(x => x.ID == 2);
                                    bool mercadoPagoAccept = sucursalResult.MetodoPagos.Exists(x => x.ID == 6);
                                    bool banortePayAccept = sucursalResult.MetodoPagos.Exists(x => x.ID == 10);

                                    bool cashEnable = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 4);
                                    bool terminalEnable = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 0);
                                    bool transactionEnable = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 2);
                                    bool mercadoPagoEnable = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 6);
                                    bool banortePayEnable = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 10);

                                    var VisibleEfectivo = terminalEnable && terminalAccept;
                                    var VsibleTarjeta = mercadoPagoEnable && mercadoPagoAccept && !string.IsNullOrWhiteSpace(ConektaSDK.Conekta.PublicKey);
                                    var VisiblePaytarjeta = cashEnable && cashAccept;
                                    var VsibleBanortePay = banortePayEnable && banortePayAccept;
                                    var VisibleconTransferencia = transactionEnable && transactionAccept;

                                    // Copies the branch's per-method minimum and maximum amounts
                                    // onto the MetodoPagos objects, which are then handed to the
                                    // entry as MetodosPago.
                                    SetMaximosMinimos(sucursalResult.formaPagoLimites, sucursalResult.MetodoPagos);

                                    // Initializer assignments run in order. CardDB =
                                    // SetFavoriteCard() also sets the view model's CardDB, and
                                    // only after that do TextMetodoPago, CardIsSelected and
                                    // ShowAddCard read it. SubTotal, Total and TotalProductos
                                    // start equal, and the combo part uses x.cantidad, which
                                    // SetValuesForUI has just set to the combo quantity.
                                    Sucursales.Add(new SucursalInfo
                                    {
                                        FotoSucursal =
                                            string.IsNullOrEmpty(sucursalResult.foto) ? string.Empty : imagenSucursal,
                                        IdSucursal = sucursalResult.ID,
                                        id_carrito = carrito.ID.Value,
                                        NombreSucursal = sucursalResult.sucursal,
                                        NumeroProductos =
                                            $"{carrito.carritoDetalle.Sum(pro => pro.producto?.cantidad) + carrito.carritoDetalle.Sum(pro => pro.comboCarrito?.cantidad)}",
                                        TotalProductos =
                                            ((carrito.carritoDetalle.Sum(x => x.producto?.costo_final ?? 0)) +
                                             carrito.carritoDetalle.Sum(x => (x.comboCarrito?.precioCombo * x.cantidad) ?? 0)).ToString("C"),
                                        CarritoDetalles =
                                            new ObservableCollection<CarritoDetalle>(carrito.carritoDetalle),
                                        Direcciones = GetDirecciones(),
                                        CardDB = SetFavoriteCard(),
                                        TextMetodoPago = SetText(),
                                        CardIsSelected = CardDB != null ? true : false,
                                        ShowAddCard = CardDB == null ? true : false,
                                        id_zona_urbana = sucursalResult.id_zona_urbana,
                                        SubTotal = ((carrito.carritoDetalle.Sum(x => x.producto?.costo_final ?? 0)) +
                                                    carrito.carritoDetalle.Sum(x => (x.comboCarrito?.precioCombo * x.cantidad) ?? 0)).ToString("C"),
                                        Total = ((carrito.carritoDetalle.Sum(x => x.producto?.costo_final ?? 0)) +
                                                 carrito.carritoDetalle.Sum(x => (x.comboCarrito?.precioCombo * x.cantidad) ?? 0)).ToString("C"),
                                        IdSucursalText = $"{sucursalResult.ID}",
                                        VehiculosDeEntrega = vehicles,
                                        VisibleEfectivo = VisibleEfectivo,
                                        VisiblePagoTarjeta = VsibleTarjeta,
                                        VisiblePagoTerminal = VisiblePaytarjeta,
                                        VisibleconTransferencia = VsibleBanortePay,
                                        VisibleconMercadoPago = VisibleconTransferencia,
                                        latitud = sucursalResult.latitud,
                                        longitud = sucursalResult.longitud,
                                        repartoCostoFijoSucursalVehiculos = sucursalResult.CostoFijoSucursalVehiculos,
                                        disponible = sucursalResult.disponible,
                                        SucursalHorario = sucursalResult.Horario,
                                        TiemposPreparacion = sucursalResult.TiempoPreparacion,
                                        montoMaximoEfectivo = sucursalResult.montoMaximoEfectivo,
                                        montoMinimoEfectivo = sucursalResult.montoMinimoEfectivo,
                                        montoMaximoTarjeta = sucursalResult.montoMaximoTarjeta,
                                        montoMinimoTarjeta = sucursalResult.montoMinimoTarjeta,
                                        enabledEntryCupon = payWith,
                                        OpacityEntryCupon = descuentoHelper,
                                        cuponHelper = credtialsCuponHelper,
                                        hasCupon = hasCupon,
                                        NonExistentCoupon = !hasCupon,
                                        codigoCupon = codigoCupon,
                                        VisibleBotonLista = !GroupCarrito.Count().Equals(1),
                                        MetodosPago = sucursalResult.MetodoPagos,
                                        EnabledPicker = true,
                                        VisiblePicker = true,
                                        BackGroundColorDomicilio = (Color)Application.Current.Resources["GreenVelnobex"],
                                        BackGroundColorSucursal = Color.White,
                                        TextColorSucursal = Color.FromHex("#939597"),
                                        RecibirEnDomicilio = true,
                                        RecibirEnSucursal = false,
                                        TextColorDomicilio = Color.White,
                                        OpacityFrame = 1,
                                        BackGroundFrameEfectivo = Color.White,
                                        BackGroundFrameCard = Color.White,
                                        BackGroundFrameTerminal = Color.White,
                                        BackGroundFrameMercadoPago = Color.White,
                                        BackGroundFrameTransferencia = Color.White,
                                        frmPayWith = Color.Transparent,
                                        lblPayWith = (Color) Application.Current.Resources["GrayVelnobex"],
                                        lblPw = (Color) Application.Current.Resources["GrayVelnobex"],
                                        VisibleIconTerminal = false,
                                        VisibleIconEfectivo = false,
                                        VisibleIconTarjeta = false,
                                        VisibleIconTransferencia = false,
                                        VisibleIconMercadoPago = false,
                                        PagoEnEfectivo = -1
                                    });
                                }
                            }
                        }
                        // Setting null first raises a notification with no collection before the
                        // new one arrives, so bound lists drop their old items before the new list
                        // shows.
                        Sucursals = null;
                        Sucursals = new ObservableCollection<SucursalInfo>(Sucursales);
                        // conekta is async void and not awaited, so ReturnValuesEvent fires while
                        // the Conekta calls are still in progress.
                        conekta();
                        ReturnValuesEvent?.Invoke();

                        // The change logs are awaited one dialog at a time. NotDataFound is
                        // cleared only after all of them have been closed.
                        if(carritoLogs.Count > 0)
                            await AlterCarrito(carritoLogs);
                        NotDataFound = false;
                    }
                    else
                    {
                        NotDataFound = true;
                    }
                }
            }
            catch (Exception e)
            {
            }
            // These lines run after the try/catch, so the loader is hidden on success, on failure
            // and after a swallowed exception.
            LoaderEnable = false;
            LoaderRunning = false;
            LoaderVisible = false;
        }

        //Alter Carrito
        public async Task AlterCarrito(List<CarritoLogs> carritoLogs)
        {
            try
            {
                foreach (var carritoLog in carritoLogs)
                {
                    var carritoAltered = Carritos.Find(car => car.ID == carritoLog.id_carrito);
                    var sucursalCarrito =
                        Sucursals.FirstOrDefault(s => s.IdSucursal == carritoAltered?.id_sucursal);
                
                    await new DialogTask(carritoLog.log ?? "", "Aceptar", DialogTask.Tasks.ALTER_CARRITO, true)
                        .ShowDialog();

                    UpdateProdutosListener?.Invoke(sucursalCarrito.IdSocio,sucursalCarrito.IdSucursal);
                
                    // The count is read after the listener has run, so lines removed synchronously
                    // by a handler are already reflected.
                    if (sucursalCarrito.CarritoDetalles.Count == 0)
                    {
                        DeleteCarrito(carritoLog.id_carrito, sucursalCarrito);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }


        //Delete Carrito
        public async void DeleteCarrito(long id_carrito, SucursalInfo sucursalCarrito)
        {
            (var success, var code) = await CarritoHelper.DeleteCarrito(sucursalCarrito.id_carrito);

            if (success)
            {
                var carrito = Carritos.Find(car => car.ID == id_carrito);

                if (carrito != null)
                {
                    CuponCarritoDAO.Instance.Collection.Delete(x => x.id_sucursal == carrito.id_sucursal);
                    Sucursals.Remove(sucursalCarrito);
                }

            }
            else
            {
                if (!success && code == CarritoHelper.STATUS_CODE.NA)
                {
                    Console.WriteLine("Ocurrio un error con la petición");
                    return;
                }
                else if (!success && code == CarritoHelper.STATUS_CODE.ERROR)
                {
                    Console.WriteLine("Ocurrio un error al ejecutar la petición");
                    return;
                }
            }

            // When the last branch is removed and Sucursals becomes empty, the ShoppingCarV2 popup
            // is closed if it is on the popup stack. Otherwise nothing happens.
            if (Sucursals.Count == 0)
            {
                var popupPage = PopupNavigation.Instance.PopupStack
                    .FirstOrDefault(page => page.GetType() == typeof(ShoppingCarV2));

                if (popupPage == null) return;

                await PopupNavigation.Instance.RemovePageAsync(popupPage, true);
            }
        }

        //Conekta
        public async void conekta()
        {
            await ExecuteConekta();
            await InitConekta();
        }

        /// <summary>
        /// ExistsClientConekta returns true on errors. A customer is therefore created only when it
        /// answers false, which happens for an empty id or a 404 status.
        /// </summary>
        private async Task ExecuteConekta()
        {
            Methods.Loader();
            try
            {
                var existsClientConekta = await ExistsClientConekta();
                if (!existsClientConekta)
                {
                    await InsertClientConekta();
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// The outer IsSuccess covers the request and the inner one covers the API reply. The reply
        /// is sent through JSON into a JObject to read "id" and "payment_sources". Side effects are
        /// that the user's Conekta customer ID and card list in AppEnvironment are replaced. Any
        /// outcome not handled explicitly, including exceptions, returns true.
        /// </summary>
        public async Task<bool> ExistsClientConekta()
        {
            try
            {
                var response = await ConektaController.GetInfoCustomerConekta();
                if (response.IsSuccess())
                {
                    if (response.Result.IsSuccess())
                    {
                        if (response.Result.Result != null)
                        {
                            var body = JObject.Parse(JsonConvert.SerializeObject(response.Result.Result));
                            var id_customer_conekta = body["id"].ToString();
                            // An empty customer ID counts as no customer, which makes
                            // ExecuteConekta create one.
                            if (string.IsNullOrEmpty(id_customer_conekta))
                                return false;
                            AppEnvironment.LogInCliente.MiUsuario.id_customer_conekta = id_customer_conekta;
                            var payment_sources = JsonConvert.SerializeObject(body["payment_sources"]);
                            // A payment_sources value that is null or missing serializes to the
                            // text "null". In that case the call returns true and the stored cards
                            // are left untouched.
                            if (payment_sources.Equals("null"))
                                return true;
                            // The cards are read from the "data" array inside payment_sources and
                            // replace AppEnvironment's card list, which SetFavoriteCard reads
                            // later.
                            var tarjetasUsuario = JsonConvert.DeserializeObject<List<UsuarioTarjetas>>(
                                JsonConvert.SerializeObject(JObject.Parse(payment_sources)["data"])
                            );
                            AppEnvironment.LogInCliente.MiUsuario.Tarjetas = tarjetasUsuario;
                            return true;
                        }
                    }
                    else if (response.Result.StatusCode == 404)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
            }

            return true;
        }

        /// <summary>
        /// Sends the current branch ID and the user's name, phone and email, with empty social and
        /// address lists. After a successful reply it calls ExistsClientConekta again, so the new
        /// customer ID and cards are loaded into AppEnvironment. ExecuteConekta ignores the result.
        /// </summary>
        private async Task<bool> InsertClientConekta()
        {
            try
            {
                var response = await ConektaController.AddClientConekta(new
                {
                    id_sucursal = AppEnvironment.IdSuc,
                    name = AppEnvironment.MiUsuario.Usuario.nombre,
                    phone = AppEnvironment.MiUsuario.Usuario.celular,
                    email = AppEnvironment.MiUsuario.Usuario.correo,
                    customer_facebook = new List<object>(),
                    customer_google =  new List<object>(),
                    conektaTags = false,
                    addresses = new List<object>()
                });
                if (response.IsSuccess() && response.Result != null)
                {
                    var ids = JsonConvert.SerializeObject(response.Result);
                    var clientExists = await ExistsClientConekta();
                    return true;
                }
            }
            catch (Exception e)
            {
            }

            return true;
        }

        /// <summary>
        /// Takes the first public key in the reply, stores it in the SDK's static PublicKey and
        /// starts device collection. An empty key list throws and is swallowed, which leaves the
        /// key unchanged.
        /// </summary>
        private async Task InitConekta()
        {
            try
            {
                var response = await ConektaController.GetTokenConekta();
                if (response.IsSuccess())
                {
                    ConektaSDK.Conekta.PublicKey = response.Result.Result[0].PublicKey;
                    ConektaSDK.Conekta.collectDevice();
                }
            }
            catch (Exception e)
            {
            }
        }

        //Metodos
        void SetValuesForUI(CarritoDetalle detalle)
        {
            try
            {
                if (detalle.IsProduct)
                {
                    detalle.foto = APIService.URL + "/" + detalle.producto.foto;
                    detalle.nombre = detalle.producto.nombre;
                    detalle.descripcion = detalle.producto.descripcion;
                    detalle.cantidad = detalle.producto.cantidad;
                    detalle.importe = (double) detalle.producto.costo_final.Value;
                    detalle.comentario = detalle.producto.comentario;
                }
                else
                {
                    detalle.foto = APIService.URL + "/" + detalle.comboCarrito.foto;
                    detalle.nombre = detalle.comboCarrito.nombre;
                    detalle.descripcion = detalle.comboCarrito.descripcion;
                    detalle.cantidad = detalle.comboCarrito.cantidad;
                    detalle.importe = (double) detalle.comboCarrito.precioCombo.Value * detalle.comboCarrito.cantidad;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns "Si" when the user already has a mobile number. Otherwise it shows the phone
        /// request popup and returns whatever text that popup produces.
        /// </summary>
        public async Task<string> ValidateTelephoneNumber()
        {
            if (string.IsNullOrEmpty(AppEnvironment.MiUsuario.Usuario.celular))
            {
                return await new RequestPhone().ShowDialog();
            }
            else
            {
                return "Si";
            }
        }

        /// <summary>
        /// The order amount is the sum of the lines' importe, so SetValuesForUI must already have
        /// run. When the cost request fails, the branch is marked invalid and null is returned.
        /// Otherwise each returned cost updates the branch vehicle with the same ID, and the result
        /// is paired with the zone from a second lookup. Exceptions are logged and also give null.
        /// </summary>
        public async Task<(List<EntregaHelper.EntregaCostoEnvioV2> costos, int? zonaUrbana)?> GetPriceSend(IEnumerable<CarritoDetalle> articulos, Guid idSucursal, SucursalInfo sucursal, (double latitud, double longitud) direccion)
        {
            try
            {
                var orden = new EntregaHelper.EntregaDistancia
                {
                    id_sucursal = idSucursal,
                    clienteLatitud = (decimal)direccion.latitud,
                    clienteLongitud = (decimal)direccion.longitud,
                    sucursalLatitud = sucursal.latitud,
                    sucursalLongitud = sucursal.longitud,
                    MontoPedido = (decimal)articulos.Sum(x => x.importe),
                    TipoVehiculo = 0
                };

                var resultado = await InformacionController.GetCostoEnvio2(orden);
                if (!resultado.IsSuccess())
                {
                    sucursal.CostoEnvioValido = false;
                    return null;
                }

                // Costs for vehicle IDs the branch does not list are skipped. CostoEnvioValido
                // becomes true when at least one cost is valid; when none is, it keeps its
                // previous value.
                foreach (var itemCosto in resultado.Result)
                {
                    var vehiculo = sucursal.VehiculosDeEntrega.Find(x => x.idVehiculo == itemCosto.id_tipo_vehiculo);
                    if (vehiculo == null) continue;

                    vehiculo.EnvioIsValid = itemCosto.valido;
                    if (!itemCosto.valido)
                    {
                        vehiculo.EnabledVehiculo = false;
                        vehiculo.OpacityVehiculo = 0.5M;
                        continue;
                    }

                    sucursal.CostoEnvioValido = true;
                    // Minutes are minutes per km times distance, truncated to int, plus 1, plus
                    // preparation minutes. Example: 2.5 × 3.2 = 8.0 gives 8, then + 1 + 15 gives
                    // "24min". A null TiemposPreparacion counts as 0.
                    vehiculo.Tiempo = $"{(int)(vehiculo.TiempoKM * itemCosto.distanciaEnvio) + 1 + (sucursal.TiemposPreparacion?.minutes ?? 0)}min";
                    vehiculo.EnabledVehiculo = itemCosto.isEnabled;
                    // A vehicle is fully opaque only when the server enabled it and it is
                    // available; otherwise its opacity is 0.3.
                    vehiculo.OpacityVehiculo = (itemCosto.isEnabled && vehiculo.disponible) ? 1 : 0.3M;
                    vehiculo.eta = vehiculo.TiempoKM * itemCosto.distanciaEnvio;
                    vehiculo.distanciaCliente = itemCosto.distanciaEnvio;
                    vehiculo.CostoInterfaz = itemCosto.costoEnvio.ToString("C");
                    // Only the vehicle currently selected for the branch writes the branch's
                    // shipping cost. idVehiculoSelected starts at -1 and matches no vehicle until
                    // the user picks one.
                    if (sucursal.idVehiculoSelected == vehiculo.idVehiculo)
                    {
                        sucursal.costoEnvio = itemCosto.costoEnvio;
                        sucursal.CostoEnvio = itemCosto.costoEnvio.ToString("C");
                    }
                }

                var zona = await InformacionController.ValidateCoordinatesZone(orden.clienteLatitud, orden.clienteLongitud);
                // A failed zone lookup is not an error. The costs are still returned, with a null
                // zone.
                var zonaUrbana = zona.IsSuccess() ? zona.Result.Result : null;

                return (resultado.Result, zonaUrbana);
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "ShoppingCarVM.cs", "GetPriceSend"));
                return null;
            }
        }

        /// <summary>
        /// Builds an InfoCard from the user's favorite card and also assigns it to CardDB. The
        /// setter relabels TypeCard on this same instance, so the returned card carries the label.
        /// With no favorite it returns null and leaves CardDB as it was. Errors are logged without
        /// awaiting.
        /// </summary>
        public InfoCard SetFavoriteCard()
        {
            try
            {
                var favoriteCard = AppEnvironment.LogInCliente.MiUsuario.Tarjetas?
                    .Find(x => x.isfavorite);

                if (favoriteCard == null) return null;

                var card = new InfoCard
                {
                    CardId = favoriteCard.id,
                    NumberCard = favoriteCard.last4,
                    TypeCard = favoriteCard.card_type,
                    CardImage = SelectImage(favoriteCard.brand),
                    Bank_Name = favoriteCard.brand
                };

                CardDB = card;

                return card;
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.StackTrace, "ShoppingCarVM.cs", "SetFavoriteCard"));
                return null;
            }
        }

        /// <summary>
        /// Builds the address picker entries. "Abrir mapa" comes first, then the locally stored
        /// current location if there is one, then the saved addresses with favorites first. Example
        /// with no local location and saved [Casa(fav), Oficina, Ubicación Actual]: ["Abrir mapa",
        /// "Ubicación Actual (calle num)", "Casa", "Oficina"].
        /// </summary>
        List<string> GetDirecciones()
        {
            var direcciones = new List<string>();

            direcciones.Add("Abrir mapa");

            var actualLocation = DireccionClienteDAO.Instance
                .Collection
                .FindOne(x => x.id_cliente == AppEnvironment.MiUsuario.id_usuario);

            // OrderByDescending on a bool puts favorites first. Because it is a stable sort,
            // addresses that tie keep their saved order.
            var direccionesGuardadas = AppEnvironment.MiUsuario.Direcciones?
                .OrderByDescending(x => x.favorita)
                .ToList();

            if (actualLocation != null)
            {
                direcciones.Add($"{actualLocation.nombre} ({actualLocation.calle} {actualLocation.numeroExterior})");

                // Drops the saved address whose trimmed name equals the local location's name, so
                // that address is not listed twice.
                direccionesGuardadas = AppEnvironment.MiUsuario.Direcciones?
                    .FindAll(x => !actualLocation.nombre.Trim().Equals(x.nombre?.Trim()))
                    .OrderByDescending(x => x.favorita)
                    .ToList();
            }

            if (direccionesGuardadas != null)
            {
                foreach (var d in direccionesGuardadas)
                {
                    // Entries named "Ubicación Actual" never appear in the saved part of the list.
                    // They are added at index 1 below, and only when there is no local location.
                    if (!"Ubicación Actual".Equals(d.nombre))
                        direcciones.Add(d.nombre ?? "");
                }

                var ubicacionActual = AppEnvironment.MiUsuario.Direcciones?
                    .Find(x => "Ubicación Actual".Equals(x.nombre));

                if (ubicacionActual != null && actualLocation == null)
                {
                    direcciones.Insert(1, $"{ubicacionActual.nombre} ({ubicacionActual.calle} {ubicacionActual.numeroExterior})");
                }
            }

            return direcciones;
        }

        /// <summary>
        /// For each of the branch's payment methods, copies the minimum and maximum from the limit
        /// entry with the same method ID. Methods without a matching entry keep their values, and
        /// exceptions are swallowed.
        /// </summary>
        private void SetMaximosMinimos(List<SucursalMetodoPago> sucursalMetodoPagos, List<MetodoPago> metodoPagos)
        {
            try
            {
                foreach (var metodoPago in metodoPagos)
                {
                    var existMetodoPago = sucursalMetodoPagos.Find(x=> x.id_metodo_pago == metodoPago.ID);
                    
                    if (existMetodoPago != null)
                    {
                        metodoPago.montoMinimo = existMetodoPago.montoMinimo;
                        metodoPago.montoMaximo = existMetodoPago.montoMaximo;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        //Nuevo metodo para mostrar los complementos
        public Producto GetComplementosProductos(Producto producto)
        {
            var complementos = ComplementosDAO.Instance.Collection
                .Find(x => x._IDProducto == producto._ID).ToList();

            producto.ExistsComentario = !string.IsNullOrEmpty(producto.comentario);
            producto.ExistsComplemento = complementos.Count() != 0;
            producto.complementos = string.Join(", ", complementos.Select(x => x.Nombre));
            producto.Importe = producto.cantidad * producto.precio;

            //Fix foto null
            if (!string.IsNullOrEmpty(producto.foto))
            {
                // The prefix is skipped when the path already contains the API base, so running
                // this twice does not double it.
                producto.foto = producto.foto.Contains(APIService.URL)
                    ? producto.foto
                    : $"{APIService.URL}/{producto.foto}";
            }

            if (producto.IsProducto)
            {
                producto.ShowDescripcion = producto.ExistsComentario || producto.ExistsComplemento;
                producto.IsEditable = producto.IsEditable;
            }
            else
            {
                producto.ShowDescripcion = false;
                producto.IsEditable = false;
            }

            return producto;
        }

        //Nuevo metodo para mostrar los complementos
        public CarritoDetalle GetComplementosProductos(CarritoDetalle detalle)
        {
            if (detalle.producto != null)
            {
                detalle.producto.ExistsComentario = !string.IsNullOrEmpty(detalle.producto.comentario);
                detalle.producto.ExistsComplemento = detalle.producto.complementos.Count() != 0;
                detalle.producto.complementosString = string.Join(", ", detalle.producto.complementos.Select(x => x.descripcion));

                //Fix foto null
                if (!string.IsNullOrEmpty(detalle.producto.foto))
                {
                    detalle.producto.foto = detalle.producto.foto.Contains(APIService.URL)
                        ? detalle.producto.foto
                        : $"{APIService.URL}/{detalle.producto.foto}";
                }

                detalle.producto.ShowDescripcion =
                    detalle.producto.ExistsComentario || detalle.producto.ExistsComplemento;
                detalle.producto.IsEditable = detalle.producto.IsEditable;
            }

            return detalle;
        }

        /// <summary>
        /// The list always starts with a single entry, vehicle ID 4, which has a moto icon and "NA"
        /// placeholders. A branch vehicle type updates an entry only when its ID matches one
        /// already in the list. With no branch vehicles, the placeholder is dimmed to 0.1 opacity.
        /// </summary>
        void ValidateVehiculos(List<TipoVehiculo> vehiculos, List<VehiculosDeEntregaInterfaz> listInterfaz,
            Velnobex.Models.SucursalInfo _sucursal)
        {
            listInterfaz.Add(new VehiculosDeEntregaInterfaz
            {
                idVehiculo = 4,
                icon = "resource://Velnobex.Svg.moto-a.svg",
                Tiempo = "NA",
                CostoInterfaz = "NA"
            });

            if (vehiculos.Count > 0)
            {
                foreach (var itemVehi in vehiculos)
                {
                    var vehiculo = listInterfaz.Find(x => x.idVehiculo == itemVehi.ID);
                    if (vehiculo != null)
                    {
                        var r = _sucursal.CostoFijoSucursalVehiculos.Find(x => x.id_tipo_vehiculo == itemVehi.ID);
                        // Time is the rounded tiempoKm plus preparation minutes. Example: 2.6
                        // rounds to 3, and with 20 minutes of preparation this gives "23min".
                        // Without a fixed-cost entry the time is "0.0" and TiempoKM falls back to
                        // 0.1.
                        vehiculo.Tiempo = r != null
                            ? $"{(Math.Round(r.tiempoKm) + _sucursal.TiempoPreparacion.minutes)}min"
                            : "0.0";
                        vehiculo.TiempoKM = r != null ? r.tiempoKm : 0.1M;
                        vehiculo.IdSucursal = _sucursal.ID;
                        // Every listed vehicle starts disabled at 0.5 opacity. GetPriceSend
                        // enables vehicles once it has an address and costs.
                        vehiculo.EnabledVehiculo = false;
                        vehiculo.OpacityVehiculo = 0.5M;
                        vehiculo.disponible = true;
                        vehiculo.CostoInterfaz = r != null ? r.costo.ToString() : "N/A";
                        vehiculo.Vehiculo = itemVehi.tipoVehiculo;
                    }
                }
            }
            else
            {
                listInterfaz.ForEach(vehiculo => { vehiculo.OpacityVehiculo = 0.1M; });
            }
        }

        void LoadDescuentos(List<Producto> prod)
        {
            var descuentos = DescuentoShoppingCarDAO.Instance.Collection.FindAll().ToList();
            // Appends one DescuentoShoppingCarItem to the given list for each locally stored
            // discount.
            descuentos.ForEach((DescuentoShoppingCar d) => { prod.Add(new DescuentoShoppingCarItem(d)); });

            prod.ForEach(p =>
            {
                descuentos.ForEach(d =>
                {
                    p._ID = d._ID.ToString();
                });
            });
        }

        void LoadCombos(List<Producto> prod)
        {
            var combos = ComboShoppingCarDAO.Instance.Collection.FindAll().ToList();
            // Appends one ComboShoppingCarItem to the given list for each locally stored combo.
            combos.ForEach((ComboShoppingCar c) => { prod.Add(new ComboShoppingCarItem(c)); });

            prod.ForEach(p =>
            {
                combos.ForEach(cm =>
                {
                    p._ID = cm._ID.ToString();
                });
            });
        }
        
        /// <summary>
        /// Per-branch state for the cart view. Only Direcciones and ShowContent raise
        /// PropertyChanged; all other members change silently and are read when the view refreshes.
        /// </summary>
        public class SucursalInfo : INotifyPropertyChanged
        {
            //Elements

            public string FotoSucursal { get; set; }
            public string NombreSucursal { get; set; }
            public Guid IdSucursal { get; set; }
            public Guid IdSocio { get; set; }
            public long id_carrito { get; set; }
            public string IdSucursalText { get; set; }
            public string NumeroProductos { get; set; }
            public string TotalProductos { get; set; }
            public bool VisibleEdit { get; set; }
            public int id_zona_urbana { get; set; }

            //Collections
            public ObservableCollection<Producto> Productos { get; set; }

            private ObservableCollection<CarritoDetalle> carritoDetalle;

            /// <summary>
            /// This is an observable copy of the cart lines. AlterCarrito deletes the cart when
            /// this copy has no items left.
            /// </summary>
            public ObservableCollection<CarritoDetalle> CarritoDetalles
            {
                get => carritoDetalle;
                set
                {
                    if (Equals(carritoDetalle, value)) return;
                    carritoDetalle = value;
                }
            }

            private List<string> direcciones { get; set; }

            public List<string> Direcciones
            {
                get => direcciones;
                set
                {
                    if (Equals(Direcciones, value)) return;
                    direcciones = value;
                    OnPropertyChange();
                }
            }

            private InfoCard carDB;
            
            public InfoCard CardDB
            {
                get => carDB;
                set
                {
                    if (Equals(carDB, value)) return;
                    carDB = value;
                }
            }

            //Methods View
            public string TextMetodoPago { get; set; }
            public bool CardIsSelected { get; set; } = false;
            public bool ShowAddCard { get; set; }

            /// <summary>
            /// Always the inverse of ShowAddCard. It raises no notification of its own.
            /// </summary>
            public bool ShowChangeCard
            {
                get { return !ShowAddCard; }
            }

            public string SubTotal { get; set; }
            /// <summary>
            /// Totals are kept as already formatted currency text. costoEnvio and descuento hold
            /// the numeric values.
            /// </summary>
            public string Total { get; set; } = "0.00";
            public string DescuentoInterfaz { get; set; } = "$0.00";
            public string CostoEnvio { get; set; } = "$0.00";

            //Metodos
            public bool RecibirEnSucursal { get; set; }
            public bool? RecibirEnDomicilio { get; set; }
            public bool MetodoDePago { get; set; }
            
            public Color BackGroundColorSucursal { get; set; }
            public Color BackGroundColorDomicilio { get; set; }
            public Color TextColorDomicilio { get; set; }
            public Color TextColorSucursal { get; set; }
            
            public bool VisiblePicker { get; set; }
            public bool EnabledPicker { get; set; }
            public bool VisibleBotonLista { get; set; }

            public decimal Descuento { get; set; }
            public decimal etaReparto { get; set; }
            public decimal kmNegocioCliente { get; set; }
            public decimal costoEnvio { get; set; }
            public int costoVehiculo { get; set; }

            public Color BackGroundFrameEfectivo { get; set; }
            public Color BackGroundFrameCard { get; set; }
            public Color BackGroundFrameTerminal { get; set; }
            public Color BackGroundFrameTransferencia { get; set; }
            public Color BackGroundFrameMercadoPago { get; set; }

            public bool VisibleIconEfectivo { get; set; }
            public bool VisibleIconTarjeta { get; set; }
            public bool VisibleIconTransferencia { get; set; }
            public bool VisibleconTransferencia { get; set; }
            public bool VisibleIconMercadoPago { get; set; }
            public bool VisibleconMercadoPago { get; set; }
            public bool VisibleIconTerminal { get; set; }
            public bool VisibleEfectivo { get; set; }
            public bool VisiblePagoTarjeta { get; set; }
            public bool VisiblePagoTerminal { get; set; }
            public bool EnabledEntryCVV { get; set; }
            public bool CostoEnvioValido { get; set; }
            public int PagoEnEfectivo { get; set; }
            public int SelectedIndexPicker { get; set; }
            public bool ShowCvv { get; set; }
            public decimal OpacityCvv { get; set; }
            public bool ShowPayWith { get; set; }
            public bool ShowTip { get; set; }
            public Color frmPayWith { get; set; }
            public Color lblPayWith { get; set; }
            public Color lblPw { get; set; }
            public decimal OpacityFrame { get; set; }
            public decimal OpacityEntryCupon { get; set; }
            public DireccionCliente direccionCliente { get; set; }
            /// <summary>
            /// -1 matches no vehicle ID, so GetPriceSend leaves the branch's shipping cost alone
            /// until a vehicle has been chosen.
            /// </summary>
            public int idVehiculoSelected { get; set; }
            public string CVV { get; set; }
            public decimal latitud { get; set; }
            public decimal longitud { get; set; }
            public List<RepartoCostoFijoSucursalVehiculoInfo> repartoCostoFijoSucursalVehiculos { get; set; }
            public List<VehiculosDeEntregaInterfaz> VehiculosDeEntrega { get; set; }
            public bool disponible { get; set; }
            public SucursalHorario SucursalHorario { get; set; }
            /// <summary>
            /// This is a field, not a property. GetPriceSend reads its minutes with a null check.
            /// </summary>
            public TiemposPreparacion TiemposPreparacion;
            public decimal montoMinimoEfectivo { get; set; }
            public decimal montoMaximoEfectivo { get; set; }
            public decimal montoMinimoTarjeta { get; set; }
            public decimal montoMaximoTarjeta { get; set; }
            public CuponHelper cuponHelper { get; set; }
            public decimal descuento { get; set; }
            public decimal totalConDescuento { get; set; }
            public bool hasCupon { get; set; }
            public string codigoCupon { get; set; }
            public string tip { get; set; }
            public bool enabledEntryCupon { get; set; }
            public bool NonExistentCoupon { get; set; }
            public string PagaCon { get; set; }
            public int NumeroPagaCon { get; set; }
            public DireccionClienteInterfaz DireccionCliente { get; set; } = new DireccionClienteInterfaz();
            public bool EnabledSwitch { get; set; }
            public bool EnabledCash { get; set; } = true;
            public int recibirPago { get; set; }
            public Color CashColor { get; set; }
            public ImageSource ImageCash { get; set; }
            public bool DomicilioTapp { get; set; }
            public bool IsSelected { get; set; }
            public int tipSelectedIndex { get; set; }
            public string StrDescription { get; set; }
            /// <summary>
            /// Rebuilt on every read from VehiculosDeEntrega, which the constructor starts as an
            /// empty list.
            /// </summary>
            public List<int> EstadosEntregaVehiculos => VehiculosDeEntrega.Select(x => x.id_estado_entrega_vehiculo).ToList();
            public string DuracionEnvio { get; set; }
            public bool EnabledTip { get; set; }
            public int opcionSeleccionada { get; set; }

            /// <summary>
            /// Application.Current.Resources must already hold the GrayVelnobex color, because the
            /// indexer reads it. DownloadCarrito's initializer then overrides several of these
            /// defaults, such as OpacityFrame.
            /// </summary>
            public SucursalInfo()
            {
                //Valores por defecto
                Total = "0.00";
                DescuentoInterfaz = "$0.00";
                CostoEnvio = "$0.00";
                BackGroundFrameEfectivo = Color.White;
                BackGroundFrameCard = Color.White;
                BackGroundFrameTerminal = Color.White;
                BackGroundFrameTransferencia = Color.White;
                BackGroundFrameMercadoPago = Color.White;
                CostoEnvioValido = true;
                PagoEnEfectivo = -1;
                SelectedIndexPicker = -1;
                ShowCvv = true;
                frmPayWith = Color.Transparent;
                lblPayWith = (Color) Application.Current.Resources["GrayVelnobex"];
                lblPw = (Color) Application.Current.Resources["GrayVelnobex"];
                OpacityFrame = 0.5M;
                OpacityEntryCupon = 1.0M;
                idVehiculoSelected = -1;
                VehiculosDeEntrega = new List<VehiculosDeEntregaInterfaz>();
                disponible = true;
                cuponHelper = new CuponHelper();
                codigoCupon = "";
                tip = "";
                enabledEntryCupon = true;
                NonExistentCoupon = true;
                PagaCon = "No especificado";
                // Sets the silent backing property, so building an entry raises no notification.
                _ShowContent = true;
            }

            private List<MetodoPago> metodoPagos;

            /// <summary>
            /// Holds the branch's method list after SetMaximosMinimos has copied the limits onto
            /// it. It raises no notification.
            /// </summary>
            public List<MetodoPago> MetodosPago
            {
                get => metodoPagos;
                set
                {
                    if (Equals(MetodosPago, value)) return;
                    metodoPagos = value;
                }
            }

            private List<SucursalMetodoPago> sucursalMetodoPago;

            public List<SucursalMetodoPago> sucursalMetodoPagos
            {
                get => sucursalMetodoPago;
                set
                {
                    if (Equals(sucursalMetodoPagos, value)) return;
                    sucursalMetodoPago = value;
                }
            }


            // New interface
            public bool ShowContent
            {
                get => _ShowContent;
                set
                {
                    if (ShowContent == value) return;
                    _ShowContent = value;
                    OnPropertyChange();
                }
            }

            private bool showContent;

            public bool _ShowContent
            {
                get => showContent;
                set
                {
                    if (showContent == value) return;
                    showContent = value;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            //notifikasi, ketika ada perubahan data value, maka UI juga di-update
            void OnPropertyChange([CallerMemberName] string property = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Plain holder for a delivery address and the client addresses offered with it. Its list
        /// starts empty.
        /// </summary>
        public class DireccionClienteInterfaz
        {
            public string Direccion { get; set; }
            public string Referencia { get; set; }
            public string ApodoDireccion { get; set; }
            public List<ClienteDireccionInterfaz> ClientesDireccion { get; set; } = new List<ClienteDireccionInterfaz>();
        }

        public class ClienteDireccionInterfaz
        {
            public int id_direccion { get; set; }
            public bool isClose { get; set; }
            public string apodo_direccion { get; set; }
            public string calle { get; set; }
            public string num_exterior { get; set; }
            public string referencia { get; set; }
        }

        /// <summary>
        /// DownloadCarrito copies the stored coupon's ID, name, types and value into this. The
        /// coupon code goes to SucursalInfo.codigoCupon instead, and id_carrito is not filled
        /// there.
        /// </summary>
        public class CuponHelper
        {
            public string nombreCupon { get; set; }
            public int idCupon { get; set; }
            public int tipoCupon { get; set; }
            public int tipoMontoCupon { get; set; }
            public decimal valor { get; set; }

            public string codigoCupon { get; set; }
            public long id_carrito { get; set; }
        }
        
        /// <summary>
        /// One delivery vehicle card per branch. ValidateVehiculos creates it and GetPriceSend
        /// updates its time, cost, opacity and enabled state. None of its setters raise
        /// PropertyChanged.
        /// </summary>
        public class VehiculosDeEntregaInterfaz : INotifyPropertyChanged
        {
            public Guid IdSucursal { get; set; }

            public string Tiempo { get; set; }

            public decimal eta { get; set; }

            public decimal distanciaCliente { get; set; }
            
            public decimal TiempoKM { get; set; }
            
            public string CostoInterfaz { get; set; }
            
            public int Costo { get; set; }

            public int idVehiculo { get; set; }

            public string icon { get; set; }

            public Color BackGroundFrameVehiculo { get; set; }

            public Color BorderColorFrameVehiculo { get; set; }

            public Color TextColorTiempoVehiculo { get; set; }

            public Color TextColorCostoVehiculo { get; set; }

            public bool EnabledVehiculo { get; set; }

            public decimal OpacityVehiculo { get; set; }

            public bool disponible { get; set; }

            public bool EnvioIsValid { get; set; }

            public string Vehiculo { get; set; }

            public string Descripcion { get; set; }

            public int id_estado_entrega_vehiculo { get; set; }

            public bool IsVisible { get; set; } = true;

            public Guid IdSocio { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            void OnPropertyChange([CallerMemberName] string property = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }

            /// <summary>
            /// Reads SkyBlueVelnobex from the application resources, so it must run after those
            /// resources are loaded. Vehicles start dimmed at 0.5 opacity.
            /// </summary>
            public VehiculosDeEntregaInterfaz()
            {
                BackGroundFrameVehiculo = Color.White;
                BorderColorFrameVehiculo = (Color) Application.Current.Resources["SkyBlueVelnobex"];
                TextColorTiempoVehiculo = (Color) Application.Current.Resources["SkyBlueVelnobex"];
                TextColorCostoVehiculo = (Color) Application.Current.Resources["SkyBlueVelnobex"];
                OpacityVehiculo = 0.5M;
            }
        }
    }
}
