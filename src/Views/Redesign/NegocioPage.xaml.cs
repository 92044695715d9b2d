/*
 * Code-behind for a page that lists one branch's products grouped by category, with a header that
 * collapses on scroll and a category strip kept in step with the list. The constructor builds a
 * ProductsVM from the given SucursalInfo, fills the header and the category strip, and connects
 * network changes and "Actualizar" messages to the cart totals shown in App.carritoButtonData.
 * Choosing a category scrolls the list while ItemAppearing is detached. Items appearing while
 * scrolling select their category while SelectedItemChanged is detached, so neither handler sets
 * off the other. When the shopping cart view disappears, availability is fetched again for the
 * products changed there.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.ViewModels;
using Velnobex.ViewModels.Redesign;
using System.Collections.Generic;
using Velnobex.Services;
using Velnobex.Helpers;
using Velnobex.Clases;

namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NegocioPage : ContentPage
    {
        /// <summary>
        /// Starts true. Either the first ItemAppearing or the second initial category selection
        /// clears it, so the events raised while the page first lays out are ignored.
        /// </summary>
        public bool IsFirstOpenedPage { get => isFirstOpenedPage; private set { if (isFirstOpenedPage != value) { isFirstOpenedPage = value; OnPropertyChanged(); } } }
        public bool OpenSearch { get => openSearch; set { if (openSearch != value) { openSearch = value; OnPropertyChanged(); } } }
        private bool isFirstOpenedPage = true;
        private bool openSearch = true;

        public bool ViewDetailProducto { get => viewDetailProducto; private set { if (viewDetailProducto != value) { viewDetailProducto = value; OnPropertyChanged(); } } }
        public bool OpenCarrito { get => openCarrito; private set { if (openCarrito != value) { openCarrito = value; OnPropertyChanged(); } } }
        public bool ExecuteSwipe { get => executeSwipe; private set { if (executeSwipe != value) { executeSwipe = value; OnPropertyChanged(); } } }
        public bool OpenMap { get => openMap; set { if (openMap != value) { openMap = value; OnPropertyChanged(); } } }
        public bool ExcecuteChangeCategorie { get => excecuteChangeCategorie; set { if (excecuteChangeCategorie != value) { excecuteChangeCategorie = value; OnPropertyChanged(); } } }
        public double distancia { get => _distancia; set { if (_distancia != value) { _distancia = value; OnPropertyChanged(); } } }
        public string Foto { get => _foto; set { if (!string.Equals(_foto, value, StringComparison.Ordinal)) { _foto = value; OnPropertyChanged(); } } }

        private bool viewDetailProducto = false;
        private bool openCarrito = true;
        private bool executeSwipe = true;
        private bool openMap = false;
        private bool excecuteChangeCategorie = true;
        private double _distancia;
        private string _foto;

        private ICommand _product;
        private ICommand closeCommand;
        private ICommand _shakeCommand;
        private bool _isSelectedItem;

        public event UpdateTotals UpdateTotalsEvent;
        public ICommand AddProductCommand { get => _product; set { if (Equals(_product, value)) return; _product = value; OnPropertyChanged(); } }
        public ICommand CloseCommand { get => closeCommand; set { if (Equals(closeCommand, value)) return; closeCommand = value; OnPropertyChanged(); } }
        public ICommand ShakeCommand { get => _shakeCommand; set { if (Equals(_shakeCommand, value)) return; _shakeCommand = value; OnPropertyChanged(); } }
        public bool IsSelectedItem { get => _isSelectedItem; private set { if (_isSelectedItem == value) return; _isSelectedItem = value; OnPropertyChanged(); } }


        private SucursalInfo sucursal;
        private ProductsVM vm;
        private NetworkService NetworkService;
        /// <summary>
        /// InitializeComponent must run before any named element is touched. sucursal must be
        /// assigned before PullCategories and SetValuesHeader, because both read it.
        /// </summary>
        public NegocioPage(SucursalInfo sucursal, double distancia)
        {
            InitializeComponent();
            AddProductCommand = new Command(AddProducto);
            CloseCommand = new Command(Close);
            IsFirstOpenedPage = true;

            this.sucursal = sucursal;
            this.distancia = distancia;

            BindingContext = new ProductsVM(this.sucursal);
            vm = BindingContext as ProductsVM;

            PullCategories();
            SetGesture();
            SetValuesHeader();
            NetworkService = NetworkService.Instance;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
            Listener_UpdateTotalsEvent();
            subscribe();

            // Row 2 holds the schedule frame and row 0 the title. Their starting heights are
            // captured once, so the scroll animations can collapse them to 0 and restore them.
            frameHorarios = GridHeader.RowDefinitions[2];
            TitleRow = GridHeader.RowDefinitions[0];

            StartTitleRowHeight = TitleRow.Height.Value;

            // ListProducts has no measured Height until the first layout pass, so it is read 100
            // ms later. Returning false makes the timer fire only once.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                startListHeight = ListProducts.Height;
                return false;
            });

            StartFrameHorariosHeight = frameHorarios.Height.Value;
            shopCar.shoppingCarV2.Disappearing += ShoppingCarV2_Disappearing;

        }

        /// <summary>
        /// Re-checks availability only for products in vm.AllProductos whose ID appears in the
        /// cart's modified list. Each check is awaited in turn. A failed transaction leaves that
        /// product's action and sinExistencias flags unchanged.
        /// </summary>
        private async void ShoppingCarV2_Disappearing(object sender, EventArgs e)
        {
            List<CarritoDetalle> listCarrito = shopCar.shoppingCarV2.allproductosModify;

            // The query is lazy and calls listCarrito.Exists while the loop advances, so the list
            // can only be cleared after the loop has finished.
            IEnumerable<SucursalProducto> filtros = from p in vm.AllProductos where listCarrito.Exists(x => x.id_producto == p.ID) select p;

            if (filtros != null)
            {

                foreach (SucursalProducto product in filtros)
                {
                    Clases.Transaction<Clases.Transaction<bool>> disponibilidad = await Controller.InformacionController.GetDispProduct(product.ID, product.id_sucursal);

                    if (disponibilidad.IsSuccess())
                    {
                        if (disponibilidad.Result.Result == true)
                        {
                            product.action = true;
                            product.sinExistencias = false;
                        }
                        else
                        {
                            product.action = false;
                            product.sinExistencias = true;
                        }
                    }
                }
                // Clearing the list means the next time the cart closes, only products changed
                // after this point are checked again.
                listCarrito.Clear();
            }
        }

        protected override void OnAppearing()
        {
            // Unsubscribing first stops a page that appears repeatedly from piling up duplicate
            // "Actualizar" handlers. The totals are refreshed on every appearance.
            Unsuscribe();
            subscribe();
            Listener_UpdateTotalsEvent();
            base.OnAppearing();
        }

        /// <summary>
        /// Each "Actualizar" message that has a string sender reloads the cart count and total.
        /// </summary>
        void subscribe()
        {
            MessagingCenter.Subscribe<string>(this, "Actualizar", (msj) =>
            {
                Listener_UpdateTotalsEvent();
            });
        }

        void Unsuscribe()
        {
            MessagingCenter.Unsubscribe<string>(this, "Actualizar");
        }

        protected override void OnDisappearing()
        {
            Unsuscribe();
            base.OnDisappearing();
        }

        /// <summary>
        /// Any access level other than full Internet hides the main content and shows the
        /// NoInternet panel.
        /// </summary>
        private void NetworkService_NetworkListenerEvent()
        {
            if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
            }
            else
            {
                ContentMain.IsVisible = true;
                NoInternet.IsVisible = false;
            }
        }

        /// <summary>
        /// Loads the cart count and total and writes them to the shared cart button data. When the
        /// result is invalid, it shows 0 and a zero amount. For example, 3 items totalling 45.5
        /// show as "3" and 45.5 formatted as currency in the current culture. Exceptions are sent
        /// to the error log and not shown to the user.
        /// </summary>
        private async void Listener_UpdateTotalsEvent()
        {
            try
            {
                var (valid, cantidad, total) = await Helpers.CarritoHelper.GetInfoGeneral();

                if (valid)
                {
                    App.carritoButtonData.Cantidad = cantidad.ToString();
                    App.carritoButtonData.Total = total.ToString("C");
                }
                else
                {
                    App.carritoButtonData.Cantidad = "0";
                    App.carritoButtonData.Total = 0.ToString("C");
                }
            }
            catch (Exception e)
            {
                await Controller.CoreController.SendLogError(Clases.Methods.GetInfoDevice(e.Message, $"BusinessDetailPage.xaml.cs", "Listener_UpdateTotalsEvent"));
            }
        }

        /// <summary>
        /// The strip receives the category names in the order of sucursal.Categorias, and
        /// duplicates are kept.
        /// </summary>
        void PullCategories()
        {
            List<string> cat = sucursal.Categorias.Select(ct => ct.categoria).ToList();
            Categorias.Children = cat;
        }

        void SetGesture()
        {
        }

        /// <summary>
        /// The work is queued on the main thread and not awaited, so the try/catch here only covers
        /// queuing it.
        /// </summary>
        private void SetValuesHeader()
        {
            try
            {
                Device.InvokeOnMainThreadAsync(() =>
                {
                    lblSucursal.Text = sucursal.sucursal;
                    List<SucursalHorario> businessSchedule = ChangeDayOfWeek(sucursal.HorarioSemanal);
                    // ChangeDayOfWeek numbers the days with Sunday as 0, to match (int)DayOfWeek.
                    // If no entry matches today, or the branch is inactive, the label shows
                    // "Cerrado".
                    var resultado = businessSchedule.Find(d => d.numeroDia == (int)DateTime.Now.DayOfWeek);

                    string prepTimeLabelText = "Preparación: ";
                    if (!sucursal.activa || resultado == null)
                    {
                        lblHorario.Text = "Cerrado";
                    }
                    else
                    {
                        // Each time is converted through its string form and then to local time,
                        // and shown as 24-hour HH:mm, for example "09:00 - 18:30".
                        var fechaHoraIni = Convert.ToDateTime(resultado.horaInicio.ToString()).ToLocalTime();
                        var fechaHoraFin = Convert.ToDateTime(resultado.horaFin.ToString()).ToLocalTime();
                        lblHorario.Text = $"{fechaHoraIni:HH:mm} - {fechaHoraFin:HH:mm}";
                    }
                    Preparacion.Text = prepTimeLabelText;
                    TiempoPreparacion.Text = $"{sucursal.TiempoPreparacion.minutes} min.";
                    // The distance is rounded to two decimals, so 3.14159 shows as "3.14 km".
                    lblUbicacion.Text = $"{Math.Round(distancia, 2)} km";
                    // The photo URL is the API base URL, a slash, and the branch photo. When the
                    // photo is null, only the trailing slash is added.
                    Foto = APIService.URL + "/" + (sucursal?.foto ?? string.Empty);
                });
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Sets numeroDia on each entry in place and returns the same list. Day names must match
        /// exactly, without accents ("Miercoles", "Sabado"). An unmatched name keeps its previous
        /// numeroDia.
        /// </summary>
        private List<SucursalHorario> ChangeDayOfWeek(List<SucursalHorario> horario)
        {
            try
            {
                foreach (var day in horario)
                {
                    switch (day.dia)
                    {
                        case "Lunes":
                            day.numeroDia = 1;
                            break;
                        case "Martes":
                            day.numeroDia = 2;
                            break;
                        case "Miercoles":
                            day.numeroDia = 3;
                            break;
                        case "Jueves":
                            day.numeroDia = 4;
                            break;
                        case "Viernes":
                            day.numeroDia = 5;
                            break;
                        case "Sabado":
                            day.numeroDia = 6;
                            break;
                        case "Domingo":
                            day.numeroDia = 0;
                            break;
                    }
                }
            }
            catch (Exception)
            {

            }

            return horario;
        }

        /// <summary>
        /// AnimationAction is false while a collapse or expand animation runs. showHeader must
        /// become true again before the header may re-expand.
        /// </summary>
        private bool AnimationAction = true;
        private bool showHeader = true;
        private double scrollDirection = 0;
        private double lastScrollValue = 0;
        private readonly double StartFrameHorariosHeight;
        private double startListHeight;

        double StartTitleRowHeight;

        private RowDefinition frameHorarios;
        private RowDefinition TitleRow;

        private bool IsContracted;
        /// <summary>
        /// Collapses the header once ScrollY passes 120. It expands again only at ScrollY &lt;= 0,
        /// and only after ScrollY has gone past 150 since the collapse. For example, collapsing at
        /// 130 and scrolling back to 0 without reaching 150 leaves the header collapsed.
        /// </summary>
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            try
            {

                // This runs before the AnimationAction gate, so scrolling past 150 re-arms
                // showHeader even while an animation is running.
                if (e.ScrollY > 150) showHeader = true;

                if (!AnimationAction) return;

                lastScrollValue = e.ScrollY;

                // AnimationAction stays false until the 500 ms "subirContenido" animation
                // finishes. Until then, scroll events do nothing beyond the showHeader check.
                if (!IsContracted && e.ScrollY > 120)
                {
                    AnimationAction = false;
                    showHeader = false;
                    IsContracted = true;

                    new Animation(d => frameHorarios.Height = new GridLength(d.Clamp(0, double.MaxValue)), StartFrameHorariosHeight, 0, Easing.Linear).Commit(this, "ocultarFrame", 16, 300, Easing.Linear);
                    new Animation(d => BackButton.TranslationY = d.Clamp(0, 70), 0, 70, Easing.Linear).Commit(this, "BackButtonMovement", 16, 500, Easing.Linear);
                    new Animation(d => SearchButton.TranslationY = d.Clamp(0, 70), 0, 70, Easing.Linear).Commit(this, "SearchButtonMovement", 16, 500, Easing.Linear);
                    new Animation(d => TitleRow.Height = new GridLength(d.Clamp(0, double.MaxValue)), StartTitleRowHeight, 0, Easing.Linear).Commit(this, "subirContenido", 16, 500, Easing.Linear, (d, b) =>
                    {
                        AnimationAction = true;
                    });

                    // The list grows by both header rows, so it fills the space they free. For
                    // example, a 500 list with an 80 schedule row and a 60 title row grows to 640.
                    new Animation(d => ListProducts.HeightRequest = d.Clamp(0, double.MaxValue), startListHeight, (startListHeight + StartFrameHorariosHeight + StartTitleRowHeight), Easing.Linear).Commit(this, "agrandarListView", 16, 500, Easing.Linear);
                    new Animation(d => wallpaper.HeightRequest = d.Clamp(0, double.MaxValue), StartFrameHorariosHeight, 0, Easing.Linear).Commit(this, "redimensionarWallpaper", 16, 500, Easing.Linear);
                }
                else if (IsContracted && e.ScrollY <= 0 && showHeader)
                {
                    IsContracted = false;
                    AnimationAction = false;
                    new Animation(d => BackButton.TranslationY = d.Clamp(0, 70), 70, 0, Easing.Linear).Commit(this, "BackButtonMovement", 16, 500, Easing.Linear);
                    new Animation(d => SearchButton.TranslationY = d.Clamp(0, 70), 70, 0, Easing.Linear).Commit(this, "SearchButtonMovement", 16, 500, Easing.Linear);

                    new Animation(d => frameHorarios.Height = new GridLength(d.Clamp(0, double.MaxValue)), 0, StartFrameHorariosHeight, Easing.Linear).Commit(this, "ocultarFrame", 16, 300, Easing.Linear);

                    new Animation(d => ListProducts.HeightRequest = d.Clamp(0, double.MaxValue), (startListHeight + StartFrameHorariosHeight + StartTitleRowHeight), startListHeight, Easing.Linear).Commit(this, "agrandarListView", 16, 500, Easing.Linear);
                    new Animation(d => TitleRow.Height = new GridLength(d.Clamp(0, double.MaxValue)), 0, StartTitleRowHeight, Easing.Linear).Commit(this, "subirContenido", 16, 500, Easing.Linear, (d, b) =>
                    {
                        AnimationAction = true;
                    });
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// While true, ListProducts_ItemAppearing makes no change to the category selection.
        /// </summary>
        public bool ExcecuteChange { get => excecuteChange; set { if (excecuteChange != value) { excecuteChange = value; OnPropertyChanged(); } } }
        bool excecuteChange = false;

        /// <summary>
        /// The first call after the page opens only clears IsFirstOpenedPage. Later calls find the
        /// category of the product that has just appeared, through id_categoria, and select its
        /// name in the strip. Selection therefore follows the product that appeared most recently.
        /// </summary>
        private void ListProducts_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            if (IsFirstOpenedPage)
            {
                IsFirstOpenedPage = false;
                return;
            }

            try
            {
                if (ExcecuteChange) return;

                if (!(e.Item is SucursalProducto producto))
                    return;

                // SelectedItemChanged is detached around the assignment, so setting ItemSelected
                // here does not scroll the list back to the start of that category.
                Categorias.SelectedItemChanged -= Categorias_SelectedItemChanged;
                var categoryProduct = sucursal.Categorias.Find(cp => cp.ID == producto.id_categoria);
                if (categoryProduct != null)
                {
                    var cat = Categorias.Children.Find(category => category.Equals(categoryProduct.categoria));
                    if (cat != null)
                    {
                        Categorias.ItemSelected = cat;
                    }
                }
                Categorias.SelectedItemChanged += Categorias_SelectedItemChanged;

            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes the first NegocioPage in the navigation stack. That is the lowest instance,
        /// which is this page only when it is the only NegocioPage in the stack.
        /// </summary>
        private void Close()
        {
            Page pageDuplicate = Navigation.NavigationStack.FirstOrDefault(p => p.GetType() == typeof(NegocioPage));
            if (pageDuplicate != null)
            {
                Navigation.RemovePage(pageDuplicate);
            }
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        private void btnSearchProduct_Clicked(object sender, EventArgs e)
        {
            Onshow();
        }

        private void CurrentLocation_Clicked(object sender, EventArgs e)
        {
            OpenMap_Tapped(sender, e);
        }

        /// <summary>
        /// Tapping a group header selects its category. That raises SelectedItemChanged, which
        /// scrolls the list to the group.
        /// </summary>
        private void Categoria_Tapped(object sender, EventArgs e)
        {
            if ((sender as BindableObject)?.BindingContext is ViewModels.Redesign.LstProductsGroups group)
                Categorias.ItemSelected = group.Categoria;
        }

        private void Rate_Tapped(object sender, EventArgs e)
        {
        }

        private void ListView_Focused(object sender, FocusEventArgs e)
        {
        }

        private void ListView_Unfocused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// Counts the selection events raised while the page first opens. Only the first two are
        /// swallowed.
        /// </summary>
        public int cont { get => _cont; set { if (_cont != value) { _cont = value; OnPropertyChanged(); } } }
        private int _cont;

        private void Categorias_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // On the second initial event, ItemAppearing is detached for 1200 ms, so items
            // appearing during the first layout do not change the selected category.
            if (IsFirstOpenedPage && cont < 2)
            {
                cont++;
                if (cont == 2)
                {
                    IsFirstOpenedPage = false;

                    ListProducts.ItemAppearing -= ListProducts_ItemAppearing;
                    Device.StartTimer(TimeSpan.FromMilliseconds(1200), () =>
                    {
                        ListProducts.ItemAppearing += ListProducts_ItemAppearing;
                        return false;
                    });
                }
                return;
            }

            // IsBusy drops any further selections until the 1000 ms timer below clears it.
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (!(e.SelectedItem is string categoriaSeleted))
                    return;

                if (Categorias.Children.First().Equals(e.SelectedItem as string))
                {
                    Categorias.ItemSelected = e.SelectedItem as string;
                }

                var category = vm.GroupCategorias.FirstOrDefault(group => group.Categoria.Equals(categoriaSeleted));

                // A missing or empty group cannot be scrolled to, so the busy flag is reset and
                // the event ends.
                if (category == null || category.Count <= 0)
                {
                    IsBusy = false;
                    return;
                }

                // Detached during the scroll animation, so the items passing by do not change the
                // selected category.
                ListProducts.ItemAppearing -= ListProducts_ItemAppearing;

                // The first group scrolls to Start so that the top of the list is shown. Any other
                // group is centred.
                if (vm.GroupCategorias.IndexOf(category) > 0)
                {
                    ListProducts.ScrollTo(category[0], ScrollToPosition.Center, true);
                }
                else
                {
                    ListProducts.ScrollTo(category[0], ScrollToPosition.Start, true);
                }

                Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                {
                    // Removing the handler before adding it leaves exactly one ItemAppearing
                    // subscription, even if the 1200 ms startup timer added it in the meantime.
                    ListProducts.ItemAppearing -= ListProducts_ItemAppearing;
                    ListProducts.ItemAppearing += ListProducts_ItemAppearing;
                    IsBusy = false;
                    return false;
                });
            }
            catch
            {
                IsBusy = false;
            }
        }

        private void ListProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
