/*
 * Bindable holder for Nombre, Banco and Clabe strings; each setter ignores an unchanged value and
 * otherwise raises PropertyChanged with its own property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Velnobex.ViewModels
{
    public class SpeiViewModel : INotifyPropertyChanged
    {
        private string nombre;
        private string banco;
        private string clabe;

        public string Nombre
        {
            get => nombre;
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so assigning
                // null to a null field raises nothing.
                if (string.Equals(nombre, value)) return;
                nombre = value;
                OnPropertyChange();
            }
        }
        
        public string Banco
        {
            get => banco;
            set
            {
                if (string.Equals(banco, value)) return;
                banco = value;
                OnPropertyChange();
            }
        }
        
        public string Clabe
        {
            get => clabe;
            set
            {
                if (string.Equals(clabe, value)) return;
                clabe = value;
                OnPropertyChange();
            }
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public here, so outside code can raise a change notification for any property name.
        /// </summary>
        public void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        
        #endregion
    }
}
