/*
 * Backs a screen that lists the branches for one commercial activity around a latitude and
 * longitude, plus the advertising for that activity. The constructor starts two downloads without
 * awaiting them: the ads and the first page of branches. Each page of branches is decorated for
 * display and merged into Sucursales, skipping duplicates by ID. NumberPage then advances.
 * PaginationCommand first refreshes the open or closed status of the branches already shown, then
 * fetches the next page. IsBusy and IsFirstLoad are shared state: they decide whether a page
 * request runs and whether the popup loader is shown.
 */
using Rg.Plugins.Popup.Pages;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Velnobex.ViewModels.Redesign
{
    public class BussinesTurnsVM : BaseViewModel
    {
        #region -- Public properties		
        private ObservableCollection<Sucursal> sucursales { get; set; } = new ObservableCollection<Sucursal>();
        public ObservableCollection<Sucursal> Sucursales
        {
            get => sucursales;
            set
            {
                // Equals on two collections compares references, so assigning the same instance
                // raises no PropertyChanged. Assigning a new collection with the same items still
                // notifies.
                if (Equals(sucursales, value)) return;
                sucursales = value;
                OnPropertyChanged(nameof(Sucursales));
            }
        }

        private ObservableCollection<Publicidad> publicidad { get; set; }
        public ObservableCollection<Publicidad> Publicidad
        {
            get => publicidad;
            set
            {
                if (Equals(publicidad, value)) return;
                publicidad = value;
                OnPropertyChanged(nameof(Publicidad));
            }
        }

        /// <summary>
        /// Filled only by OrganiceSucursalsByGiro, which keeps it sorted by Categoria and unique by
        /// ID.
        /// </summary>
        private List<LstSucursalesGroups> groupCategorias { get; set; } = new List<LstSucursalesGroups>();
        public List<LstSucursalesGroups> GroupCategorias
        {
            get => groupCategorias;
            set
            {
                if (Equals(groupCategorias, value)) return;
                groupCategorias = value;
                OnPropertyChanged(nameof(GroupCategorias));
            }
        }

        /// <summary>
        /// Items are appended with List.Add, which raises no change notification, so views learn of
        /// new categories through UpdateCategoriesEvent.
        /// </summary>
        private List<Giros> _groups { get; set; } = new List<Giros>();
        public List<Giros> Groups
        {
            get => _groups;
            set
            {
                if (Equals(_groups, value)) return;
                _groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }
        #endregion

        #region -- Public Attributes
        /// <summary>
        /// These are plain auto-properties, so setting them raises no PropertyChanged from this
        /// class; bindings only see the values they hold when first read.
        /// </summary>
        public bool LoaderVisible { get; set; }
        public bool LoaderRunning { get; set; }
        public bool UnblockControl { get; set; } = true;
        public bool ShowMessageNotData { get; set; } = false;
        public bool ShowSucursals { get; set; } = false;
        public bool ExistPublicidad { get; set; } = false;
        /// <summary>
        /// While true, GetNextPage ignores further calls, and DownloadSucursales neither pushes nor
        /// removes the popup loader.
        /// </summary>
        public bool IsBusy { get; set; } = false;
        public bool IsFirstLoad { get; set; } = true;
        public double Latitud { get; set; } = 0.0;
        public double Longitud { get; set; } = 0.0;
        public int Id_actividad_comercial { get; set; } = 0;
        /// <summary>
        /// One-based page sent to the search endpoint; incremented after every page that returned
        /// at least one branch.
        /// </summary>
        public int NumberPage { get; set; } = 1;
        public int CurrentPage { get; set; }
        public int TotalPages { get; set; }
        public bool abierto;
        private List<GiroComercialInfo> GirosComerciales { get; set; }
        #endregion

        public ICommand PaginationCommand { get; set; }

        #region -- EVENTS --
        public delegate void UpdateList(List<Velnobex.Models.Sucursal> sucursals);
        public event UpdateList UpdateListEvent;

        public delegate void UpdateCategories();
        public event UpdateCategories UpdateCategoriesEvent;
        #endregion

        #region -- CONSTRUCTOR --
        /// <summary>
        /// Neither download is awaited, so both requests run at the same time and the constructor
        /// returns before any data arrives; Publicidad stays null until the ad call succeeds.
        /// </summary>
        public BussinesTurnsVM(int id_actividad_comercial, double lat, double lng, List<GiroComercialInfo> girosComerciales)
        {
            Latitud = lat;
            Longitud = lng;
            Id_actividad_comercial = id_actividad_comercial;
            GirosComerciales = girosComerciales;
            DownloadPublicidad(Id_actividad_comercial, Latitud, Longitud);
            DownloadSucursales(Latitud, Longitud);

            PaginationCommand = new Command(GetNextPage);
        }
        #endregion

        #region -- PAGINATION --
        /// <summary>
        /// The first call only clears IsFirstLoad and returns, because the constructor has already
        /// requested page 1. Real paging starts with the second invocation, and only when a network
        /// connection exists.
        /// </summary>
        private async void GetNextPage()
        {
            try
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None) return;

                if (IsBusy) return;

                if (IsFirstLoad)
                {
                    IsFirstLoad = false;
                    return;
                }

                // Setting IsBusy before the awaits makes re-entrant command calls return early and
                // suppresses the popup loader for this paged request.
                IsBusy = true;

                // Status is refreshed before the next page is requested, so the rows already shown
                // are reordered before new rows are appended at the end.
                await UpdateStatusSucursals();
                await DownloadSucursales(Latitud, Longitud, true);

                IsBusy = false;
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region -- METHODS ASYNC --

        /// <summary>
        /// Fire-and-forget: callers cannot await it. Both the outer transaction and its inner
        /// result must report success before the list is replaced. On any other outcome Publicidad
        /// and ExistPublicidad keep their previous values. LoaderVisible and LoaderRunning are set
        /// here but only cleared by DownloadSucursales.
        /// </summary>
        public async void DownloadPublicidad(int id_actividad_comercial, double lat, double lng)
        {
            LoaderVisible = true;
            LoaderRunning = true;
            try
            {
                var publicityTransaction = await InformacionController.GetPublicityByComercialActivity(lat, lng, id_actividad_comercial);

                if (publicityTransaction.IsSuccess())
                {
                    if (publicityTransaction.Result.IsSuccess())
                    {
                        ExistPublicidad = (publicityTransaction.Result.Result.Count > 0);
                        Publicidad = new ObservableCollection<Publicidad>(publicityTransaction.Result.Result);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Requests page NumberPage with ten branches per page for the current activity and member.
        /// A non-empty page goes through LoadSucursales. An empty page on the initial load switches
        /// the view to the no-data message. An empty page during pagination leaves the current list
        /// and flags untouched.
        /// </summary>
        public async Task DownloadSucursales(double lat, double lng, bool PaginationWasExcecute = false)
        {
            // A new loader page is built on every call, but it is only pushed and later removed
            // when IsBusy is false, that is, outside GetNextPage.
            PopupPage loader = Methods.Loader();
            if (!IsBusy) await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);
            try
            {
                var apiResponse = await InformacionController.SearchV3(new SucursalesSearchV3_5()
                {
                    search = null,
                    pageSize = 10,
                    idActividadComercial = Id_actividad_comercial,
                    idSocio = AppEnvironment.IdSocio,
                    lat = lat,
                    lng = lng,
                    page = NumberPage
                });

                if (apiResponse.IsSuccess())
                {
                    // LoadSucursales sets these same two flags again, so this branch and that
                    // method agree on the visible state.
                    if(apiResponse.Result.Result.Sucursals.Count > 0)
                    {
                        ShowSucursals = true;
                        ShowMessageNotData = false;
                        LoadSucursales(apiResponse);
                    }
                    else
                    {
                        if (!PaginationWasExcecute)
                        {
                            ShowSucursals = false;
                            ShowMessageNotData = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // This runs after the try/catch, so the loader is removed and the loader flags are
            // cleared even when the request throws.
            if (!IsBusy) await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
            LoaderVisible = false;
            LoaderRunning = false;
        }

        /// <summary>
        /// Sends every ID currently in Sucursales and applies only the returned statuses that
        /// differ from the stored abierta value. A branch that changed gets abierta updated and
        /// OpacityImage set to 0.8 when closed or 0.0 when open. Changed branches are then moved
        /// next to the open ones.
        /// </summary>
        private async Task UpdateStatusSucursals()
        {
            try
            {
                if (Sucursales.Count > 0)
                {
                    List<Sucursal> sucursalsUpdated = new List<Sucursal>();

                    var transaction = await CoreController.GetStatusUpdated(Sucursales.Select(s => s.ID).ToList());

                    if (transaction.IsSuccess())
                    {
                        if (transaction.Result.IsSuccess())
                        {
                            #region RESULT
                            transaction.Result.Result?.ForEach(sucursalResult =>
                            {
                                #region UPDATE
                                var sucursalMatch = Sucursales.FirstOrDefault(s => s.ID == sucursalResult.id_sucursal);

                                if (sucursalMatch != null)
                                {
                                    if(sucursalMatch.abierta != sucursalResult.abierto)
                                    {
                                        sucursalMatch.abierta = sucursalResult.abierto;
                                        if (!sucursalMatch.abierta.Value)
                                        {
                                            sucursalMatch.OpacityImage = 0.8M;
                                        }
                                        else
                                        {
                                            sucursalMatch.OpacityImage = 0.0M;
                                        }
                                        sucursalsUpdated.Add(sucursalMatch);
                                    }
                                }
                                #endregion
                            });

                            if (sucursalsUpdated.Count > 0)
                            {
                                sucursalsUpdated.ForEach(su =>
                                {
                                    Sucursales.Remove(su);
                                });

                                // The snapshot of open branches is taken after the changed ones
                                // were removed, so it holds only unchanged open rows. Example: [A
                                // open, B open, C closed, D closed] with C now open: after removal
                                // [A, B, D], the last open row is B at index 1, and C is inserted
                                // there, giving [A, C, B, D].
                                var sucursalsOpened = Sucursales.ToList().FindAll(so => so.abierta != null && so.abierta.Value);
                                sucursalsUpdated.ForEach(s =>
                                {
                                    // IndexOf is evaluated on each insert, so later items also
                                    // land just before that same open row and keep their relative
                                    // order. With no open rows, each item is inserted at 0, so [X,
                                    // Y] ends up at the front as [Y, X].
                                    Sucursales.Insert(sucursalsOpened.Count > 0 ? Sucursales.IndexOf(sucursalsOpened.Last()) : 0, s);
                                });
                            }
                            #endregion
                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Decorates every branch in the page, then appends only those whose ID is not already in
        /// Sucursales. Duplicates returned by the server across pages are therefore dropped, and
        /// the existing instance is kept. NumberPage is incremented regardless of how many rows
        /// were actually new.
        /// </summary>
        public void LoadSucursales(Transaction<PaginationClass<SearchResponse>> transaction)
        {
            ShowSucursals = true;
            ShowMessageNotData = false;
            List<Sucursal> ListSucursalGroup = new List<Sucursal>();
            foreach (var sucursal in transaction.Result.Result.Sucursals)
            {

                // SE OBTIENE LA PORTADA DEL SOCIO POR DEFAULT
                if (string.IsNullOrEmpty(sucursal.foto))
                {
                    // Falls back to the photo of the member whose ID matches the branch's
                    // id_socio. With no matching member, foto becomes null and is turned into an
                    // empty string below.
                    var foto = transaction.Result.Result.Socio.Find(x => x.ID == sucursal.id_socio);
                    sucursal.foto = foto?.foto;
                }
                

                //ASIGNACIONES
                sucursal.direccion = $"{sucursal.calle} {sucursal.noExt} {sucursal.colonia} {sucursal.municipio} {sucursal.estado}";
                sucursal.TiempoPreparacionUI = $"Tiempo de preparación: {sucursal.TiempoPreparacion}";
                SetQualifySucursal(sucursal, sucursal.calificacion);
                // Keeps two decimals, e.g. 3.14159 becomes 3.14.
                sucursal.distancia = Math.Round(sucursal.distancia, 2);
                // Relative paths are prefixed with the API base URL. An empty or null photo
                // becomes string.Empty, so the URL is never built from an empty path.
                sucursal.foto = String.IsNullOrEmpty(sucursal.foto) ? string.Empty : $"{APIService.URL}/{sucursal.foto}";
                GetHorarioSucursal(sucursal);
                // negAbierto is read with .Value, so it must hold a value at this point, either
                // from the server or from GetHorarioSucursal. Closed branches are dimmed with
                // opacity 0.8.
                if (!sucursal.negAbierto.Value)
                {
                    sucursal.OpacityImage = 0.8M;
                }
                ListSucursalGroup.Add(sucursal);
 
            }
            ListSucursalGroup?.ForEach(su =>
            {
                var match = Sucursales.FirstOrDefault(x => x.ID == su.ID);
                if(match == null)
                {
                    Sucursales.Add(su);
                }
            });
            NumberPage++;
        }

        #region --- ORGANICE SUCURSALS ---

        /// <summary>
        /// Runs once per weekly schedule entry. Each pass overwrites negAbierto, so after the loop
        /// it is true when abierta is true, or when AbiertoDiaFestivo is 1. Otherwise it is false.
        /// A null or empty HorarioSemanal leaves negAbierto as received.
        /// </summary>
        private void GetHorarioSucursal(Sucursal sucursal)
        {
            try
            {
                sucursal.HorarioSemanal?.ForEach(horario =>
                {
                    // The times are round-tripped through their string form, parsed with the
                    // current culture, then converted to local time before being formatted as
                    // HH:mm.
                    DateTime horaInicio = Convert.ToDateTime(horario.horaInicio.ToString()).ToLocalTime();
                    DateTime horaFin = Convert.ToDateTime(horario.horaFin.ToString()).ToLocalTime();

                    if (sucursal.abierta != null && sucursal.abierta.Value)
                    {
                        if (sucursal.AbiertoDiaFestivo == 0)
                        {
                            sucursal.negAbierto = true;
                        }
                        else
                        {
                            sucursal.negAbierto = true;
                        }
                    }
                    else
                    {
                        if (sucursal.AbiertoDiaFestivo == 1)
                        {
                            sucursal.negAbierto = true;
                        }
                        else
                        {
                            sucursal.negAbierto = false;
                        }
                    }
                    // One helper row per day: "HH:mm - HH:mm" when that day is open, "Cerrado"
                    // otherwise. HorariosHelper must already be a non-null list, or the exception
                    // is swallowed by the catch below.
                    sucursal.HorariosHelper.Add(new HorariosHelper()
                    {
                        Dia = horario.dia,
                        Texto = horario.abierto ? $"{horaInicio:HH:mm} - {horaFin:HH:mm}" : "Cerrado",
                        StyleText = horario.numeroDia.Equals((int)DateTime.Now.DayOfWeek) ? (Style)Application.Current.Resources["Label-Palanquin-Bold"] : (Style)Application.Current.Resources["Label-Palanquin-Regular"]
                    }) ;
                });
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Maps the rating to five star glyph resources taken from application resources. Values
        /// pair up: 1–2 fill one star, 3–4 two, 5–6 three, 7–8 four, and 9–10 all five. Zero,
        /// negative and out-of-range values fill none.
        /// </summary>
        private void SetQualifySucursal(Sucursal sucursal, int calificacion)
        {
            switch (calificacion)
            {

                case 1:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;

                case 2:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;

                case 3:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;

                case 4:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;

                case 5:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;

                case 6:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;

                case 7:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;

                case 8:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;

                case 9:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    break;

                case 10:
                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    break;
                // Covers 0, negatives and anything above 10.
                default:

                    sucursal.star1 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;
            }
        }

        /// <summary>
        /// Orders the activity categories by name, then builds one group per category holding the
        /// search results whose id_giroComercial matches its ID. Categories with no matching
        /// branches produce no group. New groups are merged into GroupCategorias and Groups by ID,
        /// so categories already present are not replaced with the new page's rows.
        /// </summary>
        private void OrganiceSucursalsByGiro(List<GiroComercialInfo> giros, List<SucursalSearchResponse> sucursales)
        {
            try
            {
                var group = new List<LstSucursalesGroups>();
                var listCategorias = new List<Giros>();

                // Sorting here fixes the insertion order of listCategorias, which is appended to
                // Groups without further sorting.
                giros = giros.OrderBy(giro => giro.giro).ToList();
                giros.ForEach(gr =>
                {

                    var _group = new LstSucursalesGroups
                    {
                        ID = gr.ID,
                        Categoria = gr.giro
                    };

                    var sucursalGiro = sucursales.FindAll(su => su.id_giroComercial == gr.ID);

                    if (sucursalGiro.Count > 0)
                    {
                        sucursalGiro.ForEach(sucursal =>
                        {
                            _group.Add(sucursal);
                        });

                        group.Add(_group);
                        listCategorias.Add(new Giros
                        {
                            ID = gr.ID,
                            Categoria = gr.giro,
                            IsSelected = false,
                            SucursalesGiro = _group
                        });
                    }
                });

                group.ForEach(gp =>
                {
                    var match = GroupCategorias.FirstOrDefault(gro => gro.ID == gp.ID);
                    if (match == null)
                    {
                        GroupCategorias.Add(gp);
                        // Reassigning through the property raises PropertyChanged after each
                        // addition, and the list is re-sorted by Categoria each time.
                        GroupCategorias = GroupCategorias.OrderBy(x => x.Categoria).ToList();
                    }
                });

                listCategorias.ForEach(category =>
                {
                    var match = Groups.FirstOrDefault(ctg => ctg.ID == category.ID);
                    if (match == null)
                    {
                        Groups.Add(category);
                    }
                });
                // This also advances the shared page counter, so calling it together with
                // LoadSucursales for the same response would skip a page.
                NumberPage++;
                // Raised once after both lists are merged, because the additions to Groups above
                // do not notify on their own.
                UpdateCategoriesEvent?.Invoke();
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
        #endregion

    }
}
