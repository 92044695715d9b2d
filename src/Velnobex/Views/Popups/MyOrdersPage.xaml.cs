/*
 * Shows the customer's orders in a popup with three tabs, and opens timeline, detail, rating and
 * reorder popups from the list. The view model loads each tab's orders, and every reload first
 * checks connectivity to choose between the list and the no-internet panel. Indicator tracks the
 * active tab and decides what tapping an order does. In the "Pasados" tab, tapping an order asks
 * for confirmation, checks stock, then adds each product to the cart through CarritoHelper and
 * refreshes the cart badge through UpdateTotalsEvent. Boolean flags block repeated taps while a
 * popup is opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class MyOrdersPage : PopupPage
    {
        /// <summary>
        /// Raises a property change so XAML bindings pick up the command assigned in the
        /// constructor; assigning the same instance again raises nothing.
        /// </summary>
        public ICommand TimelineCommand
        {
            get { return _timelineCommand; }
            set
            {
                if (Equals(_timelineCommand, value)) return;
                _timelineCommand = value;
                OnPropertyChanged(nameof(TimelineCommand));
            }
        }
        /// <summary>
        /// Works like TimelineCommand, but for the rating action; the command runs Qualify with the
        /// tapped order as its parameter.
        /// </summary>
        public ICommand QualifyCommand
        {
            get { return qualifyCommand; }
            set
            {
                if (Equals(qualifyCommand, value)) return;
                qualifyCommand = value;
                OnPropertyChanged(nameof(QualifyCommand));
            }
        }

        private ICommand _timelineCommand;
        private ICommand qualifyCommand;

        MyOrdersVM vm;

        /// <summary>
        /// UpdateItemList keeps this in step with selectedTab ("En curso" → 1, "Pasados" → 2,
        /// "Cancelados" → 3). The same number goes to GetPedidos and picks the branch in
        /// ViewTimeLine and PedidoDetalle.
        /// </summary>
        int Indicator = 1; //1 = MIS PEDIDOS, 2 = REORDENAR, 3 = PEDIDOS CANCELADOS

        TimelinePage timeline;
        DetailPedidoPage detail;

        ConfirmDialog confirmReorder;
        PedidoResumenCliente _pedido;

        /// <summary>
        /// Starts on the first tab, matching Indicator = 1 and the GetPedidos(1) call in the
        /// constructor.
        /// </summary>
        string selectedTab = "En curso";
        /// <summary>
        /// Carritopage, ButtonDetail, Qualifycommand and OpcSi are re-entry guards: each is true
        /// while its action runs, so repeated taps in that window do nothing.
        /// </summary>
        bool Carritopage = false;
        bool ButtonDetail = false;
        bool Qualifycommand = false;
        bool OpcSi = false;
        bool ViewDetailPedido = false;
        bool ActionTryConnect;

        TabOption selected;

        /// <summary>
        /// Passed to the view model at construction; Vm_HandlerOrder sets it back to false when the
        /// view model raises HandlerOrder.
        /// </summary>
        bool IsNewPedido;

        /// <summary>
        /// Raising this runs Listener_UpdateTotalsEvent, which recalculates the shared cart badge;
        /// SetProductsValue is the usual way to raise it.
        /// </summary>
        public event UpdateTotals UpdateTotalsEvent;

        public MyOrdersPage(bool IsNewPedido = false, int indicator = 0)
        {
            InitializeComponent();
            BindingContext = new MyOrdersVM(IsNewPedido);
            TimelineCommand = new Command(ViewTimeLine);
            QualifyCommand = new Command(Qualify);
            vm = BindingContext as MyOrdersVM;
            vm.HandlerOrder += Vm_HandlerOrder;

            // The first tab is loaded only when some network access exists; otherwise only the
            // no-internet panel shows. The same check guards every later reload.
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                vm.GetPedidos(1);
                stackMainList.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                stackMainList.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }

            selected = segment.ItemSelected as TabOption;
            this.IsNewPedido = IsNewPedido;

            //Actualiza el Carrito
            carritoButtonOrders.shoppingCarV2.Appearing += ShoppingCarV2_Appearing;

            // The handler is attached before the event is raised on the next line, so the badge is
            // filled once when the page is built.
            UpdateTotalsEvent += Listener_UpdateTotalsEvent;

            UpdateTotalsEvent?.Invoke();
        }

        private void ShoppingCarV2_Appearing(object sender, EventArgs e)
        {
            carritoButtonOrders.shoppingCarV2.countStack = 3;
        }

        private async void Listener_UpdateTotalsEvent()
        {
            try
            {
                // The tuple holds a success flag, the item count and the cart total; only the flag
                // decides which branch runs.
                var res = await CarritoHelper.GetInfoGeneral();

                if (res.Item1)
                {
                    App.carritoButtonData.Cantidad = res.Item2.ToString();
                    // "C" formats the total as currency in the current culture.
                    App.carritoButtonData.Total = res.Item3.ToString("C");
                }
                else
                {
                    // On failure the badge is reset to a zero count and a zero currency amount
                    // instead of keeping stale values.
                    App.carritoButtonData.Cantidad = "0";
                    App.carritoButtonData.Total = 0.ToString("C");
                }
            }
            catch (Exception e)
            {
                //Enviar Error de la App
                await Controller.CoreController.SendLogError(
                        Methods.GetInfoDevice(e.Message, "BusinessDetailPage.xaml.cs", "Listener_UpdateTotalsEvent")
                    );
            }
        }

        void Vm_HandlerOrder()
        {
            // Clears the new-order flag once the view model reports an order through HandlerOrder.
            IsNewPedido = false;
        }

        async void Qualify(object obj)
        {
            // While a rating popup is being opened, further taps are ignored.
            if (Qualifycommand == false)
            {
                Qualifycommand = true;

                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    PedidoResumenCliente pedido = obj as PedidoResumenCliente;

                    QualifyPage page = new QualifyPage(pedido);
                    await PopupNavigation.Instance.PushAsync(page);
                    // Attached after the push; when the rating popup closes, the current tab
                    // reloads so the list shows the new rating.
                    page.Disappearing += (object o, EventArgs e) =>
                    {
                        UpdateItemList();
                    };

                    stackMainList.IsVisible = true;
                    stackNoInternet.IsVisible = false;
                }
                else
                {
                    // When offline, a loader is shown briefly, the no-internet panel replaces the
                    // list, and the loader is removed again.
                    var loader = Methods.Loader();
                    await PopupNavigation.Instance.PushAsync(loader);

                    stackMainList.IsVisible = false;
                    stackNoInternet.IsVisible = true;

                    PopupNavigation.Instance.RemovePageAsync(loader);
                }

                // The guard is released once the push has completed, not when the rating popup
                // closes.
                Qualifycommand = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            PopupNavigation.Instance.RemovePageAsync(this);
            return !base.OnBackButtonPressed();
        }

        void ViewTimeLine(object sender)
        {
            // Blocks a second tap while a popup for the first one is still opening.
            if (ButtonDetail == false)
            {
                ButtonDetail = true;
                PedidoResumenCliente pedido = sender as PedidoResumenCliente;

                // A tap means a different thing in each tab: timeline for current orders, reorder
                // for past orders, detail for cancelled ones.
                switch (Indicator)
                {
                    case 1:
                        ShowTimeLine(pedido);
                        break;
                    case 2:
                        // Stored because ReOrdenar takes no argument; ConfirmReorder_Confirm and
                        // AddProductsAsync later read the order's ID and branch from this field.
                        _pedido = pedido;
                        ReOrdenar();
                        break;
                    case 3:
                        ViewDetail(pedido);
                        break;
                    default:
                        break;
                }

                //REGRESAR LA VARIABLE ButtonDetail A FALSE DESPUÉS DE 1 SEG PARA EVITAR ABRIR MAS DE 1 VENTANA
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    // The assignment evaluates to false, so the timer runs only once. Example: two
                    // taps 0.3 s apart open one popup, while a tap 1.2 s later is accepted again.
                    // ShowTimeLine, ViewDetail and ReOrder also clear the flag when they finish.
                    return ButtonDetail = false;
                });
            }
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // A downward swipe closes this popup.
            if (e.Direction == SwipeDirection.Down)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        void segment_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // InitializeComponent runs before vm is set, so a selection change raised while the
            // XAML loads would otherwise reach a null view model.
            if (vm == null)
                return;

            var selectedText = e.SelectedItem as TabOption;
            selectedTab = selectedText.Name;

            UpdateItemList();
        }

        /// <summary>
        /// Maps the tab name to Indicator and a list selection mode, then reloads that tab's orders
        /// through the view model, or shows the no-internet panel when offline. Unknown names leave
        /// everything unchanged.
        /// </summary>
        void UpdateItemList()
        {
            switch (selectedTab)
            {
                case "En curso":

                    Indicator = 1;

                    listPedidos.SelectionMode = ListViewSelectionMode.Single;

                    if (Connectivity.NetworkAccess != NetworkAccess.None)
                    {
                        vm.GetPedidos(1);

                        stackMainList.IsVisible = true;
                        stackNoInternet.IsVisible = false;
                    }
                    else
                    {
                        stackMainList.IsVisible = false;
                        stackNoInternet.IsVisible = true;
                    }
                    break;
                case "Pasados":

                    Indicator = 2;

                    listPedidos.SelectionMode = ListViewSelectionMode.Single;

                    if (Connectivity.NetworkAccess != NetworkAccess.None)
                    {
                        vm.GetPedidos(2);

                        stackMainList.IsVisible = true;
                        stackNoInternet.IsVisible = false;
                    }
                    else
                    {
                        stackMainList.IsVisible = false;
                        stackNoInternet.IsVisible = true;
                    }
                    break;
                case "Cancelados":

                    Indicator = 3;

                    // With selection disabled, tapping a cancelled order never raises
                    // ItemSelected, so only TimelineCommand reacts to it.
                    listPedidos.SelectionMode = ListViewSelectionMode.None;

                    if (Connectivity.NetworkAccess != NetworkAccess.None)
                    {
                        vm.GetPedidos(3);

                        stackMainList.IsVisible = true;
                        stackNoInternet.IsVisible = false;
                    }
                    else
                    {
                        stackMainList.IsVisible = false;
                        stackNoInternet.IsVisible = true;
                    }
                    break;

                default:

                    break;
            }
        }

        private async void ShowTimeLine(PedidoResumenCliente pedido)
        {
            // Kept in a field so the popup object outlives this method.
            timeline = new TimelinePage(pedido);

            var animation = new ScaleAnimation()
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
                
            timeline.Animation = animation;
            // Attached before the push so closing the timeline always reloads the current tab.
            timeline.Disappearing += Timeline_Disappearing;
            await PopupNavigation.Instance.PushAsync(timeline);
            // Clears the tap guard as soon as the popup is shown, which can be earlier than the
            // one-second timer.
            ButtonDetail = false;
        }

        private void Timeline_Disappearing(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                // Reloads the tab the user was on, taken from Indicator, so any status change seen
                // in the timeline is reflected.
                vm.GetPedidos(Indicator);

                stackMainList.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                stackMainList.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }
        }

        private async void ViewDetail(PedidoResumenCliente pedido)
        {
            // Opens the detail for a cancelled order, with the same 400 ms bottom scale animation
            // as the timeline.
            detail = new DetailPedidoPage(pedido);
            var animation = new ScaleAnimation()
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

            detail.Animation = animation;
            detail.Disappearing += Detail_Disappearing;
            await PopupNavigation.Instance.PushAsync(detail);
            ButtonDetail = false;
        }

        private void Detail_Disappearing(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                vm.GetPedidos(Indicator);

                stackMainList.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                stackMainList.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }
        }

        async void ReOrdenar()
        {
            // The dialog is kept in a field so the Confirm handler can remove this exact instance.
            confirmReorder = new ConfirmDialog("¿Desea reordenar este pedido?");
            confirmReorder.Confirm += ConfirmReorder_Confirm;
            await PopupNavigation.Instance.PushAsync(confirmReorder);
        }

        async void ConfirmReorder_Confirm(Evento evt)
        {
            switch (evt)
            {
                // Declining closes the dialog and releases the tap guard so another order can be
                // tapped.
                case Evento.No:
                    await PopupNavigation.Instance.RemovePageAsync(confirmReorder);
                    ButtonDetail = false;
                    break;

                case Evento.Si:
                    // A second "Si" arriving before the first finishes is ignored.
                    if (OpcSi)
                        return;
                    OpcSi = true;
                    // ReOrder is async void and not awaited, so it runs up to its first await, the
                    // dialog is then removed, and the reorder keeps running in the background.
                    ReOrder(_pedido.ID);
                    await PopupNavigation.Instance.RemovePageAsync(confirmReorder);
                    OpcSi = false;
                    break;
            }
        }

        async void ReOrder(int id_pedido)
        {
            // The loader stays on screen for the whole reorder and is removed on every path that
            // returns.
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);

            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                // Fetches the products of the past order from the server by its ID.
                var res = await InformacionController.GetProductosPedido(id_pedido);

                if (res.IsSuccess())
                {
                    // Checks stock before anything is added, so a failing order leaves the cart
                    // unchanged.
                    var ValidacionPedido = ValidarExistencia(res.Result);
                    bool ok = ValidacionPedido.Item1;
                    string mensaje = ValidacionPedido.Item2;

                    // When the check fails, its message is shown as a warning and the method
                    // returns early.
                    if (!ok)
                    {
                        var alert = new AlertDialog(mensaje, Type.Warning, false);
                        PopupNavigation.Instance.PushAsync(alert);
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        return;
                    }

                    try
                    {
                        // Errors while adding products are sent to the remote error log instead of
                        // reaching the async void caller.
                        await AddProductsAsync(res.Result);
                    }
                    catch (Exception ex)
                    {
                        await Controller.CoreController.SendLogError(
                                Methods.GetInfoDevice(ex.Message, "MyOrdersPage.xaml.cs", "ReOrder")
                            );
                    }
                }
                else
                {
                    // A failed product request shows a generic server-error alert, and nothing is
                    // added to the cart.
                    var alert = new AlertDialog("Ocurrió un problema con el servidor", Type.Error, false);

                    await PopupNavigation.Instance.PushAsync(alert);
                }

                stackMainList.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                stackMainList.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }

            // The loader is removed and the tap guard released after every path that did not
            // return early.
            await PopupNavigation.Instance.RemovePageAsync(loader);
            ButtonDetail = false;
        }

        /// <summary>
        /// Async void wrapper around AddProductsAsync for callers that cannot await.
        /// </summary>
        async void AddProducts(PedidoInfo pedidoInfo)
        {
            await AddProductsAsync(pedidoInfo);
        }

        private async Task AddProductsAsync(PedidoInfo pedidoInfo)
        {
            // Becomes true once any single product is added; the success dialog depends only on
            // this.
            bool StatusCarrito = false;

            foreach (var producto in pedidoInfo.Productos)
            {
                //Mismo ID que en Producto Page
                var uid = Guid.NewGuid();
                // Each reordered item gets a fresh local ID, so adding the same product twice
                // creates two separate local entries.
                string newUID = uid.ToString();

                Producto prod = new Producto()
                {
                    _ID = newUID,
                    IDServer = producto.id_producto,
                    id_sucursal = pedidoInfo.id_sucursal,
                    nombre = producto.nombreProducto,
                    descripcion = producto.descripcion,
                    precio = producto.precio,
                    foto = producto.foto,
                    cantidad = producto.cantidad,
                    id_socio = producto.id_socio
                };

                // The cart is fetched again on every iteration, always for the branch of _pedido
                // rather than of pedidoInfo, so each pass sees the items added before it.
                var res = await CarritoHelper.GetCarrito(_pedido.id_sucursal);
                var success = res.Item1;
                var carrito = res.Item2;
                var statusCode = res.Item3;

                if (success && statusCode == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    carrito?.carritoDetalle?.Find(product => product.id_producto == prod.IDServer);
                }
                else if (!success && statusCode == CarritoHelper.STATUS_CODE.ERROR)
                {
                    // ERROR or FAILED ends the whole method: products added on earlier passes stay
                    // in the cart, but no success dialog is shown and the badge is not refreshed.
                    Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
                    return;
                }
                else if (!success && statusCode == CarritoHelper.STATUS_CODE.FAILED)
                {
                    Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
                    return;
                }

                // The fetched cart is attached before CastComplementosCarrito, which receives
                // pedidoInfo.
                pedidoInfo.carrito = carrito;

                // Complements are built only when the server sent a Complementos list; null means
                // the product has none.
                prod.HasComplementos = producto.Complementos != null;

                if (prod.HasComplementos)
                {
                    prod.DetalleComplementos = prod.GetComplementos(producto);
                    prod.complementosProducto = prod.CastComplementosCarrito(pedidoInfo, prod.DetalleComplementos);
                }

                string mensaje = "";
                // Each product is added on its own; the returned message is used only in the log
                // lines below.
                var itemCarrito = await CarritoHelper.AgregarItem(prod);
                success = itemCarrito.Item1;
                mensaje = itemCarrito.Item2;
                statusCode = itemCarrito.Item3;

                if (success && statusCode == CarritoHelper.STATUS_CODE.SUCCESS)
                {
                    // After a successful add, the branch's cart record is saved locally and the
                    // success flag is set.
                    SaveCarritoSucursal(carrito, prod);
                    StatusCarrito = true;
                }
                else if (!success && statusCode == CarritoHelper.STATUS_CODE.FAILED)
                {
                    // A failed item is only logged and the loop continues. Example: with three
                    // products where the second returns FAILED, the first and third are still
                    // added and the success dialog still appears.
                    Console.WriteLine($"OCURRIO UN ERROR CON LA PETICIÓN: {mensaje}");
                }
                else if (success && statusCode == CarritoHelper.STATUS_CODE.ERROR)
                {
                    Console.WriteLine($"OCURRIO UN ERROR CON EL PROCESO DE ARMADO DEL CARRITO Y/O PRODUCTOS: {mensaje}");
                }
            }

            if (StatusCarrito)
            {
                var dialog = new AlertDialog("Pedido agregado al carrito correctamente", Type.Success, false);
                await PopupNavigation.Instance.PushAsync(dialog);

                SetProductsValue();
            }
        }

        void SaveCarritoSucursal(Models.Carrito.Carrito carrito, Producto producto)
        {
            // A missing cart gives id_carrito 0.
            CuponCarrito cupon = new CuponCarrito
            {
                id_sucursal = producto.id_sucursal,
                id_carrito = carrito?.ID ?? 0
            };

            // At most one record is stored per branch: it is inserted only when none exists for
            // id_sucursal, and an existing record is never updated.
            var NotFind = CuponCarritoDAO.Instance.Collection.FindOne(x => x.id_sucursal == producto.id_sucursal);

            if (NotFind == null)
            {
                CuponCarritoDAO.Instance.Collection.Insert(cupon);
            }
        }

        void SaveComplementos(Producto producto)
        {
            try
            {
                // Converts the product's complements into stored rows; any exception is ignored,
                // so a failure stores nothing and raises no error.
                var complementos = producto.CastComplementos();

                // Each row is tagged with the product's local ID so it can later be matched to
                // that product.
                complementos.ForEach(x => x._IDProducto = producto._ID);

                ComplementosDAO.Instance.Collection.Insert(complementos);
            }
            catch (Exception)
            {

            }
        }

        async void clicked_ShoppingCar(object sender, EventArgs e)
        {
            // Blocks a second tap while the cart popup is being opened.
            if (!Carritopage)
            {
                Carritopage = true;

                // Groups every locally stored product by branch; the number of groups is the
                // number of branches with items in the cart.
                var Grupos = ProductoDAO.Instance.Collection.FindAll().ToList().GroupBy(x => x.id_sucursal).Select(group => new m<Guid, List<Producto>>(group.Key, group.ToList())).ToList();

                // The tutorial can appear only when the cart holds exactly one branch. Example:
                // products from two branches give Count 2, and an empty cart gives 0; both open
                // the cart directly.
                if (Grupos.Count.Equals(1))
                {
                    if (App.ShowTutorialCarrito)
                    {
                        var shoppingCarTuto = new Views.Popups.ToolTips.CarritoTutorial();
                        // Waits one second before showing the tutorial popup.
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        await PopupNavigation.Instance.PushAsync(shoppingCarTuto);
                        shoppingCarTuto.Disappearing += ShoppingCarPage_Disappearing;
                    }
                    else
                    {
                        var shoppingCarPage = new ShoppingCarV2();
                        await PopupNavigation.Instance.PushAsync(shoppingCarPage);
                        shoppingCarPage.Disappearing += ShoppingCarPage_Disappearing;
                    }
                }
                else
                {
                    var shoppingCarPage = new ShoppingCarV2();
                    await PopupNavigation.Instance.PushAsync(shoppingCarPage);
                    shoppingCarPage.Disappearing += ShoppingCarPage_Disappearing;
                }

                // The guard is released once the push completes, not when the cart closes.
                Carritopage = false;
            }
        }

        void ShoppingCarPage_Disappearing(object sender, EventArgs e)
        {
            // After the cart closes, the badge totals are recalculated and the current tab
            // reloads, since the cart may have changed.
            SetProductsValue();

            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                vm.GetPedidos(Indicator);

                stackMainList.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                stackMainList.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }
        }

        /// <summary>
        /// Same bottom scale animation as the timeline, but 600 ms instead of 400 ms; used for the
        /// order detail popup.
        /// </summary>
        IPopupAnimation scaleAnimationBottom()
        {
            var animation = new ScaleAnimation()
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

            return animation;
        }

        void SetProductsValue()
        {
            // Null-conditional because the event may have no subscribers; the constructor always
            // attaches Listener_UpdateTotalsEvent.
            UpdateTotalsEvent?.Invoke();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem in PedidoDetalle raises ItemSelected again with null; this
            // check stops that second call.
            if (e.SelectedItem != null)
            {
                var pedido = e.SelectedItem as PedidoResumenCliente;

                PedidoDetalle(sender, pedido);
            }
        }

        private async void PedidoDetalle(object sender, PedidoResumenCliente pedido)
        {
            // Cancelled orders open no product detail here; that tab opens them through
            // ViewDetail.
            if (Indicator != 3)
            {
                var loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader);

                if (pedido != null)
                {
                    // The detail popup opens only if the product request succeeds; on failure the
                    // loader just disappears.
                    var res = await InformacionController.GetProductosPedido(pedido.ID);

                    if (res.IsSuccess())
                    {
                        var detallePage = new DetallePedidoPage(pedido, res.Result);
                        detallePage.Disappearing += DetailPedido_Disappearing;
                        detallePage.Animation = scaleAnimationBottom();
                        await PopupNavigation.Instance.PushAsync(detallePage);
                    }
                }

                // The loader is removed without waiting, then the selection is cleared so the same
                // row can be tapped again.
                PopupNavigation.Instance.RemovePageAsync(loader);
            }

            ((ListView)sender).SelectedItem = null;
        }

        private void DetailPedido_Disappearing(object sender, EventArgs e)
        {
            // Clears the shared flag marking that a page is open once the detail popup closes.
            App.isPageOpen = false;
        }

        (bool,string) ValidarExistencia(PedidoInfo result)
        {
            // Returns true with an empty message unless some product fails a stock rule. ReOrder
            // reads the message only when the result is false.
            bool res = true;
            string mensaje = "";

            var existProduct = ProductoDAO.Instance.Collection.FindAll();

            result.Productos.ForEach(p =>
            {
                // Once a product has failed, the remaining products skip all checks, so the first
                // failure's message is kept.
                if (!res)
                    return;

                // Rule one: stock must cover the quantity ordered, unless venderSinStock allows
                // selling without stock. Example: stock 5 and quantity 3 pass; stock 2 and
                // quantity 3 fail with "agotados".
                res = p.venderSinStock || (p.stock >= p.cantidad);

                if (!res)
                {
                    mensaje = "Hay uno o más productos agotados";
                    return;
                }

                // Looks for the same server product already in the local cart, ignoring entries
                // whose IsProducto is false.
                var existenSucursal = existProduct.FirstOrDefault(x => x.IsProducto && x.IDServer == p.id_producto);

                if (existenSucursal != null)
                {
                    // Rule two: the cart quantity plus the reordered quantity must stay within
                    // stock. Example: stock 5, 3 already in the cart and 3 reordered gives 6 > 5,
                    // so the check fails with "sin existencia". venderSinStock skips this rule as
                    // well.
                    res = p.venderSinStock || (existenSucursal.cantidad + p.cantidad <= p.stock);
                    mensaje = "Hay uno o más productos sin existencia";
                }
            });

            // Returns as soon as a product fails, before Combos and Descuentos are visited.
            if (!res)
                return (res, mensaje);

            result.Combos?.ForEach(p =>
            {

            });

            if (!res)
                return (res, mensaje);

            result.Descuentos?.ForEach(p =>
            {

            });

            return (res, mensaje);
        }

        private void SwipeGestureRecognizer_Swiped_1(object sender, SwipedEventArgs e)
        {
            // A right swipe closes the popup, but only on iOS.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
    }
}
