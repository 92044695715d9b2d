/*
 * Prepares one branch's product catalogue for display. Given a SucursalInfo, the view model sets
 * each product's purchasability, stock label, favourite icon and photo URL, groups products by
 * category into bindable lists, and turns the branch's numeric rating into five star resource
 * strings plus a bracketed text. The constructor drives this in order: it stores the branch, runs
 * PullAllProducts, then runs setCalification. PullAllProducts calls ValidateStatusSucursal for
 * each product and OrganizeProductsByCategorie for each non-empty category. GroupCategorias and
 * Groups are filled from the same LstProductsGroups instances, so a category entry and its group
 * share one product list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms;

namespace Velnobex.ViewModels.Redesign
{
    public class ProductsVM : BaseViewModel
    {
        /// <summary>
        /// Private wrapper over _allproductos. Equals on two lists compares references, so
        /// assigning the same list instance is ignored, while a different list with equal contents
        /// still notifies. A change raises notifications under both the public and private names.
        /// </summary>
        private List<SucursalProducto> allproductos
        {
            get => _allproductos;
            set
            {
                if (Equals(allproductos, value))
                    return;
                _allproductos = value;
                OnPropertyChanged(nameof(AllProductos));
                OnPropertyChanged(nameof(allproductos));
            }
        }
        /// <summary>
        /// Bound list of every product of the branch, including products whose category is not
        /// listed. PullAllProducts assigns it once, at its end.
        /// </summary>
        public List<SucursalProducto> AllProductos
        {
            get
            {
                return allproductos;
            }
            set
            {
                if (Equals(AllProductos, value))
                    return;
                allproductos = value;
                OnPropertyChanged(nameof(AllProductos));
            }
        }

        private List<LstProductsGroups> groupCategorias
        {
            get => _groupCategorias;
            set
            {
                if (Equals(groupCategorias, value))
                    return;
                _groupCategorias = value;
                OnPropertyChanged(nameof(GroupCategorias));
                OnPropertyChanged(nameof(groupCategorias));
            }
        }
        /// <summary>
        /// Holds one LstProductsGroups per category that has products. OrganizeProductsByCategorie
        /// appends to this list in place, so those additions raise no change notification from this
        /// setter.
        /// </summary>
        public List<LstProductsGroups> GroupCategorias
        {
            get
            {
                return groupCategorias;
            }
            set
            {
                if (Equals(GroupCategorias, value))
                    return;
                groupCategorias = value;
                OnPropertyChanged(nameof(GroupCategorias));
            }
        }
        /// <summary>
        /// Reads and writes _generalGroups, so Groups and _groups both expose that one field.
        /// </summary>
        private List<Categorias> _groups 
        {
            get => _generalGroups;
            set
            {
                if (Equals(_groups, value))
                    return;
                _generalGroups = value;
                OnPropertyChanged(nameof(Groups));
                OnPropertyChanged(nameof(_groups));
            }
        }
        /// <summary>
        /// Category entries for the same categories as GroupCategorias. Each entry points at its
        /// group through SucursalProductos and starts with IsSelected false.
        /// </summary>
        public List<Categorias> Groups
        {
            get
            {
                return _groups;
            }
            set
            {
                if (Equals(_groups, value))
                    return;
                _groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        private bool showList;
        public bool ShowList
        {
            get
            {
                return showList;
            }
            set
            {
                if (showList == value)
                    return;
                showList = value;
                OnPropertyChanged(nameof(ShowList));
            }
        }

        /// <summary>
        /// Same wrapper pattern as allproductos, repeated for loaderEnable and loaderRunnig below.
        /// The public property delegates to it, and a change notifies under both names.
        /// </summary>
        private bool loaderVisible
        {
            get => _loaderVisible;
            set
            {
                if (loaderVisible == value)
                    return;
                _loaderVisible = value;
                OnPropertyChanged(nameof(LoaderVisible));
                OnPropertyChanged(nameof(loaderVisible));
            }
        }
        public bool LoaderVisible
        {
            get
            {
                return loaderVisible;
            }
            set
            {
                if (Equals(loaderVisible, value))
                    return;
                loaderVisible = value;
                OnPropertyChanged(nameof(LoaderVisible));
            }
        }

        private bool loaderEnable
        {
            get => _loaderEnable;
            set
            {
                if (loaderEnable == value)
                    return;
                _loaderEnable = value;
                OnPropertyChanged(nameof(LoaderEnable));
                OnPropertyChanged(nameof(loaderEnable));
            }
        }
        public bool LoaderEnable
        {
            get
            {
                return loaderEnable;
            }
            set
            {
                if (Equals(loaderEnable, value))
                    return;
                loaderEnable = value;
                OnPropertyChanged(nameof(LoaderEnable));
            }
        }

        /// <summary>
        /// Each holds one resource string, filled or empty, chosen by setCalification; Star1 is the
        /// leftmost star.
        /// </summary>
        private string _star1 ;
        private string _star2 ;
        private string _star3 ;
        private string _star4 ;
        private string _star5 ;

        public string Star1
        {
            get => _star1;
            set
            {
                if (string.Equals(_star1, value, StringComparison.Ordinal))
                    return;
                _star1 = value;
                OnPropertyChanged(nameof(Star1));
            }
        }
        public string Star2
        {
            get => _star2;
            set
            {
                if (string.Equals(_star2, value, StringComparison.Ordinal))
                    return;
                _star2 = value;
                OnPropertyChanged(nameof(Star2));
            }
        }
        public string Star3
        {
            get => _star3;
            set
            {
                if (string.Equals(_star3, value, StringComparison.Ordinal))
                    return;
                _star3 = value;
                OnPropertyChanged(nameof(Star3));
            }
        }
        public string Star4
        {
            get => _star4;
            set
            {
                if (string.Equals(_star4, value, StringComparison.Ordinal))
                    return;
                _star4 = value;
                OnPropertyChanged(nameof(Star4));
            }
        }
        public string Star5
        {
            get => _star5;
            set
            {
                if (string.Equals(_star5, value, StringComparison.Ordinal))
                    return;
                _star5 = value;
                OnPropertyChanged(nameof(Star5));
            }
        }

        private string calificacion;
        /// <summary>
        /// Rating shown in brackets, for example "(7)" for a rating of 7.
        /// </summary>
        public string calificacionText
        {
            get { return calificacion; }
            set
            {
                if (string.Equals(calificacion, value, StringComparison.Ordinal))
                    return;
                calificacion = value; 
                OnPropertyChanged(nameof(calificacionText));
            }
        }

        private bool loaderRunnig
        {
            get => _loaderRunnig;
            set
            {
                if (_loaderRunnig == value)
                    return;
                _loaderRunnig = value;
                OnPropertyChanged(nameof(LoaderRunning));
                OnPropertyChanged(nameof(loaderRunnig));
            }
        }
        public bool LoaderRunning
        {
            get
            {
                return loaderRunnig;
            }
            set
            {
                if (Equals(loaderRunnig, value))
                    return;
                loaderRunnig = value;
                OnPropertyChanged(nameof(LoaderRunning));
            }
        }

        /// <summary>
        /// Backing fields start as empty lists, so the Add calls in OrganizeProductsByCategorie
        /// have a list to add to before any setter runs.
        /// </summary>
        private List<SucursalProducto> _allproductos = new List<SucursalProducto>();
        private List<LstProductsGroups> _groupCategorias = new List<LstProductsGroups>();
        private List<Categorias> _generalGroups = new List<Categorias>();
        private bool _loaderVisible;
        private bool _loaderEnable;
        private bool _loaderRunnig;
        private SucursalInfo currentSucursal;
        public SucursalInfo CurrentSucursal
        {
            get => currentSucursal;
            set
            {
                if (Equals(currentSucursal, value))
                    return;
                currentSucursal = value;
                OnPropertyChanged(nameof(CurrentSucursal));
            }
        }

        /// <summary>
        /// Order matters: CurrentSucursal must be set before PullAllProducts reads it. sucursal is
        /// dereferenced for calificacion outside any try block, so a null argument throws here even
        /// though PullAllProducts swallows its own exceptions.
        /// </summary>
        public ProductsVM(SucursalInfo sucursal)
        {
            CurrentSucursal = sucursal;
            PullAllProducts();
            setCalification(sucursal.calificacion);
        }

        /// <summary>
        /// Maps a rating of 1 to 10 onto five stars, two rating points per star, rounded up.
        /// Ratings 1-2 fill one star, 3-4 fill two, 5-6 three, 7-8 four, and 9-10 all five. For
        /// example, 7 fills Star1 to Star4 and leaves Star5 empty. Any other value leaves all five
        /// empty. The bracketed text is set in every case.
        /// </summary>
        private void setCalification(int calificacion)
        {
            switch (calificacion)
            {
                case 1:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;
                case 2:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];

                    break;
                case 3:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];

                    break;
                case 4:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;
                case 5:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;
                case 6:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;
                case 7:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;
                case 8:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;
                case 9:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    break;
                case 10:
                    Star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_FILL"];
                    break;
                // Covers 0, negative ratings and anything above 10.
                default:
                    Star1 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;
            }
            // Shows the raw number, not the star count, so 8 yields "(8)" next to four filled
            // stars.
            calificacionText = $"({calificacion})";
        }


        /// <summary>
        /// Walks the branch's categories. For each category with at least one product, it prepares
        /// every product of that category in place and then merges that category's group into the
        /// bound lists. The products are the same objects held by CurrentSucursal.Productos, so the
        /// changes also show through AllProductos. Any exception ends the pass silently: groups
        /// already added stay, and the AllProductos assignment is skipped.
        /// </summary>
        public void PullAllProducts()
        {
            try
            {
                CurrentSucursal.Categorias.ForEach(categoria =>
                {
                    // FindAll returns a new list, so the ForEach below iterates that list while
                    // changing product fields, not the collection itself.
                    List<SucursalProducto> SucursalProductos = CurrentSucursal.Productos.FindAll(prod => prod.id_categoria == categoria.ID);
                    if (SucursalProductos.Count > 0)
                    {
                        SucursalProductos.ForEach(producto =>
                        {
                            // Each product starts as actionable; the checks below can only turn
                            // that off.
                            producto.action = true;
                            // Chooses between two embedded SVG resource paths from the favourite
                            // flag.
                            producto.iconFavorito = producto.esFavorito ? "resource://Velnobex.Svg.icon_fav.svg" : "resource://Velnobex.Svg.icon_no_fav.svg";
                            // Out of stock blocks a sale only when selling without stock is not
                            // allowed. A product with stock 0 and venderSinStock true stays
                            // actionable.
                            if (producto.stock <= 0 && !producto.venderSinStock)
                            {
                                producto.action = false;
                                producto.sinExistencias = true;
                                producto.textLabel = "Producto agotado";
                            }
                            // Runs after the stock check, so a product that is both out of stock
                            // and unavailable ends with the unavailable label.
                            if (!producto.disponible)
                            {
                                producto.action = false;
                                producto.sinExistencias = true;
                                producto.textLabel = "Producto no disponible";
                            }
                            // HasImage is only ever set to false here; products with a photo keep
                            // whatever value they already had. Their relative path is prefixed
                            // with the API base URL and a slash.
                            if (string.IsNullOrEmpty(producto.foto))
                            {
                                producto.HasImage = false;
                            }
                            else
                            {
                                producto.foto = APIService.URL + "/" + producto.foto;
                            }
                            // Sets IsAvailable and ColorAvailable from the branch's opening state,
                            // independently of the action flag set above.
                            ValidateStatusSucursal(CurrentSucursal, producto);
                        });
                        // Passes all categories but only this category's products, so only the
                        // current category yields a group. The ID checks in the callee stop a
                        // category from being added twice.
                        OrganizeProductsByCategorie(CurrentSucursal.Categorias, SucursalProductos, false);
                    }
                });
                // Assigned after the loop, so bindings get the list only once every category has
                // been processed.
                AllProductos = CurrentSucursal.Productos;
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Builds one group and one category entry for each category that has matching products. It
        /// then appends each to GroupCategorias and Groups only if no entry with that ID is there
        /// yet, so an existing entry is kept rather than replaced. Exceptions are swallowed,
        /// leaving any entries already appended.
        /// </summary>
        private void OrganizeProductsByCategorie(List<SucursalCategoria> categorias, List<SucursalProducto> productos, bool IsRefresh = false)
        {
            try
            {
                List<LstProductsGroups> group = new List<LstProductsGroups>();
                List<Categorias> listCategorias = new List<Categorias>();
                categorias.ForEach(categoria =>
                {
                    LstProductsGroups _group = new LstProductsGroups()
                    {
                        ID = categoria.ID,
                        Categoria = categoria.categoria
                    };

                    // A category with no products here yields neither a group nor an entry; the
                    // freshly built _group is dropped.
                    List<SucursalProducto> SucursalProductos = productos.FindAll(producto => producto.id_categoria == categoria.ID);
                    if (SucursalProductos.Count > 0)
                    {
                        SucursalProductos.ForEach(producto =>
                        {
                            _group.Add(producto);
                        });
                        group.Add(_group);
                        // The entry holds the same _group object that was added to group, so
                        // GroupCategorias and Groups share product lists.
                        listCategorias.Add(new Categorias()
                        {
                            ID = categoria.ID,
                            Categoria = categoria.categoria,
                            IsSelected = false,
                            SucursalProductos = _group
                        });
                    }
                });
                group.ForEach(gp =>
                {
                    // FirstOrDefault returns null only when no group with this ID exists yet,
                    // which is the only case that adds.
                    if(GroupCategorias.FirstOrDefault(gro => gro.ID == gp.ID) == null)
                    {
                        GroupCategorias.Add(gp);
                    }
                });
                listCategorias.ForEach(category =>
                {
                    if(Groups.FirstOrDefault(ctg => ctg.ID == category.ID) == null)
                        Groups.Add(category);
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A product counts as available only when the branch has schedule data saying it is open
        /// and the product itself is available. A null Horario is treated like closed.
        /// ColorAvailable is 1 when available and 0.5 otherwise.
        /// </summary>
        public void ValidateStatusSucursal(SucursalInfo sucursalInfo, SucursalProducto producto)
        {
            if (sucursalInfo.Horario?.abierto == true && producto.disponible)
            {
                producto.IsAvailable = true;
                producto.ColorAvailable = 1;
            }
            else
            {
                producto.IsAvailable = false;
                producto.ColorAvailable = .5m;
            }
        }
    }
    /// <summary>
    /// A list of products that also carries its category ID and name, so one object can serve as a
    /// titled group. Productos returns the list itself rather than a copy.
    /// </summary>
    public class LstProductsGroups : List<SucursalProducto>
    {
        public int ID { get; set; }
        public string Categoria { get; set; }
        public List<SucursalProducto> Productos
        {
            get
            {
                return this;
            }
        }
    }

    /// <summary>
    /// Category entry that raises its own change notifications, since it does not derive from
    /// BaseViewModel.
    /// </summary>
    public class Categorias : INotifyPropertyChanged
    {
        private int id;
        private string categoria;
        private LstProductsGroups productos;

        public int ID
        {
            get => id;
            set
            {
                if (id == value)
                    return;
                id = value;
                OnPropertyChanged(nameof(ID));
            }
        }
        public string Categoria
        {
            get => categoria;
            set
            {
                if (string.Equals(categoria, value, StringComparison.Ordinal))
                    return;
                categoria = value;
                OnPropertyChanged(nameof(Categoria));
            }
        }
        /// <summary>
        /// Shares its group instance with GroupCategorias, so the products seen here and there are
        /// the same objects.
        /// </summary>
        public LstProductsGroups SucursalProductos
        {
            get => productos;
            set
            {
                if (Equals(productos, value))
                    return;
                productos = value;
                OnPropertyChanged(nameof(SucursalProductos));
            }
        }
        private bool _isSelected;
        /// <summary>
        /// Set to false when OrganizeProductsByCategorie builds the entry.
        /// </summary>
        public bool IsSelected 
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the event to a local before invoking, so a handler removed between the null check
        /// and the call does not cause a null dereference. CallerMemberName fills in the name when
        /// it is omitted, though every setter here passes it explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
