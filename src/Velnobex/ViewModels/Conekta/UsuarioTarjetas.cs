/*
 * Bindable model of one saved card, filled by Json.NET from a customer's payment_sources data.
 * Property names follow the JSON keys, except IsFavorite, which reads the "default" key. Every
 * setter compares with the stored value and raises PropertyChanged only on a real change. The
 * extra members hold delivery details and screen state such as the card image and selection.
 * IsFavorite/isfavorite and IsSelected/isSelected each share one backing field, and changing
 * either name notifies both.
 */
using Newtonsoft.Json;
using System;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Forms;

namespace Velnobex.ViewModels.Conekta
{
    /// <summary>
    /// BaseViewModel supplies the OnPropertyChanged used by every setter.
    /// </summary>
    public class UsuarioTarjetas : BaseViewModel
    {
        /// <summary>
        /// Almacena el identificador de la tarjeta en Conekta
        /// </summary>
        string _id;
        public string id
        {
            get => _id;
            set
            {
                // Ordinal comparison counts a case-only difference as a change. Assigning null
                // over null raises nothing.
                if (string.Equals(_id, value, StringComparison.Ordinal)) return;
                _id = value;
                OnPropertyChanged(nameof(id));
            }
        }

        /// <summary>
        /// Nombre del objeto, hace referencia a 'Payment_Source'
        /// </summary>
        string _object;
        /// <summary>
        /// The verbatim identifier allows a property named object, so the JSON key "object" binds
        /// to it by name.
        /// </summary>
        public string @object
        {
            get => _object;
            set
            {
                if (string.Equals(_object, value, StringComparison.Ordinal)) return;
                _object = value;
                OnPropertyChanged(nameof(@object));
            }
        }

        /// <summary>
        /// Nombre del objeto, hace referencia a 'Card'
        /// </summary>
        string _card;
        public string card
        {
            get => _card;
            set
            {
                if (string.Equals(_card, value, StringComparison.Ordinal)) return;
                _card = value;
                OnPropertyChanged(nameof(card));
            }
        }

        /// <summary>
        /// Fecha del registro de la tarjeta en Conekta
        /// </summary>
        string _created_at;
        public string created_at
        {
            get => _created_at;
            set
            {
                if (string.Equals(_created_at, value, StringComparison.Ordinal)) return;
                _created_at = value;
                OnPropertyChanged(nameof(created_at));
            }
        }

        /// <summary>
        /// 4 últimos dígitos de la tarjeta
        /// </summary>
        string _last4;
        /// <summary>
        /// Text type keeps leading zeros, as in "0042", when the service sends the digits as a
        /// string.
        /// </summary>
        public string last4
        {
            get => _last4;
            set
            {
                if (string.Equals(_last4, value, StringComparison.Ordinal)) return;
                _last4 = value;
                OnPropertyChanged(nameof(last4));
            }
        }

        /// <summary>
        ///  Primeros 6 dígitos de la tarjeta
        /// </summary>
        string _bin;
        public string bin
        {
            get => _bin;
            set
            {
                if (string.Equals(_bin, value, StringComparison.Ordinal)) return;
                _bin = value;
                OnPropertyChanged(nameof(bin));
            }
        }

        /// <summary>
        /// Tipo de tarjeta, débito o crédito: debit, credit
        /// </summary>
        string _card_type;
        public string card_type
        {
            get => _card_type;
            set
            {
                if (string.Equals(_card_type, value, StringComparison.Ordinal)) return;
                _card_type = value;
                OnPropertyChanged(nameof(card_type));
            }
        }

        /// <summary>
        /// Último mes en el que la tarjeta es válida 
        /// </summary>
        string _exp_month;
        public string exp_month
        {
            get => _exp_month;
            set
            {
                if (string.Equals(_exp_month, value, StringComparison.Ordinal)) return;
                _exp_month = value;
                OnPropertyChanged(nameof(exp_month));
            }
        }

        /// <summary>
        /// Año en el que la tarjeta es válida
        /// </summary>
        string _ex_year;
        /// <summary>
        /// With no JSON attribute, this binds only from a key whose name matches ex_year.
        /// </summary>
        public string ex_year
        {
            get => _ex_year;
            set
            {
                if (string.Equals(_ex_year, value, StringComparison.Ordinal)) return;
                _ex_year = value;
                OnPropertyChanged(nameof(ex_year));
            }
        }

        /// <summary>
        /// 	Marca de la tarjeta
        /// </summary>
        string _brand;
        /// <summary>
        /// PaymentMethodsViewModel rewrites this after loading, replacing underscores with spaces
        /// and title-casing each word.
        /// </summary>
        public string brand
        {
            get => _brand;
            set
            {
                if (string.Equals(_brand, value, StringComparison.Ordinal)) return;
                _brand = value;
                OnPropertyChanged(nameof(brand));
            }
        }

        /// <summary>
        /// Nombre del cliente con el que se registró la tarjeta
        /// </summary>
        string _name;
        public string name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(nameof(name));
            }
        }

        /// <summary>
        /// Identificador del cliente
        /// </summary>
        string _parent_id;
        public string parent_id
        {
            get => _parent_id;
            set
            {
                if (string.Equals(_parent_id, value, StringComparison.Ordinal)) return;
                _parent_id = value;
                OnPropertyChanged(nameof(parent_id));
            }
        }


        /// <summary>
        /// Backing field shared by IsFavorite and isfavorite.
        /// </summary>
        bool _isfavorite;

        /// <summary>
        /// Reads and writes the "default" key. The setter goes through isfavorite, so one change
        /// raises IsFavorite, then isfavorite, then IsFavorite again.
        /// </summary>
        [JsonProperty("default")]
        public bool IsFavorite
        {
            get => isfavorite;
            set
            {
                if (IsFavorite == value)
                    return;
                isfavorite = value;
                OnPropertyChanged(nameof(IsFavorite));
            }
        }

        /// <summary>
        /// A second name over the same field. Setting it directly still notifies bindings on
        /// IsFavorite.
        /// </summary>
        public bool isfavorite
        {
            get => _isfavorite;
            set
            {
                if (_isfavorite == value)
                    return;
                _isfavorite = value;
                OnPropertyChanged(nameof(IsFavorite));
                OnPropertyChanged(nameof(isfavorite));
            }
        }

        /// <summary>
        /// Muestra la tarjeta como disponible en el checkout (true) o no (false)
        /// </summary>
        bool _visible_on_checkout;
        public bool visible_on_checkout
        {
            get => _visible_on_checkout;
            set
            {
                if (_visible_on_checkout == value) return;
                _visible_on_checkout = value;
                OnPropertyChanged(nameof(visible_on_checkout));
            }
        }

        #region EXTRA 

        /// <summary>
        /// Destinatario de los pedidos
        /// </summary>
        string _receiver;
        /// <summary>
        /// Fields in this region hold delivery details and screen state alongside the card data.
        /// </summary>
        public string receiver
        {
            get => _receiver;
            set
            {
                if (string.Equals(_receiver, value, StringComparison.Ordinal)) return;
                _receiver = value;
                OnPropertyChanged(nameof(receiver));
            }
        }

        /// <summary>
        /// Teléfono para entrega de pedido o aviso de entrega
        /// </summary>
        string _phone;
        public string phone
        {
            get => _phone;
            set
            {
                if (string.Equals(_phone, value, StringComparison.Ordinal)) return;
                _phone = value;
                OnPropertyChanged(nameof(phone));
            }
        }

        /// <summary>
        /// Calles de referencia de donde enviar el pedido
        /// </summary>
        string _between_streets;
        public string between_streets
        {
            get => _between_streets;
            set
            {
                if (string.Equals(_between_streets, value, StringComparison.Ordinal)) return;
                _between_streets = value;
                OnPropertyChanged(nameof(between_streets));
            }
        }

        /// <summary>
        /// Dirección de envío del pedio
        /// </summary>
        string _address;
        public string address
        {
            get => _address;
            set
            {
                if (string.Equals(_address, value, StringComparison.Ordinal)) return;
                _address = value;
                OnPropertyChanged(nameof(address));
            }
        }

        string _cardImage;
        /// <summary>
        /// PaymentMethodsViewModel fills this from the raw brand using SelectImage.
        /// </summary>
        public string CardImage
        {
            get => _cardImage;
            set
            {
                if (string.Equals(_cardImage, value, StringComparison.Ordinal))
                    return;
                _cardImage = value;
                OnPropertyChanged(nameof(CardImage));
            }
        }

        bool _isSelected;
        /// <summary>
        /// Same pattern as IsFavorite. The setter delegates to isSelected, so a change raises
        /// IsSelected twice and isSelected once.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (IsSelected == value)
                    return;
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        #endregion
        /// <summary>
        /// Shares _isSelected with IsSelected, so a change made through either name refreshes
        /// bindings on both.
        /// </summary>
        public bool isSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(isSelected));
            }
        }
    }
}
