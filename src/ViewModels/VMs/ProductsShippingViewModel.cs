/*
 * Exposes a bindable collection of product items for a shipping screen. Its nested ProductoFavor
 * is a different type from the one nested in ProductsFavorViewModel, despite sharing the name, and
 * carries only a name, frame opacity, an enabled flag and an editing flag. The three notifying
 * setters call OnPropertyChanged1, which raises the item's own PropertyChanged; the outer class
 * raises its event only when the Productos instance is replaced.
 */
using System;
using PropertyChanged;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace Velnobex.ViewModels
{
    public class ProductsShippingViewModel : INotifyPropertyChanged
    {
        
        ObservableCollection<ProductoFavor> productos { get; set; } = new ObservableCollection<ProductoFavor>();
        public ObservableCollection<ProductoFavor> Productos
        {
            get { return productos; }
            set
            {
                if (object.Equals(Productos, value)) return;
                productos = value;
                OnPropertyChanged();
            }
        }
        public class ProductoFavor : INotifyPropertyChanged
        {
            string nombre { get; set; }
            public string Nombre
            {
                get { return nombre; }
                set
                {
                    // Compares against the backing field, which holds the same value the getter
                    // returns; ordinal, so a case-only change notifies.
                    if (string.Equals(nombre, value, StringComparison.Ordinal)) return;
                    nombre = value;
                    OnPropertyChanged1();
                }
            }
            decimal opacityFrame { get; set; }
            public decimal OpacityFrame
            {
                get { return opacityFrame; }
                set
                {
                    // 0.50m and 0.5m are equal here, so changing only the scale raises no event.
                    if (decimal.Equals(opacityFrame, value)) return;
                    opacityFrame = value;
                    OnPropertyChanged1();
                }
            }

            bool enabledFrame { get; set; }
            public bool EnabledFrame
            {
                get { return enabledFrame; }
                set
                {
                    if (EnabledFrame == value) return;
                    enabledFrame = value;
                    OnPropertyChanged1();
                }
            }

            /// <summary>
            /// No notification, so the view does not see changes made after binding.
            /// </summary>
            public bool isEditing { get; set; }

            /// <summary>
            /// Protected virtual so a derived item can override how notifications are raised;
            /// CallerMemberName supplies the setter's property name.
            /// </summary>
            protected virtual void OnPropertyChanged1([CallerMemberName] string propertyName = null)
            {
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Invoked by the Productos setter only when a new collection instance is assigned.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
