/*
 * Backs the home screen: it fetches business categories, nearby branches and ads for a coordinate
 * through InformacionController and stores the raw results in the shared
 * AppEnvironment.LogInCliente cache. It then turns that cache into bindable lists. GetInfo runs
 * the three requests in sequence, restarts paging at page 1 and ends by calling LoadUI2, which
 * copies the cache into SucursalesUI and GiroComercials. RefreshCommand then grows SucursalesUI by
 * pages of 10 when the last shown branch is passed in, using the currentPage and totalPages state
 * that GetInfo set. Each public property raises PropertyChanged through OnPropertyChange when its
 * value or reference changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Velnobex.Models;
using Xamarin.Forms;
using Velnobex.Services;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velnobex.Clases;
using Xamarin.Essentials;
using Velnobex.Controller;
using Velnobex.Views.Popups;
using PropertyChanged;
using Rg.Plugins.Popup.Services;

namespace Velnobex.ViewModels
{
    /// <summary>
    /// Most lists are refreshed by replacing the whole collection, so a binding sees a new
    /// reference rather than item changes. SucursalesUI is the exception: the refresh command grows
    /// it in place.
    /// </summary>
    public class HomeVM : INotifyPropertyChanged
    {
        #region Members

        #region Negocios por cercania

        List<GiroComercial> _girosComerciales = new List<GiroComercial>();

        /// <summary>
        /// Private backing property. The AlsoNotifyFor attribute from the PropertyChanged weaver
        /// names the public property to announce when this one changes, on top of the explicit
        /// OnPropertyChange call in the public setter.
        /// </summary>
        [AlsoNotifyFor(nameof(GiroComercials))]
        private List<GiroComercial> girosComerciales { get; set; } = new List<GiroComercial>();

        public List<GiroComercial> GiroComercials
        {
            get => girosComerciales;
            set
            {
                // List does not override Equals, so this compares references. Assigning the same
                // instance after mutating it raises nothing. Callers that need a notice set null
                // first, as LoadUI2 does.
                if (Equals(girosComerciales, value))
                    return;
                girosComerciales = value;
                OnPropertyChange(nameof(GiroComercials));
            }
        }

        #endregion

        [AlsoNotifyFor(nameof(Publicidad))]
        private List<Publicidad> publicidad { get; set; }

        [AlsoNotifyFor(nameof(GirosComercialesUI))]
        private List<GiroComercialUI> girosComercialesUI { get; set; } = new List<GiroComercialUI>();
        public List<GiroComercialUI> GirosComercialesUI
        {
            get => girosComercialesUI;
            set
            {
                if (Equals(girosComercialesUI, value))
                    return;
                girosComercialesUI = value;
                OnPropertyChange(nameof(GirosComercialesUI));
            }
        }

        [AlsoNotifyFor(nameof(SucursalesUI))]
        private ObservableCollection<SucursalClienteLogIn> sucursalesUI { get; set; } = new ObservableCollection<SucursalClienteLogIn>();
        /// <summary>
        /// Bound list of branches. LoadUI2 replaces the whole collection, while
        /// RefreshCommandExecute adds items to it in place, and the ObservableCollection reports
        /// those additions to the view one by one.
        /// </summary>
        public ObservableCollection<SucursalClienteLogIn> SucursalesUI
        {
            get => sucursalesUI;
            set
            {
                if (Equals(sucursalesUI, value))
                    return;
                sucursalesUI = value;
                OnPropertyChange(nameof(SucursalesUI));
            }
        }
        public List<Publicidad> Publicidad
        {
            get => publicidad;
            set
            {
                if (Equals(publicidad, value))
                    return;
                publicidad = value;
                OnPropertyChange(nameof(Publicidad));
            }
        }

        public ICommand SelectCommand { get; set; }

        #region Menu mas cercano

        /// <summary>
        /// Header texts. LoadUI2 replaces Existsnegocios with a not-found message when the category
        /// cache is empty.
        /// </summary>
        public string Existsnegocios { get; set; } = "Negocios";

        public string Existscombos { get; set; } = "Combos del día";

        #endregion

        #region Mensajes

        /// <summary>
        /// Plain auto-properties with no hand-written change notice. LoadUI2 sets ShowMessage and
        /// ExistsSucursales as opposites, depending on whether any branch was cached.
        /// </summary>
        public bool ShowMessage { get; set; }

        public bool ExistsSucursales { get; set; }

        public bool ExistsCombos { get; set; }

        #endregion

        #region Ubicación

        /// <summary>
        /// The constructor overwrites this initial text.
        /// </summary>
        public string Ubicacion { get; set; } = "No se pudo obtener tu ubicación";

        #endregion


        public bool isBusy { get; set; }

        /// <summary>
        /// The command parameter must be the branch item that triggered the load; any other object
        /// type makes the handler return at once.
        /// </summary>
        public ICommand RefreshCommand { get; set; }

        [AlsoNotifyFor(nameof(Direccion))]
        private DireccionCliente direccion { get; set; }
        /// <summary>
        /// Source of the coordinates for later pages. When it is null, RefreshCommandExecute
        /// requests pages for latitude and longitude zero.
        /// </summary>
        public DireccionCliente Direccion
        {
            get => direccion;
            set
            {
                if (Equals(direccion, value))
                    return;
                direccion = value;
                OnPropertyChange(nameof(Direccion));
            }
        }

        [AlsoNotifyFor("VisibleNoInternet")]
        private bool visibleNoInternet { get; set; }
        public bool VisibleNoInternet
        {
            get
            {
                return visibleNoInternet;
            }
            set
            {
                // Compares through the getter, so assigning the current value raises no event.
                if (VisibleNoInternet == value)
                    return;
                visibleNoInternet = value;
                OnPropertyChange(nameof(VisibleNoInternet));
            }
        }

        [AlsoNotifyFor("VisibleMain")]
        private bool visibleMain { get; set; } = true;
        public bool VisibleMain
        {
            get
            {
                return visibleMain;
            }
            set
            {
                if (VisibleMain == value)
                    return;
                visibleMain = value;
                OnPropertyChange(nameof(VisibleMain));
            }
        }

        /// <summary>
        /// LoaderVisible and LoaderRunning are raised and lowered together around each page request
        /// in RefreshCommandExecute, with loaderRunnig as the backing property of the second.
        /// </summary>
        public bool LoaderVisible
        {
            get => loaderVisible;
            set
            {
                if (loaderVisible == value)
                    return;
                loaderVisible = value;
                OnPropertyChange(nameof(LoaderVisible));
            }
        }
        [AlsoNotifyFor("LoaderVisible")]
        private bool loaderVisible { get; set; }
        public bool LoaderRunning
        {
            get => loaderRunnig;
            set
            {
                if (loaderRunnig == value)
                    return;
                loaderRunnig = value;
                OnPropertyChange(nameof(LoaderRunning));
            }
        }
        [AlsoNotifyFor("LoaderRunning")]
        private bool loaderRunnig { get; set; }

        #endregion

        #region CONSTRUCTORS

        ///<summary>
        ///Only to add components properties
        ///</summary>
        public HomeVM()
        {
            // Only sets the initial state; no data loads until GetInfo is called. A failure is
            // passed to Methods.GetInfoDevice with the file and member names, and its return value
            // is not sent anywhere here.
            try
            {
                Ubicacion = "Pulsa para obtener tu ubicación";
                RefreshCommand = new Command(RefreshCommandExecute);
                VisibleMain = true;
                VisibleNoInternet = false;
            }
            catch (Exception ex)
            {
                Methods.GetInfoDevice(ex.Message, "HomeVM.cs", "HomeVM");
            }
        }

        /// <summary>
        /// Load-more handler. It sends a request only when there is network access, the parameter
        /// is a SucursalClienteLogIn, SucursalesUI is not empty, the parameter's ID equals the last
        /// shown item's ID, and currentPage is below totalPages. Example: with currentPage 1 and
        /// totalPages 3, reaching the last item requests page 2 of 10 and appends its new branches.
        /// Because the method is async void, its exceptions cannot reach the caller; the catch
        /// swallows them.
        /// </summary>
        private async void RefreshCommandExecute(object obj)
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    var lastSucurusal = obj as SucursalClienteLogIn;
                    if (lastSucurusal == null)
                        return;
                    if (SucursalesUI.Count.Equals(0))
                        return;
                    var lastCategoria = this.sucursalesUI.Last();
                    // Any item other than the last exits here, so middle rows coming into view
                    // send no request.
                    if (lastSucurusal.ID == lastCategoria.ID)
                    {
                        if (currentPage < totalPages)
                        {
                            VisibleMain = true;
                            VisibleNoInternet = false;
                            // The page number advances before the request, so a failed or empty
                            // response still moves paging forward by one.
                            currentPage++;
                            decimal lat = Direccion?.latitud ?? decimal.Zero;
                            decimal lng = Direccion?.longitud ?? decimal.Zero;
                            LoaderRunning = true;
                            LoaderVisible = true;
                            // Uses the same page size of 10 as GetInfo's first page, so pages line
                            // up. The decimal coordinates are cast to float for the call.
                            var respuestaSucUI = await InformacionController.GetSucursales((float)lat, (float)lng, currentPage, 10, null);
                            // Result.Result.Result unwraps the nested response wrappers down to
                            // the branch list. An empty page skips the whole update, including the
                            // totalPages refresh.
                            if (respuestaSucUI.IsSuccess() && respuestaSucUI.Result.Result.Result.Count > 0)
                            {
                                List<SucursalClienteLogIn> _sucursales = respuestaSucUI.Result.Result.Result;
                                if (respuestaSucUI.Result.Result.Result.Count > 0)
                                {
                                    _sucursales.ForEach(x =>
                                    {
                                        // Closed branches get a dimmed image opacity of 0.8; open
                                        // ones keep the OpacityImage they arrived with.
                                        if (!x.horario.abierto)
                                        {
                                            x.OpacityImage = 0.8m;
                                        }
                                        // These display fields mirror what LoadUI2 sets for the
                                        // first page: the animation file chosen by menuDigital,
                                        // the rating in parentheses (7 gives "(7)"), the
                                        // preparation-time label and the star images.
                                        x.AnimationNegocio = x.menuDigital ? "anim_menu2.json" : "anim_delivery.json";
                                        x.calificacionText = $"({x.calificacion})";
                                        x.tiempoPreparacion = $"Tiempo de preparación: {x.tiempoPreparacion}";
                                        SetCalificacionSucursal(x);
                                    });
                                    // OrderByDescending on a bool puts open branches (true) before
                                    // closed ones. The sort is stable, so server order is kept
                                    // within each group. Only this page is ordered, not the whole
                                    // list.
                                    _sucursales = _sucursales.OrderByDescending(x => x.horario.abierto).ToList();
                                    _sucursales.ForEach(sucursal =>
                                    {
                                        // Skips branches already shown, matched by ID with a
                                        // linear scan of SucursalesUI for each new item. New ones
                                        // are appended to the bound collection.
                                        if (sucursalesUI.FirstOrDefault(s => s.ID == sucursal.ID) == null)
                                            sucursalesUI.Add(sucursal);
                                    });
                                    // The shared cache receives the whole sorted page without the
                                    // ID check, so it holds every fetched page until GetInfo
                                    // replaces it.
                                    AppEnvironment.LogInCliente.Sucursales.AddRange(_sucursales);
                                }
                                // totalPages is taken from the response's PageSize field, and the
                                // currentPage < totalPages test above treats it as the page limit.
                                totalPages = respuestaSucUI.Result.Result.PageSize;
                            }
                            LoaderRunning = false;
                            LoaderVisible = false;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        /// <summary>
        /// Loads home data for a coordinate through three sequential requests (categories, first
        /// branch page, ads) and then calls LoadUI2. A request that fails its IsSuccess check
        /// leaves the matching cache or property unchanged, while a successful empty result
        /// replaces it with an empty list. The loader popup appears only when ShowLoader is true,
        /// and only around the branch and ad requests. As async void, it cannot be awaited;
        /// completion shows only through property changes.
        /// </summary>
        public async void GetInfo(float latitud, float longitud, bool ShowLoader = true)
        {
            // Created even when ShowLoader is false, so the removal check after the catch tests
            // the same instance.
            var loader = Methods.Loader();
            try
            {
                #region Se obtiene los giros comerciales generales

                var giros = await InformacionController.GetGirosComerciales(latitud, longitud);
                // Both the transport result and the inner payload must report success.
                if (giros.IsSuccess() && giros.Result.IsSuccess())
                {
                    if (giros.Result.Result.Count > 0)
                    {
                        AppEnvironment.LogInCliente.GirosComerciales = giros.Result.Result;
                    }
                    else
                    {
                        AppEnvironment.LogInCliente.GirosComerciales = new List<GiroComercial>();
                    }
                }

                #endregion

                #region Se obtiene las sucursales

                if (ShowLoader)
                    await PopupNavigation.Instance.PushAsync(loader, true);

                var respuestaSucUI = await InformacionController.GetSucursales(latitud, longitud, 1, 10, null);
                // Only the outer IsSuccess is checked here, unlike the other two requests.
                if (respuestaSucUI.IsSuccess())
                {
                    if (respuestaSucUI.Result.Result.Result.Count > 0)
                    {
                        List<SucursalClienteLogIn> _sucursales = respuestaSucUI.Result.Result.Result;
                        _sucursales.ForEach(x =>
                        {
                            if (!x.horario.abierto)
                            {
                                x.OpacityImage = 0.8m;
                            }
                        });
                        _sucursales = _sucursales.OrderByDescending(x => x.horario.abierto).ToList();
                        // On a non-empty result, currentPage returns to 1 and totalPages is
                        // refreshed, so paging restarts. An empty result only resets the cache.
                        currentPage = 1;
                        totalPages = respuestaSucUI.Result.Result.PageSize;
                        // The cache is replaced, not appended, which drops the pages
                        // RefreshCommandExecute added earlier.
                        AppEnvironment.LogInCliente.Sucursales = _sucursales;
                    }
                    else
                    {
                        AppEnvironment.LogInCliente.Sucursales = new List<SucursalClienteLogIn>();
                    }
                }

                #endregion

                #region Se obtiene la publicidad

                var Publi = await InformacionController.GetPublicidad(latitud, longitud);
                if (Publi.IsSuccess() && Publi.Result.IsSuccess())
                {
                    if (Publi.Result.Result.Count > 0)
                    {
                        // Clearing first raises a separate change notice, so the view drops the
                        // old ads before the new list is assigned.
                        Publicidad = null;
                        // Turns each relative foto into a full address; for example, foto "a.png"
                        // becomes APIService.URL followed by "/a.png". The objects are changed in
                        // place.
                        Publi.Result.Result.ForEach(x => x.foto = APIService.URL + "/" + x.foto);
                        Publicidad = Publi.Result.Result;
                    }
                    else
                    {
                        Publicidad = new List<Publicidad>();
                    }
                }

                #endregion

                //IR A LLENAR LA PANTALLA
                LoadUI2();
            }
            catch (Exception ex)
            {
                // An error in any step is logged through CoreController and LoadUI2 is skipped, so
                // the UI keeps its previous lists.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomeVM.cs", "GetInfo"));
            }

            // Runs after the catch, so the loader closes on both success and failure. The stack
            // check avoids removing a popup that was never pushed or is already closed.
            if (ShowLoader && PopupNavigation.Instance.PopupStack.Contains(loader))
                await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        /// <summary>
        /// Paging state shared between GetInfo, which sets it, and RefreshCommandExecute, which
        /// reads and advances it.
        /// </summary>
        public int totalPages { get; set; }

        public int currentPage { get; set; }

        /// <summary>
        /// Builds the bound lists from the AppEnvironment.LogInCliente cache rather than from any
        /// response, so both cached lists must already be set. It writes display fields onto the
        /// cached branch objects themselves and shapes the categories into at most six tiles.
        /// Exceptions are swallowed.
        /// </summary>
        public void LoadUI2()
        {
            try
            {
                if (AppEnvironment.LogInCliente.Sucursales.Count > 0)
                {
                    List<SucursalClienteLogIn> _sucursalesUI = new List<SucursalClienteLogIn>();
                    AppEnvironment.LogInCliente.Sucursales.ForEach(x =>
                    {
                        x.AnimationNegocio = x.menuDigital ? "anim_menu2.json" : "anim_delivery.json";
                        x.tiempoPreparacion = $"Tiempo de preparación: {x.tiempoPreparacion}";
                        x.calificacionText = $"({x.calificacion})";
                        SetCalificacionSucursal(x);
                        // Keeps the first branch for each ID. Later duplicates in the cache are
                        // left out of the view list but still get their display fields set.
                        SucursalClienteLogIn _sucursal = _sucursalesUI.FirstOrDefault(s => s.ID == x.ID);
                        if (_sucursal == null)
                            _sucursalesUI.Add(x);
                    });
                    // Setting null before the new collection makes the setter raise twice, so the
                    // view rebinds even when the new list looks the same.
                    SucursalesUI = null;
                    SucursalesUI = new ObservableCollection<SucursalClienteLogIn>(_sucursalesUI);
                    ExistsSucursales = true;
                    ShowMessage = false;
                }
                else
                {
                    SucursalesUI = null;
                    SucursalesUI = new ObservableCollection<SucursalClienteLogIn>();
                    ExistsSucursales = false;
                    ShowMessage = true;
                }

                if (AppEnvironment.LogInCliente.GirosComerciales.Count > 0)
                {
                    List<GiroComercial> _girosComerciales = new List<GiroComercial>();
                    foreach (var item in AppEnvironment.LogInCliente.GirosComerciales)
                    {
                        // Keeps the first four categories and, only when a fifth exists, appends a
                        // "Ver más" tile with ID 0 and stops. Example: six categories give four
                        // plus "Ver más"; exactly four give just those four.
                        if (_girosComerciales.Count == 4)
                        {
                            _girosComerciales.Add(new GiroComercial
                            {
                                ID = 0,
                                colorItem = "#3A506B",
                                giro = "Ver más",
                                iconUrl = "resource://Velnobex.Svg.ver_icon.svg"
                            });
                            break;
                        }
                        else
                        {
                            _girosComerciales.Add(item);
                        }
                    }

                    // Removes "Menú Digital" if it landed among the kept tiles. When it is absent,
                    // Find returns null and Remove(null) simply returns false.
                    _girosComerciales.Remove(_girosComerciales.Find(x => x.giro.Equals("Menú Digital")));
                    // Searched in the full cache, so this entry reaches the front even when it sat
                    // beyond the first four. Its tile keeps the original ID and name but uses a
                    // fixed color and icon, showing the animation instead of the icon. That case
                    // yields six tiles: four, "Ver más", and this one.
                    var giroMenuDigital = AppEnvironment.LogInCliente.GirosComerciales.Find(x => x.giro.Equals("Menú Digital"));

                    if (giroMenuDigital != null)
                    {
                        _girosComerciales.Insert(0, new GiroComercial()
                        {
                            ID = giroMenuDigital.ID,
                            colorItem = "#6D87A0",
                            giro = giroMenuDigital.giro,
                            iconUrl = "resource://Velnobex.Svg.qr.svg",
                            VisibleAnimation = true,
                            VisibleIcon = false
                        });
                    }
                    GiroComercials = null;
                    GiroComercials = _girosComerciales;



                }
                else
                {
                    // Only the header text changes here; GiroComercials keeps its previous value.
                    Existsnegocios = "No se encontraron negocios cerca de ti";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Static and async void: pushes a new AnuncioPage popup with animation and does not wait
        /// for it to close.
        /// </summary>
        public static async void ShowAnuncio()
        {
            await PopupNavigation.Instance.PushAsync(new AnuncioPage(), true);
        }

        /// <summary>
        /// Maps whole ratings from 1 to 10 to five star images, where the number of full stars
        /// equals (rating + 1) / 2 in integer division. Example: 1 and 2 give one full star, 5 and
        /// 6 give three, 9 and 10 give five. Zero, negatives and anything above 10 give five empty
        /// stars.
        /// </summary>
        private void SetCalificacionSucursal(SucursalClienteLogIn x)
        {
            switch (x.calificacion)
            {
                case 1:
                    x.star1 = "star_full";
                    x.star2 = "star_empty";
                    x.star3 = "star_empty";
                    x.star4 = "star_empty";
                    x.star5 = "star_empty";
                    break;
                case 2:
                    x.star1 = "star_full";
                    x.star2 = "star_empty";
                    x.star3 = "star_empty";
                    x.star4 = "star_empty";
                    x.star5 = "star_empty";
                    break;
                case 3:
                    x.star1 = "star_full";
                    x.star2 = "star_full";
                    x.star3 = "star_empty";
                    x.star4 = "star_empty";
                    x.star5 = "star_empty";
                    break;
                case 4:
                    x.star1 = "star_full";
                    x.star2 = "star_full";
                    x.star3 = "star_empty";
                    x.star4 = "star_empty";
                    x.star5 = "star_empty";
                    break;
                case 5:
                    x.star1 = "star_full";
                    x.star2 = "star_full";
                    x.star3 = "star_full";
                    x.star4 = "star_empty";
                    x.star5 = "star_empty";
                    break;
                case 6:
                    x.star1 = "star_full";
                    x.star2 = "star_full";
                    x.star3 = "star_full";
                    x.star4 = "star_empty";
                    x.star5 = "star_empty";
                    break;
                case 7:
                    x.star1 = "star_full";
                    x.star2 = "star_full";
                    x.star3 = "star_full";
                    x.star4 = "star_full";
                    x.star5 = "star_empty";
                    break;
                case 8:
                    x.star1 = "star_full";
                    x.star2 = "star_full";
                    x.star3 = "star_full";
                    x.star4 = "star_full";
                    x.star5 = "star_empty";
                    break;
                case 9:
                    x.star1 = "star_full";
                    x.star2 = "star_full";
                    x.star3 = "star_full";
                    x.star4 = "star_full";
                    x.star5 = "star_full";
                    break;
                case 10:
                    x.star1 = "star_full";
                    x.star2 = "star_full";
                    x.star3 = "star_full";
                    x.star4 = "star_full";
                    x.star5 = "star_full";
                    break;
                default:
                    x.star1 = "star_empty";
                    x.star2 = "star_empty";
                    x.star3 = "star_empty";
                    x.star4 = "star_empty";
                    x.star5 = "star_empty";
                    break;
            }
        }

        /// <summary>
        /// Sends the hub connection ID, the session token and the coordinates as strings to
        /// UsuariosController.LoginInfo while the loader popup is shown; the call's result is not
        /// used here. The hub connection and the session are read before the popup is pushed, and
        /// any exception ends the try silently.
        /// </summary>
        public async void LogInInfo(string lat, string lng)
        {
            var loader = Methods.Loader();
            try
            {
                LogInInfoCliente parametros = new LogInInfoCliente
                {
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    token = AppEnvironment.LogInCliente.MiSesion.Token,
                    latitud = lat,
                    longitud = lng
                };
                await PopupNavigation.Instance.PushAsync(loader, true);
                await UsuariosController.LoginInfo(parametros);
            }
            catch (Exception)
            {

            }
            // Uses the same close-on-both-paths check as GetInfo. If building the parameters
            // threw, the loader was never pushed and nothing is removed.
            if (PopupNavigation.Instance.PopupStack.Contains(loader))
                await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        /// <summary>
        /// Workaround for iOS 14 where Permissions.RequestAsync never get a result
        /// See https://github.com/xamarin/Xamarin.Essentials/issues/1074
        /// </summary>
        public async Task<PermissionStatus> RequestAsync_Fixed<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            // Only iOS 14 and later take the polling path; other platforms await RequestAsync
            // normally.
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major >= 14)
            {
                // fire-and-forget, sadly
                Permissions.RequestAsync<TPermission>();

                PermissionStatus status;
                // Polls CheckStatusAsync every 50 ms until the status is anything but Unknown,
                // such as Granted or Denied. The loop has no timeout, so it waits as long as the
                // status stays Unknown.
                while ((status = await Permissions.CheckStatusAsync<TPermission>()) == PermissionStatus.Unknown)
                {
                    await Task.Delay(50); // poll for user action
                }
                return status;
            }
            else
            {
                return await Permissions.RequestAsync<TPermission>();
            }
        }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method is called by the Set accessor of each property.
        /// The CallerMemberName attribute that is applied to the optional property
        /// parameter causes the property name of the caller to be substituted as an argument.
        /// </summary>
        /// <param name="property">Nombre de la propiedad</param>
        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            // The setters pass names explicitly with nameof; CallerMemberName fills the name only
            // when none is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        #region Clases

        /// <summary>
        /// Nested data shape for a branch on the home screen, holding identity, location, distance
        /// and product fields, with foto_uri computed from foto.
        /// </summary>
        public class SucursalUIHome : INotifyPropertyChanged
        {
            public Guid ID { get; set; }

            public Guid id_socio { get; set; }

            public int id_giroComercial { get; set; }

            public string sucursal { get; set; }

            public string telefono { get; set; }

            public string foto { get; set; }

            public bool menuDigital { get; set; }

            /// <summary>
            /// Dirección calle, número exterior, colonia, población o local
            /// </summary>
            public string direccion { get; set; }

            /// <summary>
            /// Latitud de la ubicacion de la sucursal
            /// </summary>
            public decimal latitud { get; set; }

            /// <summary>
            /// Longitud de la ubicación de la sucursal
            /// </summary>
            public decimal longitud { get; set; }

            public string tiempoPreparacion { get; set; }

            /// <summary>
            /// Distancia calculada a la sucursal
            /// </summary>
            public decimal distancia { get; set; }

            /// <summary>
            /// Texto de la distancia calculada
            /// </summary>
            public string distanciaText { get; set; }

            public string foto_uri
            {
                // Computed on every read; for foto "b.jpg" it returns APIService.URL + "/b.jpg". A
                // null foto gives the base address followed by a slash.
                get => APIService.URL + "/" + foto;
            }

            public List<SucursalProducto> Productos { get; set; }

            public string iconMenuReparto { get; set; }

            #region INotifyPropertyChanged Implementation

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// This method is called by the Set accessor of each property.
            /// The CallerMemberName attribute that is applied to the optional property
            /// parameter causes the property name of the caller to be substituted as an argument.
            /// </summary>
            /// <param name="property">Nombre de la propiedad</param>
            private void OnPropertyChange([CallerMemberName] string property = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }

            #endregion

        }

        #endregion

    }
}
