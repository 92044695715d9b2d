/*
 * Two Xamarin.Forms view models expose server data through property-change notification.
 * PromotiosViewModel starts two fire-and-forget loads from its constructor, one for combos and one
 * for coupons. Each load looks up the user's saved address, calls InformacionController with its
 * coordinates and replaces a bound list when the call succeeds. SearchVM runs a search through a
 * bound command: it shows a loader popup, calls the search endpoint, formats each product and
 * branch for display, publishes the lists and flags, and removes the loader at the end.
 * DescuentoInterfaz and its description classes are plain data holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Media;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using ImageCircle.Forms.Plugin.Abstractions;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Velnobex.Views.Popups;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.GoogleMaps;
using System.Text.Json;
using Acr.UserDialogs;
using Sharpnado.Shadows;
using System.ComponentModel;
using XamEffects;
using FFImageLoading.Helpers.Exif;

namespace Velnobex.ViewModels
{
    /// <summary>
    /// Holds the combos and coupons offered near the current user's saved address. Each list sits
    /// behind a public property, then a private property, then a backing field. Setting the public
    /// property goes through the private setter, which raises change events for both names, and
    /// then raises "Cupones" or "Combos" once more. Both lists start empty, so bindings see an
    /// empty list until a load succeeds.
    /// </summary>
    public class PromotiosViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// The reference check skips notification when the same list instance is assigned again.
        /// </summary>
        public List<Models.CuponInfo> Cupones { get => cupones; set { if (Equals(Cupones, value)) return; cupones = value; OnPropertyChanged("Cupones"); } }
        /// <summary>
        /// Raises both the public and private names, so listeners of either name are told of the
        /// change.
        /// </summary>
        List<Models.CuponInfo> cupones { get => _cupones; set { if (Equals(cupones, value)) return; _cupones = value; OnPropertyChanged("Cupones"); OnPropertyChanged("cupones"); } }
        List<Models.CuponInfo> _cupones = new List<Models.CuponInfo>();
        /// <summary>
        /// The combos list uses the same chain of public property, private property and backing
        /// field as the coupons list above.
        /// </summary>
        public List<Models.ComboCliente> Combos { get => combos; set { if (Equals(Combos, value)) return; combos = value; OnPropertyChanged("Combos"); } }
        List<Models.ComboCliente> combos { get => _combos; set { if (Equals(combos, value)) return; _combos = value; OnPropertyChanged("Combos"); OnPropertyChanged("combos"); } }
        List<Models.ComboCliente> _combos = new List<Models.ComboCliente>();
        /// <summary>
        /// Both calls are async void and are not awaited, so the constructor returns before either
        /// request completes, and the two loads can finish in either order.
        /// </summary>
        public PromotiosViewModel()
        {
            GetSetCombos();
            GetSetCupones();
        }

        /// <summary>
        /// Loads the combos available at the user's saved address into Combos; on any early return
        /// the previous list stays in place.
        /// </summary>
        public async void GetSetCombos()
        {
            // Reads the current user's id from AppEnvironment.MiUsuario; with no saved address
            // nothing is requested.
            var miDireccion = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);
            if (miDireccion is null) return;


            // The coordinates are narrowed to float before the request.
            var tResult = await InformacionController.GetCombosDisponibles((float)miDireccion.latitud, (float)miDireccion.longitud);
            // Only the outer result is checked here; on failure Combos is left unchanged.
            if (!tResult.IsSuccess()) return;
            Combos = tResult.Result.Result;
        }
        /// <summary>
        /// Loads the coupons for the user's saved address, derives two display fields on each
        /// coupon, then publishes the list.
        /// </summary>
        public async void GetSetCupones()
        {
            var miDireccion = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);
            if (miDireccion is null) return;

            // Obtener cupones disponibles
            var tResult = await InformacionController.GetCuponesDisponibles((float)miDireccion.latitud, (float)miDireccion.longitud);

            // Both the outer call result and the inner payload result must succeed; otherwise
            // Cupones keeps its previous list.
            if (tResult.IsSuccess() && tResult.Result.IsSuccess())
            {
                if (tResult.Result.Result.Count > 0)
                {
                    tResult.Result.Result.ForEach(cupon =>
                    {
                        // A coupon has detail only when its description list is non-null and holds
                        // at least one entry.
                        cupon.HasDetail = cupon.CuponDescripcion != null && cupon.CuponDescripcion.Count > 0;

                        // The branch name is filled only when exactly one branch takes part, e.g.
                        // one entry gives that branch's name, while two or more give an empty
                        // string.
                        cupon.nombreSucursal = cupon.SucursalesParticipantes.Count == 1 ? cupon.SucursalesParticipantes[0].sucursal : string.Empty;
                    });
                }
                // The published list is the same instance whose items were just modified.
                Cupones = tResult.Result.Result;
            }
         



        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With CallerMemberName, a call without an argument sends the calling property's name.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
    /// <summary>
    /// Plain data carrier for one discount: its ids, name, code, value, stock, expander flags,
    /// description groups and participating branches. Both lists start empty, not null.
    /// </summary>
    public class DescuentoInterfaz
    {
        public int IdDescuento { get; set; }
        public string NombreDescuento { get; set; }
        public string NombreSucursal { get; set; }
        public string CodigoDescuento { get; set; }
        public decimal ValorDescuento { get; set; }
        public int CantidadDisponible { get; set; }
        public int IdTipoCupon { get; set; }
        public int IsdTipoMonto { get; set; }
        public bool EnabledExpander { get; set; }
        public bool VisibleViewMore { get; set; }
        public List<DescripcionesDescuento> DescripcionesDescuento { get; set; } = new List<DescripcionesDescuento>();
        public List<SucursalCupon> SucursalesParticipantes { get; set; } = new List<SucursalCupon>();
    }
    /// <summary>
    /// A titled group of description lines; because it derives from List, the group itself holds
    /// the lines.
    /// </summary>
    public class DescripcionesDescuento : List<Descripcion>
    {
        public string TituloDescripcion { get; set; }
        /// <summary>
        /// Returns the group itself, so a binding can reach the lines through a named property.
        /// </summary>
        public List<Descripcion> Descripciones => this;
    }

    public class Descripcion
    {
        public string Informacion { get; set; }
    }
    /// <summary>
    /// Backs a search screen. The bound SearchCommand runs Search, which fills Productos and
    /// Sucursales and sets the four flags that decide whether results or a message are shown.
    /// </summary>
    public class SearchVM : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// The setter goes through the private property, which raises "Productos" and "productos";
        /// this setter then raises "Productos" again.
        /// </summary>
        public List<Models.Producto> Productos
        {
            get => productos;
            set
            {
                if (productos == value) { return; }
                productos = value;
                OnPropertyChange();
            }
        }
        List<Models.Producto> productos { get => _productos; set { if (Equals(productos, value)) return; _productos = value; OnPropertyChange("Productos"); OnPropertyChange("productos"); } }
        List<Models.Producto> _productos = new List<Models.Producto>();
        /// <summary>
        /// Follows the same two-level notification pattern as Productos.
        /// </summary>
        public List<SucursalSearchResponse> Sucursales
        {
            get => sucursales;
            set
            {
                if (sucursales == value) { return; }
                sucursales = value;
                OnPropertyChange();
            }
        }
        List<SucursalSearchResponse> sucursales { get => _sucursales; set { if (Equals(sucursales, value)) return; _sucursales = value; OnPropertyChange("Sucursales"); OnPropertyChange("sucursales"); } }
        List<SucursalSearchResponse> _sucursales = new List<SucursalSearchResponse>();
        /// <summary>
        /// Each flag raises a change only when its value actually changes.
        /// </summary>
        public bool ExistsProducts { get => existsProducts; set { if (existsProducts == value) return; existsProducts = value; OnPropertyChange(); } }
        bool existsProducts;
        public bool ExistsNegocios { get => existsNegocios; set { if (existsNegocios == value) return; existsNegocios = value; OnPropertyChange(); } }
        bool existsNegocios;
        public bool ExistsData { get => existsData; set { if (existsData == value) return; existsData = value; OnPropertyChange(); } }
        bool existsData;
        public bool ShowMessage { get => showMessage; set { if (showMessage == value) return; showMessage = value; OnPropertyChange(); } }
        bool showMessage;
        public Command<string> SearchCommand { get => searchCommand; set { if (Equals(SearchCommand, value)) return; searchCommand = value; OnPropertyChange(); } }
        Command<string> searchCommand;
        /// <summary>
        /// Address whose coordinates every search sends; it can stay null, and searches then use 0,
        /// 0.
        /// </summary>
        private Models.DireccionCliente direccion;
        #endregion

        /// <summary>
        /// Registered users search from their saved address, looked up by user id; guests search
        /// from the address passed in, which may be null.
        /// </summary>
        public SearchVM(Models.DireccionCliente _direccion)
        {
            if (!AppEnvironment.UserInvitado)
            {
                direccion = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);
            }
            else
            {
                direccion = _direccion;
            }

            SearchCommand = new Command<string>(Search);

        }
        /// <summary>
        /// Runs one search for the given text. The loader popup is pushed first and removed after
        /// the try/catch, so it is removed on success, on a failed call and on an exception. An
        /// exception skips the remaining updates, leaves the previous lists on screen and is only
        /// sent to the error log.
        /// </summary>
        private async void Search(string search)
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);

                List<Producto> lstProducto = new List<Producto>(); ;
                List<SucursalSearchResponse> lstSucursal = new List<SucursalSearchResponse>();

                // With no address the search is sent with latitude and longitude 0.
                var latitud = direccion is null ? (float)0 : (float)Convert.ToDouble(direccion.latitud);
                var longitud = direccion is null ? (float)0 : (float)Convert.ToDouble(direccion.longitud);

                // Both flags are cleared before the call, so a failed call leaves them false.
                ExistsNegocios = false;
                ExistsProducts = false;

                var tResult = await InformacionController.Search(latitud, longitud, search, 1, 80);
                if (tResult.IsSuccess())
                {
                    var lstProductos = tResult.Result.Result.Productos;
                    var lstSucursales = tResult.Result.Result.Sucursals;
                    List<Socio> lstSocios = tResult.Result.Result.Socio;

                    if (lstProductos.Count > 0)
                    {
                        ExistsProducts = true;

                        #region Formateando datos para mostrar la información
                        foreach (var item in lstProductos)
                        {
                            // Picks the favourite or non-favourite SVG resource from esFavorito.
                            item.iconFavorito = item.esFavorito ? $"resource://Velnobex.Svg.icon_fav.svg" : $"resource://Velnobex.Svg.icon_no_fav.svg";
                            if (item.Fotos.Count > 0)
                            {
                                // When photos exist, a non-empty foto becomes the API URL, a slash
                                // and the first photo's path; an empty foto stays empty.
                                item.foto = (string.IsNullOrEmpty(item.foto) ? string.Empty : APIService.URL + "/" + item.Fotos[0].foto);
                            }
                            // Converts the 0–10 rating into five star images.
                            SetQualifyProducto(item, item.calificacion);

                            // A product whose branch open state is unknown or false loses its
                            // action.
                            if (item.abierta == null || !item.abierta.Value)
                            {
                                item.action = false;
                            }
                            // An unavailable product loses its action and is marked as out of
                            // stock.
                            if (!item.disponible)
                            {
                                item.action = false;
                                item.sinExistencias = true;
                            }
                                
                            lstProducto.Add(item);
                        }
                        #endregion
                    }


                    if (lstSucursales.Count > 0)
                    {
                        ExistsNegocios = true;

                        #region Formateando datos para mostrar la información
                        foreach (var sucursal in lstSucursales)
                        {
                            if (string.IsNullOrEmpty(sucursal.foto))
                            {
                                // Falls back to the matching partner's photo when the branch has
                                // none; with no partner list or no match, foto becomes null.
                                sucursal.foto = lstSocios?.Find(x => x.ID == sucursal.id_socio)?.foto;
                            }

                            // Joins street, number, neighbourhood, municipality and state with
                            // single spaces.
                            sucursal.direccion = sucursal.calle + " " + sucursal.noExt + " " + sucursal.colonia + " " + sucursal.municipio + " " + sucursal.estado;

                            SetQualifySucursal(sucursal, sucursal.calificacion);

                            // Travel time arrives as a string and is rounded to whole minutes; a
                            // value that cannot be parsed throws and ends the search in the catch.
                            double num = Math.Round(Convert.ToDouble(sucursal.tiempo_viaje), 0);
                            // From 60 minutes up the text shows hours and minutes without padding,
                            // e.g. 95 gives "1:35 hr." and 65 gives "1:5 hr."; below 60, e.g. 45
                            // gives "45 min.".
                            if (num >= 60)
                            {
                                sucursal.tiempo_viaje = TimeSpan.FromMinutes(num).ToString(@"h\:m") + " hr.";
                            }
                            else
                            {
                                sucursal.tiempo_viaje = TimeSpan.FromMinutes(num).ToString("%m") + " min.";
                            }

                            // Distance is rounded to one decimal, e.g. 2.46 becomes 2.5.
                            sucursal.distancia = Math.Round(sucursal.distancia, 1);
                            // Runs after the partner fallback, so either photo source gets the API
                            // URL prefix, while an empty or null photo becomes an empty string.
                            sucursal.foto = string.IsNullOrEmpty(sucursal.foto) ? string.Empty : APIService.URL + "/" + sucursal.foto;
                            sucursal.TiempoPreparacionUI = "Tiempo de preparación: " + sucursal.TiempoPreparacion;
                            // Branches with a menu get the menu animation, the others the delivery
                            // animation.
                            sucursal.AnimationNegocio = sucursal.menu ? "anim_menu2.json" : "anim_delivery.json";

                            if (!sucursal.SucursalIsOpen)
                            {
                                // Closed branches are drawn at 0.8 opacity.
                                sucursal.OpacityImage = 0.8m;
                            }

                            lstSucursal.Add(sucursal);
                        }
                        #endregion
                    }
                    


                    // Assigning null first raises a change to an empty state before the new list
                    // arrives, so bound views clear before rebuilding.
                    Productos = null;
                    Productos = lstProducto;

                    Sucursales = null;
                    // Sorting descending on the open flag puts open branches first; OrderBy is
                    // stable, so the server order is kept within each group.
                    Sucursales = lstSucursal.OrderByDescending(sucursal => sucursal.SucursalIsOpen).ToList();



                    // With no products and no branches the message is shown; with any result the
                    // data view is shown.
                    if (!ExistsNegocios && !ExistsProducts)
                    {
                        ShowMessage = true;
                        ExistsData = false;
                    }
                    else if (ExistsNegocios || ExistsProducts)
                    {
                        ShowMessage = false;
                        ExistsData = true;
                    }
                }
                else
                {
                    // On a failed call only an error alert is pushed; the lists and the data and
                    // message flags keep their earlier values.
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Error al obtener lugares cerca de tu ubicación", Views.Popups.Type.Error, false));
                }










            }
            catch (Exception e)
            {
                // Sends the exception message with the method and file labels to the error log.
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "SerachVM.cs", "Search"));
            }

            PopupNavigation.Instance.RemovePageAsync(loader);
        }
        /// <summary>
        /// Maps a 0–10 rating onto five stars, one star per two points rounded up: 1–2 give one
        /// star, 3–4 two, 5–6 three, 7–8 four, 9–10 five. For example 7 fills star1 to star4. Any
        /// other value, including 0, negatives and values above 10, leaves all five empty.
        /// </summary>
        private void SetQualifyProducto(Producto producto, int calificacion)
        {
            switch (calificacion)
            {
                case 1:
                    producto.star1 = "star_full";
                    producto.star2 = "star_empty";
                    producto.star3 = "star_empty";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
                case 2:
                    producto.star1 = "star_full";
                    producto.star2 = "star_empty";
                    producto.star3 = "star_empty";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
                case 3:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_empty";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
                case 4:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_empty";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
                case 5:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_full";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
                case 6:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_full";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
                case 7:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_full";
                    producto.star4 = "star_full";
                    producto.star5 = "star_empty";
                    break;
                case 8:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_full";
                    producto.star4 = "star_full";
                    producto.star5 = "star_empty";
                    break;
                case 9:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_full";
                    producto.star4 = "star_full";
                    producto.star5 = "star_full";
                    break;
                case 10:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_full";
                    producto.star4 = "star_full";
                    producto.star5 = "star_full";
                    break;
                default:
                    producto.star1 = "star_empty";
                    producto.star2 = "star_empty";
                    producto.star3 = "star_empty";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
            }
        }
        /// <summary>
        /// Uses the same rating-to-star mapping for a branch: for example 4 fills star1 and star2,
        /// and 11 leaves all five empty.
        /// </summary>
        private void SetQualifySucursal(Sucursal sucursal, int calificacion)
        {
            switch (calificacion)
            {
                case 1:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_empty";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 2:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_empty";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 3:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 4:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 5:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 6:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
                case 7:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_empty";
                    break;
                case 8:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_empty";
                    break;
                case 9:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_full";
                    break;
                case 10:
                    sucursal.star1 = "star_full";
                    sucursal.star2 = "star_full";
                    sucursal.star3 = "star_full";
                    sucursal.star4 = "star_full";
                    sucursal.star5 = "star_full";
                    break;
                default:
                    sucursal.star1 = "star_empty";
                    sucursal.star2 = "star_empty";
                    sucursal.star3 = "star_empty";
                    sucursal.star4 = "star_empty";
                    sucursal.star5 = "star_empty";
                    break;
            }
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters that pass no argument send their own property name through CallerMemberName.
        /// </summary>
        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
