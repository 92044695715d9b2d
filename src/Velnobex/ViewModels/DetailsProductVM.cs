/*
 * Turns one ProductoDetalle into bindable display state for a product detail screen: name,
 * description, price text, favorite icon, branch image URL and five star glyphs, plus a rebuilt
 * list of option groups. The constructor fills the scalar properties. One of LoadConfigProduct,
 * LoadConfigProductByFavorite or loadComplementos then rebuilds ComplementosProductos. The first
 * pre-checks options from the product's own saved selections, the second from a list of option
 * IDs, and the third leaves everything unchecked. The setters return early on an unchanged value
 * and otherwise raise PropertyChanged through OnPropertyChanged, so bindings update only on real
 * changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class DetailsProductVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string _NombreProducto;
        /// <summary>
        /// Each property below follows one pattern: compare with the backing field, return if
        /// equal, else store and notify under the caller's name. The static string.Equals used for
        /// strings is ordinal and treats two nulls as equal.
        /// </summary>
        public string NombreProducto
        {
            get { return _NombreProducto; }
            set
            {
                if (string.Equals(_NombreProducto, value))
                    return;
                _NombreProducto = value;
                OnPropertyChanged();
            }
        }

        int _Calificacion;
        public int Calificacion
        {
            get { return _Calificacion; }
            set
            {
                if (_Calificacion == value)
                    return;
                _Calificacion = value;
                OnPropertyChanged();
            }
        }


        string _Descripcion;
        public string Descripcion
        {
            get { return _Descripcion; }
            set
            {
                if (string.Equals(_Descripcion, value))
                    return;
                _Descripcion = value;
                OnPropertyChanged();
            }
        }


        bool _Favorito;
        public bool Favorito
        {
            get { return _Favorito; }
            set
            {
                if (_Favorito == value)
                    return;
                _Favorito = value;
                OnPropertyChanged();
            }
        }


        string _FotoProducto;
        public string FotoProducto
        {
            get { return _FotoProducto; }
            set
            {
                if (string.Equals(_FotoProducto, value))
                    return;
                _FotoProducto = value;
                OnPropertyChanged();
            }
        }

        string _FotoSucursal;
        public string FotoSucursal
        {
            get { return _FotoSucursal; }
            set
            {
                if (string.Equals(_FotoSucursal, value))
                    return;
                _FotoSucursal = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Star1 to Star5 hold glyph strings read from the application resources and are set only
        /// by SetCalificacionProducto.
        /// </summary>
        string _Star1;
        public string Star1
        {
            get { return _Star1; }
            set
            {
                if (string.Equals(_Star1, value))
                    return;
                _Star1 = value;
                OnPropertyChanged();
            }
        }

        string _Star2;
        public string Star2
        {
            get { return _Star2; }
            set
            {
                if (string.Equals(_Star2, value))
                    return;
                _Star2 = value;
                OnPropertyChanged();
            }
        }

        string _Star3;
        public string Star3
        {
            get { return _Star3; }
            set
            {
                if (string.Equals(_Star3, value))
                    return;
                _Star3 = value;
                OnPropertyChanged();
            }
        }

        string _Star4;
        public string Star4
        {
            get { return _Star4; }
            set
            {
                if (string.Equals(_Star4, value))
                    return;
                _Star4 = value;
                OnPropertyChanged();
            }
        }

        string _Star5;
        public string Star5
        {
            get { return _Star5; }
            set
            {
                if (string.Equals(_Star5, value))
                    return;
                _Star5 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds already formatted currency text, not a number.
        /// </summary>
        string _Precio;
        public string Precio
        {
            get { return _Precio; }
            set
            {
                if (string.Equals(_Precio, value))
                    return;
                _Precio = value;
                OnPropertyChanged();
            }
        }

        int _costo;
        public int costo
        {
            get { return _costo; }
            set
            {
                if (_costo == value)
                    return;
                _costo = value;
                OnPropertyChanged();
            }
        }

        bool _isChecked;
        bool isChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Icon for the favorite state; the constructor assigns a resource URI string, which
        /// becomes an ImageSource through Xamarin.Forms' implicit string conversion.
        /// </summary>
        ImageSource _isFavorite;
        public ImageSource isFavorite
        {
            get { return _isFavorite; }
            set
            {
                if (Equals(_isFavorite, value))
                    return;
                _isFavorite = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty list rather than null, so the public property reads as empty until a
        /// load method runs.
        /// </summary>
        List<ProductoComplementos> _complementosProductos = new List<ProductoComplementos>();
        /// <summary>
        /// Compares by reference, since List does not override Equals, and raises notifications for
        /// both the public name and its own.
        /// </summary>
        List<ProductoComplementos> complementosProductos
        {
            get { return _complementosProductos; }
            set
            {
                if (Equals(_complementosProductos, value))
                    return;
                _complementosProductos = value;
                OnPropertyChanged(nameof(ComplementosProductos));
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// The setter forwards to the private property, so one assignment raises
        /// ComplementosProductos twice and complementosProductos once.
        /// </summary>
        public List<ProductoComplementos> ComplementosProductos
        {
            get { return complementosProductos; }
            set
            {
                if (Equals(ComplementosProductos, value))
                    return;
                complementosProductos = value;
                OnPropertyChanged();
            }
        }



        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters pass no argument; the
        /// private list setter passes the public name explicitly.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Maps the product into display properties step by step inside one try block; an exception
        /// at any step is caught, leaving that property and every later one at its default.
        /// </summary>
        public DetailsProductVM(ProductoDetalle productoDetalle)
        {
            try
            {
                this.NombreProducto = productoDetalle.NameProducto;
                this.Descripcion = productoDetalle.DescripcionProducto;
                // Stars are derived from the raw rating before Calificacion itself is stored.
                this.SetCalificacionProducto(productoDetalle.Calificacion);
                // A null or empty photo is stored as an empty string, so this binding never
                // receives null.
                this.FotoProducto = string.IsNullOrEmpty(productoDetalle.Foto) ? string.Empty : productoDetalle.Foto;
                this.Calificacion = productoDetalle.Calificacion;
                // A nonzero Importe takes precedence over Precio; both use the current culture's
                // currency format, e.g. Importe 0 and Precio 45.5 give "$45.50" under en-US.
                this.Precio = productoDetalle.Importe != 0 ? productoDetalle.Importe.ToString("C") : productoDetalle.Precio.ToString("C");
                this.isFavorite = productoDetalle.esFavorito ? "resource://Velnobex.Svg.icon_fav.svg" : "resource://Velnobex.Svg.icon_no_fav.svg";
                // A path containing "http" is used as is; anything else is prefixed with
                // APIService.URL and a slash. Contains runs before the emptiness test below, so a
                // null FotoSucursal throws here and the catch leaves FotoSucursal unset.
                var UrlImageSucursal = productoDetalle.FotoSucursal.Contains("http") ? productoDetalle.FotoSucursal : APIService.URL + "/" + productoDetalle.FotoSucursal;
                // An empty path yields an empty string rather than the bare base URL built above.
                this.FotoSucursal = string.IsNullOrEmpty(productoDetalle.FotoSucursal) ? string.Empty : UrlImageSucursal;
            }
            catch (System.Exception ex)
            {   
                // The message is captured but neither rethrown nor shown, so construction
                // completes even on bad input.
                var ms = ex.Message;
            }
        }

        /// <summary>
        /// Rebuilds the option groups, pre-checking options found in the product's saved
        /// selections. Groups and their options are both ordered by secuencia. Each group and
        /// option is copied into a new object, so the source lists are only read.
        /// </summary>
        public void LoadConfigProduct(ProductoDetalle productoDetalle)
        {
            List<ProductoComplementos> relCompletments = new List<ProductoComplementos>();
            // Keeps saved selections whose _IDProducto equals this product's _ID. The
            // null-conditional makes selected null only when ListcomplementosProductos is null; a
            // non-null list with no matches gives an empty list, which takes the else branch below
            // and checks nothing.
            var selected = productoDetalle.ListcomplementosProductos?.Where(x => x._IDProducto == productoDetalle._ID).ToList();
            // Precondition: complementosProductos must be non-null; there is no catch in this
            // method, so a null list throws to the caller.
            var respCompletments = productoDetalle.complementosProductos.OrderBy(x => x.secuencia);

            foreach (var item in respCompletments)
            {
                List<ProductoComplementos.RelComplementosLista> _IdRelComplementosLista = new List<ProductoComplementos.RelComplementosLista>();
                foreach (var itemRespuestas in item.relComplementosListas.OrderBy(x => x.secuencia))
                {
                    bool _IsCheckBox = item.tipo_seleccion == 2;
                    bool _IsCheckRadio = item.tipo_seleccion == 1;

                    // With no saved-selection list, every option is added unchecked whatever
                    // tipo_seleccion is. TextCosto is null for a free option and otherwise a
                    // currency suffix, e.g. costo 5 gives "(+$5.00)" under en-US.
                    if (selected == null)
                        _IdRelComplementosLista.Add(new ProductoComplementos.RelComplementosLista { Nombre = itemRespuestas.Nombre, ID = itemRespuestas.ID, id_lista_complemento = item.ID, costo = itemRespuestas.costo, TextCosto = itemRespuestas.costo == 0 ? null : "(+" + itemRespuestas.costo.ToString("C") + ")", GroupName = item.nombre });
                    else
                    {
                        // With a selection list, options are added only for tipo_seleccion 2
                        // (checkbox flag) or 1 (radio flag); a group of any other type ends up
                        // with no options.
                        if (_IsCheckBox)
                        {
                            // An option counts as chosen if any saved selection has idComplemento
                            // or IDComplementoResp equal to its ID.
                            bool _IsChecked = selected.Find(x => x.idComplemento == itemRespuestas.ID || x.IDComplementoResp == itemRespuestas.ID) != null;
                            // Checkbox options get a GroupName prefixed with the group ID, e.g. ID
                            // 12 and nombre "Salsas" give "12Salsas"; the other paths use the bare
                            // nombre.
                            _IdRelComplementosLista.Add(new ProductoComplementos.RelComplementosLista { Nombre = itemRespuestas.Nombre, ID = itemRespuestas.ID, id_lista_complemento = item.ID, costo = itemRespuestas.costo, TextCosto = itemRespuestas.costo == 0 ? null : "(+" + itemRespuestas.costo.ToString("C") + ")", IsChecked = _IsChecked, GroupName = item.ID + item.nombre });
                        }

                        if (_IsCheckRadio)
                        {
                            bool _IsChecked = selected.Find(x => x.idComplemento == itemRespuestas.ID || x.IDComplementoResp == itemRespuestas.ID) != null;

                            // Radio options carry their state in IsCheckedRadio rather than
                            // IsChecked.
                            _IdRelComplementosLista.Add(new ProductoComplementos.RelComplementosLista { Nombre = itemRespuestas.Nombre, ID = itemRespuestas.ID, id_lista_complemento = item.ID, costo = itemRespuestas.costo, TextCosto = itemRespuestas.costo == 0 ? null : "(+" + itemRespuestas.costo.ToString("C") + ")", IsCheckedRadio = _IsChecked, GroupName = item.nombre });
                        }
                    }
                }

                var _IsCheck = item.tipo_seleccion == 2;
                var _IsRadio = item.tipo_seleccion == 1;
                // Radio groups read "(Sólo 1)"; every other type shows its limit, e.g.
                // max_opciones 3 gives "(Máximo 3)".
                var _TextMaximo = item.tipo_seleccion == 1 ? "(Sólo 1)" : $"(Máximo {item.max_opciones})";
                // Only the fields named here carry over to the new group; the secuencia order
                // survives only as position in the list.
                relCompletments.Add(new ProductoComplementos()
                {
                    ID = item.ID,
                    fecha = item.fecha,
                    activo = item.activo,
                    id_producto = item.id_producto,
                    id_socio = item.id_socio,
                    id_sucursal = item.id_sucursal,
                    usuario = item.usuario,
                    nombre = item.nombre,
                    obligatorio = item.obligatorio,
                    max_opciones = item.max_opciones,
                    TextMaximo = _TextMaximo,
                    relComplementosListas = _IdRelComplementosLista,
                    tipo_seleccion = item.tipo_seleccion,
                    IsCheck = _IsCheck,
                    IsRadio = _IsRadio
                });
            }

            // Equality is by reference, so this pair produces two notification rounds: one setting
            // the binding to null, then one with the new groups.
            this.ComplementosProductos = null;
            this.ComplementosProductos = relCompletments;
        }

        /// <summary>
        /// Same rebuild as LoadConfigProduct, but the selection comes from a list of option IDs.
        /// Only the groups are sorted by secuencia; options keep their source order. Any exception,
        /// for example from a null idsSelected, is swallowed, and ComplementosProductos keeps its
        /// previous value.
        /// </summary>
        internal void LoadConfigProductByFavorite(ProductoDetalle productoDetalle, List<long> idsSelected)
        {
            try
            {


                List<ProductoComplementos> relCompletments = new List<ProductoComplementos>();
               
                foreach (var itemRespuestasProducts in productoDetalle.complementosProductos.OrderBy(x => x.secuencia))
                {
                    List<ProductoComplementos.RelComplementosLista> _IdRelComplementosLista = new List<ProductoComplementos.RelComplementosLista>();
                    // Only the checkbox type is tested; a selected option in a group of any other
                    // type is marked through IsCheckedRadio.
                    bool _IsCheckBox = itemRespuestasProducts.tipo_seleccion.Equals(2);

                    foreach (var itemRespuestas in itemRespuestasProducts.relComplementosListas)
                    {
                        // Find returns default(long), 0, when no ID matches, so 0 means
                        // unselected; an option whose own ID is 0 is therefore never pre-checked.
                        var rId = idsSelected.Find(id => id == itemRespuestas.ID);
                        // Unselected options are added for every group type, unlike the selection
                        // branch of LoadConfigProduct.
                        if (rId.Equals(0))
                            _IdRelComplementosLista.Add(new ProductoComplementos.RelComplementosLista { Nombre = itemRespuestas.Nombre, ID = itemRespuestas.ID, id_lista_complemento = itemRespuestasProducts.ID, costo = itemRespuestas.costo, TextCosto = itemRespuestas.costo == 0 ? null : "(+" + itemRespuestas.costo.ToString("C") + ")", GroupName = itemRespuestasProducts.nombre });
                        else
                        {
                            // Checkbox groups take the same ID-prefixed GroupName as in
                            // LoadConfigProduct.
                            if (_IsCheckBox)
                                _IdRelComplementosLista.Add(new ProductoComplementos.RelComplementosLista { Nombre = itemRespuestas.Nombre, ID = itemRespuestas.ID, id_lista_complemento = itemRespuestasProducts.ID, costo = itemRespuestas.costo, TextCosto = itemRespuestas.costo == 0 ? null : "(+" + itemRespuestas.costo.ToString("C") + ")", IsChecked = true, GroupName = itemRespuestasProducts.ID + itemRespuestasProducts.nombre });
                            else
                                _IdRelComplementosLista.Add(new ProductoComplementos.RelComplementosLista { Nombre = itemRespuestas.Nombre, ID = itemRespuestas.ID, id_lista_complemento = itemRespuestasProducts.ID, costo = itemRespuestas.costo, TextCosto = itemRespuestas.costo == 0 ? null : "(+" + itemRespuestas.costo.ToString("C") + ")", IsCheckedRadio = true, GroupName = itemRespuestasProducts.nombre });
                        }
                    }
                    var _IsCheck = itemRespuestasProducts.tipo_seleccion == 2;
                    var _IsRadio = itemRespuestasProducts.tipo_seleccion == 1;
                    var _TextMaximo = itemRespuestasProducts.tipo_seleccion == 1 ? "(Sólo 1)" : $"(Máximo {itemRespuestasProducts.max_opciones})";
                    relCompletments.Add(new ProductoComplementos()
                    {
                        ID = itemRespuestasProducts.ID,
                        fecha = itemRespuestasProducts.fecha,
                        activo = itemRespuestasProducts.activo,
                        id_producto = itemRespuestasProducts.id_producto,
                        id_socio = itemRespuestasProducts.id_socio,
                        id_sucursal = itemRespuestasProducts.id_sucursal,
                        usuario = itemRespuestasProducts.usuario,
                        nombre = itemRespuestasProducts.nombre,
                        obligatorio = itemRespuestasProducts.obligatorio,
                        max_opciones = itemRespuestasProducts.max_opciones,
                        TextMaximo = _TextMaximo,
                        relComplementosListas = _IdRelComplementosLista,
                        tipo_seleccion = itemRespuestasProducts.tipo_seleccion,
                        IsCheck = _IsCheck,
                        IsRadio = _IsRadio
                    });
                }

                // Same null-then-list assignment as LoadConfigProduct.
                this.ComplementosProductos = null;
                this.ComplementosProductos = relCompletments;
            }
            catch (System.Exception)
            {
            }
        }



        /// <summary>
        /// Builds the groups with nothing pre-checked and every GroupName set to the bare nombre.
        /// It assigns the list directly without the null step. It has no catch, so a null
        /// complementosProductos or relComplementosListas throws to the caller.
        /// </summary>
        public void loadComplementos(ProductoDetalle productoDetalle)
        {
            List<ProductoComplementos> relCompletments = new List<ProductoComplementos>();

            foreach (var item in productoDetalle.complementosProductos.OrderBy(x => x.secuencia))
            {
                List<ProductoComplementos.RelComplementosLista> _IdRelComplementosLista = new List<ProductoComplementos.RelComplementosLista>();
                // This foreach has a single-statement body, the Add; the code from _IsCheckBox
                // onward runs once per group, after all its options are collected.
                foreach (var itemRespuestas in item.relComplementosListas.OrderBy(x => x.secuencia))
                    _IdRelComplementosLista.Add(new ProductoComplementos.RelComplementosLista
                    {
                        Nombre = itemRespuestas.Nombre,
                        ID = itemRespuestas.ID,
                        id_lista_complemento = item.ID,
                        costo = itemRespuestas.costo,
                        TextCosto = itemRespuestas.costo == 0 ? null : "(+" + itemRespuestas.costo.ToString("C") + ")",
                        GroupName = item.nombre
                    });
                    
                    // The flags and the limit text follow the same rules as in LoadConfigProduct.
                    bool _IsCheckBox = item.tipo_seleccion == 2;
                    bool _IsCheckRadio = item.tipo_seleccion == 1;
                    string selectedMax = item.tipo_seleccion == 1 ? "(Sólo 1)" : $"(Máximo {item.max_opciones})";

                    relCompletments.Add(new ProductoComplementos()
                    {
                        ID = item.ID,
                        fecha = item.fecha,
                        activo = item.activo,
                        id_producto = item.id_producto,
                        id_socio = item.id_socio,
                        id_sucursal = item.id_sucursal,
                        usuario = item.usuario,
                        nombre = item.nombre,
                        obligatorio = item.obligatorio,
                        max_opciones = item.max_opciones,
                        TextMaximo = selectedMax,
                        relComplementosListas = _IdRelComplementosLista,
                        tipo_seleccion = item.tipo_seleccion,
                        IsCheck = _IsCheckBox,
                        IsRadio = _IsCheckRadio
                });
            }

            ComplementosProductos = relCompletments;
        }



        /// <summary>
        /// Fills ceil(n/2) of five stars: ratings 1 and 2 fill one, 3 and 4 fill two, and so on up
        /// to 9 and 10, which fill all five; e.g. 7 gives four filled stars.
        /// </summary>
        void SetCalificacionProducto(int calificacion)
        {
            switch (calificacion)
            {
                case 1:
                    // Glyphs are looked up by key in Application.Current.Resources and cast to
                    // string, so both keys must exist and hold strings, or this throws.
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

                // Zero, negative values and values above 10 all show five empty stars.
                default:
                    Star1 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    Star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
                    break;
            }

        }
    }
}
