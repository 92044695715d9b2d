/*
 * Builds the bindable state of a gift-redemption screen from one VelnobexPremios item and the
 * logged-in client's point total. The constructor is the only place values are computed. It copies
 * the gift's name, description, image and ID, and shows the client's points, the gift's cost and
 * the difference between them. It then compares points with cost to set one flag, and that flag
 * drives two visibility flags and four colors. Most text and flag properties pair a public
 * property with a private lowercase property over one backing field, and every change is reported
 * through PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Models;
using Velnobex.Clases;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    /// <summary>
    /// One instance is created per gift, and nothing recomputes the derived values afterwards.
    /// Assigning VelnobexPuntosCliente later leaves IsCanjeable, the remaining points and the
    /// colors as they were.
    /// </summary>
    public class CanjearRegaloViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store shared by NombreRegalo and nombreRegalo; both getters read it, so the two
        /// properties always return the same value.
        /// </summary>
        private string _NombreRegalo;
        private string nombreRegalo
        {
            get { return _NombreRegalo; }
            // Setting through here raises PropertyChanged for NombreRegalo, then for nombreRegalo
            // through CallerMemberName. When the public setter is the caller, it raises
            // NombreRegalo once more.
            set
            {
                if (Equals(_NombreRegalo, value))
                    return;

                _NombreRegalo = value;
                OnPropertyChanged(nameof(NombreRegalo));
                OnPropertyChanged();
            }
        }

        public string NombreRegalo
        {
            get { return nombreRegalo; }
            set
            {
                // The comparison reads through the getter and uses the static object.Equals, so
                // assigning the current value, or null when it is already null, returns before any
                // event is raised.
                if (Equals(NombreRegalo, value))
                    return;

                nombreRegalo = value;
                OnPropertyChanged();
            }
        }

        private string _DescripcionRegalo;
        private string descripcionRegalo
        {
            get { return _DescripcionRegalo; }
            set
            {
                if (Equals(_DescripcionRegalo, value))
                    return;

                _DescripcionRegalo = value;
                OnPropertyChanged(nameof(DescripcionRegalo));
                OnPropertyChanged();
            }
        }

        public string DescripcionRegalo
        {
            get { return descripcionRegalo; }
            set
            {
                if (Equals(DescripcionRegalo, value))
                    return;

                descripcionRegalo = value;
                OnPropertyChanged();
            }
        }

        private string _VelnobexPuntosCliente;
        private string velnobexPuntosCliente
        {
            get { return _VelnobexPuntosCliente; }
            set
            {
                if (Equals(_VelnobexPuntosCliente, value))
                    return;

                _VelnobexPuntosCliente = value;
                OnPropertyChanged(nameof(VelnobexPuntosCliente));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text form of the client's total as read at construction, produced by ToString on the
        /// numeric total.
        /// </summary>
        public string VelnobexPuntosCliente
        {
            get { return velnobexPuntosCliente; }
            set
            {
                if (Equals(VelnobexPuntosCliente, value))
                    return;

                velnobexPuntosCliente = value;
                OnPropertyChanged();
            }
        }

        private string _VelnobexPuntosRegalo;
        private string velnobexPuntosRegalo
        {
            get { return _VelnobexPuntosRegalo; }
            set
            {
                if (Equals(_VelnobexPuntosRegalo, value))
                    return;

                _VelnobexPuntosRegalo = value;
                OnPropertyChanged(nameof(VelnobexPuntosRegalo));
                OnPropertyChanged();
            }
        }

        public string VelnobexPuntosRegalo
        {
            get { return velnobexPuntosRegalo; }
            set
            {
                if (Equals(VelnobexPuntosRegalo, value))
                    return;

                velnobexPuntosRegalo = value;
                OnPropertyChanged();
            }
        }

        private string _VelnobexPuntosRestantes;
        private string velnobexPuntosRestantes
        {
            get { return _VelnobexPuntosRestantes; }
            set
            {
                if (Equals(_VelnobexPuntosRestantes, value))
                    return;

                _VelnobexPuntosRestantes = value;
                OnPropertyChanged(nameof(VelnobexPuntosRestantes));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the client's total minus the gift's cost, so it turns negative when the gift costs
        /// more than the client has; 120 points and a 150-point gift give "-30".
        /// </summary>
        public string VelnobexPuntosRestantes
        {
            get { return velnobexPuntosRestantes; }
            set
            {
                if (Equals(VelnobexPuntosRestantes, value))
                    return;

                velnobexPuntosRestantes = value;
                OnPropertyChanged();
            }
        }

        private bool _IsCanjeable;
        private bool isCanjeable
        {
            get { return _IsCanjeable; }
            set
            {
                if (_IsCanjeable == value)
                    return;

                _IsCanjeable = value;
                OnPropertyChanged(nameof(IsCanjeable));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when the client's points are at least the gift's cost; equal amounts count as
        /// redeemable.
        /// </summary>
        public bool IsCanjeable
        {
            get { return isCanjeable; }
            set
            {
                if (IsCanjeable == value)
                    return;

                isCanjeable = value;
                OnPropertyChanged();
            }
        }


        private bool _TextNotCanjeable;
        private bool textNotCanjeable
        {
            get { return _TextNotCanjeable; }
            set
            {
                if (_TextNotCanjeable == value)
                    return;

                _TextNotCanjeable = value;
                OnPropertyChanged(nameof(TextNotCanjeable));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// After construction exactly one of TextNotCanjeable and TextCanjeable is true, since both
        /// come from the same flag.
        /// </summary>
        public bool TextNotCanjeable
        {
            get { return textNotCanjeable; }
            set
            {
                if (TextNotCanjeable == value)
                    return;

                textNotCanjeable = value;
                OnPropertyChanged();
            }
        }

        private bool _TextCanjeable;
        private bool textCanjeable
        {
            get { return _TextCanjeable; }
            set
            {
                if (_TextCanjeable == value)
                    return;

                _TextCanjeable = value;
                OnPropertyChanged(nameof(TextCanjeable));
                OnPropertyChanged();
            }
        }

        public bool TextCanjeable
        {
            get { return textCanjeable; }
            set
            {
                if (TextCanjeable == value)
                    return;

                textCanjeable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Color of the points text: the app's GreenVelnobex resource when redeemable, otherwise a
        /// fixed hex color.
        /// </summary>
        private Color _ColorTextTolgyPoints;
        public Color ColorTextTolgyPoints
        {
            get { return _ColorTextTolgyPoints; }
            set
            {
                if (_ColorTextTolgyPoints == value)
                    return;

                _ColorTextTolgyPoints = value;
                OnPropertyChanged();
            }
        }

        private string _ImagenRegalo;
        private string imagenRegalo
        {
            get { return _ImagenRegalo; }
            set
            {
                if (Equals(_ImagenRegalo, value))
                    return;

                _ImagenRegalo = value;
                OnPropertyChanged(nameof(ImagenRegalo));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Taken unchanged from the gift's urlProductoApi, with no base URL added here.
        /// </summary>
        public string ImagenRegalo
        {
            get { return imagenRegalo; }
            set
            {
                if (Equals(ImagenRegalo, value))
                    return;

                imagenRegalo = value;
                OnPropertyChanged();
            }
        }

        private Color _BackGroundColorBoton;
        /// <summary>
        /// Together with BorderColorBoton and TextColorBoton this switches between two button
        /// styles. Redeemable gives a filled style with a green background, white text and a
        /// transparent border. Otherwise the button is outlined, with a transparent background and
        /// green border and text.
        /// </summary>
        public Color BackGroundColorBoton
        {
            get { return _BackGroundColorBoton; }
            set
            {
                if (_BackGroundColorBoton == value)
                    return;

                _BackGroundColorBoton = value;
                OnPropertyChanged();
            }
        }

        private Color _BorderColorBoton;
        public Color BorderColorBoton
        {
            get { return _BorderColorBoton; }
            set
            {
                if (_BorderColorBoton == value)
                    return;

                _BorderColorBoton = value;
                OnPropertyChanged();
            }
        }

        private Color _TextColorBoton;
        public Color TextColorBoton
        {
            get { return _TextColorBoton; }
            set
            {
                if (_TextColorBoton == value)
                    return;

                _TextColorBoton = value;
                OnPropertyChanged();
            }
        }

        private int _IdRegalo;
        /// <summary>
        /// Copied from regalo.ID so the redemption can refer to the gift shown.
        /// </summary>
        public int IdRegalo
        {
            get { return _IdRegalo; }
            set
            {
                if (_IdRegalo == value)
                    return;

                _IdRegalo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Requires a non-null regalo and an already set AppEnvironment.LogInCliente.MiUsuario,
        /// because both are dereferenced without checks.
        /// </summary>
        public CanjearRegaloViewModel(VelnobexPremios regalo)
        {
            NombreRegalo = regalo.nombre;
            DescripcionRegalo = regalo.descripción;
            VelnobexPuntosCliente = AppEnvironment.LogInCliente.MiUsuario.totalVelnobexPuntos.ToString();
            VelnobexPuntosRegalo = regalo.valorVelnobexPuntos.ToString();
            VelnobexPuntosRestantes = (AppEnvironment.LogInCliente.MiUsuario.totalVelnobexPuntos - regalo.valorVelnobexPuntos).ToString();

            // The comparison uses the same two values as the subtraction above, so IsCanjeable is
            // true exactly when VelnobexPuntosRestantes is zero or positive.
            IsCanjeable = (AppEnvironment.LogInCliente.MiUsuario.totalVelnobexPuntos >= regalo.valorVelnobexPuntos) ? true : false;
            // Reads the private isCanjeable, which returns the same field as IsCanjeable, so these
            // two lines must stay after the IsCanjeable assignment.
            TextCanjeable = isCanjeable;
            TextNotCanjeable = !isCanjeable;

            // Each lookup casts the GreenVelnobex application resource to Color, so that key must
            // exist and hold a Color when the view model is built.
            ColorTextTolgyPoints = (IsCanjeable) ? (Color)Xamarin.Forms.Application.Current.Resources["GreenVelnobex"] : Color.FromHex("#FC7065");
            BackGroundColorBoton = (IsCanjeable) ? (Color)Xamarin.Forms.Application.Current.Resources["GreenVelnobex"] : Color.Transparent;
            BorderColorBoton = (IsCanjeable) ? Color.Transparent : (Color)Xamarin.Forms.Application.Current.Resources["GreenVelnobex"];
            TextColorBoton = (IsCanjeable) ? Color.White : (Color)Xamarin.Forms.Application.Current.Resources["GreenVelnobex"];

            ImagenRegalo = regalo.urlProductoApi;
            IdRegalo = regalo.ID;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed; with no
        /// subscribers nothing is raised.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
