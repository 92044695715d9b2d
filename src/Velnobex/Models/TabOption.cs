/*
 * Bindable tab entry with Name and IsSelected. Each setter raises PropertyChanged only when the
 * value actually changes, so setting IsSelected to its current value notifies nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Velnobex.Models
{
    public class TabOption : INotifyPropertyChanged
    {
        private string _Name;
        public string Name
        {
            get => _Name;
            set
            {
                if (string.Equals(_Name, value, StringComparison.Ordinal))
                    return;
                _Name = value;
                OnPropertyChanged();
            }
        }
        private bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                if (_IsSelected == value)
                    return;
                _IsSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Protected, so subclasses can raise notifications for their own properties.
        /// CallerMemberName fills in the caller's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
