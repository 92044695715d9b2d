/*
 * Makes a map address bindable, built on DireccionModelMap: display properties raise
 * PropertyChanged only on a real change, and LiteDB skips the event, color and style. Public
 * IconFavorita, ColorFrameBorder and FontFamilyDirection delegate to private properties that hold
 * the backing fields and raise their own events, so a single change notifies the public name more
 * than once. codigoPais maps to JSON key pais. The constructor fills fields directly, so a new
 * object raises nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LiteDB;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Velnobex.Models
{
    public class DireccionMapa : DireccionModelMap, INotifyPropertyChanged
    {
        /// <summary>
        /// Only their own setters and the constructor assign these.
        /// </summary>
        private string _icon;
        private Color _colorFrameBorder;
        private Style _fontFamilyDirection;
        private string _codigoPais;
        
        /// <summary>
        /// LiteDB ignores this event; both helpers below raise it.
        /// </summary>
        [BsonIgnore]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stored by LiteDB's default mapper since it lacks BsonIgnore. Changing the icon fires
        /// IconFavorita three times and icon once: the private setter raises two names, then this
        /// setter adds IconFavorita twice.
        /// </summary>
        public string IconFavorita
        {
            get => icon;
            set
            {
                // Ordinal comparison with nulls equal, so repeating the current value is silent.
                if (string.Equals(IconFavorita, value))
                {
                    return;
                }

                icon = value;
                this.OnProperyChanged();
                this.OnPropertyChanged(nameof(IconFavorita));
            }
        }
        /// <summary>
        /// Guards again so a direct write of an equal value is also silent.
        /// </summary>
        private string icon
        {
            get => this._icon;
            set
            {
                if (string.Equals(this._icon, value))
                {
                    return;
                }

                this._icon = value;
                this.OnPropertyChanged(nameof(IconFavorita));
                this.OnPropertyChanged(nameof(icon));
            }
        }
        
        /// <summary>
        /// Struct compared with Color's == operator; assigning the current color is silent.
        /// </summary>
        [BsonIgnore]
        private Color colorFrameBorder
        {
            get => this._colorFrameBorder;
            set
            {
                if (this._colorFrameBorder == value)
                {
                    return;
                }

                this._colorFrameBorder = value;
                this.OnPropertyChanged(nameof(ColorFrameBorder));
                this.OnPropertyChanged(nameof(colorFrameBorder));
            }
        }
        /// <summary>
        /// Same chain as IconFavorita: three ColorFrameBorder events and one colorFrameBorder per
        /// change.
        /// </summary>
        [BsonIgnore]
        public Color ColorFrameBorder
        {
            get => colorFrameBorder;
            set
            {
                if (ColorFrameBorder == value)
                {
                    return;
                }

                colorFrameBorder = value;
                OnProperyChanged("ColorFrameBorder");
                this.OnPropertyChanged(nameof(ColorFrameBorder));
            }
        }
        
        
        /// <summary>
        /// object.Equals on Style counts only the same instance as equal unless Style overrides
        /// Equals.
        /// </summary>
        [BsonIgnore]
        private Style fontFamilyDirection
        {
            get => this._fontFamilyDirection;
            set
            {
                if (object.Equals(this._fontFamilyDirection, value))
                {
                    return;
                }

                this._fontFamilyDirection = value;
                this.OnPropertyChanged(nameof(FontFamilyDirection));
                this.OnPropertyChanged(nameof(fontFamilyDirection));
            }
        }
        [BsonIgnore]
        public Style FontFamilyDirection
        {
            get => fontFamilyDirection;
            set
            {
                if (object.Equals(FontFamilyDirection,value))
                {
                    return;
                }

                fontFamilyDirection = value;
                OnProperyChanged("FontFamilyDirection");
                this.OnPropertyChanged(nameof(FontFamilyDirection));
            }
        }

        /// <summary>
        /// With no argument, CallerMemberName fills in the calling setter's name.
        /// </summary>
        [BsonIgnore]
        private void OnProperyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Serialized by Json.NET as pais; a change raises only codigoPais.
        /// </summary>
        [JsonProperty("pais")]
        public string codigoPais
        {
            get => this._codigoPais;
            set
            {
                if (string.Equals(this._codigoPais, value))
                {
                    return;
                }

                this._codigoPais = value;
                this.OnPropertyChanged(nameof(codigoPais));
            }
        }
        
        /// <summary>
        /// Assigns fields, so no events fire. With no running Application the style stays null, and
        /// a resource that is not a Style makes the cast throw.
        /// </summary>
        public DireccionMapa() : base()
        {
            this._colorFrameBorder = Color.Transparent;
            this._fontFamilyDirection = (Style) Application.Current?.Resources["Label-Palanquin-Regular"];
        }

        /// <summary>
        /// The local copy keeps a concurrent unsubscribe from turning Invoke into a null call.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
