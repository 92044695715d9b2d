/*
 * Shows a branch's products grouped by category as a popup page, taking the branch from
 * AppEnvironment.Sucursal. The constructor fills the header and category strips, sets the
 * online/offline view and binds the page to a ProductsVM. Scroll, item-appearing and
 * category-selection handlers keep the two category strips and the product list in step. They
 * detach and reattach one another around programmatic scrolls, with timers, so one change doesn't
 * trigger the others in a loop. Cart totals on the shared cart button are refreshed on appearing
 * and on each "Actualizar" message. Shake and tap paths either print configured product text or
 * open another product view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velnobex.Controls;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.ViewModels.Redesign;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.ViewModels.Redesign.ProductsVM;
using Velnobex.Clases;
using System.Net.NetworkInformation;
using System.Net.Http;
using ConektaSDK;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;

namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Properties
        /// <summary>
        /// Branch whose header, schedule, categories and products the page shows; read once in the
        /// constructor before any UI is filled.
        /// </summary>
        private SucursalInfo sucursal;
        private ProductsVM vm;
        private bool _viewDetailProducto = false;
        /// <summary>
        /// Set true in the constructor so the first ItemAppearing and the first two category-change
        /// events raised while the page first lays out are ignored rather than treated as user
        /// actions.
        /// </summary>
        private bool _isFirstOpenedPage = false;
        public bool IsFirstOpenedPage { get => _isFirstOpenedPage; private set { if (_isFirstOpenedPage == value) return; _isFirstOpenedPage = value; OnPropertyChanged(nameof(IsFirstOpenedPage)); } }
        /// <summary>
        /// Singleton network monitor; its event switches between the main content and the
        /// no-internet view.
        /// </summary>
        private NetworkService NetworkService;
        private bool _openSearch;
        public bool OpenSearch { get => _openSearch; set { if (_openSearch == value) return; _openSearch = value; OnPropertyChanged(nameof(OpenSearch)); } }

        public bool ViewDetailProducto { get => _viewDetailProducto; private set { if (_viewDetailProducto == value) return; _viewDetailProducto = value; OnPropertyChanged(nameof(ViewDetailProducto)); } }
        private bool _openCarrito;
        /// <summary>
        /// Cleared while the cart popup is being pushed so a second tap in that time is ignored,
        /// then set again.
        /// </summary>
        public bool OpenCarrito { get => _openCarrito; private set { if (_openCarrito == value) return; _openCarrito = value; OnPropertyChanged(nameof(OpenCarrito)); } }
        private bool _executeSwipe;
        /// <summary>
        /// Cleared on a right swipe so repeated swipes don't queue several close requests; only the
        /// iOS branch sets it back.
        /// </summary>
        public bool ExecuteSwipe { get => _executeSwipe; private set { if (_executeSwipe == value) return; _executeSwipe = value; OnPropertyChanged(nameof(ExecuteSwipe)); } }



        /// <summary>
        /// Sign of the last non-zero scroll step; when ScrollY hasn't moved, the previous direction
        /// is kept.
        /// </summary>
        private double scrollDirection;
        private double lastScrollValue;

        private bool _openMap = false;
        public bool OpenMap { get => _openMap; set { if (_openMap == value) return; _openMap = value; OnPropertyChanged(nameof(OpenMap)); } }
        private bool _ExcecuteChangeCategorie = false;
        public bool ExcecuteChangeCategorie { get => _ExcecuteChangeCategorie; set { if (_ExcecuteChangeCategorie == value) return; _ExcecuteChangeCategorie = value; OnPropertyChanged(nameof(ExcecuteChangeCategorie)); } }
        private double _distancia;
        public double distancia { get => _distancia; set { if (_distancia == value) return; _distancia = value; OnPropertyChanged(nameof(distancia)); } }

        private string _Foto;
        public string Foto { get => _Foto; set { if (String.Equals(_Foto, value, StringComparison.Ordinal)) return; _Foto = value; OnPropertyChanged(nameof(Foto)); } }
        #endregion


        #region Events
        /// <summary>
        /// Raised when the cart popup disappears so a listener can refresh totals.
        /// </summary>
        public event UpdateTotals UpdateTotalsEvent;
        #endregion

        #region Commands

        private ICommand _AddProductCommand;
        public ICommand AddProductCommand { get => _AddProductCommand; set { if (object.Equals(_AddProductCommand, value)) return; _AddProductCommand = value; OnPropertyChanged(nameof(AddProductCommand)); } }
        private ICommand _CloseCommand;
        public ICommand CloseCommand { get => _CloseCommand; set { if (object.Equals(_CloseCommand, value)) return; _CloseCommand = value; OnPropertyChanged(nameof(CloseCommand)); } }
        private ICommand _ShakeCommand;
        public ICommand ShakeCommand { get => _ShakeCommand; set { if (object.Equals(_ShakeCommand, value)) return; _ShakeCommand = value; OnPropertyChanged(nameof(ShakeCommand)); } }

        private bool _IsSelectedItem = false;
        public bool IsSelectedItem { get => _IsSelectedItem; private set { if (_IsSelectedItem == value) return; _IsSelectedItem = value; OnPropertyChanged(nameof(IsSelectedItem)); } }

        #endregion


        #region Methods override
        /// <summary>
        /// Refreshes the shared cart button figures each time the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            Listener_UpdateTotalsEvent();
            base.OnAppearing();
        }
        /// <summary>
        /// Called only from the constructor, while OnDisappearing unsubscribes, so after the page
        /// has disappeared "Actualizar" messages no longer refresh totals even if it appears again.
        /// </summary>
        private void subscribe()
        {
            MessagingCenter.Subscribe<String>(this, "Actualizar", (msj) =>
            {
                Listener_UpdateTotalsEvent();
            });
        }
        private void Unsuscribe()
        {
            MessagingCenter.Unsubscribe<String>(this, "Actualizar");
        }
        protected override void OnDisappearing()
        {
            Unsuscribe();
            base.OnDisappearing();
        }
        #endregion

        #region Listeners
        /// <summary>
        /// Anything other than NetworkAccess.Internet, including ConstrainedInternet, counts as
        /// offline. Called once in the constructor for the initial state, then on each
        /// NetworkListenerEvent.
        /// </summary>
        private void NetworkService_NetworkListenerEvent()
        {
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                this.ContentMain.IsVisible = false;
                this.NoInternet.IsVisible = true;
            }
            else
            {
                this.ContentMain.IsVisible = true;
                this.NoInternet.IsVisible = false;
            }
        }
        /// <summary>
        /// async void, so callers can't await it; exceptions are caught and sent to the remote log
        /// instead of propagating.
        /// </summary>
        private async void Listener_UpdateTotalsEvent()
        {
            try
            {
                var (flag, cont, total) = await CarritoHelper.GetInfoGeneral();
                if (flag)
                {
                    App.carritoButtonData.Cantidad = cont.ToString();
                    // "C" uses the current culture, e.g. a total of 125.5 shows as "$125.50" under
                    // en-US; with no cart (flag false) the button shows 0 items and zero in the
                    // same format.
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
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "BusinessDetailPage.xaml.cs", "Listener_UpdateTotalsEvent"));
            }
        }

        /// <summary>
        /// Both strips share one list of names in branch order; ListProducts_ItemAppearing matches
        /// against these names, so they must equal the categoria values in sucursal.Categorias.
        /// </summary>
        private void PullCategories()
        {
            var categories = sucursal.Categorias.Select(ct => ct.categoria).ToList();
            Categorias.Children = categories;
            CategoriasHeader.Children = categories;
        }
        private void SetGesture()
        {
        }

        /// <summary>
        /// Label updates run on the main thread; InvokeOnMainThreadAsync isn't awaited, so
        /// exceptions inside the lambda don't reach this catch.
        /// </summary>
        private void SetValuesHeader()
        {
            try
            {
                Device.InvokeOnMainThreadAsync(() =>
                {
                    lblSucursal.Text = sucursal.sucursal;
                    lblSucursalHeader.Text = sucursal.sucursal;


                    // DayOfWeek numbers Sunday as 0, matching ChangeDayOfWeek, e.g. on a Tuesday
                    // this finds the "Martes" entry with numeroDia 2.
                    var week = ChangeDayOfWeek(sucursal.HorarioSemanal).Find(d => d.numeroDia == (int)DateTime.Now.DayOfWeek);
                    var preparacion = "Preparación: ";
                    // Shows "Cerrado" when today has no entry, today's entry is closed, or the
                    // branch's overall Horario is closed.
                    if (week == null || !week.abierto || !sucursal.Horario.abierto)
                    {
                        lblHorario.Text = "Cerrado";
                    }
                    else
                    {
                        // Convert.ToDateTime yields an unspecified-kind value, which ToLocalTime
                        // treats as UTC, so the shown hours move by the device offset, e.g. 14:00
                        // under UTC-6 appears as 08:00.
                        var start = Convert.ToDateTime(week.horaInicio.ToString()).ToLocalTime();
                        var Fin = Convert.ToDateTime(week.horaFin.ToString()).ToLocalTime();
                        lblHorario.Text = string.Format("{0:HH:mm} - {1:HH:mm}", start, Fin);
                    }
                    Preparacion.Text = preparacion;
                    TiempoPreparacion.Text = string.Format("{0} min.", this.sucursal.TiempoPreparacion.minutes);

                    // Rounded to two decimals, e.g. 3.14159 shows as "3.14 km".
                    this.lblUbicacion.Text = string.Format("{0} km", Math.Round(distancia, 2));
                    // API base URL plus "/" plus the relative photo path; with no branch photo
                    // this is the base URL ending in "/".
                    Foto = APIService.URL + "/" + (this.sucursal?.foto ?? string.Empty);
                });
            }
            catch (Exception ex2)
            {
            }

        }
        /// <summary>
        /// Mutates each entry in place and returns the same list. Only these exact spellings get a
        /// number (Domingo 0 through Sabado 6); any other spelling, such as one with accents, keeps
        /// its previous numeroDia.
        /// </summary>
        private List<SucursalHorario> ChangeDayOfWeek(List<SucursalHorario> horario)
        {
            try
            {
                foreach (var item in horario)
                {
                    switch (item.dia)
                    {
                        case "Lunes":
                            item.numeroDia = 1;
                            break;
                        case "Martes":
                            item.numeroDia = 2;
                            break;
                        case "Miercoles":
                            item.numeroDia = 3;
                            break;
                        case "Jueves":
                            item.numeroDia = 4;
                            break;
                        case "Viernes":
                            item.numeroDia = 5;
                            break;
                        case "Sabado":
                            item.numeroDia = 6;
                            break;
                        case "Domingo":
                            item.numeroDia = 0;
                            break;
                    }
                }
            }
            catch (Exception ex2)
            {
            }
            return horario;
        }

        /// <summary>
        /// At ScrollY above 320 the header expands and Categorias loses its selection handler, so
        /// strip updates during the scroll don't trigger category scrolling. At 320 or below the
        /// header collapses and the handler is restored, with ExcecuteChange set so ItemAppearing
        /// ignores rows shown during the collapse.
        /// </summary>
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            try
            {
                scrollDirection = e.ScrollY - lastScrollValue != 0 ? e.ScrollY - lastScrollValue : scrollDirection;
                lastScrollValue = e.ScrollY;

                if (e.ScrollY > 320)
                {
                    if (!this.expandHeader.IsExpanded)
                    {
                        this.Categorias.SelectedItemChanged -= Categorias_SelectedItemChanged;
                        this.expandHeader.IsExpanded = true;
                    }
                }
                else
                {
                    if (this.expandHeader.IsExpanded)
                    {
                        ExcecuteChange = true;
                        this.expandHeader.IsExpanded = false;
                        this.Categorias.SelectedItemChanged += Categorias_SelectedItemChanged;
                        // The callback returns the value of the assignment, false, so the timer
                        // runs once and clears the flag after 500 ms.
                        Device.StartTimer(TimeSpan.FromMilliseconds(500), () => ExcecuteChange = false);
                    }
                }
            }
            catch
            {
            }
        }

        private bool _ExcecuteChange;
        public bool ExcecuteChange { get => _ExcecuteChange; set { if (_ExcecuteChange == value) return; _ExcecuteChange = value; OnPropertyChanged(nameof(ExcecuteChange)); } }
        /// <summary>
        /// Selects, in both strips, the category of the product row coming into view. The selection
        /// handlers are removed first so setting ItemSelected doesn't fire
        /// Categorias_SelectedItemChanged and scroll the list again.
        /// </summary>
        private void ListProducts_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // The first row appearance after opening only clears the first-open flag.
            if (IsFirstOpenedPage){ IsFirstOpenedPage = false; return;}
            try
            {
                if (ExcecuteChange) { return; }
                if (!(e.Item is SucursalProducto product))
                {
                    return;
                }
                CategoriasHeader.SelectedItemChanged -= Categorias_SelectedItemChanged;
                Categorias.SelectedItemChanged -= Categorias_SelectedItemChanged;
                var categoryProduct = this.sucursal.Categorias.Find(cp => cp.ID == product.id_categoria);
                if (categoryProduct != null)
                {
                    // Handlers are reattached only when both the category and its name are found;
                    // otherwise they stay detached until another path adds them back.
                    var categoryName = this.Categorias.Children.Find(category => category.Equals(categoryProduct.categoria));
                    if (categoryName != null)
                    {
                        Categorias.ItemSelected = categoryName;
                        CategoriasHeader.ItemSelected = categoryName;
                        CategoriasHeader.SelectedItemChanged += Categorias_SelectedItemChanged;
                        Categorias.SelectedItemChanged += Categorias_SelectedItemChanged;
                    }
                }
            }
            catch (Exception ex2)
            {
            }
        }

        /// <summary>
        /// Removes this page only while some ProductsPage is on the popup stack, so a close after
        /// the popup is already gone is skipped.
        /// </summary>
        private async void Close()
        {
            if (PopupNavigation.Instance.PopupStack.FirstOrDefault(p => p.GetType() == typeof(ProductsPage)) != null)
                await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        private int _cont;
        public int cont { get => _cont; set { if (_cont == value) return; _cont = value; OnPropertyChanged(nameof(cont)); } }

        /// <summary>
        /// sucursal must be set before SetValuesHeader and PullCategories, and InitializeComponent
        /// must run before them because they write to named controls. The view model is built from
        /// the same branch and becomes the page's BindingContext.
        /// </summary>
        public ProductsPage()
        {
            OpenSearch = false;
            ViewDetailProducto = false;
            OpenCarrito = true;
            IsFirstOpenedPage = true;
            ExecuteSwipe = true;
            sucursal = Clases.AppEnvironment.Sucursal;
            subscribe();
            InitializeComponent();
            SetValuesHeader();
            PullCategories();
            SetGesture();
            NetworkService = NetworkService.Instance;
            NetworkService_NetworkListenerEvent();
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
            vm = new ProductsVM(this.sucursal);
            AddProductCommand = new Command(AddProducto);
            ShakeCommand = new Command(ExecuteShake);
            CloseCommand = new Command(Close);
            BindingContext = this.vm;
            ListProducts.ItemTemplate.SetValue(BindableObject.BindingContextProperty, vm);
            App.home.internetService.ConnectionStateListener += internetService_ConnectionStateListener;
        }

        /// <summary>
        /// Fetches print settings. When they have an id, non-empty comments and are enabled, it
        /// adds a handler that prints those comments on every shake; each call adds another
        /// handler.
        /// </summary>
        async void ExecuteShake()
        {
            if (IsSelectedItem) return;
            var pruebasSuccess = await CoreController.GetPrintProduct();
            if (pruebasSuccess.id != Guid.Empty && !string.IsNullOrEmpty(pruebasSuccess.comentarios) && pruebasSuccess.enabled == true)
            {
                ShakeService._shake += async (sender, e) => await ImprimirProduct(pruebasSuccess.comentarios);
            }
        }

        /// <summary>
        /// Sends the raw command text with the page size from CoreController to
        /// PrintPages.loadPages.
        /// </summary>
        private async Task ImprimirProduct(string strRawCommands)
        {
            await PrintPages.loadPages(strRawCommands, await CoreController.GetSizePage());
        }

        #endregion

        /// <summary>
        /// Setting false then true makes bindings see a change even if OpenSearch was already true;
        /// it returns to false once the push completes.
        /// </summary>
        private async void Search_Tapped(object sender, EventArgs e) { 
            OpenSearch = false;
            OpenSearch = true;
            await PopupNavigation.Instance.PushAsync(new Popups.SearchPage(sucursal.Productos, Giros: sucursal.Categorias.Select(c => c.categoria).ToList()), true);
            OpenSearch = false;
        }

        /// <summary>
        /// Same print check as ExecuteShake, but it prints immediately; when printing isn't
        /// configured, it opens MasterVisorProductos modally instead. Errors are swallowed.
        /// </summary>
        private async void shakeLayout_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (IsSelectedItem) return;
                var pruebasSuccess = await CoreController.GetPrintProduct();
                if (pruebasSuccess.id!=Guid.Empty && !string.IsNullOrEmpty(pruebasSuccess.comentarios) && pruebasSuccess.enabled == true)
                {
                    await ImprimirProduct(pruebasSuccess.comentarios);
                    return;
                }
                await Navigation.PushModalAsync(new MasterVisorProductos(), true);
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Guest users get PopUpInvitado instead of the cart. The cart's Disappearing raises
        /// UpdateTotalsEvent so totals can be refreshed after editing.
        /// </summary>
        private async void GoToShop(object sender, EventArgs e)
        {
            if (!OpenCarrito)
            {
                return;
            }
            if(Clases.AppEnvironment.UserInvitado)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpInvitado(), true);
                OpenCarrito = true;
                return;
            }
            OpenCarrito = false;
            var context =  new ShoppingCarV2();
            context.Disappearing += (object con, EventArgs con2) =>
            {
                UpdateTotalsEvent?.Invoke();
               
            };
            context.UpdateProdutosListener += ShoppingCarPage_UpdateProdutosListener;
            await PopupNavigation.Instance.PushAsync(context, true);
            OpenCarrito = true;
        }
        private async void ShoppingCarPage_UpdateProdutosListener(Guid id_socio, Guid id_sucursal)
        {
        }

        /// <summary>
        /// While the page is first opening, the first two selection events, caused by the strips'
        /// initial assignments, are counted and ignored. At the second, ItemAppearing is detached
        /// for 1200 ms so the initial layout doesn't move the selection. Afterwards IsBusy lets
        /// only one selection scroll at a time.
        /// </summary>
        private void Categorias_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (IsFirstOpenedPage && cont < 2)
            {
                cont++;
                if (cont == 2)
                {
                    IsFirstOpenedPage = false;
                    this.ListProducts.ItemAppearing -= ListProducts_ItemAppearing;
                    Device.StartTimer(TimeSpan.FromMilliseconds(1200), () =>
                    {
                        this.ListProducts.ItemAppearing += ListProducts_ItemAppearing;
                        return false;
                    });
                }
                return;
            }
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                var categoriaSeleted = e.SelectedItem as String;
                if (categoriaSeleted == null)
                {
                    IsBusy = false;
                    return;
                }
                // When the header is expanded and the first category is chosen, the header
                // collapses and the body strip shows the same selection.
                if (this.expandHeader.IsExpanded && this.Categorias.Children.First().Equals(e.SelectedItem as String))
                {
                    this.expandHeader.IsExpanded = false;
                    this.Categorias.ItemSelected = e.SelectedItem as String;
                }
                this.CategoriasHeader.ItemSelected = e.SelectedItem as String;
                var group = this.vm.GroupCategorias.FirstOrDefault(category => category.Categoria.Equals(categoriaSeleted));
                // A missing or empty group has no first product to scroll to, so the busy flag is
                // released without scrolling.
                if (group == null || group.Count <= 0) { IsBusy = false; return; }
                // Detached during the animated scroll so the rows passing by don't change the
                // selection and the 320 threshold doesn't toggle the header.
                this.ListProducts.ItemAppearing -= ListProducts_ItemAppearing;
                this.ListProducts.Scrolled -= ScrollView_Scrolled;

                // Later groups are centred with the header expanded; the first group (index 0)
                // goes to the top with the header collapsed.
                if (vm.GroupCategorias.IndexOf(group) > 0)
                {
                    this.ListProducts.ScrollTo(group[0], position: ScrollToPosition.Center, animated: true);
                    this.expandHeader.IsExpanded = true;
                }
                else
                {
                    this.ListProducts.ScrollTo(group[0], position: ScrollToPosition.Start, animated: true);
                    this.expandHeader.IsExpanded = false;
                }
                Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                {
                    // Removed before being added so the handler isn't attached twice if the 1200
                    // ms first-open timer added it during this wait.
                    this.ListProducts.ItemAppearing -= ListProducts_ItemAppearing;
                    this.ListProducts.ItemAppearing += ListProducts_ItemAppearing;
                    this.ListProducts.Scrolled += ScrollView_Scrolled;
                    IsBusy = false;
                    return false;
                });
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        private void ListProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only a right swipe on iOS closes the popup and re-enables swiping.
        /// </summary>
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {
                if (!ExecuteSwipe)
                {
                    return;
                }
                ExecuteSwipe = false;
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    if (PopupNavigation.Instance.PopupStack.FirstOrDefault(p => p.GetType() == typeof(ProductsPage)) != null)
                        await PopupNavigation.Instance.RemovePageAsync(this, true);
                    ExecuteSwipe = true;
                }
            }
        }
    }
}
