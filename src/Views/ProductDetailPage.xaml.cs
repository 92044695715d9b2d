/*
 * Shows a product's detail in a popup where the user picks complements, quantity and a comment,
 * then adds the product to the cart or replaces a line already in it. The first constructor
 * handles new and edit mode, and the second preselects complements from a list of option ids. The
 * price state lives in two fields: precioOriginal is the unit price without complements, and
 * precioModificado is the running total for the current quantity, complements included. The
 * quantity buttons, the complement insertion and the save path all read and rewrite that total.
 * Saving runs from GuardarComplementos through validation into AddProducto, which talks to
 * CarritoHelper. The flags SaveAction, btnAdd and carritoAction block repeated taps while an
 * action is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Views.Popups;
using Velnobex.Models;
using Velnobex.DAO;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.ViewModels;
using static Velnobex.Models.ProductoComplementos;
using Velnobex.Models.Carrito;
using Velnobex.Helpers;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailPage : PopupPage
    {
        /// <summary>
        /// Set to true after a successful add or edit, or once the old cart line has been deleted;
        /// it is public, so code holding the page can check whether the cart changed.
        /// </summary>
        public bool actualizarcarrito = false;
        public ICommand CommandRadio { get; set; }
        public ICommand CommandCheck { get; set; }
        public ICommand ComAddFavorite { get; set; }
        public ICommand RestCommand { get; set; }
        public ICommand SumCommand { get; set; }
        public ICommand SaveComplementos { get; set; }
        public ICommand IrAlCarrito { get; set; }
        /// <summary>
        /// Mirrors _productoDetalle.Cantidad and the text of lblNumOrder, and starts at 1; the
        /// price arithmetic divides by it, so it must stay at least 1.
        /// </summary>
        private int cantidad = 1;
        /// <summary>
        /// Complements sent with a new cart item; InsertComplement adds to it only when no entry
        /// with the same id_complemento_resp exists, and in edit mode it starts with the cart
        /// line's complements.
        /// </summary>
        private List<Complemento> complementos = new List<Complemento>();
        /// <summary>
        /// In edit mode, holds the complements the cart line had when the page opened; entries
        /// still present in complementos are dropped before saving, and the rest are sent flagged
        /// for deletion.
        /// </summary>
        private List<Complemento> complementsToDelete = new List<Complemento>();
        private ProductoDetalle _productoDetalle;
        /// <summary>
        /// Total for the whole quantity including complement costs, e.g. base 50 plus a 10
        /// complement at quantity 1 gives 60, and one tap on the plus button makes it 120.
        /// </summary>
        private decimal precioModificado = 0;
        /// <summary>
        /// Unit price without complements; it is the price stored on new cart items and the value
        /// RestartComplementos resets to.
        /// </summary>
        private decimal precioOriginal = 0;

        public event EditProducto editProducto;
        private bool isFavorite;

        /// <summary>
        /// Edita el producto (Cuando se edita un producto del carrito de compras)
        /// </summary>
        private bool _edit = false;

        /// <summary>
        /// Boton de agregar
        /// </summary>
        private bool btnAdd = false;

        /// <summary>
        /// Agregar a favoritos
        /// </summary>
        private bool _favorito = false;

        private bool actionCheck;

        /// <summary>
        /// Almacena el Id del detalle del carrito que se editará
        /// </summary>
        private long _idDetalle = 0;

        #region Variables para el parallax banner
        private DetailsProductVM _DetailsProductVM;
        private List<ListComplementosSelected> ListComplementosSelecteds;
        private const double CloudBiggestSpeed = 0.35;
        private double _parallaxCloudBiggestStartY;
        private double position;
        #endregion

        private Producto ProductoUpdated;
        private bool ArriveLimit;

        #region Callback de UpdateProduct
        public event UpdateProduct UpdateProductEvent;
        #endregion
        /// <summary>
        /// In edit mode the earlier complements, comment and Importe (the total for the line) are
        /// restored; otherwise the quantity is forced to 1 and the total starts at the base price.
        /// </summary>
        public ProductDetailPage(ProductoDetalle productoDetalle, bool edit = false, bool favorito = false, long idDetalle = 0)
        {
            InitializeComponent();

            ComAddFavorite = new Command(AddFavorite);
            RestCommand = new Command(RestCantidad);
            SumCommand = new Command(SumCantidad);
            SaveComplementos = new Command(GuardarComplementos);
            IrAlCarrito = new Command(AbrirCarrito);
            _DetailsProductVM = new DetailsProductVM(productoDetalle);
            // The view model becomes the binding source, so the price shown is whatever is written
            // to _DetailsProductVM.Precio.
            BindingContext = _DetailsProductVM;

            isFavorite = productoDetalle.esFavorito;
            _edit = edit;
            _idDetalle = idDetalle;

            _productoDetalle = productoDetalle;
            precioOriginal = _productoDetalle.Precio;

            _favorito = isFavorite;
            // Uses the filled or empty heart glyph from the application resources, depending on
            // the product's favorite flag.
            IconFav.Text = (_favorito) ? Application.Current.Resources["MB_HEART_FILL"].ToString() : Application.Current.Resources["MB_HEART_EMPTY"].ToString();
            ListComplementosSelecteds = new List<ListComplementosSelected>();

            // The view model configuration is loaded before the complement lists below are copied,
            // so it works from the product as received.
            _DetailsProductVM.LoadConfigProduct(productoDetalle);
            if (_edit)
            {
                ListComplementosSelecteds.AddRange(productoDetalle.ListcomplementosProductos ?? new List<ListComplementosSelected>());
                // The snapshot for complementsToDelete is taken from the product's own list before
                // complementos is filled; AddProducto compares the two later.
                productoDetalle.complementos?.ForEach(CopyComplementToDelete);
                complementos.AddRange(productoDetalle.complementos ?? new List<Complemento>());
                entryComentarios.Text = productoDetalle.Comentario;
                // Importe already covers the whole quantity and the chosen complements, which
                // matches how precioModificado is used elsewhere.
                precioModificado = _productoDetalle.Importe;
            }
            else
            {
                _productoDetalle.Cantidad = 1;
                precioModificado = _productoDetalle.Precio;
            }
            // Read after the quantity may have been forced to 1, so the label and the field agree
            // with the product.
            cantidad = _productoDetalle.Cantidad;
            lblNumOrder.Text = cantidad.ToString();

            CreateExpaderElement();
            // Fire-and-forget refresh of the cart button's count and total.
            UpdateInfoGeneralCarrito();
        }

        /// <summary>
        /// Rebuilds the product from a list of complement option ids and never runs in edit mode;
        /// the quantity is always reset to 1 before SetInfoByFavorite adds the option costs.
        /// </summary>
        public ProductDetailPage(ProductoDetalle productoDetalle, List<long> idsSelected, bool favorito = false)
        {
            InitializeComponent();

            ComAddFavorite = new Command(AddFavorite);
            RestCommand = new Command(RestCantidad);
            SumCommand = new Command(SumCantidad);
            SaveComplementos = new Command(GuardarComplementos);
            IrAlCarrito = new Command(AbrirCarrito);
            _DetailsProductVM = new DetailsProductVM(productoDetalle);
            BindingContext = _DetailsProductVM;

            isFavorite = productoDetalle.esFavorito;

            _productoDetalle = productoDetalle;
            precioOriginal = _productoDetalle.Precio;

            _favorito = isFavorite;
            IconFav.Text = (_favorito) ? Application.Current.Resources["MB_HEART_FILL"].ToString() :  Application.Current.Resources["MB_HEART_EMPTY"].ToString();
            ListComplementosSelecteds = new List<ListComplementosSelected>();

            // The view model receives the same ids, so it can mark the matching options before
            // SetInfoByFavorite reads their checked state.
            _DetailsProductVM.LoadConfigProductByFavorite(productoDetalle, idsSelected);
            _productoDetalle.Cantidad = 1;
            cantidad = _productoDetalle.Cantidad;
            lblNumOrder.Text = cantidad.ToString();
            precioModificado = _productoDetalle.Precio;

            // Has to run after precioModificado is set to the base price, because it adds option
            // costs on top of that value.
            SetInfoByFavorite(idsSelected);
            CreateExpaderElement();
            UpdateInfoGeneralCarrito();
        }


        /// <summary>
        /// Actualiza informacion de acuerdo a ultimo pedido
        /// </summary>
        private void SetInfoByFavorite(List<long> idsSelected)
        {
            try
            {
                // Walks every complement group and every option in it, and takes only the options
                // whose ID is in idsSelected and that are checked or radio-checked.
                _DetailsProductVM.ComplementosProductos.ForEach(c =>
                {
                    c.relComplementosListas.ForEach(rc =>
                    {
                        idsSelected.ForEach(id => { 
                            if(idsSelected.Find(i=>id.Equals(rc.ID)) != 0)
                            {
                                if (rc.IsChecked || rc.IsCheckedRadio)
                                {
                                    ListComplementosSelecteds.Add(new ListComplementosSelected()
                                    {
                                        _ID = Guid.NewGuid().ToString(),
                                        IDComplementoResp = rc.ID,
                                        IDProducto = _productoDetalle.id_producto,
                                        idComplemento = rc.id_lista_complemento,
                                        costo = rc.costo,
                                        Nombre = rc.Nombre,
                                        nuevo = true
                                    });
                                    // Each selected option adds its cost times the quantity, e.g.
                                    // base 80 with options at 5 and 12 and quantity 1 gives 97.
                                    precioModificado += rc.costo * cantidad;
                                    _DetailsProductVM.Precio = precioModificado.ToString("C");
                                    // Passes the whole list on each call; InsertComplement skips
                                    // entries whose id_complemento_resp is already present, so
                                    // earlier entries are not added twice.
                                    InsertComplement(ListComplementosSelecteds);
                                }
                            }
                        });
                    });
                });
            }
            catch (Exception e)
            {
               
            }
        }

        /// <summary>
        /// Expands the info bar once the scroll offset reaches 200 and collapses it below that; for
        /// example, 199 keeps it collapsed.
        /// </summary>
        private async void ScrollParallax_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (e.ScrollY >= 200)
            {
                expanderInfoBar.IsExpanded = true;
            }
            else
            {
                expanderInfoBar.IsExpanded = false;
            }
        }

        /// <summary>
        /// Blocks a second cart popup while the first is being opened.
        /// </summary>
        bool carritoAction = false;

        /// <summary>
        /// Reads every locally stored cart product and groups the products by branch. With exactly
        /// one branch and the tutorial flag set, it shows the cart tutorial after a one-second
        /// delay; otherwise it shows the cart page. Either popup's Disappearing handler refreshes
        /// the totals.
        /// </summary>
        private async void AbrirCarrito(object obj)
        {
            if (!carritoAction)
            {
                carritoAction = true;
                var result = ProductoDAO.Instance.Collection.FindAll().ToList();
                var listProducto = result.GroupBy(x => x.id_sucursal).Select(group => new { Key = group.Key, List = group.ToList() }).ToList();
                if (listProducto.Count.Equals(1) && App.ShowTutorialCarrito)
                {
                    var shoppingCarTuto = new Popups.ToolTips.CarritoTutorial();
                    await Task.Delay(1000);
                    await PopupNavigation.Instance.PushAsync(shoppingCarTuto);
                    shoppingCarTuto.Disappearing += Carrito_Disappearing;
                }
                else
                {
                    var shoppingCarPage = new ShoppingCarV2();
                    await PopupNavigation.Instance.PushAsync(shoppingCarPage);
                    shoppingCarPage.Disappearing += Carrito_Disappearing;
                }
                carritoAction = false;
            }
        }

        /// <summary>
        /// Runs when the tutorial or cart popup closes; it clears the guard and recalculates the
        /// cart totals shown on this page.
        /// </summary>
        private void Carrito_Disappearing(object sender, EventArgs e)
        {
            carritoAction = false;
            UpdateTotalesCarrito();
        }

        /// <summary>
        /// Guard for the save button, cleared on every exit from GuardarComplementos and again at
        /// the end of AddProducto.
        /// </summary>
        bool SaveAction = false;
        /// <summary>
        /// Checks in order that required radio complements are chosen and that the user is not a
        /// guest, and only then calls AddProducto; each failed check shows a popup and clears the
        /// guard.
        /// </summary>
        private async void GuardarComplementos(object obj)
        {
            if (!SaveAction)
            {
                SaveAction = true;
                //Validacion de Complementos Radio required
                var isValidComplemento = ValidateComplementos();
                if (!isValidComplemento)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Debes seleccionar todos los complementos obligatorios (*).", Popups.Type.Warning));
                    SaveAction = false;
                    return;
                }
                else
                {
                    //Validacion de temporal
                    if (AppEnvironment.UserInvitado)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                        SaveAction = false;
                        return;
                    }
                    // AddProducto is not awaited, so this method finishes once AddProducto reaches
                    // its first await.
                    AddProducto(_productoDetalle);
                    SaveAction = false;
                }
            }
        }

        /// <summary>
        /// Agrega el detalle al carrito con sus complementos
        /// </summary>
        /// <param name="productoDetalle"></param>
        private async void AddProducto(ProductoDetalle productoDetalle)
        {
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);
            try
            {
                if (_edit && _idDetalle > 0)
                {
                    var (resultDel, statusDel) = await CarritoHelper.DeleteDetalleCarrito(_idDetalle);
                    if (!resultDel) throw new Exception("No se pudo elminar el producto");
                    _edit = false;
                    actualizarcarrito = true;
                }

                if (!_edit)
                {
                    // Each new cart item gets a fresh local Guid as its _ID, separate from the
                    // server product id.
                    var id = Guid.NewGuid().ToString();
                    var producto = new Producto
                    {
                        _ID = id,
                        IDServer = _productoDetalle.id_producto,
                        id_sucursal = _productoDetalle.id_sucursal,
                        nombre = _productoDetalle.NameProducto,
                        descripcion = _productoDetalle.DescripcionProducto,
                        precio = precioOriginal,
                        stock = _productoDetalle.Stock,
                        calificacion = _productoDetalle.Calificacion,
                        foto = _productoDetalle.Foto ?? string.Empty,
                        id_socio = _productoDetalle.id_socio,
                        comentario = entryComentarios.Text ?? string.Empty,
                        venderSinStock = _productoDetalle.VenderSinStock,
                        cantidad = _productoDetalle.Cantidad,
                        complementosProducto = complementos
                    };

                    //guarda el producto en el carrito
                    var (success, message, statusCode) = await CarritoHelper.AgregarItem(producto);
                    // Success needs both the success flag and the SUCCESS status; a false flag
                    // with status 0 means the request failed, and a true flag with ERROR means the
                    // cart assembly failed, and both show the same warning.
                    if (success && statusCode == CarritoHelper.STATUS_CODE.SUCCESS)
                    {
                        // Records the cart and branch pair for coupons before the confirmation
                        // popup appears.
                        SaveCarritoSucursal(_productoDetalle.carrito, producto);

                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto agregado correctamente", Popups.Type.Success), true);
                    }
                    else if (!success && statusCode == 0)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + message);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo agregar el producto al carrito.", Popups.Type.Warning), true);
                    }
                    else if (success && statusCode == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " + message);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("No se pudo agregar el producto al carrito.", Popups.Type.Warning), true);
                    }
                    if (success && statusCode == CarritoHelper.STATUS_CODE.SUCCESS)
                    {
                        actualizarcarrito = true;

                        // Closes the first ProductDetailPage found in the popup stack after a
                        // successful add.
                        var page = PopupNavigation.Instance.PopupStack.FirstOrDefault(page => page.GetType() == typeof(ProductDetailPage));

                        if (page is not null)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(page);
                        }
                    }
                }
                else
                {
                    //actualizar en carrito
                    ProductoUpdated = new Producto
                    {
                        _ID = productoDetalle._ID,
                        IDServer = _productoDetalle.id_producto,
                        id_sucursal = _productoDetalle.id_sucursal,
                        nombre = _productoDetalle.NameProducto,
                        descripcion = _productoDetalle.DescripcionProducto,
                        precio = precioModificado/cantidad,
                        stock = _productoDetalle.Stock,
                        calificacion = _productoDetalle.Calificacion,
                        foto = _productoDetalle.Foto,
                        id_socio = _productoDetalle.id_socio,
                        comentario = entryComentarios.Text,
                        venderSinStock = _productoDetalle.VenderSinStock,
                        cantidad = _productoDetalle.Cantidad,
                        complementosProducto = _productoDetalle.complementos,
                        IsUpdated = true,
                    };

                    // Any complement that is still selected is taken off the delete list; whatever
                    // remains was unselected and is appended with eliminar set and nuevo cleared.
                    complementos.ForEach(com =>
                    {
                        var complementsDelete = complementsToDelete?.Find(comDelete => comDelete.id_complemento_resp == com.id_complemento_resp);
                        complementsToDelete?.Remove(complementsDelete);
                    });

                    complementsToDelete?.ForEach(c =>
                    {
                        c.nuevo = false;
                        c.eliminar = true;
                    });
                    complementos.AddRange(complementsToDelete);

                    var (success, message, statusCode) = await CarritoHelper.AgregarItem(ProductoUpdated);

                    if (success && statusCode == CarritoHelper.STATUS_CODE.SUCCESS)
                    {
                        // On success it opens the cart, shows the confirmation, closes this page
                        // and returns before reaching the shared loader removal below.
                        await PopupNavigation.Instance.PushAsync(new ShoppingCarV2());
                        PopupNavigation.Instance.PushAsync(new AlertDialog("Producto editado correctamente", Popups.Type.Success));

                        var page = PopupNavigation.Instance.PopupStack.FirstOrDefault(page => page.GetType() == typeof(ProductDetailPage));

                        if (page is not null)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(page);
                        }
                        actualizarcarrito = true;
                        await PopupNavigation.Instance.RemovePageAsync(Methods.Loader());
                        return;
                    }
                    else if (!success && statusCode == 0)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN: " + message);
                    }
                    else if (success && statusCode == CarritoHelper.STATUS_CODE.ERROR)
                    {
                        Console.WriteLine("OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: " + message);
                    }
                }
                // Refreshes the cart totals after the add or update attempt, whether it succeeded
                // or not.
                UpdateTotalesCarrito();
            }
            catch (Exception ex)
            {
                // Errors are logged with the device info, the file name and the method name rather
                // than shown to the user.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ProductDetail.xaml.cs", "AddProducto"));
            }
            // Removes the loader shown at the start; the try/catch above lets it run even after an
            // exception.
            await PopupNavigation.Instance.RemovePageAsync(loader);
            SaveAction = false;
        }

        /// <summary>
        /// Keeps one coupon record per branch: a record is inserted only when none exists for the
        /// product's branch, and a missing cart gives id_carrito 0.
        /// </summary>
        private void SaveCarritoSucursal(Velnobex.Models.Carrito.Carrito carrito, Producto producto)
        {
            CuponCarrito cuponCarrito = new CuponCarrito()
            {
                id_carrito = carrito?.ID ?? 0,
                id_sucursal = producto.id_sucursal
            };
            var cuponCarritoBySucursal = CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal);
            if (cuponCarritoBySucursal == null)
            {
                CuponCarritoDAO.Instance.Collection.Insert(cuponCarrito);
            }
        }

        /// <summary>
        /// Actualiza la informacion del botton de carrito
        /// </summary>
        private async void UpdateInfoGeneralCarrito()
        {
            try
            {
                var (resultInfo, cantidad, precio) = await CarritoHelper.GetInfoGeneral();
                if (resultInfo)
                {
                    lblCantidad.Text = cantidad.ToString();
                    lblTotal.Text = precio.ToString("C");
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ProductDetailPage.xaml.cs", "UpdateInfoGeneralCarrito"));
            }
        }

        /// <summary>
        /// Inserta cuando se presenta el complemento
        /// </summary>
        /// <param name="ListComplementosSelecteds"></param>
        private void InsertComplement(List<ListComplementosSelected> ListComplementosSelecteds)
        {
            try
            {
                ListComplementosSelecteds?.ForEach(complemento => {
                    // The group is looked up by idComplemento; when no group matches, nombre falls
                    // back to an empty string.
                    var comp = _DetailsProductVM.ComplementosProductos.Find(c => c.ID == complemento.idComplemento);
                    var complementoSelected = new Complemento
                    {
                        id_carrito = _productoDetalle.carrito?.ID ?? 0,
                        id_producto = _productoDetalle.id_producto,
                        id_complemento = (int)complemento.idComplemento,
                        id_complemento_resp = complemento.IDComplementoResp,
                        nombre = comp?.nombre ?? string.Empty,
                        descripcion = complemento.Nombre,
                        costo = (double)complemento.costo,
                        nuevo = complemento.nuevo
                    };

                    if (_edit)
                    {
                        if (comp.IsRadio)
                        {
                            var existCompRadio = complementos.Find(complemnt => complemnt.id_complemento_resp == complementoSelected.id_complemento_resp);
                            if (existCompRadio == null) _productoDetalle.complementos.Add(complementoSelected);
                        }
                        else if (comp.IsCheck)
                        {
                            var existCheck = complementos.Find(complemnt => complemnt.id_complemento_resp == complementoSelected.id_complemento_resp);
                            if (existCheck == null) _productoDetalle.complementos.Add(complementoSelected);
                        }
                    }
                    else
                    {
                        var exist = complementos.Find(complemnt => complemnt.id_complemento_resp == complementoSelected.id_complemento_resp);
                        if (exist == null) complementos.Add(complementoSelected);
                    }
                });
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Puts the page back into its new-item state: no selections, quantity 1, the base price,
        /// reloaded complement groups and an empty comment.
        /// </summary>
        private void RestartComplementos()
        {
            ListComplementosSelecteds = new List<ListComplementosSelected>();
            _productoDetalle.Cantidad = 1;
            cantidad = _productoDetalle.Cantidad;
            precioModificado = precioOriginal;
            _DetailsProductVM.Precio = precioOriginal.ToString("C");
            lblNumOrder.Text = $"{cantidad}";
            _DetailsProductVM.loadComplementos(_productoDetalle);
            entryComentarios.Text = "";
        }

        #region Botones de accion
        /// <summary>
        /// Suma la cantidad del producto
        /// </summary>
        /// <param name="obj"></param>
        private void SumCantidad(object obj)
        {
            // btnAdd blocks re-entry. When the product cannot be sold without stock and the
            // quantity has already reached Stock, a warning is shown instead; for example, Stock 3
            // at quantity 3 is blocked.
            if (!btnAdd)
            {
                btnAdd = true;
                //Validacion de cantidad de acuerdo a stock
                if (!_productoDetalle.VenderSinStock && cantidad >= _productoDetalle.Stock)
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Popups.Type.Warning));
                    btnAdd = false;
                    return;
                }
                // Derives the per-unit price from the running total, so complement costs scale
                // too, e.g. 97 at quantity 1 becomes 194 at quantity 2.
                var precioPorPieza = (precioModificado / cantidad);
                _productoDetalle.Cantidad++;
                cantidad++;
                var totalPrecio = precioPorPieza * cantidad;
                lblNumOrder.Text = $"{cantidad}";
                precioModificado = (decimal)totalPrecio;
                _DetailsProductVM.Precio = precioModificado.ToString("C");
                lblNumOrder.Text = cantidad.ToString();
                btnAdd = false;
            }
        }

        /// <summary>
        /// Resta la cantidad del producto
        /// </summary>
        /// <param name="obj"></param>
        private void RestCantidad(object obj)
        {
            // Reads the quantity back from the label and does nothing at 1 or below, so the
            // quantity never drops under 1.
            cantidad = Convert.ToInt32(lblNumOrder.Text);
            if (cantidad > 1)
            {
                var precioPorPieza = (precioModificado / cantidad);
                _productoDetalle.Cantidad--;
                cantidad--;
                var totalPrecio = precioPorPieza * cantidad;
                lblNumOrder.Text = $"{cantidad}";
                // Subtracts one unit's share, e.g. 194 at quantity 2 becomes 97 at quantity 1.
                precioModificado = (decimal)(precioModificado - precioPorPieza);
                _DetailsProductVM.Precio = precioModificado.ToString("C");
                lblNumOrder.Text = cantidad.ToString();
            }
        }

        /// <summary>
        /// Se actualiza el precio y la cantidad
        /// </summary>
        private void UpdateTotales()
        {
            // Multiplies precioModificado in place, so it expects a single-unit value; running it
            // on a total multiplies the quantity in a second time.
            precioModificado *= cantidad;
            _DetailsProductVM.Precio = precioModificado.ToString("C");
            lblNumOrder.Text = cantidad.ToString();
        }

        /// <summary>
        /// Se Agrega el producto a favoritos
        /// </summary>
        /// <param name="obj"></param>
        private void AddFavorite(object obj)
        { 
            // Guest users get the guest popup and nothing else; for other users the isFavorite
            // field decides whether the product is added to or removed from favorites.
            if (AppEnvironment.UserInvitado)
            {
                PopupNavigation.Instance.PushAsync(new PopUpInvitado());
                return;
            }
            if (!isFavorite)
                AddToFavorite();
            else
                DeleteToFavorite();
        }
        #endregion
    }
}
