/*
 * Describes a business branch as the client screens show it, plus the plain records for combos,
 * discounts and order statuses that come with it. The branch class raises PropertyChanged from
 * each setter, but only when the stored value really changes, so bound views refresh without extra
 * events. Image, star and opacity values sit next to the data, so views can bind to them directly.
 * foto_uri and the screen-size properties are computed on every read and are not stored. The other
 * classes here are plain records with no change notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Rg.Plugins.Popup.Services;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velnobex.Models
{
    /// <summary>
    /// Every data setter follows the same guard: compare with the stored field, assign, then raise
    /// PropertyChanged with the property's name. Assigning the current value again raises nothing.
    /// The event goes out after the field is updated, so a handler that reads the property sees the
    /// new value.
    /// </summary>
    public class SucursalClienteLogIn : INotifyPropertyChanged
    {
        private Guid _id;
        private Guid _idSocio;
        private string _codigoVinculacion;
        private int _idGiroComercial;
        private int? _idActividadComercial;
        private string _sucursal;
        private string _telefono;
        private string _foto;
        private bool _menuDigital;
        private string _direccion;
        private decimal _latitud;
        private decimal _longitud;
        private string _tiempoPreparacion;
        private decimal _distancia;
        private string _distanciaText;
        private int _calificacion;
        private string _calificacionText;
        /// <summary>
        /// All five star images start as star_full, so a new branch shows a full row until its star
        /// setters assign other values.
        /// </summary>
        private string _star1 = "star_full";
        private string _star2 = "star_full";
        private string _star3 = "star_full";
        private string _star4 = "star_full";
        private string _star5 = "star_full";
        private string _defaultFoto;
        private List<SucursalProducto> _productos;
        private string _iconMenuReparto;
        private string _animationNegocio;
        private int _metodoPago;
        private bool _disponible;
        private SucursalHorario _horario;
        /// <summary>
        /// Starts at 0.1 rather than zero or one, so a new instance has this opacity until the
        /// setter changes it.
        /// </summary>
        private decimal _opacityImage = 0.1M;
        /// <summary>
        /// This is null until a view or handler subscribes. OnPropertyChanged checks for that, so
        /// setters can run on objects nobody is bound to.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public Guid ID
        {
            get { return this._id; }
            set
            {
                // Guid comparison is by value, so assigning an equal Guid from a new payload
                // raises no event.
                if (this._id != value)
                {
                    this._id = value;
                    OnPropertyChanged(nameof(ID));
                }
            }
        }
        public Guid id_socio
        {
            get { return this._idSocio; }
            set
            {
                if (this._idSocio != value)
                {
                    this._idSocio = value;
                    OnPropertyChanged(nameof(id_socio));
                }
            }
        }
        public string codigoVinculacion
        {
            get { return this._codigoVinculacion; }
            set
            {
                // The string comparison is ordinal, so it is case- and culture-sensitive: "ABC"
                // replacing "abc" counts as a change and raises. Two nulls count as equal, and
                // null against any string counts as a change.
                if (!string.Equals(this._codigoVinculacion, value, StringComparison.Ordinal))
                {
                    this._codigoVinculacion = value;
                    OnPropertyChanged(nameof(codigoVinculacion));
                }
            }
        }
        public int id_giroComercial
        {
            get { return this._idGiroComercial; }
            set
            {
                if (this._idGiroComercial != value)
                {
                    this._idGiroComercial = value;
                    OnPropertyChanged(nameof(id_giroComercial));
                }
            }
        }
        public int? id_actividad_comercial
        {
            get { return this._idActividadComercial; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a value as different.
                // Going from null to 5 raises, and going from null to null does not.
                if (!Nullable.Equals(this._idActividadComercial, value))
                {
                    this._idActividadComercial = value;
                    OnPropertyChanged(nameof(id_actividad_comercial));
                }
            }
        }
        public string sucursal
        {
            get { return this._sucursal; }
            set
            {
                if (!string.Equals(this._sucursal, value, StringComparison.Ordinal))
                {
                    this._sucursal = value;
                    OnPropertyChanged(nameof(sucursal));
                }
            }
        }
        public string telefono
        {
            get { return this._telefono; }
            set
            {
                if (!string.Equals(this._telefono, value, StringComparison.Ordinal))
                {
                    this._telefono = value;
                    OnPropertyChanged(nameof(telefono));
                }
            }
        }
        public string foto
        {
            get { return this._foto; }
            set
            {
                // foto_uri is computed from this field, so a change here raises foto_uri first and
                // then foto. Without the first event, views bound to the URL would keep showing
                // the old image.
                if (!string.Equals(this._foto, value, StringComparison.Ordinal))
                {
                    this._foto = value;
                    OnPropertyChanged(nameof(foto_uri));
                    OnPropertyChanged(nameof(foto));
                }
            }
        }
        public bool menuDigital
        {
            get { return this._menuDigital; }
            set
            {
                if (this._menuDigital != value)
                {
                    this._menuDigital = value;
                    OnPropertyChanged(nameof(menuDigital));
                }
            }
        }
        public string direccion
        {
            get { return this._direccion; }
            set
            {
                if (!string.Equals(this._direccion, value, StringComparison.Ordinal))
                {
                    this._direccion = value;
                    OnPropertyChanged(nameof(direccion));
                }
            }
        }
        public decimal latitud
        {
            get { return this._latitud; }
            set
            {
                // Decimal equality ignores trailing zeros, so changing 19.40 to 19.4 counts as
                // equal and raises nothing.
                if (this._latitud != value)
                {
                    this._latitud = value;
                    OnPropertyChanged(nameof(latitud));
                }
            }
        }
        public decimal longitud
        {
            get { return this._longitud; }
            set
            {
                if (this._longitud != value)
                {
                    this._longitud = value;
                    OnPropertyChanged(nameof(longitud));
                }
            }
        }
        public string tiempoPreparacion
        {
            get { return this._tiempoPreparacion; }
            set
            {
                if (!string.Equals(this._tiempoPreparacion, value, StringComparison.Ordinal))
                {
                    this._tiempoPreparacion = value;
                    OnPropertyChanged(nameof(tiempoPreparacion));
                }
            }
        }
        public decimal distancia
        {
            get { return this._distancia; }
            set
            {
                if (this._distancia != value)
                {
                    this._distancia = value;
                    OnPropertyChanged(nameof(distancia));
                }
            }
        }
        public string distanciaText
        {
            get { return this._distanciaText; }
            set
            {
                if (!string.Equals(this._distanciaText, value, StringComparison.Ordinal))
                {
                    this._distanciaText = value;
                    OnPropertyChanged(nameof(distanciaText));
                }
            }
        }
        /// <summary>
        /// Built on every read as APIService.URL, a slash, and foto. If URL is "A" and foto is
        /// "b.jpg", the result is "A/b.jpg". If foto is null, concatenation turns it into an empty
        /// string and the result ends with the slash. There is no setter, so only the foto setter
        /// reports changes to it.
        /// </summary>
        public string foto_uri
        {
            get
            {
                return APIService.URL + "/" + this.foto;
            }
        }
        /// <summary>
        /// Setting this raises only its own event. calificacionText and the five star properties
        /// are separate values, so whoever sets the rating must set those as well.
        /// </summary>
        public int calificacion
        {
            get { return this._calificacion; }
            set
            {
                if (this._calificacion != value)
                {
                    this._calificacion = value;
                    OnPropertyChanged(nameof(calificacion));
                }
            }
        }
        public string calificacionText
        {
            get { return this._calificacionText; }
            set
            {
                if (!string.Equals(this._calificacionText, value, StringComparison.Ordinal))
                {
                    this._calificacionText = value;
                    OnPropertyChanged(nameof(calificacionText));
                }
            }
        }
        public string star1
        {
            get { return this._star1; }
            set
            {
                // The string != operator compares values ordinally, so this matches the
                // string.Equals guards used by the other string properties.
                if (this._star1 != value)
                {
                    this._star1 = value;
                    OnPropertyChanged(nameof(star1));
                }
            }
        }
        public string star2
        {
            get { return this._star2; }
            set
            {
                if (this._star2 != value)
                {
                    this._star2 = value;
                    OnPropertyChanged(nameof(star2));
                }
            }
        }
        public string star3
        {
            get { return this._star3; }
            set
            {
                if (this._star3 != value)
                {
                    this._star3 = value;
                    OnPropertyChanged(nameof(star3));
                }
            }
        }

        public string star4
        {
            get { return this._star4; }
            set
            {
                if (this._star4 != value)
                {
                    this._star4 = value;
                    OnPropertyChanged(nameof(star4));
                }
            }
        }

        public string star5
        {
            get { return this._star5; }
            set
            {
                if (this._star5 != value)
                {
                    this._star5 = value;
                    OnPropertyChanged(nameof(star5));
                }
            }
        }
        public string defaultFoto
        {
            get { return this._defaultFoto; }
            set
            {
                if (!string.Equals(this._defaultFoto, value, StringComparison.Ordinal))
                {
                    this._defaultFoto = value;
                    OnPropertyChanged(nameof(defaultFoto));
                }
            }
        }
        public List<SucursalProducto> Productos
        {
            get { return this._productos; }
            set
            {
                // The static Equals compares List references, because List does not override
                // Equals. Assigning a new list with the same items still raises, while adding or
                // removing items in the current list raises nothing.
                if (!Equals(this._productos, value))
                {
                    this._productos = value;
                    OnPropertyChanged(nameof(Productos));
                }
            }
        }
        public string iconMenuReparto
        {
            get { return this._iconMenuReparto; }
            set
            {
                if (!string.Equals(this._iconMenuReparto, value, StringComparison.Ordinal))
                {
                    this._iconMenuReparto = value;
                    OnPropertyChanged(nameof(iconMenuReparto));
                }
            }
        }
        public string AnimationNegocio
        {
            get { return this._animationNegocio; }
            set
            {
                if (!string.Equals(this._animationNegocio, value, StringComparison.Ordinal))
                {
                    this._animationNegocio = value;
                    OnPropertyChanged(nameof(AnimationNegocio));
                }
            }
        }
        public int metodoPago
        {
            get { return this._metodoPago; }
            set
            {
                if (this._metodoPago != value)
                {
                    this._metodoPago = value;
                    OnPropertyChanged(nameof(metodoPago));
                }
            }
        }
        public bool disponible
        {
            get { return this._disponible; }
            set
            {
                if (this._disponible != value)
                {
                    this._disponible = value;
                    OnPropertyChanged(nameof(disponible));
                }
            }
        }
        public SucursalHorario horario
        {
            get { return this._horario; }
            set
            {
                // The static Equals handles null on either side and otherwise uses
                // SucursalHorario's own Equals to decide whether the event fires.
                if (!Equals(this._horario, value))
                {
                    this._horario = value;
                    OnPropertyChanged(nameof(horario));
                }
            }
        }
        public decimal OpacityImage
        {
            get { return this._opacityImage; }
            set
            {
                if (this._opacityImage != value)
                {
                    this._opacityImage = value;
                    OnPropertyChanged(nameof(OpacityImage));
                }
            }
        }
        /// <summary>
        /// Read from App.DisplayInfo on every access and never announced through PropertyChanged,
        /// so bindings pick up a new size only when they read the value again.
        /// </summary>
        public double ScreenHeight
        {
            get
            {
                return App.DisplayInfo.Height;
            }
        }
        public double ScreenWidth
        {
            get
            {
                return App.DisplayInfo.Width;
            }
        }

        /// <summary>
        /// Handlers run synchronously on the thread that called the setter.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Instances start marked as a combo and not a discount, and these flags are never changed
    /// here.
    /// </summary>
    public class ComboClienteLogIn
    {
        public int ID { get; set; }
        public Guid id_sucursal { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public string foto { get; set; }
        public bool IsCombo { get; set; } = true;
        public bool IsDescuento { get; set; } = false;
    }

    /// <summary>
    /// Shares the shape of ComboClienteLogIn but has no IsCombo or IsDescuento flags.
    /// </summary>
    public class DescuentoClienteLogIn
    {
        public int ID { get; set; }
        public Guid id_sucursal { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public string foto { get; set; }
    }

    public class EstatusPedido
    {
        public int ID { get; set; }
        public string estatus { get; set; }
        public string descripcion { get; set; }
    }
}
