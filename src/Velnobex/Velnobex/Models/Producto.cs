/*
 * Defines a bindable product model that LiteDB stores through ProductoDAO and that Newtonsoft.Json
 * maps from server data. It also defines extension methods that reshape order complements for
 * product-detail and cart use. Each Producto setter skips equal values before storing and raising
 * change notifications. Several setters also announce derived properties such as import, imgExist
 * and isExpand. Update picks between deleting and rewriting the stored record from cantidad, so
 * the quantity must be set before it is called. ProductosSearchResponse reuses the whole model and
 * adds search and branch-status fields.
 */
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Models.Carrito;

namespace Velnobex.Models
{
    /// <summary>
    /// Holds one product's catalog, cart and display state. Almost every property notifies through
    /// the base class's OnPropertyChanged, and only isExpand also uses this class's own
    /// PropertyChanged event.
    /// </summary>
    public class Producto : BaseViewModel, INotifyPropertyChanged
    {
        #region Variables de propiedades
        private string _cID;
        private int _IDServer;
        private Guid _idsucursal;
        private int _idcombo;
        private int _idsocio;
        private string _idproducto;
        private string _nombre;
        private string _descripcion;
        private int _idcategoria;
        private string _marca;
        private decimal _costo;
        private decimal _precio;
        private int _stock;
        /// <summary>
        /// _activo, _IsProducto, _ShowDescripcion, _IsEditable and _disponible start as true, so a
        /// product built with new Producto() is active, editable and shows its description until a
        /// caller changes them.
        /// </summary>
        private bool _activo = true;
        private bool _venderSinStock;
        private int _calificacion;
        private string _categoria;
        private List<FotosProducto> _fotos;
        private string _foto;
        private int _cantidad;
        private bool _expand;
        private string _star1;
        private string _star2;
        private string _star3;
        private string _star4;
        private string _star5;
        private decimal _importe;
        private bool _IsCombo;

        private bool _IsDescuento;
        private bool _IsProducto = true;
        /// <summary>
        /// Starts as an empty string, so a fresh product's comentario is not null until a caller
        /// assigns null.
        /// </summary>
        private string _comentario = string.Empty;
        private string _complementos;
        private string _iconFavorito;
        private bool _esFavorito = false;
        private bool _ExistsComentario = false;
        private bool _ExistsComplemento = false;
        private List<long> _Complementos;
        private bool _ShowDescripcion = true;
        private bool _IsEditable = true;
        private bool _disponible = true;
        private List<ComplementoDetalle> _DetalleComplementos;
        private bool _HasComplementos = false;
        /// <summary>
        /// Starts as an empty list so HasComplementosProductos can read Count on a fresh instance.
        /// </summary>
        private List<Complemento> _complementosProducto = new List<Complemento>();
        private bool _IsUpdated = false;

        #endregion Variables de propiedades
        #region Propiedades publicas para main

        /// <summary>
        ///  GUID
        /// </summary>
        [BsonId]
        public string _ID
        {
            get { return _cID; }
            set
            {
                // An ordinal comparison means values that differ only in case count as a change,
                // while an equal value returns without notifying. The simple setters below use the
                // same check, then store, then notify order.
                if (!string.Equals(_cID, value, StringComparison.Ordinal))
                {
                    _cID = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// This is the server-side numeric ID, read from and written to JSON under the key "ID". It
        /// is separate from _ID, which LiteDB uses as the document key.
        /// </summary>
        [JsonProperty("ID")]
        public int IDServer
        {
            get { return _IDServer; }
            set
            {
                if (_IDServer != value)
                {
                    _IDServer = value;
                    OnPropertyChanged();
                }
            }
        }

        public Guid id_sucursal
        {
            get { return _idsucursal; }
            // Guid.Equals compares by value, so assigning an equal GUID from another instance
            // raises nothing.
            set { if (_idsucursal.Equals(value)) { return; } _idsucursal = value; OnPropertyChanged(); }
        }

        public int id_combo
        {
            get { return _idcombo; }
            set { if (_idcombo.Equals(value)) { return; } _idcombo = value; OnPropertyChanged(); }
        }

        public int id_socio
        {
            get { return _idsocio; }
            set { if (_idsocio.Equals(value)) { return; } _idsocio = value; OnPropertyChanged(); }
        }

        public string idProducto
        {
            get { return _idproducto; }
            set { if (string.Equals(_idproducto, value, StringComparison.Ordinal)) { return; } _idproducto = value; OnPropertyChanged(); }
        }

        public string nombre
        {
            get { return _nombre; }
            set { if (string.Equals(_nombre, value, StringComparison.Ordinal)) { return; } _nombre = value; OnPropertyChanged(); }
        }

        public string descripcion
        {
            get { return _descripcion; }
            set { if (string.Equals(_descripcion, value, StringComparison.Ordinal)) { return; } _descripcion = value; OnPropertyChanged(); }
        }

        public int id_categoria
        {
            get { return _idcategoria; }
            set { if (_idcategoria.Equals(value)) { return; } _idcategoria = value; OnPropertyChanged(); }
        }

        public string marca
        {
            get { return _marca; }
            set { if (string.Equals(_marca, value, StringComparison.Ordinal)) { return; } _marca = value; OnPropertyChanged(); }
        }

        public decimal costo
        {
            get { return _costo; }
            set { if (_costo.Equals(value)) { return; } _costo = value; OnPropertyChanged(); }
        }

        public virtual decimal precio
        {
            get { return _precio; }
            set
            {
                if (_precio.Equals(value))
                {
                    return;
                }
                _precio = value;
                // import is computed from precio and has no setter, so it is announced here to
                // keep a bound line total in step with the price.
                OnPropertyChanged(nameof(import));
                OnPropertyChanged();
            }
        }

        public int stock
        {
            get { return _stock; }
            set { if (_stock.Equals(value)) { return; } _stock = value; OnPropertyChanged(); }
        }

        public bool activo
        {
            get { return _activo; }
            set { if (_activo.Equals(value)) { return; } _activo = value; OnPropertyChanged(); }
        }

        public bool venderSinStock
        {
            get { return _venderSinStock; }
            set { if (_venderSinStock.Equals(value)) { return; } _venderSinStock = value; OnPropertyChanged(); }
        }

        public int calificacion
        {
            get { return _calificacion; }
            set { if (_calificacion.Equals(value)) { return; } _calificacion = value; OnPropertyChanged(); }
        }

        public string categoria
        {
            get { return _categoria; }
            set { if (string.Equals(_categoria, value, StringComparison.Ordinal)) { return; } _categoria = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// This property is excluded from JSON. Its getter reads the private expand property. The
        /// setter writes through expand, whose setter already raises isExpand and expand. It then
        /// raises again through this class's own PropertyChanged event and through the base
        /// OnPropertyChanged.
        /// </summary>
        [JsonIgnore]
        public bool isExpand
        {
            get { return expand; }
            set { if (isExpand == value) { return; } expand = value; OnPropertyChange(); OnPropertyChanged(); }
        }

        public List<FotosProducto> Fotos
        {
            get => _fotos;
            set
            {
                // object.Equals on lists compares references. Assigning the same instance raises
                // nothing, and adding or removing items in place raises nothing either, so assign
                // a new list to notify. This holds for every list property in this class.
                if (Equals(Fotos, value))
                {
                    return;
                }

                _fotos = value;
                OnPropertyChanged();
            }
        }

        public string foto
        {
            get { return _foto; }
            set
            {
                if (string.Equals(_foto, value, StringComparison.Ordinal))
                {
                    return;
                }
                _foto = value;
                // imgExist is read from foto, so it is announced together with it.
                OnPropertyChanged(nameof(imgExist));
                OnPropertyChanged();
            }
        }

        public bool imgExist
        {
            get
            {
                var existe = false;
                // Only a non-null, non-empty foto counts. A string of spaces still reports true.
                if (this.foto != null && this.foto != "")
                {
                    existe = true;
                }
                return existe;
            }
        }

        /// <summary>
        /// Reads and writes pass straight to the private _cant, which holds the change check and
        /// the notifications.
        /// </summary>
        public virtual int cantidad
        {
            get
            {
                return this._cant;
            }
            set
            {
                this._cant = value;
            }
        }

        private int _cant
        {
            get { return _cantidad; }
            set
            {
                if (_cantidad.Equals(value))
                {
                    return;
                }
                _cantidad = value;
                // One quantity change raises cantidad, import and _cant. For example, cantidad 3
                // with precio 25.50 makes import 76.50.
                OnPropertyChanged(nameof(cantidad));
                OnPropertyChanged(nameof(import));
                OnPropertyChanged();
            }
        }

        private bool expand
        {
            get { return _expand; }
            set
            {
                if (_expand.Equals(value))
                {
                    return;
                }
                _expand = value;
                // Announcing isExpand here keeps bindings on the public name current when only
                // expand is assigned.
                OnPropertyChanged(nameof(isExpand));
                OnPropertyChanged();
            }
        }

        public string star1
        {
            get { return _star1; }
            set
            {
                if (string.Equals(_star1, value, StringComparison.Ordinal))
                {
                    return;
                }
                _star1 = value;
                OnPropertyChanged();
            }
        }

        public string star2
        {
            get { return _star2; }
            set
            {
                if (string.Equals(_star2, value, StringComparison.Ordinal))
                {
                    return;
                }
                _star2 = value;
                OnPropertyChanged();
            }
        }

        public string star3
        {
            get { return _star3; }
            set
            {
                if (string.Equals(_star3, value, StringComparison.Ordinal))
                {
                    return;
                }
                _star3 = value;
                OnPropertyChanged();
            }
        }

        public string star4
        {
            get { return _star4; }
            set
            {
                if (string.Equals(_star4, value, StringComparison.Ordinal))
                {
                    return;
                }
                _star4 = value;
                OnPropertyChanged();
            }
        }

        public string star5
        {
            get { return _star5; }
            set
            {
                if (string.Equals(_star5, value, StringComparison.Ordinal))
                {
                    return;
                }
                _star5 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is a stored amount, distinct from the computed import. It holds only what was last
        /// assigned and does not follow cantidad or precio.
        /// </summary>
        public virtual decimal Importe
        {
            get
            {
                return this.importe;
            }
            set
            {
                this.importe = value;
            }
        }

        public bool IsCombo
        {
            get => _IsCombo;
            set
            {
                if (_IsCombo == value)
                {
                    return;
                }

                _IsCombo = value;
                OnPropertyChanged();
            }
        }

        public bool IsDescuento
        {
            get => _IsDescuento;
            set
            {
                if (_IsDescuento == value)
                {
                    return;
                }

                _IsDescuento = value;
                OnPropertyChanged();
            }
        }

        public bool IsProducto
        {
            get => _IsProducto;
            set
            {
                if (_IsProducto == value)
                {
                    return;
                }

                _IsProducto = value;
                OnPropertyChanged();
            }
        }

        private decimal importe
        {
            get { return _importe; }
            set
            {
                if (_importe.Equals(value))
                {
                    return;
                }
                _importe = value;
                // Raises the public Importe first, then the private importe.
                OnPropertyChanged(nameof(Importe));
                OnPropertyChanged();
            }
        }

        public decimal import
        {
            get
            {
                // Computed on every read with no backing field. It is zero whenever cantidad is 0
                // and negative when cantidad is negative.
                return cantidad * precio;
            }

        }

        public string comentario
        {
            get { return _comentario; }
            set
            {
                if (string.Equals(_comentario, value, StringComparison.Ordinal)) { return; }
                _comentario = value;
                OnPropertyChanged();

            }
        }

        public string complementos
        {
            get { return _complementos; }
            set
            {
                if (string.Equals(_complementos, value, StringComparison.Ordinal)) { return; }
                _complementos = value;
                OnPropertyChanged();

            }
        }

        public string iconFavorito
        {
            get { return _iconFavorito; }
            set
            {
                if (string.Equals(_iconFavorito, value, StringComparison.Ordinal)) { return; }
                _iconFavorito = value;
                OnPropertyChanged();

            }
        }

        public bool esFavorito
        {
            get => _esFavorito;
            set
            {
                if (_esFavorito == value)
                {
                    return;
                }

                _esFavorito = value;
                OnPropertyChanged();
            }
        }

        public bool ExistsComentario
        {
            get => _ExistsComentario;
            set
            {
                if (_ExistsComentario == value)
                {
                    return;
                }

                _ExistsComentario = value;
                OnPropertyChanged();
            }
        }

        public bool ExistsComplemento
        {
            get => _ExistsComplemento;
            set
            {
                if (_ExistsComplemento == value)
                {
                    return;
                }

                _ExistsComplemento = value;
                OnPropertyChanged();
            }
        }

        public List<long> Complementos
        {
            get => _Complementos;
            set
            {
                if (Equals(this.Complementos, value))
                {
                    return;
                }

                _Complementos = value;
                OnPropertyChanged();
            }
        }

        public bool ShowDescripcion
        {
            get => _ShowDescripcion;
            set
            {
                if (_ShowDescripcion == value)
                {
                    return;
                }

                _ShowDescripcion = value;
                OnPropertyChanged();
            }
        }

        public bool IsEditable
        {
            get => _IsEditable;
            set
            {
                if (_IsEditable == value)
                {
                    return;
                }

                _IsEditable = value;
                OnPropertyChanged();
            }
        }

        public bool disponible
        {
            get => _disponible;
            set
            {
                if (_disponible == value)
                {
                    return;
                }

                _disponible = value;
                OnPropertyChanged();
            }
        }

        public List<ComplementoDetalle> DetalleComplementos
        {
            get => _DetalleComplementos;
            set
            {
                if (Equals(DetalleComplementos, value))
                {
                    return;
                }

                _DetalleComplementos = value;
                OnPropertyChanged();
            }
        }

        public bool HasComplementos
        {
            get => _HasComplementos;
            set
            {
                if (_HasComplementos == value)
                {
                    return;
                }

                _HasComplementos = value;
                OnPropertyChanged();
            }
        }

        public List<Complemento> complementosProducto
        {
            get => _complementosProducto;
            set
            {
                if (Equals(complementosProducto, value))
                {
                    return;
                }

                _complementosProducto = value;
                // HasComplementosProductos depends on this list's Count, so it is raised with the
                // list. Changing the list in place announces neither.
                OnPropertyChanged(nameof(HasComplementosProductos));
                OnPropertyChanged();
            }
        }

        public bool IsUpdated {
            get => _IsUpdated;
            set {
                if (_IsUpdated == value) {
                    return;
                }
                _IsUpdated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads Count directly, so complementosProducto must not be set to null before this is
        /// read.
        /// </summary>
        public bool HasComplementosProductos => this.complementosProducto.Count > 0;
        #endregion Propiedades publicas para main
        #region Metodos
        /// <summary>
        /// Starts with an empty delegate, so OnPropertyChange can invoke it without a null check
        /// even when nothing is subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        /// <summary>
        /// Raises this class's own PropertyChanged event. CallerMemberName fills in the calling
        /// property's name when none is passed.
        /// </summary>
        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Syncs this product with the LiteDB collection exposed by ProductoDAO.Instance, matching
        /// the stored document by _ID.
        /// </summary>
        public virtual void Update()
        {
            // A quantity of exactly zero removes the record. Any other value, including a negative
            // one, takes the update branch.
            if (cantidad == 0)
            {
                ProductoDAO.Instance.Collection.Delete(x => x._ID == this._ID);
            }
            else
            {
                // LiteDB's Update replaces the document whose BsonId equals _ID and does not
                // insert one that is missing.
                ProductoDAO.Instance.Collection.Update(this);
            }
        }
        #endregion Metodos
    }

    /// <summary>
    /// Extension methods that convert complement data between the order line, product-detail and
    /// cart shapes.
    /// </summary>
    public static class ProductoExtension
    {
        /// <summary>
        /// Builds one ComplementoDetalle for each order complement that has at least one option
        /// tied to this order line. Options are matched by comparing id_pedido_producto with
        /// pedidoProducto.ID. A null pedidoProducto or null Complementos yields an empty list.
        /// </summary>
        public static List<ComplementoDetalle> GetComplementos(this Producto Productos,
                                                               PedidoProducto pedidoProducto)
        {
            var detalle = new List<ComplementoDetalle>();
            if (pedidoProducto != null)
            {
                if (pedidoProducto.Complementos != null)
                {
                    foreach (var complementoPed in pedidoProducto.Complementos)
                    {
                        // FindAll returns a new list and leaves the complement's own option list
                        // untouched. Complements with no matching option are skipped.
                        var selected = complementoPed.ProductosComplementos
                            .FindAll(x => x.id_pedido_producto == pedidoProducto.ID);
                        if (selected.Count > 0)
                        {
                            // ComplementosString joins only the matched descriptions, so "Queso"
                            // and "Tocino" become "Queso, Tocino". ProductosComplementos is given
                            // the complement's whole option list rather than the matched subset.
                            var comp = new ComplementoDetalle
                            {
                                ID = complementoPed.ID,
                                id_producto = pedidoProducto.id_producto,
                                Titulo = complementoPed.nombre,
                                ComplementosString = string.Join(", ", selected.Select(x => x.descripcion)),
                                ProductosComplementos = complementoPed.ProductosComplementos
                            };
                            detalle.Add(comp);
                        }
                    }
                }
            }
            return detalle;
        }

        /// <summary>
        /// Flattens DetalleComplementos into one ListComplementosSelected for each entry in every
        /// detail's ProductosComplementos. A null producto or a null DetalleComplementos yields an
        /// empty list.
        /// </summary>
        public static List<ProductoComplementos.ListComplementosSelected> CastComplementos(this Producto producto)
        {
            var lista = new List<ProductoComplementos.ListComplementosSelected>();
            if (producto != null)
            {
                if (producto.DetalleComplementos != null)
                {
                    foreach (var complementos in producto.DetalleComplementos)
                    {
                        foreach (var targetelemento in complementos.ProductosComplementos)
                        {
                            // Each call creates a fresh GUID for _ID, so repeated calls on the
                            // same product produce records with different IDs. A null costo
                            // becomes 0.
                            var re = new ProductoComplementos.ListComplementosSelected
                            {
                                _ID = Guid.NewGuid().ToString(),
                                IDComplementoResp = targetelemento.id_rel_complemento_lista,
                                IDProducto = complementos.id_producto,
                                idComplemento = complementos.ID,
                                costo = targetelemento.costo.GetValueOrDefault(),
                                Nombre = targetelemento.descripcion
                            };
                            lista.Add(re);
                        }
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Turns complement details into cart Complemento rows, one per option entry. Each row is
        /// tagged with this product's IDServer and the order's cart ID.
        /// </summary>
        public static List<Complemento> CastComplementosCarrito(this Producto producto, PedidoInfo pedido, List<ComplementoDetalle> complementoDetalles)
        {
            var lista = new List<Complemento>();
            // Any exception is caught and the rows built before it are returned, so a failure can
            // yield an empty or partial list. Examples are a null complementoDetalles, pedido or
            // producto.
            try
            {
                foreach (var complementos in complementoDetalles)
                {
                    foreach (var targetelemento in complementos.ProductosComplementos)
                    {
                        // id_carrito falls back to 0 when the order has no cart. id_complemento is
                        // narrowed with an explicit int cast, and nombre falls back to an empty
                        // string. A null costo becomes 0 after conversion to double.
                        var complemento = new Complemento
                        {
                            id_carrito = pedido.carrito?.ID ?? 0,
                            id_producto = producto.IDServer,
                            id_complemento = (int)targetelemento.id_complemento,
                            id_complemento_resp = targetelemento.id_rel_complemento_lista,
                            nombre = complementos.Titulo ?? string.Empty,
                            descripcion = targetelemento.descripcion,
                            costo = (double)targetelemento.costo.GetValueOrDefault()
                        };
                        lista.Add(complemento);
                    }
                }
            }
            catch (Exception)
            {
            }
            return lista;
        }
    }

    /// <summary>
    /// Pairs a product id with one photo string.
    /// </summary>
    public class FotosProducto
    {
        public int id_producto { get; set; }

        public string foto { get; set; }
    }

    /// <summary>
    /// A search-result variant of Producto that adds filter, branch and label fields. It inherits
    /// every product property, the notifications and Update.
    /// </summary>
    public class ProductosSearchResponse : Producto
    {
        private int _tipoFiltro;
        /// <summary>
        /// action starts true, while the other added fields start at their defaults.
        /// </summary>
        private bool _action = true;
        private bool _sinExistenciasChecked;
        private string _sucursal;
        private string _textLabel;
        private bool? _abierta;

        public int tipo_filtro
        {
            get => _tipoFiltro;
            set
            {
                if (_tipoFiltro == value)
                {
                    return;
                }

                _tipoFiltro = value;
                OnPropertyChanged();
            }
        }

        public bool action
        {
            get => _action;
            set
            {
                if (_action == value)
                {
                    return;
                }

                _action = value;
                OnPropertyChanged();
            }
        }

        public bool sinExistencias
        {
            get => _sinExistenciasChecked;
            set
            {
                if (_sinExistenciasChecked == value)
                {
                    return;
                }

                _sinExistenciasChecked = value;
                OnPropertyChanged();
            }
        }

        public string sucursal
        {
            get => _sucursal;
            set
            {
                // The string == operator compares ordinally, matching the string.Equals checks
                // used in Producto.
                if (_sucursal == value)
                {
                    return;
                }

                _sucursal = value;
                OnPropertyChanged();
            }
        }

        public string textLabel
        {
            get => _textLabel;
            set
            {
                if (_textLabel == value)
                {
                    return;
                }

                _textLabel = value;
                OnPropertyChanged();
            }
        }

        public bool? abierta
        {
            get => _abierta;
            set
            {
                // Nullable equality treats null as equal only to null, so a move between null and
                // false counts as a change.
                if (_abierta == value)
                {
                    return;
                }

                _abierta = value;
                // SucursalIsClosed is derived from abierta and is raised with it.
                OnPropertyChanged(nameof(SucursalIsClosed));
                OnPropertyChanged();
            }
        }

        public bool SucursalIsClosed
        {
            get
            {
                // Reports closed only when abierta is explicitly false. So abierta = false gives
                // true, while abierta = true or null gives false.
                return this.abierta.HasValue ? !this.abierta.Value : false;
            }
        }
    }
}
