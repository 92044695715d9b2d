/*
 * Bindable category item. Each setter compares the new value with the stored one and raises
 * PropertyChanged only when they differ, so assigning the current value again triggers no refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Velnobex.Models
{
    public class SucursalCategoria : INotifyPropertyChanged
    {
        private int _ID;
        public int ID
        {
            get => _ID;
            set
            {
                if (_ID == value)
                    return;
                _ID = value;
                OnPropertyChanged();
            }
        }

        private string _categoria;
        public string categoria
        {
            get => _categoria;
            set
            {
                // The comparison is ordinal and case-sensitive, so changing "Pizza" to "pizza"
                // counts as a change and raises the event.
                if (string.Equals(_categoria, value, StringComparison.Ordinal))
                    return;
                _categoria = value;
                OnPropertyChanged();
            }
        }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills propertyName with the calling property's name. The
            // null-conditional call skips raising when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
