/*
 * Base class that gives view models property-change notification; SetValue assigns a field and
 * raises PropertyChanged with the caller's property name, filled in by CallerMemberName.
 */
using Acr.UserDialogs;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Essentials;

namespace Velnobex.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Always raises the event, even when the value is unchanged.
        /// </summary>
        internal void SetValue<T>(ref T property, T value, [CallerMemberName] string name = null)
        {
            property = value;
            OnPropertyChanged(name);
        }

        public void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
