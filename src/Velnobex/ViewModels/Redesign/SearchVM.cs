/*
 * Backs a search screen with two searches: a local, case-insensitive name filter over a product
 * list handed to the constructor, and a server search for branches near the customer's address.
 * Typing into FilterProduct reruns the product filter at once, while FilterSucursal only stores
 * text until SearchSucursalsCommand runs GetSucursales. GetSucursales calls one of two controller
 * endpoints, chosen by whether a commercial activity id is set, then formats each returned branch
 * for display (address, stars, travel time, photo URL, opacity) before publishing a sorted
 * collection. The Show* and RunLoader flags choose which panel is visible and whether the loader
 * runs, and UpdateViewEvent lets the view react when a filter is cleared or a branch search
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using Location = Xamarin.Essentials.Location;

using Newtonsoft.Json;
using Xamarin.Forms;
using Velnobex.Controller;
using Velnobex.Clases;

using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms.PancakeView;
using LeoJHarris.FormsPlugin.Abstractions;
using Velnobex.Views.Redesign;

namespace Velnobex.ViewModels.Redesign
{
    public class SearchVM : BaseViewModel
    {

        /// <summary>
        /// Raised with no arguments when a filter is cleared or a branch search starts; subscribers
        /// decide how to refresh.
        /// </summary>
        public delegate void UpdateView();
        public event UpdateView UpdateViewEvent;


        #region ATTRIBUTES
        List<SucursalProducto> productosValue = new List<SucursalProducto>();
        /// <summary>
        /// Private wrapper over productosValue; assigning it notifies under both the public and
        /// private names, so bindings on Productos update even when only this wrapper is assigned.
        /// </summary>
        List<SucursalProducto> productos
        {
            get { return productosValue; }
            set
            {
                if (object.Equals(this.productos, value)) return;

                this.productosValue = value;
                this.OnPropertyChanged(nameof(Productos));
                this.OnPropertyChanged(nameof(productos));
            }
        }

        /// <summary>
        /// Current product matches. SearchProducts clears this list in place before each search,
        /// and that raises no notification because List&lt;T&gt; is not observable; only
        /// reassignment is seen by bindings.
        /// </summary>
        public List<SucursalProducto> Productos
        {
            get { return productos; }
            set
            {
                if (productos == value) return;

                productos = value;
                OnPropertyChanged(nameof(Productos));
            }
        }

        ObservableCollection<Sucursal> sucursalesValue = new ObservableCollection<Sucursal>();
        ObservableCollection<Sucursal> sucursales
        {
            get { return sucursalesValue; }
            set
            {
                if (object.Equals(this.sucursales, value)) return;

                this.sucursalesValue = value;
                this.OnPropertyChanged(nameof(Sucursales));
                this.OnPropertyChanged(nameof(sucursales));
            }
        }

        /// <summary>
        /// Branch results. GetSucursales replaces the whole collection instead of adding to it,
        /// while FilterSucursal clears it in place when the text is emptied.
        /// </summary>
        public ObservableCollection<Sucursal> Sucursales
        {
            get { return sucursales; }
            set
            {
                if (sucursales == value) return;

                sucursales = value;
                OnPropertyChanged(nameof(Sucursales));
            }
        }


        /// <summary>
        /// Full product catalogue passed to the constructor; SearchProducts only reads it,
        /// filtering by name.
        /// </summary>
        List<SucursalProducto> productosSucursal;
        public List<SucursalProducto> ProductosSucursal
        {
            get { return productosSucursal; }
            set
            {
                if (object.Equals(this.ProductosSucursal, value)) return;

                this.productosSucursal = value;
                this.OnPropertyChanged(nameof(ProductosSucursal));
            }
        }

        /// <summary>
        /// Customer address whose latitud and longitud are sent as the search origin; GetSucursales
        /// casts both to double.
        /// </summary>
        DireccionCliente direccion;
        public DireccionCliente Direccion
        {
            get { return direccion; }
            set
            {
                if (object.Equals(this.Direccion, value)) return;

                this.direccion = value;
                this.OnPropertyChanged(nameof(Direccion));
            }
        }


        bool showListProducts;
        public bool ShowListProducts
        {
            get { return showListProducts; }
            set
            {
                if (showListProducts == value) return;

                showListProducts = value;
                OnPropertyChanged(nameof(ShowListProducts));
            }
        }
        bool showListSucursals;

        public bool ShowListSucursals
        {
            get { return showListSucursals; }
            set
            {
                if (showListSucursals == value) return;

                showListSucursals = value;
                OnPropertyChanged(nameof(ShowListSucursals));
            }
        }

        bool showLoader;
        public bool ShowLoader
        {
            get { return showLoader; }
            set
            {
                if (showLoader == value) return;

                showLoader = value;
                OnPropertyChanged(nameof(ShowLoader));
            }
        }

        /// <summary>
        /// Starts true so categories show before any branch search; every later assignment keeps it
        /// the opposite of ShowListSucursals.
        /// </summary>
        bool showCategories = true;
        public bool ShowCategories
        {
            get { return showCategories; }
            set
            {
                if (showCategories == value) return;

                showCategories = value;
                OnPropertyChanged(nameof(ShowCategories));
            }
        }

        /// <summary>
        /// Set together with ShowLoader in GetSucursales: both go true on entry and false on every
        /// exit path.
        /// </summary>
        bool runLoader;
        public bool RunLoader
        {
            get { return runLoader; }
            set
            {
                if (runLoader == value) return;

                runLoader = value;
                OnPropertyChanged(nameof(RunLoader));
            }
        }

        /// <summary>
        /// Null means no commercial activity filter; GetSucursales picks its endpoint by whether
        /// this has a value.
        /// </summary>
        int? id_actividad_comercial;
        public int? Id_actividad_comercial
        {
            get { return id_actividad_comercial; }
            set
            {
                if (Id_actividad_comercial == value) return;

                id_actividad_comercial = value;
                this.OnPropertyChanged(nameof(Id_actividad_comercial));
            }
        }


        string filterProductValue;
        string filterSucursalValue;
        #endregion


        /// <summary>
        /// All parameters are optional. An activity id of -1 is stored as null, so the constructor
        /// treats it as no filter; with no product list ProductosSucursal stays null.
        /// </summary>
        public SearchVM(List<SucursalProducto> productos = null, DireccionCliente direccion = null, int? id_actividad_comercial = null)
        {
            ProductosSucursal = productos;
            Direccion = direccion;
            Id_actividad_comercial = id_actividad_comercial == -1 ? null : id_actividad_comercial;
            SearchProductsCommand = new Command(() => SearchProducts());
            SearchSucursalsCommand = new Command(() => SearchSucursals());
            
        }

        #region PROPERTIES
        string filterProduct
        {
            get { return this.filterProductValue; }
            set
            {
                if (object.Equals(this.filterProductValue, value)) return;
                this.filterProductValue = value;
                this.OnPropertyChanged(nameof(FilterProduct));
                this.OnPropertyChanged(nameof(filterProduct));
            }
        }

        /// <summary>
        /// An empty value raises UpdateViewEvent before the field is stored; any change then reruns
        /// SearchProducts, so filtering follows every keystroke.
        /// </summary>
        public string FilterProduct
        {
            get { return filterProduct; }
            set
            {
                if (filterProduct == value)
                    return;
                if (string.IsNullOrEmpty(value))
                    UpdateViewEvent?.Invoke();
                filterProduct = value;
                SearchProducts();
                OnPropertyChanged(nameof(FilterProduct));
            }
        }
        string filterSucursal
        {
            get { return this.filterSucursalValue; }
            set
            {
                if (object.Equals(this.filterSucursalValue, value)) return;
                this.filterSucursalValue = value;
                this.OnPropertyChanged(nameof(FilterSucursal));
                this.OnPropertyChanged(nameof(filterSucursal));
            }
        }

        /// <summary>
        /// Emptying the text resets the branch view (clears results, shows categories) and raises
        /// UpdateViewEvent after storing the value; non-empty text is only stored, and the search
        /// waits for SearchSucursalsCommand.
        /// </summary>
        public string FilterSucursal
        {
            get { return filterSucursal; }
            set
            {
                if (filterSucursal == value)
                    return;

                if (string.IsNullOrEmpty(value))
                {
                    Sucursales.Clear();
                    ShowListSucursals = false;
                    ShowCategories = true;
                    filterSucursal = value;
                    UpdateViewEvent?.Invoke();
                }
                else
                {
                    filterSucursal = value;
                    OnPropertyChanged(nameof(FilterSucursal));
                }
            }
        }

        ICommand searchProductsCommand;
        public ICommand SearchProductsCommand
        {
            get { return searchProductsCommand; }
            set
            {
                if (Equals(searchProductsCommand, value)) return;
                searchProductsCommand = value;
                OnPropertyChanged(nameof(SearchProductsCommand));
            }
        }

        ICommand searchSucursalsCommand;
        public ICommand SearchSucursalsCommand
        {
            get { return searchSucursalsCommand; }
            set
            {
                if (Equals(searchSucursalsCommand, value)) return;
                searchSucursalsCommand = value;
                OnPropertyChanged(nameof(SearchSucursalsCommand));
            }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// UpdateViewEvent fires before the search so the view can react first; GetSucursales is
        /// async void, so this returns once it reaches its first await.
        /// </summary>
        void SearchSucursals()
        {
            UpdateViewEvent?.Invoke();
            GetSucursales(FilterSucursal);
        }

        /// <summary>
        /// Exceptions are swallowed, so a failure leaves the results and flags as they stood at
        /// that point.
        /// </summary>
        void SearchProducts()
        {

            try
            {
                Productos.Clear();
                if (string.IsNullOrEmpty(this.FilterProduct))
                {
                    this.ShowListProducts = false;
                }
                else
                {
                    List<SucursalProducto> productosFound = new List<SucursalProducto>();
                    // Case-insensitive substring match on nombre: the filter "PAN" lowercases to
                    // "pan" and matches a product named "Empanada".
                    productosFound = ProductosSucursal?.FindAll(producto => producto.nombre.ToLower().Contains(this.FilterProduct.ToLower()));
                    if (productosFound.Count > 0)
                    {
                        // Ordered by disponible, highest first; LINQ ordering is stable, so
                        // matches with equal values keep catalogue order.
                        productosFound = productosFound.OrderByDescending(pro => pro.disponible).ToList();

                        // Assigning null first makes the setter raise two notifications, one for
                        // null and one for the new list.
                        this.Productos = null;
                        this.Productos = productosFound;
                        this.ShowListProducts = true;
                    }
                    else
                    {
                        this.ShowListProducts = false;
                    }
                }
            }
            catch(Exception)
            {

            }
        }



        /// <summary>
        /// Uses FilterSucursal for the empty check but sends the filter argument, trimmed, as the
        /// search text. Exceptions are caught below.
        /// </summary>
        async void GetSucursales(string filter)
        {
            this.ShowLoader = true;
            RunLoader = true;

            try
            {
                this.Sucursales.Clear();
                // Empty text: show categories and stop the loader here, since this return skips
                // the shared reset at the end.
                if (string.IsNullOrEmpty(this.FilterSucursal))
                {
                    this.ShowListSucursals = false;
                    this.ShowCategories = true;
                    this.ShowLoader = false;
                    RunLoader = false;
                    return;
                }

                Transaction<PaginationClass<SearchResponse>> responseData = new Transaction<PaginationClass<SearchResponse>>();
                // Without an activity id the V4 endpoint is called, sending idActividadComercial
                // as null; with one, the V3 endpoint. Both request page 1 of up to 100 results
                // around the address.
                if (!this.Id_actividad_comercial.HasValue)
                {
                    SucursalesSearchV4 parametros = new SucursalesSearchV4
                    {
                        search = filter.Trim(),
                        pageSize = 100,
                        idActividadComercial = Id_actividad_comercial,
                        idSocio = AppEnvironment.IdSocio,
                        lat = (double)Direccion.latitud,
                        lng = (double)Direccion.longitud,
                        page = 1
                    };
                    responseData = await InformacionController.SearchV4(parametros);
                }
                else
                {
                    SucursalesSearchV3_5 parametros = new SucursalesSearchV3_5
                    {
                        idActividadComercial = Id_actividad_comercial,
                        page = 1,
                        idSocio = AppEnvironment.IdSocio,
                        lat = (double)Direccion.latitud,
                        lng = (double)Direccion.longitud,
                        pageSize = 100,
                        search = filter.Trim()
                    };
                    responseData = await InformacionController.SearchV3(parametros);
                }


                if (responseData.IsSuccess())
                {

                    List<Sucursal> listSucursals = new List<Sucursal>();
                    // The response carries the branches plus a separate socio list used to fill in
                    // missing photos.
                    var sucursals = responseData.Result.Result.Sucursals;
                    List<Socio> listSocios = responseData.Result.Result.Socio;

                    if (sucursals.Count > 0)
                    {
                        this.ShowListSucursals = true;
                        this.ShowCategories = false;
                        foreach (SucursalSearchResponse sucursal in sucursals)
                        {
                            if (string.IsNullOrEmpty(sucursal.foto))
                            {
                                // A branch with no photo of its own borrows the photo of the socio
                                // whose ID matches its id_socio; no match, or no socio list,
                                // leaves it null.
                                sucursal.foto = listSocios?.Find(x => x.ID == sucursal.id_socio)?.foto;
                            }
                            // Parts are joined with single spaces; a null part concatenates as an
                            // empty string, leaving doubled spaces.
                            sucursal.direccion = sucursal.calle + " " + sucursal.noExt + " " + sucursal.colonia + " " + sucursal.municipio + " " + sucursal.estado;
                            SetQualifySucursal(sucursal, sucursal.calificacion);

                            // tiempo_viaje arrives as text in minutes and is rounded with
                            // Math.Round's to-even midpoint rule: "75.4" becomes 75 and prints as
                            // "1:15 hr.", "125" prints as "2:5 hr." because minutes are not
                            // zero-padded, "59.5" rounds to 60 and prints as "1:0 hr.", and "45"
                            // prints as "45 min.".
                            var tiempo_viaje = Math.Round(Convert.ToDouble(sucursal.tiempo_viaje), 0);

                            if (tiempo_viaje >= 60)
                            {
                                sucursal.tiempo_viaje = TimeSpan.FromMinutes(tiempo_viaje).ToString(@"h\:m") + " hr.";
                            }
                            else
                            {
                                sucursal.tiempo_viaje = TimeSpan.FromMinutes(tiempo_viaje).ToString(@"%m") + " min.";
                            }

                            // Kept to one decimal place, for example 2.46 becomes 2.5.
                            sucursal.distancia = Math.Round(sucursal.distancia, 1);

                            // A relative photo path becomes absolute under APIService.URL; an
                            // empty one stays empty instead of becoming a bare base URL.
                            sucursal.foto = String.IsNullOrEmpty(sucursal.foto) ? string.Empty : APIService.URL + "/" + sucursal.foto;
                            sucursal.TiempoPreparacionUI = "Tiempo de preparación: " + sucursal.TiempoPreparacion;
                            sucursal.AnimationNegocio = sucursal.menu ? "anim_menu2.json" : "anim_delivery.json";
                            // Closed branches, and those whose open state is unknown, are dimmed
                            // to 0.8 opacity.
                            if (sucursal.abierta == null || !sucursal.abierta.Value)
                            {
                                sucursal.OpacityImage = 0.8m;
                            }
                            listSucursals.Add(sucursal);
                        }
                    }
                    else
                    {
                        this.ShowCategories = true;
                        this.ShowListSucursals = false;
                    }
                    // abierta is a nullable bool, and the default comparer ranks null below false
                    // below true, so descending order lists open branches first, then closed, then
                    // unknown.
                    Sucursales = new ObservableCollection<Sucursal>(listSucursals.OrderByDescending(sucursal => sucursal.abierta).ToList());
                }
                else
                {
                    // Failed request: show categories instead of results; Sucursales stays as
                    // cleared above.
                    this.ShowListSucursals = false;
                    this.ShowCategories = true;
                }
            }
            catch(Exception)
            {
            }

            // Reached after success, a failed response or a caught exception, so the loader always
            // stops.
            this.ShowLoader = false;
            RunLoader = false;
        }

        /// <summary>
        /// Maps a 1–10 rating to five star images, filling ceil(rating / 2) stars: 7 gives four
        /// full and one empty, 1 gives one full. Any value outside 1–10, including 0, gives five
        /// empty stars.
        /// </summary>
        internal void SetQualifySucursal(Sucursal sucursal, int calificacion)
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





        #endregion
    }

}
