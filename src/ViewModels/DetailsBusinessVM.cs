/*
 * Backs a branch detail screen by turning a SucursalInfo record and the logged-in branch entry
 * into bindable fields: name, photo, address, rating stars, weekly hours, open status and products
 * grouped by category. Loading runs either from the two-argument constructor or from
 * GetInfoSucursal, which first fetches the record through InformacionController; both paths end in
 * LoadInfo. LoadInfo also checks each product's stock against quantities saved in ProductoDAO,
 * writes clamped quantities back to that local store, and flags products that cannot be acted on.
 * Every setter skips equal values and raises PropertyChanged through OnPropertyChanged. showTuto
 * fires once a load finishes without an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Models;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    /// <summary>
    /// List properties compare by reference, so adding to or editing a list already held raises no
    /// notification; only assigning a new list does.
    /// </summary>
    public class DetailsBusinessVM : INotifyPropertyChanged
    {
        private Models.SucursalInfo sucursal;

        public Models.SucursalInfo Sucursal
        {
            get => sucursal;
            set
            {
                if (Equals(sucursal, value)) return;
                sucursal = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled from the record's sucursal field in LoadInfo.
        /// </summary>
        private string nombreSucursal;

        public string NombreSucursal
        {
            get => nombreSucursal;
            set
            {
                if (string.Equals(nombreSucursal, value, StringComparison.Ordinal)) return;
                nombreSucursal = value;
                OnPropertyChanged();
            }
        }

        private int calificacion;

        public int Calificacion
        {
            get => calificacion;
            set
            {
                if (calificacion == value) return;
                calificacion = value;
                OnPropertyChanged();
            }
        }

        private string direccion;

        public string Direccion
        {
            get => direccion;
            set
            {
                if (string.Equals(direccion, value, StringComparison.Ordinal)) return;
                direccion = value;
                OnPropertyChanged();
            }
        }

        private string horario;

        public string Horario
        {
            get => horario;
            set
            {
                if (string.Equals(horario, value, StringComparison.Ordinal)) return;
                horario = value;
                OnPropertyChanged();
            }
        }

        private string foto;

        public string Foto
        {
            get => foto;
            set
            {
                if (string.Equals(foto, value, StringComparison.Ordinal)) return;
                foto = value;
                OnPropertyChanged();
            }
        }

        private decimal _latitud;

        public decimal latitud
        {
            get => _latitud;
            set
            {
                if (decimal.Equals(_latitud, value)) return;
                _latitud = value;
                OnPropertyChanged();
            }
        }

        private decimal _longuitud;

        public decimal longuitud
        {
            get => _longuitud;
            set
            {
                if (decimal.Equals(_longuitud, value)) return;
                _longuitud = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when the last loaded record had at least one product.
        /// </summary>
        private bool existsProductos;

        public bool ExistsProductos
        {
            get => existsProductos;
            set 
            {
                if (existsProductos == value) return;
                existsProductos = value;
                OnPropertyChanged();
            }
        }

        private bool existsCombos;

        public bool ExistsCombos
        {
            get => existsCombos;
            set 
            {
                if (existsCombos == value) return;
                existsCombos = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true, while the other flags start false.
        /// </summary>
        private bool showCombos = true;

        public bool ShowCombos
        {
            get => showCombos;
            set 
            {
                if (showCombos == value) return;
                showCombos = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true only by the one-argument constructor.
        /// </summary>
        private bool _isLoggin;

        public bool IsLoggin
        {
            get => _isLoggin;
            set 
            {
                if (_isLoggin == value) return;
                _isLoggin = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Star1 to Star5 each hold either "star_full" or "star_empty" and are always set together
        /// by SetQualifySucursal.
        /// </summary>
        private string star1;

        public string Star1
        {
            get => star1;
            set
            {
                if (string.Equals(star1, value, StringComparison.Ordinal)) return;
                star1 = value;
                OnPropertyChanged();
            }
        }

        private string star2;

        public string Star2
        {
            get => star2;
            set
            {
                if (string.Equals(star2, value, StringComparison.Ordinal)) return;
                star2 = value;
                OnPropertyChanged();
            }
        }

        private string star3;

        public string Star3
        {
            get => star3;
            set
            {
                if (string.Equals(star3, value, StringComparison.Ordinal)) return;
                star3 = value;
                OnPropertyChanged();
            }
        }

        private string star4;

        public string Star4
        {
            get => star4;
            set
            {
                if (string.Equals(star4, value, StringComparison.Ordinal)) return;
                star4 = value;
                OnPropertyChanged();
            }
        }

        private string star5;

        public string Star5
        {
            get => star5;
            set
            {
                if (string.Equals(star5, value, StringComparison.Ordinal)) return;
                star5 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Backed by estatus. Set from the first item of the ConvertHorario result, and only when
        /// the record has a current Horario.
        /// </summary>
        private string estatus;

        public string EstatusSucursal
        {
            get => estatus;
            set
            {
                if (string.Equals(estatus, value, StringComparison.Ordinal)) return;
                estatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// LoadInfo fills this in place with one entry per category, so its setter does not run and
        /// no notification is raised for it.
        /// </summary>
        private List<TabOption> tabOptionsDetail = new List<TabOption>();

        public List<TabOption> TabOptionsDetail
        {
            get => tabOptionsDetail;
            set
            {
                if (Equals(TabOptionsDetail, value)) return;
                tabOptionsDetail = value;
                OnPropertyChanged();
            }
        }

        private List<SucursalCombos> combos = new List<SucursalCombos>();

        public List<SucursalCombos> Combos
        {
            get => combos;
            set
            {
                if (Equals(Combos, value)) return;
                combos = value;
                OnPropertyChanged();
            }
        }

        private List<SucursalCategoria> categorias = new List<SucursalCategoria>();

        public List<SucursalCategoria> Categorias
        {
            get => categorias;
            set
            {
                if (Equals(Categorias, value)) return;
                categorias = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Private list behind Productos. Its setter raises the notification for "Productos" as
        /// well as for its own name.
        /// </summary>
        private List<SucursalProducto> _productos;

        private List<SucursalProducto> productos
        {
            get => _productos;
            set
            {
                if (Equals(productos, value)) return;
                _productos = value;
                OnPropertyChanged("Productos");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Source list that UpdateProductCat filters by category.
        /// </summary>
        private List<SucursalProducto> allProductos;

        private List<SucursalProducto> AllProductos
        {
            get => allProductos;
            set
            {
                if (Equals(AllProductos, value)) return;
                allProductos = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set from the third item of the ConvertHorario result.
        /// </summary>
        private Xamarin.Forms.Color colorEstatus;

        public Xamarin.Forms.Color ColorEstatus
        {
            get => colorEstatus;
            set
            {
                if (colorEstatus == value) return;
                colorEstatus = value;
                OnPropertyChanged();
            }
        }

        private string horarioSucursal;

        public string HorarioSucursal
        {
            get => horarioSucursal;
            set
            {
                if (string.Equals(horarioSucursal, value, StringComparison.Ordinal)) return;
                horarioSucursal = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Assigning here goes through the private productos setter, which already notifies
        /// "Productos"; the call below raises it a second time.
        /// </summary>
        public List<SucursalProducto> Productos
        {
            get => productos;
            set
            {
                if (productos == value)
                    return;

                productos = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// One row per entry in the record's HorarioSemanal, rebuilt as a new list on each load.
        /// </summary>
        private List<HorariosHelper> diasHorarios = new List<HorariosHelper>();

        public List<HorariosHelper> DiasHorarios
        {
            get => diasHorarios;
            set
            {
                if (Equals(DiasHorarios, value)) return;
                diasHorarios = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised at the end of a LoadInfo that finishes without an exception. With the
        /// two-argument constructor it fires before the constructor returns, so no handler can be
        /// attached yet.
        /// </summary>
        public delegate void ShowTuto();
        public event ShowTuto showTuto;

        /// <summary>
        /// Only sets IsLoggin; the argument is not stored, so every other field stays empty until
        /// GetInfoSucursal or LoadInfo runs.
        /// </summary>
        public DetailsBusinessVM(SucursalClienteLogIn sucursal)
        {
            IsLoggin = true;
        }

        public DetailsBusinessVM(SucursalClienteLogIn sucursal, SucursalInfo sucursal1)
        {
            // LoadInfo awaits only inside its catch block, so on success the whole load runs
            // synchronously here and is complete when the constructor returns.
            LoadInfo(sucursal, sucursal1);
        }

        /// <summary>
        /// Async void, so callers cannot await it or observe failures. A non-successful result
        /// leaves every field unchanged, and a thrown exception is only sent to the error log.
        /// </summary>
        public async void GetInfoSucursal(SucursalClienteLogIn sucursal)
        {
            Methods.Loader();
            try
            {
                // Requests the branch record using the partner id and branch id taken from the
                // login entry.
                var transSucursalInfo =
                    await Controller.InformacionController.GetSucursalInfo(sucursal.id_socio, sucursal.ID);
                if (transSucursalInfo.IsSuccess())
                {
                    LoadInfo(sucursal, transSucursalInfo.Result);
                }
            }
            catch (Exception e)
            {
                await Controller.CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "DetailsBusinessVM.cs", "GetInfoSucursal"));
            }
        }
        
        public async void LoadInfo(SucursalClienteLogIn sucursal, SucursalInfo transSucursalInfo)
        {
            try
            {
                
                // Products already saved locally for this branch, used below to look up a saved
                // quantity for each product.
                var productosGuardados =
                    ProductoDAO.Instance.Collection.Find(x => x.id_sucursal == transSucursalInfo.ID);

                NombreSucursal = transSucursalInfo.sucursal;
                // The photo comes from the login entry, not from the record. A relative path gets
                // the API base URL as prefix, and a missing one becomes an empty string.
                Foto = string.IsNullOrEmpty(sucursal.foto) ? string.Empty : $"{Services.APIService.URL}/{sucursal.foto}";
                Direccion = transSucursalInfo.direccion;
                Calificacion = transSucursalInfo.calificacion;
                latitud = transSucursalInfo.latitud;
                longuitud = transSucursalInfo.longitud;
                Sucursal = transSucursalInfo;


                var sd = transSucursalInfo.HorarioSemanal;

                // numeroDia is compared with DayOfWeek cast to int, where Sunday is 0 and Saturday
                // is 6. If no entry matches today, hoy is null and the next line throws; the catch
                // logs it and nothing after this point runs.
                var hoy = sd.Find(x => x.numeroDia == (int)DateTime.Now.DayOfWeek);

                // ToLocalTime treats a parsed time of unspecified kind as UTC and shifts it by the
                // device offset, while a time parsed with an explicit offset is already local and
                // stays unchanged.
                var dTimeStart = Convert.ToDateTime(hoy.horaInicio.ToString()).ToLocalTime();
                var dTimeEnd = Convert.ToDateTime(hoy.horaFin.ToString()).ToLocalTime();

                var listHorarios = new List<HorariosHelper>();

                foreach (var horario in sd)
                {
                    var dTimeStarthorario = Convert.ToDateTime(horario.horaInicio.ToString()).ToLocalTime();
                    var dTimeEndhorario = Convert.ToDateTime(horario.horaFin.ToString()).ToLocalTime();

                    // Open days show the converted range, for example 09:00 and 18:00 give "09:00
                    // - 18:00", and closed days show "Cerrado". Today's row takes the bold label
                    // style from the application resources; the other rows take the regular style.
                    listHorarios.Add(new HorariosHelper()
                    {
                        Dia = horario.dia,
                        Texto = horario.abierto ? $"{dTimeStarthorario:HH:mm} - {dTimeEndhorario:HH:mm}" : "Cerrado",
                        StyleText =  horario.numeroDia.Equals((int)DateTime.Now.DayOfWeek) ? (Style)Application.Current.Resources["Label-Palanquin-Bold"]: (Style)Application.Current.Resources["Label-Palanquin-Regular"]
                    });

                }

                DiasHorarios = listHorarios;


                // Runs after Calificacion is assigned above, so the stars follow the same rating.
                SetQualifySucursal(sucursal, Calificacion);

                // Without a current schedule, the status text, hours text and color keep whatever
                // values they held before.
                if (transSucursalInfo.Horario != null)
                {
                    var tuple = Methods.ConvertHorario(transSucursalInfo);
                    EstatusSucursal = tuple.Item1;
                    HorarioSucursal = tuple.Item2;
                    ColorEstatus = tuple.Item3;
                }
                
                foreach (var cat in transSucursalInfo.Categorias)
                {
                    // Appends to the list already held, so a second load on the same instance adds
                    // a second set of tabs.
                    TabOptionsDetail.Add(new TabOption() { Name = cat.categoria });
                }

                if (transSucursalInfo.Productos.Count > 0)
                {
                    ExistsProductos = true;
                    foreach (var producto in transSucursalInfo.Productos)
                    {
                        // Each product starts actionable, and the checks below can only turn
                        // action off.
                        producto.action = true;
                        producto.iconFavorito = producto.esFavorito ? "resource://Velnobex.Svg.icon_fav.svg" : "resource://Velnobex.Svg.icon_no_fav.svg";
                        // Matches a saved entry that is a product and whose server id equals this
                        // product's id.
                        Producto repeat = productosGuardados.FirstOrDefault(x => x.IsProducto && x.IDServer == producto.ID);
                        if (!producto.venderSinStock)
                        {
                            // With stock tracking (venderSinStock false), a product is out of
                            // stock when stock is 0 or less, or when the saved quantity already
                            // reaches stock. Example: stock 3 with a saved quantity of 5 sets the
                            // saved quantity to 3, writes it back and marks the product out of
                            // stock. Stock 4 with a saved quantity of 2 leaves it actionable.
                            if (producto.stock <= 0 || (repeat != null && repeat.cantidad >= producto.stock))
                            {
                                if (repeat != null)
                                {
                                    repeat.cantidad = producto.stock;
                                    ProductoDAO.Instance.Collection.Update(repeat);
                                }
                                producto.action = false;
                                producto.sinExistencias = true;
                            }
                        }

                        // An unavailable product is blocked even when venderSinStock is true or
                        // stock remains, and only this case sets the label text.
                        if (!producto.disponible)
                        {
                            producto.action = false;
                            producto.sinExistencias = true;
                            producto.textLabel = "Producto no disponible";                            
                        }

                        // A product without a photo keeps foto empty and gets HasImage false; any
                        // other product gets an absolute URL.
                        if (string.IsNullOrEmpty(producto.foto))
                        {
                            producto.HasImage = false;
                        }
                        else
                        {
                            producto.foto = $"{Services.APIService.URL}/{producto.foto}";                            
                        }

                        // Sets the availability flag and ColorAvailable from the branch's open
                        // state and this product's disponible flag.
                        ValidateStatusSucursal(transSucursalInfo, producto);
                    }
                }
                else
                {
                    ExistsProductos = false;
                }

                List<LstProductsGroups> categorias = new List<LstProductsGroups>();
                List<Categorias> categorias1 = new List<Categorias>();
                
                // Runs after the product loop, so the groups hold the same product objects with
                // their flags already set.
                transSucursalInfo.Categorias?.ForEach(p =>
                {
                    var groupCategoria = new LstProductsGroups
                    {
                        ID = p.ID,
                        Categoria = p.categoria,
                    };

                    // OrderByDescending on disponible puts available products first and, being a
                    // stable sort, keeps the server order within each half. A category with no
                    // products yields an empty group.
                    var tempProductos = transSucursalInfo.Productos.FindAll(x => x.id_categoria == p.ID)?.OrderByDescending(productos => productos.disponible).ToList();

                    tempProductos?.ForEach(producto =>
                    {
                        groupCategoria.Add(producto);
                    });

                    categorias.Add(groupCategoria);

                    // Each entry starts unselected and shares its group object with the tab
                    // collection, so both point to the same products.
                    categorias1.Add(new Categorias
                    {
                        ID = p.ID,
                        Categoria = p.categoria,
                        IsSelected = false,
                        SucursalProductos = groupCategoria,
                    });
                });

                // New collections are assigned on every load, so both setters pass their reference
                // check and notify.
                TabCategorias = new ObservableCollection<LstProductsGroups>(categorias);

                Groups = new List<Categorias>(categorias1);

                showTuto?.Invoke();
            }
            catch (Exception e)
            {
                // An exception ends the load at the step that threw. Fields set before it keep
                // their new values, and showTuto is not raised.
                await Controller.CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "DetailsBusinessVM.cs", "LoadInfo"));
            }
        }

        private void ValidateStatusSucursal(SucursalInfo sucursalInfo, SucursalProducto producto)
        {
            // Available only when the branch has a current schedule marked open and the product
            // itself is available; a null Horario counts as closed. ColorAvailable is 1 when
            // available and 0.5 otherwise.
            if (sucursalInfo.Horario?.abierto == true && producto.disponible)
            {
                producto.IsAvailable = true;
                producto.ColorAvailable = decimal.One;
            }
            else
            {
                producto.IsAvailable = false;
                producto.ColorAvailable = new decimal(0.5);
            }
        }

        /// <summary>
        /// Turns a discount into a combo-list entry flagged IsDescuento rather than IsCombo, with
        /// price zero and the photo path prefixed by the API base URL. The prefix is added even
        /// when foto is empty.
        /// </summary>
        private SucursalCombos CastDescuento(SucursalDescuento d)
        {
            return new SucursalCombos()
            {
                ID = d.ID,
                codigo = d.codigo,
                foto = $"{Services.APIService.URL}/{d.foto}",
                IsCombo = false,
                IsDescuento = true,
                nombre = d.nombre,
                stock = d.stock,
                precio = decimal.Zero,
            };
        }

        /// <summary>
        /// Maps a rating from 1 to 10 onto five stars, with the full-star count equal to the rating
        /// halved and rounded up: 1 and 2 give one star, 7 and 8 give four, and 9 and 10 give five.
        /// Zero, negative values and values above 10 fall to default and show every star empty. The
        /// sucursal argument is not read.
        /// </summary>
        private void SetQualifySucursal(SucursalClienteLogIn sucursal, int calificacion)
        {
            switch (calificacion)
            {
                case 1:
                    Star1 = "star_full";
                    Star2 = "star_empty";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 2:
                    Star1 = "star_full";
                    Star2 = "star_empty";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 3:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 4:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 5:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 6:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 7:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_empty";
                    break;
                case 8:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_empty";
                    break;
                case 9:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_full";
                    break;
                case 10:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_full";
                    break;

                default:
                    Star1 = "star_empty";
                    Star2 = "star_empty";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
            }

            
        }

        /// <summary>
        /// Raises the Productos notification without replacing the list, so bindings re-read it
        /// after its items were changed in place.
        /// </summary>
        internal void UpdateView()
        {
            OnPropertyChanged("Productos");
        }

        /// <summary>
        /// Productos is cleared first, so a null selection leaves no products shown. Otherwise it
        /// becomes a new list of the AllProductos entries in that category, or null when
        /// AllProductos is null.
        /// </summary>
        internal void UpdateProductCat(SucursalCategoria selectedItem)
        {
            Productos = null;
            if (selectedItem == null)
                return;
            Productos = AllProductos?.FindAll(x => x.id_categoria == selectedItem.ID);
        }

        /// <summary>
        /// Public field behind TabCategorias; writing it directly skips the change notification.
        /// </summary>
        public ObservableCollection<LstProductsGroups> _categorias;

        public ObservableCollection<LstProductsGroups> TabCategorias
        {
            get => _categorias;
            set 
            {
                if (Equals(TabCategorias, value)) return;
                _categorias = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Category entries with their product groups, replaced as a whole by LoadInfo.
        /// </summary>
        List<Categorias> _groups = new List<Categorias>();
        public List<Categorias> Groups
        {
            get => _groups;
            set
            {
                if (Equals(Groups, value)) return;
                _groups = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument. Callers outside a setter, such as UpdateView, pass the name explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
