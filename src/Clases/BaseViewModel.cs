/*
 * Base for view models that raise PropertyChanged through SetValue or OnPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Velnobex.Clases
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns and notifies even when the value is unchanged; CallerMemberName fills in the
        /// calling property's name.
        /// </summary>
        internal void SetValue<T>(ref T property, T value, [CallerMemberName] string name = null)
        {
            property = value;
            OnPropertyChanged(name);
        }

        public void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
