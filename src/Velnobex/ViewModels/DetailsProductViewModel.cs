/*
 * Prepares one product's detail screen from a ProductoDetalle. The constructor copies name,
 * description, photo, price and stock, and turns the numeric rating into five star name strings.
 * It sets the stock flags only when the user is logged in. Every property raises PropertyChanged
 * only when its value actually changes, so repeated assignments are silent. The star values and
 * the fallback photo are fixed name strings handed to the view.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class DetailsProductViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string _NameProducto;
        public string NameProducto
        {
            get { return _NameProducto; }
            set
            {
                if (string.Equals(_NameProducto, value, StringComparison.Ordinal))
                    return;

                _NameProducto = value;
                OnPropertyChanged(nameof(NameProducto));
            }
        }

        private string _DescripcionProducto;
        public string DescripcionProducto
        {
            get { return _DescripcionProducto; }
            set
            {
                if (string.Equals(_DescripcionProducto, value, StringComparison.Ordinal))
                    return;

                _DescripcionProducto = value;
                OnPropertyChanged(nameof(DescripcionProducto));
            }
        }

        private decimal _Precio;
        public decimal Precio
        {
            get { return _Precio; }
            set
            {
                // Decimal equality ignores trailing zeros, so changing 1.0 to 1.00 counts as no
                // change and raises nothing.
                if (decimal.Equals(_Precio, value))
                    return;

                _Precio = value;
                OnPropertyChanged(nameof(Precio));
            }
        }

        private int _Stock;
        public int Stock
        {
            get { return _Stock; }
            set
            {
                if (_Stock == value)
                    return;

                _Stock = value;
                OnPropertyChanged(nameof(Stock));
            }
        }
        private string _Foto;
        public string Foto
        {
            get { return _Foto; }
            set
            {
                if (string.Equals(_Foto, value, StringComparison.Ordinal))
                    return;

                _Foto = value;
                OnPropertyChanged(nameof(Foto));
            }
        }
        private string _Star1;
        public string Star1
        {
            get { return _Star1; }
            set
            {
                if (string.Equals(_Star1, value, StringComparison.Ordinal))
                    return;

                _Star1 = value;
                OnPropertyChanged(nameof(Star1));
            }
        }
        private string _Star2;
        public string Star2
        {
            get { return _Star2; }
            set
            {
                if (string.Equals(_Star2, value, StringComparison.Ordinal))
                    return;

                _Star2 = value;
                OnPropertyChanged(nameof(Star2));
            }
        }
        private string _Star3;
        public string Star3
        {
            get { return _Star3; }
            set
            {
                if (string.Equals(_Star3, value, StringComparison.Ordinal))
                    return;

                _Star3 = value;
                OnPropertyChanged(nameof(Star3));
            }
        }
        private string _Star4;
        public string Star4
        {
            get { return _Star4; }
            set
            {
                if (string.Equals(_Star4, value, StringComparison.Ordinal))
                    return;

                _Star4 = value;
                OnPropertyChanged(nameof(Star4));
            }
        }
        private string _Star5;
        public string Star5
        {
            get { return _Star5; }
            set
            {
                if (string.Equals(_Star5, value, StringComparison.Ordinal))
                    return;

                _Star5 = value;
                OnPropertyChanged(nameof(Star5));
            }
        }
        private string _Calificacion;
        public string Calificacion
        {
            get { return _Calificacion; }
            set
            {
                if (string.Equals(_Calificacion, value, StringComparison.Ordinal))
                    return;

                _Calificacion = value;
                OnPropertyChanged(nameof(Calificacion));
            }
        }

        /// <summary>
        /// Set after the display fields; it decides whether the stock flags are set at all.
        /// </summary>
        private bool _IsLoggin;
        public bool IsLoggin
        {
            get { return _IsLoggin; }
            set
            {
                if (_IsLoggin == value)
                    return;

                _IsLoggin = value;
                OnPropertyChanged(nameof(IsLoggin));
            }
        }
        /// <summary>
        /// ExistInventario and SinInventario are kept as opposites so the view can bind each one to
        /// a separate visibility.
        /// </summary>
        private bool _ExistInventario;
        public bool ExistInventario
        {
            get { return _ExistInventario; }
            set
            {
                if (_ExistInventario == value)
                    return;

                _ExistInventario = value;
                OnPropertyChanged(nameof(ExistInventario));
            }
        }
        private bool _SinInventario;
        public bool SinInventario
        {
            get { return _SinInventario; }
            set
            {
                if (_SinInventario == value)
                    return;

                _SinInventario = value;
                OnPropertyChanged(nameof(SinInventario));
            }
        }

        /// <summary>
        /// producto must not be null, since every display field is read from it.
        /// </summary>
        public DetailsProductViewModel(bool _IsLogin, ProductoDetalle producto)
        {
            NameProducto = producto.NameProducto;
            DescripcionProducto = producto.DescripcionProducto;
            // A null or empty photo falls back to the ic_prodef name.
            Foto = string.IsNullOrEmpty(producto.Foto) ? "ic_prodef" : producto.Foto;
            Precio = producto.Precio;
            Stock = producto.Stock;
            // If Calificacion is a floating or decimal value, Convert.ToInt32 rounds it half to
            // even before the star mapping, so 4.5 becomes 4 and 5.5 becomes 6.
            SetQualifySucursal(Convert.ToInt32(producto.Calificacion));
            // The text keeps the unrounded rating, while the stars use the rounded one.
            Calificacion = producto.Calificacion.ToString();
            IsLoggin = _IsLogin;
            // Logged-out users return here, so both stock flags keep their default of false.
            if (!IsLoggin)
                return;

            // Zero or negative stock counts as out of stock.
            if (producto.Stock <= 0)
            {
                ExistInventario = false;
                SinInventario = true;
            }
            else
            {
                ExistInventario = true;
                SinInventario = false;
            }
        }

        /// <summary>
        /// Maps a 0–10 score to lit stars by rounding half the score up: 1–2 light one star, 3–4
        /// two, and so on to 9–10, which light five. A score of 7 lights four stars.
        /// </summary>
        private void SetQualifySucursal(int calificacion)
        {
            switch (calificacion)
            {
                case 0:
                    Star1 = "star_empty";
                    Star2 = "star_empty";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 1:
                case 2:
                    Star1 = "star_full";
                    Star2 = "star_empty";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 3:
                case 4:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 5:
                case 6:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 7:
                case 8:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_empty";
                    break;
                case 9:
                case 10:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_full";
                    break;

                // Negative scores and scores above 10, such as -1 or 11, land here and show no
                // stars, the same as 0.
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
        /// Every caller passes nameof, so the CallerMemberName default is never used.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
               => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
