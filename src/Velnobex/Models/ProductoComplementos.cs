/*
 * Describes a group of add-ons for a product, with its rules (whether a choice is required, a
 * selection type, the maximum number of options, the order) and the list of options in that group.
 * Each option in RelComplementosLista raises PropertyChanged so bound UI can follow its state,
 * including the check state and a link back to its parent group. ListComplementosSelected is a
 * plain record of one chosen option, tied to a product by both a string id and an integer id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Velnobex.Models
{
    public class ProductoComplementos
    {
        public long ID { get; set; }
        public Guid? id_socio { get; set; }
        public Guid id_sucursal { get; set; }
        public int id_producto { get; set; }
        public string nombre { get; set; }
        public string TextMaximo { get; set; }
        public bool obligatorio { get; set; }
        public int tipo_seleccion { get; set; }
        public short max_opciones { get; set; }
        public short secuencia { get; set; }
        public bool activo { get; set; }
        public int? usuario { get; set; }
        public DateTime fecha { get; set; }

        /// <summary>
        /// Plain flags with no change notification. Unlike the option properties below, changing
        /// them later does not update listeners.
        /// </summary>
        public bool IsCheck { get; set; }
        public bool IsRadio { get; set; }

        /// <summary>
        /// The options of this group. Each option can point back to its group through Complemento.
        /// </summary>
        public List<RelComplementosLista> relComplementosListas { get; set; }
        /// <summary>
        /// Every public property stores through SetValue, which raises PropertyChanged only when
        /// the new value differs from the old one.
        /// </summary>
        public class RelComplementosLista : System.ComponentModel.INotifyPropertyChanged
        {
            public long ID { get => _id; set => SetValue(ref _id, value); }
            public long? id_lista_complemento { get => _idListaComplemento; set => SetValue(ref _idListaComplemento, value); }
            public decimal costo { get => _costo; set => SetValue(ref _costo, value); }
            public bool activo { get => _activo; set => SetValue(ref _activo, value); }
            public short secuencia { get => _secuencia; set => SetValue(ref _secuencia, value); }
            public int? usuario { get => _usuario; set => SetValue(ref _usuario, value); }
            public DateTime? fecha { get => _fecha; set => SetValue(ref _fecha, value); }
            public string Nombre { get => _nombre; set => SetValue(ref _nombre, value); }
            public string TextCosto { get => _textCosto; set => SetValue(ref _textCosto, value); }
            /// <summary>
            /// Stores through the private isChecked. Setting the same value again returns early, so
            /// no event fires.
            /// </summary>
            public bool IsChecked
            {
                get => isChecked;
                set
                {
                    if (IsChecked == value)
                        return;
                    isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
            public string GroupName { get => _groupName; set => SetValue(ref _groupName, value); }
            /// <summary>
            /// Raises the IsChecked notification as well, so code that sets the private flag
            /// directly still updates bindings on IsChecked.
            /// </summary>
            bool isChecked
            {
                get => _isChecked;
                set
                {
                    if (_isChecked == value)
                        return;
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                    OnPropertyChanged(nameof(isChecked));
                }
            }
            public bool IsCheckedRadio { get => _isCheckedRadio; set => SetValue(ref _isCheckedRadio, value); }
            /// <summary>
            /// Back-reference to the owning group, which lets an option's handler reach group rules
            /// such as max_opciones.
            /// </summary>
            public ProductoComplementos Complemento { get => _complemento; set => SetValue(ref _complemento, value); }
            public event PropertyChangedEventHandler PropertyChanged;
            private long _id;
            private long? _idListaComplemento;
            private decimal _costo;
            private bool _activo;
            private short _secuencia;
            private int? _usuario;
            private DateTime? _fecha;
            private string _nombre;
            private string _textCosto;
            private string _groupName;
            private bool _isChecked;
            private bool _isCheckedRadio;
            private ProductoComplementos _complemento;

            /// <summary>
            /// CallerMemberName fills propertyName with the calling property's name. The default
            /// equality comparer means strings compare by value and the parent group compares by
            /// reference unless it overrides Equals.
            /// </summary>
            private void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
            {
                if (EqualityComparer<T>.Default.Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(propertyName);
            }

            /// <summary>
            /// The null-conditional invoke makes raising the event a no-op while nothing is
            /// subscribed.
            /// </summary>
            protected void OnPropertyChanged(string propertyName)
                => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Flat record of a chosen option with no change notifications. It carries the chosen
        /// option's cost and name and a free-text Respuesta.
        /// </summary>
        public class ListComplementosSelected
        {
            public string _ID { get; set; }

            public string _IDProducto { get; set; }

            public long? idComplemento { get; set; }

            public long IDComplementoResp { get; set; }

            public int IDProducto { get; set; }

            public decimal costo { get; set; }

            public string Nombre { get; set; }

            public string Respuesta { get; set; }

            public bool nuevo { get; set; }
        }
    }
}
