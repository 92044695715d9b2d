/*
 * Models one cart line as a bindable object derived from BaseViewModel. Each setter ignores equal
 * values. On a real change it raises change notifications for its own property and for the
 * read-only properties computed from it. A line counts as a product when id_producto has a value,
 * and otherwise as a combo. Its complementos text comes from the ConcatCamplements extension
 * below, which groups the product's complements by name. Display-only values are marked with
 * Newtonsoft's JsonIgnore.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Velnobex.ViewModels;

namespace Velnobex.Models.Carrito
{
    public class CarritoDetalle : BaseViewModel
    {

        private Int64? _ID;
        public Int64? ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                // Returning early on an equal value stops bindings from refreshing without need.
                // Each backing-field setter below repeats this check.
                if (this._ID == value)
                    return;
                this._ID = value;
                this.OnPropertyChanged(nameof(ID));
            }
        }

        private Int64? _id_carrito;
        public Int64? id_carrito
        {
            get
            {
                return this._id_carrito;
            }
            set
            {
                if (this._id_carrito == value)
                    return;
                this._id_carrito = value;
                this.OnPropertyChanged(nameof(id_carrito));
            }
        }

        private Int64? _id_producto;
        public Int64? id_producto
        {
            get
            {
                return this._id_producto;
            }
            set
            {
                if (this._id_producto == value)
                    return;
                this._id_producto = value;
                // IsProduct, IsCombo, complementos, HasComplementos, ShowDescription and
                // HasComentario all depend on whether id_producto has a value. They are notified
                // before id_producto itself.
                this.OnPropertyChanged(nameof(IsProduct));
                this.OnPropertyChanged(nameof(IsCombo));
                this.OnPropertyChanged(nameof(complementos));
                this.OnPropertyChanged(nameof(HasComplementos));
                this.OnPropertyChanged(nameof(ShowDescription));
                this.OnPropertyChanged(nameof(HasComentario));

                this.OnPropertyChanged(nameof(id_producto));
            }
        }

        private Int64? _id_combo;
        public Int64? id_combo
        {
            get
            {
                return this._id_combo;
            }
            set
            {
                if (this._id_combo == value)
                    return;
                this._id_combo = value;
                this.OnPropertyChanged(nameof(id_combo));
            }
        }


        private ProductoCarrito _producto;
        public ProductoCarrito producto
        {
            get
            {
                return this._producto;
            }
            set
            {
                if (this._producto == value)
                    return;
                this._producto = value;
                // complementos reads producto.complementos and IsEditable reads
                // producto.IsEditable. Only assigning producto raises these notifications. Changes
                // made inside the existing producto object do not.
                this.OnPropertyChanged(nameof(complementos));
                this.OnPropertyChanged(nameof(HasComplementos));
                this.OnPropertyChanged(nameof(ShowDescription));
                this.OnPropertyChanged(nameof(IsEditable));
                this.OnPropertyChanged(nameof(producto));
            }
        }
        private ComboCarrito _comboCarrito;
        public ComboCarrito comboCarrito
        {
            get => _comboCarrito;
            set
            {
                if (this._comboCarrito == value)
                    return;
                this._comboCarrito = value;
                this.OnPropertyChanged(nameof(comboCarrito));
            }
        }

        private bool? _nuevo;
        public bool? nuevo
        {
            get => _nuevo;
            set
            {
                if (this._nuevo == value)
                    return;
                this._nuevo = value;
                this.OnPropertyChanged(nameof(nuevo));

            }
        }

        private bool? _eliminar;
        public bool? eliminar
        {
            get =>_eliminar;
            set
            {
                if (this._eliminar == value)
                    return;
                this._eliminar = value;
                this.OnPropertyChanged(nameof(eliminar));
            }
        }

        /// <summary>
        /// A line whose id_producto is null is treated as a combo, even when id_combo is also null.
        /// </summary>
        [JsonIgnore]
        public bool IsProduct => id_producto.HasValue;
        public bool IsCombo => !IsProduct;
        private double _importe;
        [JsonIgnore]
        public double importe
        {
            get => _importe;
            set
            {
                if (_importe == value)
                    return;
                _importe = value;
                this.OnPropertyChanged(nameof(importe));
            }
        }

        /// <summary>
        /// Virtual wrapper over the private cant. Assigning the same count twice raises no
        /// notification, because cant's setter compares first.
        /// </summary>
        [JsonIgnore]
        public virtual int cantidad
        {
            get => cant;
            set => cant = value;
        }
        private int _cant;
        /// <summary>
        /// Raises notifications for both cantidad and cant, so bindings on either name refresh.
        /// </summary>
        private int cant
        {
            get => _cant;
            set
            {
                if (_cant == value)
                    return;
                _cant = value;
                this.OnPropertyChanged(nameof(cantidad));
                this.OnPropertyChanged(nameof(cant));
            }
        }


        [JsonIgnore]
        public string complementos
        {
            get
            {
                // Combo lines yield an empty string. A null producto or a null complement list is
                // treated as an empty list, which also gives "".
                if (!IsProduct)
                    return string.Empty;
                return this.ConcatCamplements(producto?.complementos ?? new System.Collections.Generic.List<Complemento>());
            }
        }



        private string _descripcion = string.Empty;
        [JsonIgnore]
        public string descripcion
        {
            get => _descripcion;
            set
            {
                // The ordinal comparison means a change of letter case counts as a change and
                // raises a notification.
                if (string.Equals(_descripcion, value, StringComparison.Ordinal))
                    return;

                _descripcion = value;
                this.OnPropertyChanged(nameof(descripcion));
            }
        }

        private string _nombre;
        [JsonIgnore]
        public string nombre
        {
            get => _nombre;
            set
            {
                if (string.Equals(_nombre, value, StringComparison.Ordinal))
                    return;

                _nombre = value;
                this.OnPropertyChanged(nameof(nombre));
            }
        }

        private string _foto = string.Empty;
        [JsonIgnore]
        public string foto
        {
            get => _foto;
            set
            {
                if (string.Equals(_foto, value, StringComparison.Ordinal))
                    return;

                _foto = value;
                // imgExist is derived from foto, so it is notified whenever foto changes.
                this.OnPropertyChanged(nameof(imgExist));
                this.OnPropertyChanged(nameof(foto));
            }
        }

        public bool imgExist
        {
            get
            {
                // Only null and "" count as missing. A whitespace-only path still reports true.
                if (foto != null && foto != "")
                    return true;
                return false;
            }
        }

        private string _comentario = string.Empty;
        [JsonIgnore]
        public string comentario
        {
            get => _comentario;
            set
            {
                if (string.Equals(_comentario, value, StringComparison.Ordinal))
                    return;

                _comentario = value;
                // Both flags read comentario, so they are refreshed here.
                this.OnPropertyChanged(nameof(HasComentario));
                this.OnPropertyChanged(nameof(ShowDescription));
                this.OnPropertyChanged(nameof(comentario));
            }
        }


        /// <summary>
        /// The complementos string is rebuilt on each read, so this re-runs the grouping every time
        /// it is evaluated.
        /// </summary>
        [JsonIgnore]
        public bool HasComplementos => IsProduct && !string.IsNullOrEmpty(complementos);
        [JsonIgnore]
        public bool HasComentario => IsProduct && !string.IsNullOrEmpty(comentario);

        /// <summary>
        /// True when the product line has complement text or a comment. Combo lines always get
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool ShowDescription => HasComplementos || HasComentario;
        /// <summary>
        /// False when producto is null.
        /// </summary>
        [JsonIgnore]
        public bool IsEditable => producto?.IsEditable ?? false;

    }

    public static class CarritoDetalleExtensions
    {
        /// <summary>
        /// Groups complementos by nombre in the order each name first appears. Each group becomes
        /// "*name: (d1, d2)", and the groups are joined with ", ". For example, Salsa/Roja,
        /// Salsa/Verde and Extra/Queso give "*Salsa: (Roja, Verde), *Extra: (Queso)".
        /// </summary>
        public static string ConcatCamplements(this CarritoDetalle carritoDetalle, List<Complemento> complementos)
        {
            var joint = new List<string>();
            try
            {
                var gruposComplements =  complementos
                    .GroupBy(complemento => complemento.nombre)
                    .Select(complementsGroup =>  complementsGroup );

                foreach (var complementGroup in gruposComplements)
                {
                    var complementName = "*" + complementGroup.Key;
                    var complementDescription = "";

                    System.Console.WriteLine("Key: " + complementGroup.Key);
                    foreach (var c in complementGroup)
                    {
                        // A description stays "seed" while it is still empty. Descriptions [null,
                        // "A"] give "A", while ["A", null] give "A, ".
                        if (string.IsNullOrEmpty(complementDescription))
                            complementDescription = c.descripcion ?? "";
                        else
                            complementDescription = complementDescription + ", " + c.descripcion;
                        System.Console.WriteLine("\t" + c.descripcion);
                    }
                    joint.Add(complementName + ": (" + complementDescription + ")");
                };
            }
            catch (Exception)
            { 
            
            }

            // If anything inside the try throws, the groups finished so far are returned. With no
            // finished groups, the result is an empty string.
            return  string.Join(", ", joint);
        }
    }


}
