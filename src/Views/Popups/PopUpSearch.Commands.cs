/*
 * Runs a search popup for products and branches, tied to a locally stored shopping cart. The
 * constructor creates a SearchVM for the given address, exposes commands for adding products,
 * opening the cart, toggling favorites and viewing branch details, and fills the header with the
 * current user. Adding a product checks stock against the local cart, fetches the product's
 * complements from the server, and opens either a quantity/comment popup or a product detail page.
 * Confirmed quantities are merged into ProductoDAO, and a SucursalCarrito row is created for the
 * branch if none exists. The static App.isPageOpen flag and the Carritopage and _ViewDetail flags
 * block overlapping pages caused by repeated taps. SetProductsValue recomputes the cart counter
 * and total when the page appears and when the cart or detail pages close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.Clases;
using Velnobex.DAO;
using System.Threading.Tasks;
using Velnobex.ViewModels;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Velnobex.Views.Popups.ToolTips;
using Velnobex.Controller;
using Xamarin.Essentials;
using Velnobex.Services;
using System.Net.NetworkInformation;
using System.Net.Http;

namespace Velnobex.Views.Popups
{
    public partial class PopUpSearch : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Holds the same SearchVM instance as BindingContext; it is cast once in the constructor
        /// so handlers can use it without casting again.
        /// </summary>
        SearchVM vm;
        /// <summary>
        /// Reentry guard for opening the cart. It is set while a cart page is being pushed and
        /// cleared once the push completes, not when the page closes.
        /// </summary>
        private bool Carritopage = false;
         
        /// <summary>
        /// The setter raises PropertyChanged only when a different command instance is assigned, so
        /// XAML bindings pick up the commands assigned in the constructor. The other command
        /// properties follow the same pattern.
        /// </summary>
        public System.Windows.Input.ICommand AddProductCommand
        {
            get => _AddProductCommand;
            set
            {
                if (object.Equals(_AddProductCommand, value))
                {
                    return;
                }
                _AddProductCommand = value;
                this.OnPropertyChanged();
            }
        }
        public System.Windows.Input.ICommand ViewDetailCommand
        {
            get => _ViewDetailCommand;
            set
            {
                if (object.Equals(_ViewDetailCommand, value))
                {
                    return;
                }
                _ViewDetailCommand = value;
                this.OnPropertyChanged();
            }
        }
        private System.Windows.Input.ICommand _AddProductCommand;
        private System.Windows.Input.ICommand _ViewDetailCommand;
        /// <summary>
        /// The product most recently passed to AddProduct. The comment popup, the confirm dialog
        /// and the favorite callbacks later read and change this shared field, so starting a new
        /// add flow replaces the object they act on.
        /// </summary>
        Producto producto;
        public System.Windows.Input.ICommand ShoppingCar {
            get => _ShoppingCar;
            set
            {
                if (Equals(_ShoppingCar, value))
                {
                    return;
                }
                _ShoppingCar = value;
                OnPropertyChanged();
            }
        }
        public System.Windows.Input.ICommand FavoriteCommand
        {
            get => _FavoriteCommand;
            set
            {
                if (object.Equals(_FavoriteCommand, value))
                {
                    return;
                }
                _FavoriteCommand = value;
                OnPropertyChanged();
            }
        }
        private System.Windows.Input.ICommand _ShoppingCar;
        private System.Windows.Input.ICommand _FavoriteCommand;
        ConfirmDialog confirm;
        List<Producto> Productos;
        PopUpAddProduct addProduct;
        /// <summary>
        /// OpcSi blocks a second "Si" confirmation from adding twice, and _ViewDetail blocks
        /// overlapping ViewDetail runs.
        /// </summary>
        public bool OpcSi, ShowDetail, _ViewDetail;
        public PopUpSearch(DireccionCliente direccion)
        {
            InitializeComponent();
            this.BindingContext = new SearchVM(direccion);
            this.entrySearch.Focus();
            AddProductCommand = new Xamarin.Forms.Command(AddProduct);
            ShoppingCar = new Xamarin.Forms.Command(OpenShoppingCar);
            FavoriteCommand = new Xamarin.Forms.Command(AddDeleteFavorite);
            ViewDetailCommand = new Xamarin.Forms.Command(ViewDetail);
            // Must come after the BindingContext assignment, because it reads that property back
            // to fill vm.
            vm = this.BindingContext as SearchVM;            
            SetValuesUser();
            entrySearch.Unfocused += EntrySearch_Unfocused;
        }

        /// <summary>
        /// Clears HasKeyboardOffset when the entry loses focus and restores it 200 ms later. The
        /// timer callback returns false, so it runs only once.
        /// </summary>
        private void EntrySearch_Unfocused(object sender, FocusEventArgs e)
        {
            HasKeyboardOffset = false;
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                this.HasKeyboardOffset = true;
                return false;
            });
        }

        /// <summary>
        /// Guests get "Invitado" and the default icon. For manually registered users, a non-empty
        /// photo path is prefixed with APIService.URL; an empty one falls back to the default icon.
        /// Other users get their stored photo value unchanged. Also wires the keyboard's search key
        /// to Search.
        /// </summary>
        void SetValuesUser()
        {
            if (!AppEnvironment.UserInvitado)
            {
                lblUser.Text = $"{AppEnvironment.MiUsuario.Usuario.nombre} {AppEnvironment.MiUsuario.Usuario.apellidos}";
                if (AppEnvironment.MiUsuario.registroManual)
                {
                    imgUser.Source = string.IsNullOrEmpty(AppEnvironment.MiUsuario.foto) ? "ic_userdef" : $"{APIService.URL}/{AppEnvironment.MiUsuario.foto}";
                } else
                {
                    imgUser.Source = AppEnvironment.MiUsuario.foto;
                }
            }
            else
            {
                lblUser.Text = "Invitado";
                imgUser.Source = "ic_userdef";
            }
            entrySearch.ReturnType = ReturnType.Search;
            entrySearch.ReturnCommand = new Xamarin.Forms.Command(Search);
        }

        /// <summary>
        /// Saves vm.Productos into the Productos field, where the async add and delete methods look
        /// up the product to update. It then toggles based on the product's current esFavorito
        /// value.
        /// </summary>
        private void AddDeleteFavorite(object obj)
        {
            Productos = vm.Productos;
            var sucSelected = obj as Producto;
            if (sucSelected.esFavorito) {                
                DeleteProductFavorito(sucSelected);
            }
            else 
            {                 
                AddProductFavorito(sucSelected);
            }            
        }

        /// <summary>
        /// A successful result with status code 1505 only shows the "already a favorite" warning.
        /// Any other success marks the matching product in the Productos snapshot as favorite and
        /// swaps its icon, on the main thread.
        /// </summary>
        async void AddProductFavorito(Producto producto)
        {
            var result = await CoreController.AddToFavorites(new ProductoFavorito() { id_cliente = AppEnvironment.MiUsuario.id_usuario, id_producto = producto.IDServer, id_sucursal = producto.id_sucursal });
            if (result.IsSuccess())
            {
                if(result.Result.StatusCode == 1505)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Este producto ya es tu favorito", Type.Warning, false), true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var productFavorite = Productos.Find(x => x.IDServer == producto.IDServer);
                        productFavorite.esFavorito = true; 
                        productFavorite.iconFavorito = productFavorite.esFavorito ? "resource://Velnobex.Svg.icon_fav.svg" : "resource://Velnobex.Svg.icon_no_fav.svg";                        
                        // Assigning null first means the reassignment is a different value. An
                        // equality check in the view model's setter therefore cannot skip the
                        // update, and the bound list is refreshed with the changed favorite flags.
                        vm.Productos = null;
                        vm.Productos = Productos;
                    });                   
                }                
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error, Inténtelo de nuevo", Type.Error, false), true);
            }           
        }

        /// <summary>
        /// Mirrors the add path: it matches by IDServer, clears esFavorito, sets the non-favorite
        /// icon and reassigns the list. Here the update runs directly after the await, not through
        /// BeginInvokeOnMainThread.
        /// </summary>
        async void DeleteProductFavorito(Producto producto)
        {
            var result = await CoreController.EliminarFavorite(producto.IDServer, AppEnvironment.MiUsuario.id_usuario);

            if (result.IsSuccess())
            {
                var productFavorite = Productos.Find(x => x.IDServer == producto.IDServer);
                productFavorite.esFavorito = false;
                productFavorite.iconFavorito = productFavorite.esFavorito ? "resource://Velnobex.Svg.icon_fav.svg" : "resource://Velnobex.Svg.icon_no_fav.svg";
                vm.Productos = null;
                vm.Productos = Productos;

            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error, Inténtelo de nuevo", Type.Error, false), true);
            }
        }

        /// <summary>
        /// Highlights the products tab label and dims the branches label, using the same styling
        /// Search applies after running a query.
        /// </summary>
        void ShowData()
        {
            lblSucursales.TextColor = (Color)App.Current.Resources["GrayOxfordVelnobex"];
            lblSucursales.TextDecorations = TextDecorations.None;
            lblProductos.TextColor = (Color)App.Current.Resources["GreenVelnobex"];
            lblProductos.TextDecorations = TextDecorations.Underline;
        }

        /// <summary>
        /// Groups the cart rows by id_sucursal. If exactly one group exists and
        /// App.ShowTutorialCarrito is set, the tutorial opens after a one-second delay; otherwise
        /// ShoppingCarV2 opens. For example, rows from branches A, A and B form two groups, so the
        /// normal cart opens. In both cases the Disappearing handler refreshes the totals.
        /// </summary>
        async void OpenShoppingCar(object obj)
        {
            if (!Carritopage)
            {
                Carritopage = true;
                if ((from p in ProductoDAO.Instance.Collection.FindAll().ToList()
                     group p by p.id_sucursal into productos
                     select new { Key = productos.Key, data = productos.ToList() }).ToList().Count.Equals(1) && App.ShowTutorialCarrito)
                {
                    var shoppingCarTuto = new CarritoTutorial();
                    await Task.Delay(1000);
                    await PopupNavigation.Instance.PushAsync(shoppingCarTuto, true);
                    // Subscribing after the push still works, because Disappearing fires later,
                    // when the popup is removed.
                    shoppingCarTuto.Disappearing += ShoppingCarPage_Disappearing;
                }
                else
                {
                    var shoppingCarPage = new ShoppingCarV2();
                    await PopupNavigation.Instance.PushAsync(shoppingCarPage, true);
                    shoppingCarPage.Disappearing += ShoppingCarPage_Disappearing;
                }
                Carritopage = false;
            }
        }

        private void ShoppingCarPage_Disappearing(object sender, EventArgs e)
        {
            SetProductsValue();
        }

        /// <summary>
        /// Expects a Sucursal and builds a SucursalClienteLogIn from it, loading the branch's
        /// products when that call succeeds. Branches with menu set go to BusinessMenu, or to an
        /// alert when no MenuInfo comes back; others go to BusinessDetailPage. Exceptions are
        /// ignored, and the flag is reset afterwards.
        /// </summary>
        async void ViewDetail(object obj) {
            try
            {
                if (!_ViewDetail)
                {
                    _ViewDetail = true;
                    var sel = obj as Sucursal;
                    SucursalClienteLogIn sucursalLogin = new SucursalClienteLogIn() { ID = sel.ID, id_socio = sel.id_socio, sucursal = sel.sucursal,
                        telefono = sel.telefono, foto = sel.foto};
                    // Strips the API base prefix so a relative path is kept: a photo of
                    // "{URL}/fotos/a.png" becomes "fotos/a.png".
                    sucursalLogin.foto = sel.foto.Replace($"{APIService.URL}/", string.Empty);
                    Transaction<SucursalInfo> trans = await InformacionController.GetSucursalInfo(new Guid?(sel.id_socio), sel.ID);
                    if (trans.IsSuccess())
                    {
                        sucursalLogin.Productos = trans.Result.Productos;
                    }

                    if (sel.menu)
                    {
                        // The outer transaction reports the call and the inner one its payload;
                        // both must succeed before MenuInfo is inspected.
                        Transaction<Transaction<SucursalInfo>> transMenu = await InformacionController.GetMenu(sel.codigoVinculacion);
                        if (transMenu.IsSuccess() && transMenu.Result.IsSuccess())
                        {
                            if (transMenu.Result.Result.MenuInfo != null)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await PopupNavigation.Instance.PushAsync(new BusinessMenu(transMenu.Result.Result), true);
                                });
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("La sucursal seleccionada no cuenta con menú digital ni productos disponibles", Type.Error, false), true);
                            }
                        }
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(sucursalLogin), true);
                    }
                }                
            }
            catch (Exception)
            {
            }
            _ViewDetail = false;
        }

        /// <summary>
        /// Runs only when App.isPageOpen is clear and then sets it. Guests get PopUpInvitado. For
        /// stock-limited products, if the cart already holds at least the stock amount, a warning
        /// is shown and the flow stops; for example, stock 3 with 3 in the cart. Otherwise the
        /// product's complements are fetched. With none, the comment/quantity popup opens; with
        /// some, the detail page opens. The flag stays set until those pages clear it.
        /// </summary>
        async void AddProduct(object obj)
        {
            try
            {
                if (!App.isPageOpen)
                {
                    App.isPageOpen = true;
                    if (AppEnvironment.UserInvitado)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                        App.isPageOpen = false;
                    }
                    else
                    {
                        producto = obj as Producto;                        
                        // FindOne returns a single cart row for this server ID, so only that row's
                        // quantity is compared with stock.
                        var productRepeat = ProductoDAO.Instance.Collection.FindOne(x => x.IDServer == producto.IDServer);

                        if (!producto.venderSinStock)
                        {
                            if (productRepeat != null && productRepeat.cantidad >= producto.stock)
                            {
                                App.isPageOpen = false;
                                AlertDialog alert = new AlertDialog("Sin más productos en existencia", Type.Warning, false);
                                PopupNavigation.Instance.PushAsync(alert, true);
                                return;
                            }
                        }

                        var resultado = await InformacionController.GetComplementosProducto(producto.IDServer);

                        if (!resultado.IsSuccess())
                        {
                            PopupNavigation.PushAsync(new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Type.Warning, false), true);
                            App.isPageOpen = false;
                            return;
                        }

                        if (resultado.Result.Count() == 0)
                        {
                            ShowPopUpComentario(producto.nombre, producto.stock, producto.venderSinStock, producto.IDServer, producto.esFavorito, producto.id_sucursal);
                        }
                        else
                        {
                            ShowDetailPageComplementos(producto, resultado.Result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpSearch.xaml.cs", "AddProduct"));
                App.isPageOpen = false;
            }
        }

        /// <summary>
        /// Proceeds only while App.isPageOpen is set, which AddProduct does before calling. Copies
        /// the product and its complements into a ProductoDetalle. When the detail page closes, its
        /// favorite state is copied back, the totals are refreshed and the guard is released.
        /// </summary>
        async void ShowDetailPageComplementos(Producto producto, List<ProductoComplementos> listComplementos) 
        {
            try
            {
                if (!App.isPageOpen)
                    return;
                App.isPageOpen = true;
                var complementsList = new List<ProductoComplementos>();
                var itemSelected = new ProductoDetalle();
                itemSelected.Calificacion = producto.calificacion;
                itemSelected.DescripcionProducto = producto.descripcion;
                itemSelected.Precio = producto.precio;
                itemSelected.NameProducto = producto.nombre;
                itemSelected.Foto = producto.foto;
                itemSelected.Stock = producto.stock;
                itemSelected.esFavorito = producto.esFavorito;
                // If no branch in vm.Sucursales matches, Find returns null and reading foto
                // throws. The catch below then resets the guard flags and logs the error.
                itemSelected.FotoSucursal = vm.Sucursales.Find(x => x.ID == producto.id_sucursal).foto;
                itemSelected.id_producto =  producto.IDServer;
                itemSelected.id_sucursal = producto.id_sucursal;
                itemSelected.VenderSinStock = producto.venderSinStock;
                itemSelected.id_socio = producto.id_socio;
                complementsList.AddRange(listComplementos);
                itemSelected.complementosProductos = complementsList;
                ProductDetailPage pageDetail = new ProductDetailPage(itemSelected, false, false, 0);
                await PopupNavigation.Instance.PushAsync(pageDetail, true);
                pageDetail.Disappearing += (sender, e) =>
                {
                    producto.esFavorito = itemSelected.esFavorito;
                    SetProductsValue();
                    App.isPageOpen = false;
                };
            }
            catch (Exception ex)
            {
                OpcSi = false;
                App.isPageOpen = false;
                listProducts.SelectedItem = null;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "DetalleProducto"));
            }
        }

        /// <summary>
        /// Opens PopUpAddProduct and subscribes to it after the push. "No" closes it and releases
        /// the guard. A confirmed insertComentario writes the comment, quantity and favorite state
        /// into the shared producto, merges it into the cart, closes the popup and shows a success
        /// alert.
        /// </summary>
        async void ShowPopUpComentario(string nombre, int stock, bool venderSinStock, int iD, bool esFavorito, Guid id_sucursal)
        {
            addProduct = new PopUpAddProduct(nombre, stock, venderSinStock, iD, esFavorito, id_sucursal);
            await PopupNavigation.Instance.PushAsync(addProduct, true);
            addProduct.Evento += delegate (PopUpAddProduct.Event ev)
            {
                if (ev == PopUpAddProduct.Event.No)
                {
                    PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                    App.isPageOpen = false;
                }
            };

            addProduct.insertComentario += delegate (string comentario, int cantidad, bool resultSended, bool isFavorite)
            {
                if (resultSended)
                {
                    resultSended = false;
                    producto.comentario = comentario;
                    producto.cantidad = cantidad;
                    producto.esFavorito = isFavorite;
                    AddProduct(producto, cantidad);
                    PopupNavigation.Instance.RemovePageAsync(addProduct, true);
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Producto añadido al carrito", Type.Success, false), true);
                    App.isPageOpen = false;
                    OpcSi = false;
                }
            };
            addProduct.Disappearing += AddProduct_Disappearing;
            addProduct.UpdateProductFavorite += (bool IsFavorite) => {
                producto.esFavorito = IsFavorite;
            };
        }

        /// <summary>
        /// Releases the guard however the quantity popup closes, including paths where neither
        /// event handler ran.
        /// </summary>
        private void AddProduct_Disappearing(object sender, EventArgs e)
        {
            App.isPageOpen = false;
        }

        /// <summary>
        /// Unlike OpenShoppingCar, this skips the tutorial check and attaches no Disappearing
        /// handler.
        /// </summary>
        async void clicked_ShoppingCar(object sender, EventArgs e)
        {
            if (!Carritopage) {
                Carritopage = true;
                await PopupNavigation.Instance.PushAsync(new ShoppingCarV2(), true);
                Carritopage = false;
            }
        }

        /// <summary>
        /// Popup animation that moves in from and out to the bottom, scaling by 1.2 over 600 ms
        /// each way with spring easing and no background fade.
        /// </summary>
        IPopupAnimation scaleAnimationBottom()
        {
            return new Rg.Plugins.Popup.Animations.ScaleAnimation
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
        }

        /// <summary>
        /// "No" closes the confirm dialog and releases the guard. "Si" runs once while OpcSi is
        /// clear. The single-argument call binds to AddProduct(object), which starts the add flow
        /// again for the shared producto.
        /// </summary>
        async void Confirm_Confirm(Evento evt)
        {
            switch (evt)
            {
                case Evento.No:
                    await PopupNavigation.Instance.RemovePageAsync(confirm, true);
                    App.isPageOpen = false;
                    break;
                case Evento.Si:
                    if (!OpcSi)
                    {
                        OpcSi = true;
                        AddProduct(producto);
                        PopupNavigation.Instance.RemovePageAsync(confirm, true);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Producto añadido al carrito", Type.Success, false), true);
                        App.isPageOpen = false;
                        OpcSi = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// A cart row matches only when both the server ID and the comment are equal. A match adds
        /// cantidad to the stored quantity: 2 with "sin cebolla" plus 3 with the same comment gives
        /// 5, while a different comment creates a new row. Unmatched products are inserted under a
        /// new GUID _ID. The method then makes sure the branch has a SucursalCarrito row and
        /// refreshes the totals.
        /// </summary>
        void AddProduct(Producto producto, int cantidad)
        {
            var prod = ProductoDAO.Instance.Collection.FindOne(x => x.IDServer == producto.IDServer && x.comentario.Equals(producto.comentario));
            if (prod == null)
            {
                producto._ID = Guid.NewGuid().ToString();
                ProductoDAO.Instance.Collection.Insert(producto);
            }
            else
            {
                prod.cantidad = prod.cantidad + cantidad;
                ProductoDAO.Instance.Collection.Update(prod);
            }
            SucursalCarrito sc = new SucursalCarrito()
            {
                IdSucursal = producto.id_sucursal
            };
            // sc is inserted only when no row for this branch exists yet, so each branch gets at
            // most one row.
            var car = SucursalCarritoDAO.Instance.Collection.FindOne(x => x.IdSucursal == producto.id_sucursal);
            if (car == null)
            {
                SucursalCarritoDAO.Instance.Collection.Insert(sc);
            }
            SetProductsValue();
        }

        /// <summary>
        /// A right swipe closes the popup only on iOS.
        /// </summary>
        async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if(e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        void Search_Clicked(object sender, EventArgs e)
        {
            Search();
        }
        
        /// <summary>
        /// Null or empty text does nothing, but whitespace-only text passes the check and is sent
        /// as an empty string after Trim. Both result sections are hidden and ExistsData is cleared
        /// before the search runs, and the tabs are reset to products.
        /// </summary>
        void Search()
        {
            if (string.IsNullOrEmpty(entrySearch.Text))
                return;
            stlProductos.IsVisible = false;
            stlSucursales.IsVisible = false;
            vm.ExistsData = false;
            vm.SearchCommand.Execute(entrySearch.Text.Trim());
            lblSucursales.TextColor = (Color)App.Current.Resources["GrayOxfordVelnobex"];
            lblSucursales.TextDecorations = TextDecorations.None;
            lblProductos.TextColor = (Color)App.Current.Resources["GreenVelnobex"];
            lblProductos.TextDecorations = TextDecorations.Underline;
        }

        /// <summary>
        /// Refreshes the cart totals, releases the page guard, then focuses the entry once after
        /// 0.6 seconds.
        /// </summary>
        protected override void OnAppearing()
        {
            SetProductsValue();
            App.isPageOpen = false;
            base.OnAppearing();
            Device.StartTimer(TimeSpan.FromSeconds(.6), () =>
            {
                entrySearch.Focus();
                return false;
            });
        }

        /// <summary>
        /// The count adds product quantities, combo quantities and discount-group quantities. The
        /// total adds each product's import, combo price times quantity, and for each discount
        /// group the sum of its items' precioDescuento times cantidad, multiplied by the group
        /// quantity. For example, import 50, a combo at 30×2 and a group with items 10×1 and 5×2 at
        /// quantity 3 give 50+60+20×3 = 170, formatted as currency in the current culture.
        /// </summary>
        void SetProductsValue()
        {
            var productos = ProductoDAO.Instance.Collection.FindAll().ToList();
            var comboProductos = ComboShoppingCarDAO.Instance.Collection.FindAll().ToList();
            var descuentoProductos = DescuentoShoppingCarDAO.Instance.Collection.FindAll().ToList();
            lblCantidad.Text = $"{productos.Sum(x => x.cantidad) + comboProductos.Sum(x => x.Cantidad) + descuentoProductos.Sum(x => x.Cantidad)}";
            lblTotal.Text = (productos.Sum(x => x.import) + comboProductos.Sum(x => x.precioCombo * x.Cantidad) + descuentoProductos.Sum(x => x.Productos.Sum(a => a.precioDescuento * a.cantidad) * x.Cantidad)).ToString("C");
        }
    }
}
