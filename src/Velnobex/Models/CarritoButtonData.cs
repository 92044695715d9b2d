/*
 * Bindable data for a cart button. Quantity and total text raise PropertyChanged only when their
 * value changes, and the button label is a fixed string.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Velnobex.Models
{
    public class CarritoButtonData : INotifyPropertyChanged
    {
        private string _Cantidad;
        public string Cantidad
        {
            get => _Cantidad;
            set
            {
                // The comparison is ordinal, so any difference in case or characters counts as a
                // change. Setting the same text again, or null over null, raises nothing.
                if (string.Equals(_Cantidad, value, StringComparison.Ordinal))
                    return;
                _Cantidad = value;
                OnPropertyChanged();
            }
        }

        private string _Total;
        public string Total
        {
            get => _Total;
            set
            {
                if (string.Equals(_Total, value, StringComparison.Ordinal))
                    return;
                _Total = value;
                OnPropertyChanged();
            }
        }

        public string ButtonText { get; } = "Ir al carrito";

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
