/*
 * Builds and keeps the cart view state for one branch from the combos, discounts and products
 * stored on the device. The constructor calls Load, which clears Sucursal and runs
 * LoadInfoSucursal. That method merges the three stored item kinds into one list and fetches the
 * first item's branch from the server. It fills a new SucursalInfo with totals, delivery vehicles,
 * payment options, the favorite card, coupon state and addresses, then publishes it through
 * Sucursal and raises ReturnValuesEvent. DeleteProduct removes one item from local storage and
 * from Sucursal.Productos, recomputes the totals, and closes the CarritoTutorial popup once the
 * list is empty.
 */
using Acr.UserDialogs;
using Lottie.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using static Velnobex.Models.CreditCard;
using static Velnobex.Models.ProductoComplementos;
using Velnobex.Services;
using Velnobex.Views.Popups.ToolTips;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class ShoppingCarTutoViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Delivery options built by ValidateVehiculos; after a successful load the same list
        /// instance is also stored in Sucursal.VehiculosDeEntrega.
        /// </summary>
        List<ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz> vehiculosEntrega = new List<ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz>();

        public List<ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz> VehiculosEntrega
        {
            get => vehiculosEntrega;
            set
            {
                if (vehiculosEntrega != value)
                {
                    vehiculosEntrega = value;
                    OnPropertyChange("VehiculosEntrega");
                }
            }
        }

        ShoppingCarViewModelV1_1.SucursalInfo sucursal;

        public ShoppingCarViewModelV1_1.SucursalInfo Sucursal
        {
            get => sucursal;
            set
            {
                // Compares references, so only assigning a different SucursalInfo object (or null)
                // raises a change.
                if (sucursal != value)
                {
                    sucursal = value;
                    OnPropertyChange("Sucursal");
                }
            }
        }

        InfoCard cardDB;

        public InfoCard CardDB
        {
            get => cardDB; 
            set 
            {
                if (cardDB != value)
                {
                    // Assigning a card changes the assigned object. TypeCard becomes a display
                    // label: "credit" gives "Tarjeta de crédito" and any other value gives
                    // "Tarjeta de débito". The image comes from the type of the client's favorite
                    // card, which is the card SetFavoriteCard builds before assigning it here.
                    var favori = AppEnvironment.LogInCliente.MisTarjetas?.Find(x => x.favorita);
                    cardDB = value;

                    var typeCard = cardDB.TypeCard.Equals("credit")? "Tarjeta de crédito": "Tarjeta de débito";

                    cardDB.CardImage = SelectImage(favori.tipo);
                    cardDB.TypeCard = typeCard;
                    OnPropertyChange("CardDB");
                }
            }
        }
     
        bool notDataFound;

        public bool NotDataFound
        {
            get => notDataFound;
            set
            {
                notDataFound = value;

            }
        }

        bool loaderVisible;

        public bool LoaderVisible
        {
            get => loaderVisible;
            set
            {
                if (loaderVisible != value)
                {
                    loaderVisible = value;
                    OnPropertyChange("LoaderVisible");
                }
            }
        }

        bool loaderEnable;

        public bool LoaderEnable
        {
            get => loaderEnable;
            set
            {
                if (loaderEnable != value)
                {
                    loaderEnable = value;
                    OnPropertyChange("LoaderEnable");
                }
            }
        }

        /// <summary>
        /// Reads the cardDB field, so within LoadInfoSucursal it gives the right text only after
        /// SetFavoriteCard has set CardDB.
        /// </summary>
        public string SetText()
        {
            if(cardDB == null)
            {
                return "Agregar nueva tarjeta";
            }

            return "Usar otro método de pago";
        }

        bool loaderRunnig;

        public bool LoaderRunning
        {
            get => loaderRunnig;
            set
            {
                if (loaderRunnig != value)
                {
                    loaderRunnig = value;
                    OnPropertyChange("LoaderRunning");
                }
            }
        }

        bool existData;

        public bool ExistData
        {
            get => existData;
            set
            {
                // Raises a change on every assignment, even when the value is the same.
                existData = value;
                OnPropertyChange("ExistData");
            }
        }

        public delegate void ReturnValues();

        /// <summary>
        /// Raised only at the end of a successful LoadInfoSucursal, after Sucursal holds the new
        /// data.
        /// </summary>
        public event ReturnValues ReturnValuesEvent;

        public ICommand DeleteProductCommand { get; set; }

        /// <summary>
        /// Starts at 240 and LoadInfoSucursal sets it to 460 when the cart has two or more items;
        /// the setter raises no change notification.
        /// </summary>
        int height = 240;

        public int Height { get => height; set => height = value; }

        /// <summary>
        /// Load is started without being awaited, so the constructor returns before any data
        /// arrives; listeners learn of the result through PropertyChanged and ReturnValuesEvent.
        /// </summary>
        public ShoppingCarTutoViewModel()
        {
            Load();
        }

        public async void Load()
        {
            // Clearing Sucursal first empties bound views while the reload runs; LoadInfoSucursal
            // catches its own exceptions, so nothing escapes this async void method.
            Sucursal = null;
            await LoadInfoSucursal();
        }

        /// <summary>
        /// Removes one cart item, given as the command parameter, from local storage and from the
        /// branch list shown on screen, then updates the totals.
        /// </summary>
        private void DeleteProduct(object obj)
        {
            var product = obj as Producto;

            if (product == null)
                return;

            // A plain product is deleted by its _ID, together with every complement row whose
            // _IDProducto matches, so no complements are left behind.
            if (product.IsProducto)
            {
                //Delete product from db
                DAO.ProductoDAO.Instance.Collection.Delete(x => x._ID == product._ID);

                //Delete complementos and Comentarios
                ComplementosDAO.Instance.Collection.Delete(x => x._IDProducto == product._ID);
            }

            else if (product.IsCombo && product.GetType() == typeof(ComboShoppingCarItem))
            {
                // Combos and discounts must match the wrapper type exactly and are deleted by the
                // _ID of the wrapped stored record.
                var combo = product as ComboShoppingCarItem;

                ComboShoppingCarDAO.Instance.Collection.Delete(x => x._ID == combo.Combo._ID);
            }

            else if (product.IsDescuento && product.GetType() == typeof(DescuentoShoppingCarItem))
            {
                var descuento = product as DescuentoShoppingCarItem;
                
                DescuentoShoppingCarDAO.Instance.Collection.Delete(x =>  x._ID == descuento.Descuento._ID);
            }

            //Deleting product to Sucursal Products list
            if (Sucursal is ShoppingCarViewModelV1_1.SucursalInfo sucursal)
            {
                // The on-screen item is matched by IDServer, not by _ID.
                var productSelected = sucursal.Productos.First(x => x.IDServer == product.IDServer);

                if (productSelected != null)
                {
                    sucursal.Productos.Remove(productSelected);
                }

                // Both totals are formatted with the current culture's currency. Example: with
                // items of Importe 50 and 30 and a costoEnvio of 20, deleting the 30 item leaves a
                // SubTotal of 50 and a Total of 70.
                sucursal.SubTotal = sucursal.Productos.Sum(x => x.Importe).ToString("C");

                sucursal.Total = (sucursal.Productos.Sum(x => x.Importe) + sucursal.costoEnvio).ToString("C");

                //Deleting sucursal from db
                if (sucursal.Productos.Count() == 0)
                {
                    // When the last item of the branch goes, the stored cart record for that
                    // branch is deleted as well.
                    SucursalCarritoDAO.Instance.Collection.Delete(x => x.IdSucursal == sucursal.IdSucursal);
                }
            }

            if (Sucursal.Productos.Count == 0)
            {
                // An empty cart closes the tutorial cart popup, found by its exact page type in
                // the popup stack.
                PopupPage popupPage = PopupNavigation.Instance.PopupStack.First(page => page.GetType() == typeof(CarritoTutorial));

                if (popupPage == null)
                    return;

                PopupNavigation.Instance.RemovePageAsync(popupPage, true);
            }

        }

        /// <summary>
        /// Rebuilds the branch state from local storage and the server, with the loader flags on
        /// while it runs.
        /// </summary>
        public async Task LoadInfoSucursal()
        {
            try {
                LoaderEnable = true;

                LoaderRunning = true;

                LoaderVisible = true;

                ShoppingCarViewModelV1_1.SucursalInfo _sucursal = new ShoppingCarViewModelV1_1.SucursalInfo();

                List<Producto> prod = new List<Producto>();

                // Combos are added first, then discounts, then plain products; this order decides
                // which item is prod[0], whose id_sucursal picks the branch.
                LoadCombos(prod);

                LoadDescuentos(prod);

                // Not read anywhere below.
                var quantityProducts = ProductoDAO.Instance.Collection.Count();

                List<Velnobex.Models.Producto> products = ProductoDAO.Instance.Collection.FindAll().ToList();

                prod.AddRange(products);

                _sucursal = new ShoppingCarViewModelV1_1.SucursalInfo();


                if (prod.Count > 0)
                {
                    var direcciones = GetDirecciones();

                    // ExistData turns true as soon as there are items, even if the server call
                    // below fails.
                    ExistData = true;

                    // Only the first item's branch is fetched, but every total below sums all
                    // items in prod.
                    var transaction = await InformacionController.GetSucursalInfo(prod[0].id_sucursal);

                    if (transaction.IsSuccess())
                    {
                        var _sucursalInfo = transaction.Result;

                        var vehiculosDisponibles = new List<ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz>();

                        ValidateVehiculos(transaction.Result.Vehiculos, vehiculosDisponibles, _sucursalInfo);

                        // A photo value containing "http" is kept as it is; any other value is
                        // prefixed with APIService.URL. The empty case is handled where
                        // FotoSucursal is set.
                        var foto = (_sucursalInfo.foto != null && _sucursalInfo.foto.Contains("http")) ? _sucursalInfo.foto : $"{APIService.URL}/{_sucursalInfo.foto}";

                        prod.ForEach(producto => {
                            // GetComplementosProductos changes each Producto object in place, so
                            // Importe and the other display fields are set before the sums further
                            // down read them.
                            producto = GetComplementosProductos(producto);
                        });

                        VehiculosEntrega = vehiculosDisponibles;

                        var enabledEntryCupon = true;

                        var opacityEntryCupon = 1.0m;

                        var cuponHelper = new ShoppingCarViewModelV1_1.CuponHelper();

                        var codigoCupon = "";

                        bool existCupon = false;

                        // A coupon saved earlier for this branch is restored from the stored cart
                        // record; an idCupon of 0 means no coupon.
                        var sucursalCarrito = SucursalCarritoDAO.Instance.Collection.FindOne(x => x.IdSucursal == prod[0].id_sucursal);

                        if (sucursalCarrito != null)
                        {
                            var existIdCupon = sucursalCarrito.CuponHelper.idCupon;

                            if (!existIdCupon.Equals(0))
                            {
                                cuponHelper.idCupon = sucursalCarrito.CuponHelper.idCupon;
                                cuponHelper.nombreCupon = sucursalCarrito.CuponHelper.nombreCupon;
                                cuponHelper.tipoCupon = sucursalCarrito.CuponHelper.tipoCupon;
                                cuponHelper.tipoMontoCupon = sucursalCarrito.CuponHelper.tipoMontoCupon;
                                cuponHelper.valor = sucursalCarrito.CuponHelper.valor;
                                existCupon = true;
                                codigoCupon = sucursalCarrito.CuponHelper.codigoCupon;
                            }
                        }

                        var iscomboshoppingcar = ComboShoppingCarDAO.Instance.Collection.FindOne(x => x.id_sucursal == prod[0].id_sucursal);

                        var isdescountshoppingcar = DescuentoShoppingCarDAO.Instance.Collection.FindOne(x => x.id_sucursal == prod[0].id_sucursal);

                        // If any combo or discount is stored for this branch, the coupon entry is
                        // disabled and shown at 0.5 opacity.
                        if (iscomboshoppingcar != null || isdescountshoppingcar != null)
                        {
                            enabledEntryCupon = false;

                            opacityEntryCupon = 0.5m;
                        }

                        //Metodos de pago Sucursal
                        var metodoPagoTarjetaSucursal = transaction.Result.MetodoPagos.Exists(x => x.ID == 4);
                        var metodoPagoEfectivoSucursal = transaction.Result.MetodoPagos.Exists(x => x.ID == 0);
                        var metodoPagoTerminalSucursal = transaction.Result.MetodoPagos.Exists(x => x.ID == 1);

                        var tarjetaAfiliada = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 4);
                        var efectivoAfiliado = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 0);
                        var terminalAfiliada = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 1);


                        // A payment option counts only when its ID is in both the branch's
                        // MetodoPagos and the client's MetodosPago. Example: client has 0 and 4,
                        // branch has 0 and 1, so only the ID 0 pair is true.
                        var isEfectivoAfiliado = (efectivoAfiliado && metodoPagoEfectivoSucursal);
                        var isTerminalAfiliado = (terminalAfiliada && metodoPagoTerminalSucursal);
                        var isTarjetaAfiliada = (tarjetaAfiliada && metodoPagoTarjetaSucursal);

                        // Writes the limits onto the same MetodoPago objects that are later stored
                        // in _sucursal.MetodosPago, so the limits travel with them.
                        SetMaximosMinimos(transaction.Result.formaPagoLimites, transaction.Result.MetodoPagos);

                        if (prod.Count() >= 2)
                            Height = 460;

                        _sucursal.FotoSucursal = (string.IsNullOrEmpty(_sucursalInfo.foto)) ? string.Empty : foto;
                        _sucursal.IdSucursal = _sucursalInfo.ID;
                        _sucursal.NombreSucursal = _sucursalInfo.sucursal;
                        // NumeroProductos sums quantities: items with cantidad 2 and 3 give "5".
                        // TotalProductos, SubTotal and Total all start as the same item sum, with
                        // no delivery cost added at this point.
                        _sucursal.NumeroProductos = $"{prod.Sum(pro => pro.cantidad)}";
                        _sucursal.TotalProductos = $"{prod.Sum(x => x.Importe).ToString("C")}";
                        _sucursal.Productos = new ObservableCollection<Producto>(prod);
                        _sucursal.Direcciones = direcciones;
                        // SetFavoriteCard also sets CardDB, and SetText and the two card flags
                        // read CardDB, so these lines must stay in this order.
                        _sucursal.CardDB = SetFavoriteCard();
                        _sucursal.TextMetodoPago = SetText();
                        _sucursal.CardIsSelected = CardDB != null;
                        _sucursal.ShowAddCard = CardDB == null;
                        _sucursal.SubTotal = $"{prod.Sum(x => x.Importe).ToString("C")}";
                        _sucursal.Total = $"{prod.Sum(x => x.Importe).ToString("C")}";
                        _sucursal.BackGroundColorDomicilio = Color.White;
                        _sucursal.BackGroundColorSucursal = Color.White;
                        _sucursal.TextColorDomicilio = Color.FromHex("#939597");
                        _sucursal.TextColorSucursal = Color.FromHex("#939597");
                        _sucursal.IdSucursalText = transaction.Result.ID.ToString();
                        _sucursal.VehiculosDeEntrega = vehiculosDisponibles;
                        _sucursal.VisibleEfectivo = isEfectivoAfiliado;
                        _sucursal.VisiblePagoTarjeta = isTerminalAfiliado;
                        _sucursal.VisiblePagoTerminal = isTarjetaAfiliada;
                        _sucursal.latitud = transaction.Result.latitud;
                        _sucursal.longitud = transaction.Result.longitud;
                        _sucursal.repartoCostoFijoSucursalVehiculos = transaction.Result.CostoFijoSucursalVehiculos;
                        _sucursal.disponible = transaction.Result.disponible;
                        _sucursal.SucursalHorario = transaction.Result.Horario;
                        _sucursal.TiemposPreparacion = transaction.Result.TiempoPreparacion;
                        _sucursal.montoMaximoEfectivo = transaction.Result.montoMaximoEfectivo;
                        _sucursal.montoMinimoEfectivo = transaction.Result.montoMinimoEfectivo;
                        //tarjeta
                        _sucursal.montoMaximoTarjeta = transaction.Result.montoMaximoTarjeta;
                        _sucursal.montoMinimoTarjeta = transaction.Result.montoMinimoTarjeta;
                        _sucursal.ShowCvv = false;
                        _sucursal.enabledEntryCupon = enabledEntryCupon;
                        _sucursal.OpacityEntryCupon = opacityEntryCupon;
                        _sucursal.cuponHelper = cuponHelper;
                        _sucursal.hasCupon = existCupon;
                        _sucursal.NonExistentCoupon = !existCupon;
                        _sucursal.codigoCupon = codigoCupon;
                        _sucursal.MetodosPago = transaction.Result.MetodoPagos;

                        // Setting null first makes bound views see a cleared value and then the
                        // new object.
                        Sucursal = null;

                        Sucursal = _sucursal;

                        ReturnValuesEvent?.Invoke();
                    }

                    direcciones = null;
                }

                else
                {
                    // Set only when the local store holds no items at all.
                    NotDataFound = true;
                }

                prod = null;

                _sucursal = null;

            }

            catch(Exception ex)
            {
                // Failures are logged with device info and not rethrown; the loader flags below
                // are cleared either way.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.StackTrace, "ShoppingCarTutoViewModel.cs", "LoadSucursal"));
            }

            LoaderEnable = false;

            LoaderRunning = false;

            LoaderVisible = false;

        }

        /// <summary>
        /// Returns "Si" when the user already has a mobile number; otherwise it shows the phone
        /// request popup and returns whatever that dialog returns.
        /// </summary>
        public async Task<string> ValidateTelephoneNumber()
        {
            //validar si tiene numero de telefono

            if (string.IsNullOrEmpty(AppEnvironment.MiUsuario.Usuario.celular))
            {
                return await new Velnobex.Views.Popups.Phone.RequestPhone().ShowDialog();
            }

            return "Si";

        }

        /// <summary>
        /// Copies montoMinimo and montoMaximo onto each MetodoPago from the limit row whose
        /// id_metodo_pago matches its ID. Methods without a matching row keep their values, and any
        /// exception is swallowed.
        /// </summary>
        void SetMaximosMinimos(List<SucursalMetodoPago> sucursalMetodoPagos, List<MetodoPago> metodoPagos)
        {
            try
            {
                foreach (var metodoPago in metodoPagos)
                {
                    var Pago = sucursalMetodoPagos.Find(pago => pago.id_metodo_pago == metodoPago.ID);
                    if (Pago != null)
                    {
                        metodoPago.montoMinimo = Pago.montoMinimo;
                        metodoPago.montoMaximo = Pago.montoMaximo;
                    }
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Builds an InfoCard from the client's favorite card, assigns it to CardDB and returns the
        /// same object. It returns null when there is no favorite, no card list, or an exception is
        /// thrown.
        /// </summary>
        public Velnobex.Models.CreditCard.InfoCard SetFavoriteCard()
        {
            try
            {
                var favori = AppEnvironment.LogInCliente.MisTarjetas?.Find(x => x.favorita); // obtenemos la tarjeta favorita del usuario

                if (favori != null)
                {
                    var card = new Velnobex.Models.CreditCard.InfoCard
                    {
                        CardId = favori.id_tarjeta,
                        NumberCard = favori.numero,
                        TypeCard = favori.tipo,
                        CardImage = SelectImage(favori.tipo),
                        Bank_Name = favori.nombreBanco
                    };

                    // Going through the CardDB setter replaces TypeCard with its display label, so
                    // the returned card carries the label, not the raw type.
                    CardDB = card;

                    return card;
                }

                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // The log call is not awaited, so the method returns null right away.
                CoreController.SendLogError(Methods.GetInfoDevice(e.StackTrace, "ShoppingCarVM.cs", "SetFavoriteCard"));
                return null;
            }
            
        }

        /// <summary>
        /// Maps a card brand to a bundled image name. Example: "visa" gives "visa.png"; any
        /// unlisted value, null included, gives "pagar.png".
        /// </summary>
        private ImageSource SelectImage(string typeCard)
        {
            ImageSource path;
            switch (typeCard)
            {
                case "carnet":
                    path = "carnet.png";
                    break;
                case "american_express":
                    path = "americanE.png";
                    break;
                case "mastercard":
                    path = "mastercard.png";
                    break;
                case "visa":
                    path = "visa.png";
                    break;
                default:
                    path = "pagar.png";
                    break;
            }

            return path;
        }

        /// <summary>
        /// Fills the display fields of one cart item from its stored complements and price,
        /// changing the object it is given and returning it.
        /// </summary>
        public Producto GetComplementosProductos(Producto producto)
        {
            var complementos = ComplementosDAO.Instance.Collection.Find(x => x._IDProducto == producto._ID).ToList();

            producto.ExistsComentario = !string.IsNullOrEmpty(producto.comentario);

            producto.ExistsComplemento = complementos.Count != 0;

            // Complement names are joined with ", "; with no complements the result is an empty
            // string.
            producto.complementos = string.Join(", ", complementos.Select(x => x.Nombre));

            // Example: cantidad 3 and precio 25.50 give an Importe of 76.50.
            producto.Importe = (producto.cantidad * producto.precio);

            // Empty photos stay empty and values that already contain APIService.URL stay as they
            // are; for example "img/a.png" becomes APIService.URL + "/img/a.png".
            producto.foto = string.IsNullOrEmpty(producto.foto) ? producto.foto : producto.foto.Contains(APIService.URL) ? producto.foto :$"{APIService.URL}/{producto.foto}";

            // Only plain products can show a description or be edited; combos and discounts never
            // can.
            if (producto.IsProducto)
            {
                producto.ShowDescripcion = producto.ExistsComentario || producto.ExistsComplemento;

                producto.IsEditable = producto.ExistsComplemento;
            }

            else
            {
                producto.ShowDescripcion = false;

                producto.IsEditable = false;
            }

            return producto;
        }

        /// <summary>
        /// Fills listInterfaz with one entry for each of the three vehicle IDs (3, 4 and 5) and
        /// overwrites time, cost and state for those the branch lists.
        /// </summary>
        void ValidateVehiculos(List<TipoVehiculo> vehiculos, List<ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz> listInterfaz, SucursalInfo _sucursal)
        {
            // These three entries are always added, with "NA" as time and cost, whatever the
            // branch returns.
            listInterfaz.Add(new ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz()
            {
                idVehiculo = 3,
                icon = "resource://Velnobex.Svg.bici-a.svg",
                Tiempo = "NA",
                CostoInterfaz = "NA"
            });
            listInterfaz.Add(new ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz()
            {
                idVehiculo = 4,
                icon = "resource://Velnobex.Svg.moto-a.svg",
                Tiempo = "NA",
                CostoInterfaz = "NA",
            });
            listInterfaz.Add(new ShoppingCarViewModelV1_1.VehiculosDeEntregaInterfaz()
            {
                idVehiculo = 5,
                icon = "resource://Velnobex.Svg.carro-a.svg",
                Tiempo = "NA",
                CostoInterfaz = "NA",
            });

            if (vehiculos.Count > 0)
            {
                foreach (var itemVehi in vehiculos)
                {
                    var vehiculo = listInterfaz.Find(x => x.idVehiculo == itemVehi.ID);
                    if (vehiculo != null)
                    {
                        // The time and cost row for the vehicle comes from the branch's
                        // CostoFijoSucursalVehiculos, matched by id_tipo_vehiculo.
                        var infoTiempos = _sucursal.CostoFijoSucursalVehiculos.Find(x => x.id_tipo_vehiculo == itemVehi.ID);

                        // Example: a tiempoKm of 12.6 rounds to 13, and with 15 preparation
                        // minutes the result is "28min"; with no row the time is "0.0".
                        vehiculo.Tiempo = (infoTiempos != null) ? $"{Math.Round(infoTiempos.tiempoKm) + _sucursal.TiempoPreparacion.minutes}min" : "0.0";

                        // Without a time row, TiempoKM falls back to 0.1.
                        vehiculo.TiempoKM = (infoTiempos != null) ? infoTiempos.tiempoKm : 0.1m;

                        vehiculo.IdSucursal = _sucursal.ID;

                        // Matched vehicles start disabled at 0.5 opacity but marked disponible;
                        // vehicle IDs the branch does not list keep their "NA" defaults.
                        vehiculo.EnabledVehiculo = false;

                        vehiculo.OpacityVehiculo = 0.5m;

                        vehiculo.disponible = true;

                        vehiculo.CostoInterfaz = (infoTiempos != null) ? infoTiempos.costo.ToString() : "N/A";
                    }
                }
            }

            else
            {
                // When the branch returns no vehicles, all three entries keep their defaults and
                // get full opacity.
                listInterfaz.ForEach(vehiculo => {
                    vehiculo.OpacityVehiculo = 1.0m;
                });
            }
        }

        /// <summary>
        /// Builds the address picker entries: "Abrir mapa" first, then the stored current address
        /// if there is one, then the user's saved addresses.
        /// </summary>
        List<string> GetDirecciones()
        {
            List<string> directions = new List<string>();

            directions.Add("Abrir mapa");

            var currentAdress = DireccionClienteDAO.Instance.Collection.FindOne(x => x.id_cliente == AppEnvironment.MiUsuario.id_usuario);

            if (currentAdress != null)
            {
                // Example: nombre "Casa", calle "Juárez" and numeroExterior "12" give "Casa
                // (Juárez 12)".
                directions.Add($"{currentAdress.nombre} ({currentAdress.calle} {currentAdress.numeroExterior})");
            }

            // Sorting the boolean favorita in descending order puts favorite addresses first.
            var direcciones = AppEnvironment.MiUsuario.Direcciones?.OrderByDescending(x => x.favorita).ToList();

            if (direcciones != null)
            {
                foreach (var item in direcciones)
                {
                    // Saved entries named "Ubicación Actual" are skipped; a null name becomes an
                    // empty entry.
                    if (!"Ubicación Actual".Equals(item.nombre))
                    {
                        directions.Add(item.nombre != null ? item.nombre : string.Empty);
                    }
                }
            }

            return directions;
        }

        /// <summary>
        /// Wraps each stored combo in a ComboShoppingCarItem and adds it to prod.
        /// </summary>
        void LoadCombos(List<Producto> prod)
        {
            List<ComboShoppingCar> combos = ComboShoppingCarDAO.Instance.Collection.FindAll().ToList();

            combos.ForEach(c => {
                prod.Add(new ComboShoppingCarItem(c));
            });

            // Copies each wrapped combo's _ID, as a string, into the item's own _ID. The type
            // check limits this to combo items in prod.
            prod.ForEach(p => {
                combos.ForEach(cm => {
                    if (p is ComboShoppingCarItem ci && ci.Combo._ID.Equals(cm._ID))
                        p._ID = cm._ID.ToString();
                });
            });
        }

        /// <summary>
        /// Same as LoadCombos for stored discounts. When it runs, prod already holds the combo
        /// items, which the type check skips.
        /// </summary>
        void LoadDescuentos(List<Producto> prod)
        {
            List<DescuentoShoppingCar> descuentos = DescuentoShoppingCarDAO.Instance.Collection.FindAll().ToList();

            descuentos.ForEach(d => {
                prod.Add(new DescuentoShoppingCarItem(d));
            });

            prod.ForEach(p => {
                descuentos.ForEach(d => {
                    if (p is DescuentoShoppingCarItem di && di.Descuento._ID.Equals(d._ID))
                        p._ID = d._ID.ToString();
                });
            });
        }

        /// <summary>
        /// Callers in this class pass the property name explicitly; CallerMemberName supplies it
        /// only when the argument is left out.
        /// </summary>
        public void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
