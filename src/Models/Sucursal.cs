/*
 * Holds one branch as a bindable object. Each setter compares the incoming value with its backing
 * field and returns early on a match; otherwise it stores the value and calls OnPropertyChanged,
 * inherited from BaseViewModel, with the property's name as a string literal. Strings compare
 * ordinally, nullable values through boxed Equals, and the two lists by reference, so the kind of
 * comparison decides when a notification fires. Two properties carry JsonIgnore for Newtonsoft,
 * and the last two are plain auto-properties that never notify.
 */
using System;
using Newtonsoft.Json;

namespace Velnobex.Models
{
    public class Sucursal : Velnobex.ViewModels.BaseViewModel
    {
        private System.Guid _id;
        private System.Guid _idSocio;
        private int? _idActividadComercial;
        private string _sucursal;
        private string _telefono;
        private string _correo;
        private string _estado;
        private string _municipio;
        private string _cp;
        private string _calle;
        private string _colonia;
        private string _noInt;
        private string _noExt;
        private int _abiertoDiaFestivo;
        private decimal _latitud;
        private decimal _longitud;
        private int _calificacion;
        private decimal? _redioEntrega;
        private string _codigoVinculacion;
        private string _foto;
        private string _direccion;
        private string _infoViaje;
        private string _star1;
        private string _star2;
        private string _star3;
        private string _star4;
        private string _star5;
        private string _tiempoPreparacion;
        private string _tiempoPreparacionUI;
        private string _animationNegocio;
        /// <summary>
        /// abierta, negAbierto and activa start as true, not null, so a fresh instance reads as
        /// open and active. Setting one to null later counts as a change and notifies.
        /// </summary>
        private bool? _abierta = true;
        private bool? _negAbierto = true;
        private bool? _activa = true;
        private bool _menuDigital;
        private bool _menu;
        private bool _sucursalIsOpen;
        /// <summary>
        /// Starts at zero. Decimal equality ignores scale, so setting 0m or 0.00m later does not
        /// notify.
        /// </summary>
        private decimal _opacityImage = 0.0m;
        /// <summary>
        /// Both lists start empty rather than null, so a fresh instance can be enumerated or added
        /// to until a setter replaces the list.
        /// </summary>
        private System.Collections.Generic.List<Velnobex.Models.SucursalHorario> _horarioSemanal =
            new System.Collections.Generic.List<Velnobex.Models.SucursalHorario>();
        private System.Collections.Generic.List<Velnobex.ViewModels.HorariosHelper> _horariosHelper =
            new System.Collections.Generic.List<Velnobex.ViewModels.HorariosHelper>();

        /// <summary>
        /// Guid equality compares values, so assigning an equal Guid parsed anew raises no
        /// notification.
        /// </summary>
        public System.Guid ID
        {
            get { return this._id; }
            set
            {
                if (this._id == value)
                    return;
                this._id = value;
                this.OnPropertyChanged("ID");
            }
        }

        public System.Guid id_socio
        {
            get { return this._idSocio; }
            set
            {
                if (this._idSocio == value)
                    return;
                this._idSocio = value;
                this.OnPropertyChanged("id_socio");
            }
        }

        /// <summary>
        /// value boxes to null when empty, and Nullable.Equals(null) is true when the field is
        /// empty too. So null to null is skipped, while null to 3 or 3 to null notifies.
        /// </summary>
        public int? id_actividad_comercial
        {
            get { return this._idActividadComercial; }
            set
            {
                if (this._idActividadComercial.Equals((object)value))
                    return;
                this._idActividadComercial = value;
                this.OnPropertyChanged("id_actividad_comercial");
            }
        }

        /// <summary>
        /// Ordinal comparison is case-sensitive: "Centro" to "centro" notifies and null to null
        /// does not, but null to an empty string does.
        /// </summary>
        public string sucursal
        {
            get { return this._sucursal; }
            set
            {
                if (String.Equals(this._sucursal, value, StringComparison.Ordinal))
                    return;
                this._sucursal = value;
                this.OnPropertyChanged("sucursal");
            }
        }

        public string telefono
        {
            get { return this._telefono; }
            set
            {
                if (String.Equals(this._telefono, value, StringComparison.Ordinal))
                    return;
                this._telefono = value;
                this.OnPropertyChanged("telefono");
            }
        }

        public string correo
        {
            get { return this._correo; }
            set
            {
                if (String.Equals(this._correo, value, StringComparison.Ordinal))
                    return;
                this._correo = value;
                this.OnPropertyChanged("correo");
            }
        }

        public string estado
        {
            get { return this._estado; }
            set
            {
                if (String.Equals(this._estado, value, StringComparison.Ordinal))
                    return;
                this._estado = value;
                this.OnPropertyChanged("estado");
            }
        }

        public string municipio
        {
            get { return this._municipio; }
            set
            {
                if (String.Equals(this._municipio, value, StringComparison.Ordinal))
                    return;
                this._municipio = value;
                this.OnPropertyChanged("municipio");
            }
        }

        /// <summary>
        /// The literal passed must be exactly "CP". A renamed property with a stale literal would
        /// announce a name that no longer matches.
        /// </summary>
        public string CP
        {
            get { return this._cp; }
            set
            {
                if (String.Equals(this._cp, value, StringComparison.Ordinal))
                    return;
                this._cp = value;
                this.OnPropertyChanged("CP");
            }
        }

        public string calle
        {
            get { return this._calle; }
            set
            {
                if (String.Equals(this._calle, value, StringComparison.Ordinal))
                    return;
                this._calle = value;
                this.OnPropertyChanged("calle");
            }
        }

        public string colonia
        {
            get { return this._colonia; }
            set
            {
                if (String.Equals(this._colonia, value, StringComparison.Ordinal))
                    return;
                this._colonia = value;
                this.OnPropertyChanged("colonia");
            }
        }

        public string noInt
        {
            get { return this._noInt; }
            set
            {
                if (String.Equals(this._noInt, value, StringComparison.Ordinal))
                    return;
                this._noInt = value;
                this.OnPropertyChanged("noInt");
            }
        }

        public string noExt
        {
            get { return this._noExt; }
            set
            {
                if (String.Equals(this._noExt, value, StringComparison.Ordinal))
                    return;
                this._noExt = value;
                this.OnPropertyChanged("noExt");
            }
        }

        /// <summary>
        /// Unlike negAbierto, abierta is serialized, so the value read from JSON replaces the
        /// initial true.
        /// </summary>
        public bool? abierta
        {
            get { return this._abierta; }
            set
            {
                if (this._abierta.Equals((object)value))
                    return;
                this._abierta = value;
                this.OnPropertyChanged("abierta");
            }
        }

        /// <summary>
        /// JsonIgnore keeps Newtonsoft from reading or writing this value. After deserialization it
        /// stays at its initial true unless code sets it.
        /// </summary>
        [JsonIgnore]
        public bool? negAbierto
        {
            get { return this._negAbierto; }
            set
            {
                if (this._negAbierto.Equals((object)value))
                    return;
                this._negAbierto = value;
                this.OnPropertyChanged("negAbierto");
            }
        }

        /// <summary>
        /// Plain int equality; the value is stored as given, with no range check.
        /// </summary>
        public int AbiertoDiaFestivo
        {
            get { return this._abiertoDiaFestivo; }
            set
            {
                if (this._abiertoDiaFestivo == value)
                    return;
                this._abiertoDiaFestivo = value;
                this.OnPropertyChanged("AbiertoDiaFestivo");
            }
        }

        public bool? activa
        {
            get { return this._activa; }
            set
            {
                if (this._activa.Equals((object)value))
                    return;
                this._activa = value;
                this.OnPropertyChanged("activa");
            }
        }

        /// <summary>
        /// Decimal equality ignores trailing zeros, so replacing 19.40m with 19.4m raises no
        /// notification. longitud follows the same rule.
        /// </summary>
        public decimal latitud
        {
            get { return this._latitud; }
            set
            {
                if (this._latitud == value)
                    return;
                this._latitud = value;
                this.OnPropertyChanged("latitud");
            }
        }

        public decimal longitud
        {
            get { return this._longitud; }
            set
            {
                if (this._longitud == value)
                    return;
                this._longitud = value;
                this.OnPropertyChanged("longitud");
            }
        }

        public int calificacion
        {
            get { return this._calificacion; }
            set
            {
                if (this._calificacion == value)
                    return;
                this._calificacion = value;
                this.OnPropertyChanged("calificacion");
            }
        }

        /// <summary>
        /// Same boxed comparison as the other nullables: 5.0m against a stored 5m counts as equal
        /// and is skipped.
        /// </summary>
        public decimal? redioEntrega
        {
            get { return this._redioEntrega; }
            set
            {
                if (this._redioEntrega.Equals((object)value))
                    return;
                this._redioEntrega = value;
                this.OnPropertyChanged("redioEntrega");
            }
        }

        public string codigoVinculacion
        {
            get { return this._codigoVinculacion; }
            set
            {
                if (String.Equals(this._codigoVinculacion, value, StringComparison.Ordinal))
                    return;
                this._codigoVinculacion = value;
                this.OnPropertyChanged("codigoVinculacion");
            }
        }

        public string foto
        {
            get { return this._foto; }
            set
            {
                if (String.Equals(this._foto, value, StringComparison.Ordinal))
                    return;
                this._foto = value;
                this.OnPropertyChanged("foto");
            }
        }

        public string direccion
        {
            get { return this._direccion; }
            set
            {
                if (String.Equals(this._direccion, value, StringComparison.Ordinal))
                    return;
                this._direccion = value;
                this.OnPropertyChanged("direccion");
            }
        }

        public string infoViaje
        {
            get { return this._infoViaje; }
            set
            {
                if (String.Equals(this._infoViaje, value, StringComparison.Ordinal))
                    return;
                this._infoViaje = value;
                this.OnPropertyChanged("infoViaje");
            }
        }

        /// <summary>
        /// star1 through star5 are independent, so filling all five can raise up to five separate
        /// notifications, one per changed value.
        /// </summary>
        public string star1
        {
            get { return this._star1; }
            set
            {
                if (String.Equals(this._star1, value, StringComparison.Ordinal))
                    return;
                this._star1 = value;
                this.OnPropertyChanged("star1");
            }
        }

        public string star2
        {
            get { return this._star2; }
            set
            {
                if (String.Equals(this._star2, value, StringComparison.Ordinal))
                    return;
                this._star2 = value;
                this.OnPropertyChanged("star2");
            }
        }

        public string star3
        {
            get { return this._star3; }
            set
            {
                if (String.Equals(this._star3, value, StringComparison.Ordinal))
                    return;
                this._star3 = value;
                this.OnPropertyChanged("star3");
            }
        }

        public string star4
        {
            get { return this._star4; }
            set
            {
                if (String.Equals(this._star4, value, StringComparison.Ordinal))
                    return;
                this._star4 = value;
                this.OnPropertyChanged("star4");
            }
        }

        public string star5
        {
            get { return this._star5; }
            set
            {
                if (String.Equals(this._star5, value, StringComparison.Ordinal))
                    return;
                this._star5 = value;
                this.OnPropertyChanged("star5");
            }
        }

        /// <summary>
        /// TiempoPreparacion and TiempoPreparacionUI are stored apart; setting one neither updates
        /// nor notifies the other.
        /// </summary>
        public string TiempoPreparacion
        {
            get { return this._tiempoPreparacion; }
            set
            {
                if (String.Equals(this._tiempoPreparacion, value, StringComparison.Ordinal))
                    return;
                this._tiempoPreparacion = value;
                this.OnPropertyChanged("TiempoPreparacion");
            }
        }

        public string TiempoPreparacionUI
        {
            get { return this._tiempoPreparacionUI; }
            set
            {
                if (String.Equals(this._tiempoPreparacionUI, value, StringComparison.Ordinal))
                    return;
                this._tiempoPreparacionUI = value;
                this.OnPropertyChanged("TiempoPreparacionUI");
            }
        }

        public string AnimationNegocio
        {
            get { return this._animationNegocio; }
            set
            {
                if (String.Equals(this._animationNegocio, value, StringComparison.Ordinal))
                    return;
                this._animationNegocio = value;
                this.OnPropertyChanged("AnimationNegocio");
            }
        }

        /// <summary>
        /// menuDigital and menu are separate flags with no link between their setters.
        /// </summary>
        public bool menuDigital
        {
            get { return this._menuDigital; }
            set
            {
                if (this._menuDigital == value)
                    return;
                this._menuDigital = value;
                this.OnPropertyChanged("menuDigital");
            }
        }

        public bool menu
        {
            get { return this._menu; }
            set
            {
                if (this._menu == value)
                    return;
                this._menu = value;
                this.OnPropertyChanged("menu");
            }
        }

        /// <summary>
        /// No setter here updates SucursalIsOpen from abierta or negAbierto, or the reverse, so
        /// callers keep them consistent.
        /// </summary>
        public bool SucursalIsOpen
        {
            get { return this._sucursalIsOpen; }
            set
            {
                if (this._sucursalIsOpen == value)
                    return;
                this._sucursalIsOpen = value;
                this.OnPropertyChanged("SucursalIsOpen");
            }
        }

        /// <summary>
        /// Compared as a decimal, so 1m and 1.0m count as the same value.
        /// </summary>
        public decimal OpacityImage
        {
            get { return this._opacityImage; }
            set
            {
                if (this._opacityImage == value)
                    return;
                this._opacityImage = value;
                this.OnPropertyChanged("OpacityImage");
            }
        }

        /// <summary>
        /// List does not override Equals, so object.Equals compares references. A new list with the
        /// same items notifies, while Add or Remove on the current list never does.
        /// </summary>
        public System.Collections.Generic.List<Velnobex.Models.SucursalHorario> HorarioSemanal
        {
            get { return this._horarioSemanal; }
            set
            {
                if (object.Equals((object)this._horarioSemanal, (object)value))
                    return;
                this._horarioSemanal = value;
                this.OnPropertyChanged("HorarioSemanal");
            }
        }

        /// <summary>
        /// Also compared by reference and ignored by Newtonsoft, so after deserialization it stays
        /// the empty list from its initializer.
        /// </summary>
        [JsonIgnore]
        public System.Collections.Generic.List<Velnobex.ViewModels.HorariosHelper> HorariosHelper
        {
            get { return this._horariosHelper; }
            set
            {
                if (object.Equals((object)this._horariosHelper, (object)value))
                    return;
                this._horariosHelper = value;
                this.OnPropertyChanged("HorariosHelper");
            }
        }

        /// <summary>
        /// id_sucursal and precio_total are auto-properties without OnPropertyChanged, so changes
        /// to them are not announced. id_sucursal is stored apart from ID.
        /// </summary>
        public System.Guid id_sucursal { get; set; }
        public decimal precio_total { get; set; }
    }
}
