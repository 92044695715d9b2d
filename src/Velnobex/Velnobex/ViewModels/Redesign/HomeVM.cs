/*
 * View model for the home screen. GetInfoHome drives everything: it shows a loader popup, makes
 * sure the user has a Conekta customer, and sets the Conekta public key. It then lays out the taxi
 * and favor service tiles from the saved app configuration and requests home data for the position
 * in Latitud and Longitud. It fills Publicidad and ActividadesComerciales from the response and
 * finally removes the loader. Customer and card data are written into
 * AppEnvironment.LogInCliente.MiUsuario rather than into this object. Almost every step catches
 * its own exceptions, so a failure leaves the earlier property values as they were.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Velnobex.Models;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using System.Linq;
using Velnobex.DAO;
using Newtonsoft.Json;
using Velnobex.ViewModels.Conekta;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velnobex.ViewModels.Redesign
{
    /// <summary>
    /// Every bindable property below raises PropertyChanged only when the new value differs from
    /// the stored one. For collections and lists the comparison is by reference, so the view is
    /// notified only when a new instance is assigned.
    /// </summary>
    public class HomeVM : BaseViewModel
    {
        DireccionCliente direccion;
        public DireccionCliente Direccion
        {
            get => direccion;
            set
            {
                if (this.direccion == value)
                    return;
                this.direccion = value;
                OnPropertyChanged(nameof(Direccion));
            }
        }

        ObservableCollection<Publicidad> publicidad = new ObservableCollection<Publicidad>();
        public ObservableCollection<Publicidad> Publicidad
        {
            get => publicidad;
            set
            {
                if (this.publicidad == value)
                    return;
                this.publicidad = value;
                OnPropertyChanged(nameof(Publicidad));
            }
        }

        List<ComercialActivityUI> actividadesComerciales = new List<ComercialActivityUI>();
        public List<ComercialActivityUI> ActividadesComerciales
        {
            get => actividadesComerciales;
            set
            {
                if (this.actividadesComerciales == value)
                    return;
                this.actividadesComerciales = value;
                OnPropertyChanged(nameof(ActividadesComerciales));
            }
        }

        public int LimitItems { get; } = 7;

        /// <summary>
        /// These are plain fields with no change notification and both default to 0. The caller
        /// must set them before GetInfoHome, which casts them to decimal for the request.
        /// </summary>
        public float Latitud;
        public float Longitud;

        bool existPublicidad = false;
        public bool ExistPublicidad
        {
            get => existPublicidad;
            set
            {
                if (existPublicidad == value)
                    return;
                existPublicidad = value;
                OnPropertyChanged(nameof(ExistPublicidad));
            }
        }

        /// <summary>
        /// Starts as true. GetStatusServices sets it to false when neither service is active.
        /// GetInfoHome sets it back to true once home data has been received.
        /// </summary>
        bool existComercialActivity = true;
        public bool ExistComercialActivity
        {
            get => existComercialActivity;
            set
            {
                if (existComercialActivity == value)
                    return;
                existComercialActivity = value;
                OnPropertyChanged(nameof(ExistComercialActivity));
            }
        }

        bool showNotFound;
        public bool ShowNotFound
        {
            get => showNotFound;
            set
            {
                if (showNotFound == value)
                    return;
                showNotFound = value;
                OnPropertyChanged(nameof(ShowNotFound));
            }
        }

        bool favorComingSoon = false;
        public bool FavorComingSoon
        {
            get => favorComingSoon;
            set
            {
                if (favorComingSoon == value)
                    return;
                favorComingSoon = value;
                OnPropertyChanged(nameof(FavorComingSoon));
            }
        }

        bool taxisComingSoon = false;
        public bool TaxisComingSoon
        {
            get => taxisComingSoon;
            set
            {
                if (taxisComingSoon == value)
                    return;
                taxisComingSoon = value;
                OnPropertyChanged(nameof(TaxisComingSoon));
            }
        }

        /// <summary>
        /// Read from App.DisplayInfo on every get and never notified, so bindings see the height as
        /// it was when they first read it.
        /// </summary>
        public double Resolution => App.DisplayInfo.Height;

        /// <summary>
        /// Despite its name, this holds row definitions. GetStatusServices replaces it with one
        /// star row or two.
        /// </summary>
        RowDefinitionCollection columnsServices = new RowDefinitionCollection();
        public RowDefinitionCollection ColumnsServices
        {
            get => columnsServices;
            set
            {
                if (Equals(ColumnsServices, value))
                    return;
                columnsServices = value;
                OnPropertyChanged(nameof(ColumnsServices));
            }
        }

        int columnFavor = 0;
        public int ColumnFavor
        {
            get => columnFavor;
            set
            {
                if (ColumnFavor == value)
                    return;
                columnFavor = value;
                OnPropertyChanged(nameof(ColumnFavor));
            }
        }

        int columnTaxi = 0;
        public int ColumnTaxi
        {
            get => columnTaxi;
            set
            {
                if (ColumnTaxi == value)
                    return;
                columnTaxi = value;
                OnPropertyChanged(nameof(ColumnTaxi));
            }
        }

        bool visibleFavor = false;
        public bool VisibleFavor
        {
            get => visibleFavor;
            set
            {
                if (VisibleFavor == value)
                    return;
                visibleFavor = value;
                OnPropertyChanged(nameof(VisibleFavor));
            }
        }

        /// <summary>
        /// Set to false only when neither taxi nor favor is active. Nothing here sets it back to
        /// true.
        /// </summary>
        bool visibleFavores = true;
        public bool VisibleFavores
        {
            get => visibleFavores;
            set
            {
                if (VisibleFavores == value)
                    return;
                visibleFavores = value;
                OnPropertyChanged(nameof(VisibleFavores));
            }
        }

        bool visibleSucursales = true;
        public bool VisibleSucursales
        {
            get => visibleSucursales;
            set
            {
                if (VisibleSucursales == value)
                    return;
                visibleSucursales = value;
                OnPropertyChanged(nameof(VisibleSucursales));
            }
        }

        bool visibleTaxi = false;
        public bool VisibleTaxi
        {
            get => visibleTaxi;
            set
            {
                if (VisibleTaxi == value)
                    return;
                visibleTaxi = value;
                OnPropertyChanged(nameof(VisibleTaxi));
            }
        }

        int columnSpanTaxi = 0;
        public int ColumnSpanTaxi
        {
            get => columnSpanTaxi;
            set
            {
                if (ColumnSpanTaxi == value)
                    return;
                columnSpanTaxi = value;
                OnPropertyChanged(nameof(ColumnSpanTaxi));
            }
        }

        int columnSpanFavor = 0;
        public int ColumnSpanFavor
        {
            get => columnSpanFavor;
            set
            {
                if (ColumnSpanFavor == value)
                    return;
                columnSpanFavor = value;
                OnPropertyChanged(nameof(ColumnSpanFavor));
            }
        }

        string nombreUsuario;
        public string NombreUsuario
        {
            get => nombreUsuario;
            set
            {
                if (string.Equals(NombreUsuario, value))
                    return;
                nombreUsuario = value;
                OnPropertyChanged(nameof(NombreUsuario));
            }
        }

        /// <summary>
        /// Loads nothing on construction. Set Latitud and Longitud, then call GetInfoHome.
        /// </summary>
        public HomeVM()
        {
        }

        /// <summary>
        /// Reads the Conekta token and sets the SDK public key from the first entry before calling
        /// collectDevice, so that collectDevice runs with the key already set. An empty list or any
        /// other error is swallowed and the key stays unset.
        /// </summary>
        async Task InitConekta()
        {
            try
            {
                var resultConektaToken = await ConektaController.GetTokenConekta();

                if(resultConektaToken.IsSuccess())
                {
                    ConektaSDK.Conekta.PublicKey = resultConektaToken.Result.Result[0].PublicKey;
                    ConektaSDK.Conekta.collectDevice();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Este metodo obtiene el estado de los servicios desde la configuración guardada de la app, para saber si los servicios están activos 
        /// o inactivos, buscando por tiposServicio 
        /// </summary>
        public async Task GetStatusServices()
        {
            try
            {

                // The saved configuration is looked up by AppEnvironment.IdSocio. If it is
                // missing, both services fall back to an inactive placeholder, so taxi and favor
                // are not null below.
                var apikey = ConfiguracionesAppDAO.Instance.Collection.FindOne(x => x.ID == AppEnvironment.IdSocio);
                // The entry with idTipoServicio 2 is treated as taxi and the entry with 4 as
                // favor.
                var taxi = apikey?.listaServicios.Find(x => x.idTipoServicio == 2) ?? new ServicioServicios { activo = false };
                var favor = apikey?.listaServicios.Find(x => x.idTipoServicio == 4) ?? new ServicioServicios { activo = false };


                // When both services are active there are two equal star rows, with favor in index
                // 0 and taxi in index 1, each spanning 1.
                if (taxi != null && taxi.activo && favor != null && favor.activo)
                {
                    ColumnsServices = new RowDefinitionCollection()
                    {
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                    };
                    ColumnFavor = 0;
                    ColumnTaxi = 1;
                    VisibleFavor = true;
                    VisibleTaxi = true;
                    ColumnSpanFavor = 1;
                    ColumnSpanTaxi = 1;
                }
                else
                {
                    // In every other case there is a single star row, and the active tile, if any,
                    // spans 2.
                    ColumnsServices = new RowDefinitionCollection
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        }
                    };
                    // Only taxi active: taxi goes in index 0 with span 2 and favor is hidden.
                    // ColumnFavor keeps its previous value.
                    if (taxi.activo && !favor.activo)
                    {
                        ColumnTaxi = 0;
                        VisibleFavor = false;
                        VisibleTaxi = true;
                        ColumnSpanTaxi = 2;
                        ColumnSpanFavor = 0;
                    }
                    else if (!taxi.activo && favor.activo)
                    {
                        ColumnFavor = 0;
                        VisibleFavor = true;
                        VisibleTaxi = false;
                        ColumnSpanFavor = 2;
                        ColumnSpanTaxi = 0;
                    }
                    else
                    {
                        // Neither service is active: the whole services block is hidden.
                        // VisibleFavor and VisibleTaxi keep their previous values.
                        VisibleFavores = false;
                        ExistComercialActivity = false;
                    }
                }
            }
            catch (Exception)
            {

            }


        }


        /// <summary>
        /// Looks up the stored record by service type. It inserts the incoming record when none
        /// exists; otherwise it updates using the incoming object, not the one that was found.
        /// Errors are swallowed.
        /// </summary>
        private void UpsertServicio(ZonaServicio servicio)
        {
            try
            {
                var servicioTipo = ZonaServicioDAO.Instance.Collection.FindOne(fav => fav.id_tipo_servicio == servicio.id_tipo_servicio);
                if (servicioTipo == null)
                {
                    ZonaServicioDAO.Instance.Collection.Insert(servicio);
                }
                else
                {
                    ZonaServicioDAO.Instance.Collection.Update(servicio);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ensures a Conekta customer exists. ExistsClientConekta returns false only for an empty
        /// customer id or a 404 status, so a customer is created only in those two cases.
        /// </summary>
        async Task ExecuteConekta()
        {
            Methods.Loader();

            try
            {
                // Se valida que el cliente tenga una cuenta en conekta, si no la tiene se crea una
                if (!await ExistsClientConekta())
                {
                    await InsertClientConekta();
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Creates the Conekta customer from the logged-in user's name, phone and email, with
        /// id_socio taken from App.IdSucursal and empty metadata, payment source and balance lists.
        /// After a successful call it runs ExistsClientConekta again so the new id and cards are
        /// stored on the user. It returns true on every path, including failure.
        /// </summary>
        async Task<bool> InsertClientConekta()
        {
            try
            {
                var resultConekta = await ConektaController.AddClientConekta(new
                {
                    id_socio = App.IdSucursal,
                    name = AppEnvironment.MiUsuario.Usuario.nombre,
                    phone = AppEnvironment.MiUsuario.Usuario.celular,
                    email = AppEnvironment.MiUsuario.Usuario.correo,
                    metadata = new List<object>(),
                    favorite_payment_source = new List<object>(),
                    taxpayer = false,
                    balance = new List<object>()
                });

                if (resultConekta.IsSuccess() && resultConekta.Result != null)
                {
                    var json = JsonConvert.SerializeObject (resultConekta.Result);
                    
                    await ExistsClientConekta();

                    return true;
                }
            }
            catch (Exception ex)
            {
            }

            return true;

        }

        /// <summary>
        /// Loads the Conekta customer and copies its id and cards onto
        /// AppEnvironment.LogInCliente.MiUsuario. It returns false only when the id is empty or the
        /// inner result failed with status 404. Success, other failures, a null result and
        /// exceptions all return true.
        /// </summary>
        public async Task<bool> ExistsClientConekta()
        {
            try
            {


                var resultConektaInfoCustomer = await ConektaController.GetInfoCustomerConekta();
                
                if (resultConektaInfoCustomer.IsSuccess())
                {
                    if (resultConektaInfoCustomer.Result.IsSuccess())
                    {
                        if (resultConektaInfoCustomer.Result.Result != null)
                        {
                            
                            // The result is serialized and reparsed as a JObject so its fields can
                            // be read by name. If there is no "id" key, ToString throws on null
                            // and the catch returns true.
                            var jsonRetorno = JObject.Parse(JsonConvert.SerializeObject (resultConektaInfoCustomer.Result.Result));
                            var id_customer = jsonRetorno["id"].ToString();
                            if (string.IsNullOrEmpty(id_customer))
                                return false;

                            // The id is stored before the cards are read, so it is kept even when
                            // the customer has no payment sources.
                            AppEnvironment.LogInCliente.MiUsuario.id_customer_conekta = id_customer;

                            var payment_sources = JsonConvert.SerializeObject (jsonRetorno["payment_sources"]);
                            // Serializing a missing or JSON-null token gives the text "null". In
                            // that case the method returns true without touching Tarjetas, so any
                            // earlier card list stays.
                            if (payment_sources == "null")
                                return true;

                            // payment_sources is expected to be an object whose "data" array holds
                            // the cards.
                            var jsonObject = JObject.Parse (payment_sources);
                            var tarjetasJSON = JsonConvert.SerializeObject (jsonObject["data"]);
                            var Tarjetas = JsonConvert.DeserializeObject<List<UsuarioTarjetas>>(tarjetasJSON);

                            AppEnvironment.LogInCliente.MiUsuario.Tarjetas = Tarjetas;

                            if (AppEnvironment.LogInCliente.MiUsuario.Tarjetas.Count > 0)
                            {
                                foreach (var item in AppEnvironment.LogInCliente.MiUsuario.Tarjetas)
                                {
                                    // Each card gets an image name derived from its brand through
                                    // SelectImage.
                                    item.CardImage = SelectImage(item.brand);
                                }
                            }
                            

                            return true;
                        }
                    }
                    else
                    {
                        if (resultConektaInfoCustomer.Result.StatusCode == 404)
                        {

                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return true;
        }

        /// <summary>
        /// Maps a card brand to an image file name, for example "visa" gives "visa.png". A null or
        /// unknown brand falls to the default "pagar.png".
        /// </summary>
        string SelectImage(string typeCard)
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

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its errors. The fixed order
        /// is: customer check, public key, service layout, then the home request.
        /// </summary>
        public async void GetInfoHome()
        {
            var loader = Methods.Loader();
            // The loader is pushed before the try block. It is removed after the catch, so it is
            // dismissed whether the work succeeds or fails.
            await PopupNavigation.Instance.PushAsync(loader);
            try
            {
                await ExecuteConekta();

                await InitConekta();

                await GetStatusServices();

                // Sends the current socio and position with no commercial-activity filter. Latitud
                // and Longitud go out as decimals converted from the float fields.
                var result = await InformacionController.GetInfoHome(new Models.SucursalesCercanas
                {
                    idActividadComenrcial = null,
                    idSocio = AppEnvironment.IdSocio,
                    latitud = (decimal)Latitud,
                    longitud = (decimal)Longitud
                });

                if (result.IsSuccess() && result.Result.IsSuccess())
                {
                    var homeData = result.Result.Result;
                    if(homeData is object)
                    {
                        // Publicity embedded in the home response is preferred. A separate request
                        // is made only when that list is empty. A null list throws and ends in the
                        // catch.
                        if (homeData.Publicidad.Count > 0)
                        {
                            ExistPublicidad = true;
                            Publicidad = new ObservableCollection<Publicidad>(homeData.Publicidad);
                        }
                        else
                        {
                            var resultPublicidad = await InformacionController.GetPublicityHome();
                            if (resultPublicidad.IsSuccess())
                            {
                                var lstPublicidad = resultPublicidad.Result.Result;

                                // If the fallback succeeds but returns no items, ExistPublicidad
                                // keeps whatever value it had before.
                                if (lstPublicidad is object && lstPublicidad.Count > 0)
                                {
                                    ExistPublicidad = true;
                                    Publicidad = new ObservableCollection<Publicidad>(lstPublicidad);
                                }
                            }
                            else
                            {
                                ExistPublicidad = false;
                            }
                        }
                        // Reached only when home data arrived. It undoes the false that
                        // GetStatusServices sets when no service is active.
                        ShowNotFound = false;
                        ExistComercialActivity = true;

                        List<ComercialActivityUI> listActivities = new List<ComercialActivityUI>();

                        // Each activity is wrapped together with the full activity list, then
                        // duplicates by ID are dropped, keeping the first occurrence. For example,
                        // IDs 3, 5, 3 become 3, 5.
                        var actividadesComerciales = homeData.ActividadesComerciales?.ConvertAll(actividadComercial => new ComercialActivityUI(actividadComercial, homeData.ActividadesComerciales));
                        actividadesComerciales?.ForEach(act =>
                        {
                            if (!listActivities.Exists(ac => ac.ID == act.ID))
                            {
                                listActivities.Add(act);
                            }
                        });
                        // Assigning null first raises a change notification with an empty value
                        // before the new list is assigned.
                        this.ActividadesComerciales = null;
                        // Activities with the most branches come first. For example, counts 2, 7,
                        // 4 are ordered 7, 4, 2.
                        this.ActividadesComerciales = listActivities.OrderByDescending(ac => ac.Sucursales.Count()).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the sequence is reported with its stack trace and fixed labels.
                // Properties already set before the failure keep their new values.
                await Controller.CoreController.SendLogError(Methods.GetInfoDevice(ex.StackTrace, "New HomeVM", "DownloadPublicidad"));
            }

            // The loader is removed only if it is still on the popup stack, so a loader that was
            // already closed is not removed a second time.
            if (PopupNavigation.Instance.PopupStack.Contains(loader))
                await PopupNavigation.Instance.RemovePageAsync(loader);
        }

    }
}
