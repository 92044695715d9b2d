/*
 * Bindable category models for a grouped product list. Categorias holds one category's ID, name,
 * selection flag and product group, and raises change notifications only when a value actually
 * changes. LstProductsGroups is itself the collection of SucursalProducto items. A grouped list
 * can therefore bind to it directly and read its ID and Categoria as group header data. Its
 * Productos property returns the same instance, not a copy.
 */
using System.Collections.ObjectModel;
using Velnobex.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Velnobex.ViewModels
{
    public class Categorias : INotifyPropertyChanged
    {
        private int _ID;
        public int ID
        {
            get { return _ID; }
            set
            {
                if (_ID == value)
                    return;

                _ID = value;
                OnPropertyChanged("ID");
            }
        }
        private string _Categoria;
        public string Categoria
        {
            get { return _Categoria; }
            set
            {
                if (_Categoria == value)
                    return;

                _Categoria = value;
                OnPropertyChanged("Categoria");
            }
        }
        private bool _isSelected;
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                if (this._isSelected == value)
                    return;

                this._isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
        private LstProductsGroups _SucursalProductos;
        public LstProductsGroups SucursalProductos
        {
            get { return this._SucursalProductos; }
            set
            {
                // Neither class overrides Equals, so this compares references: assigning a
                // different group object with the same items still notifies.
                if (Equals(this._SucursalProductos, value))
                    return;

                this._SucursalProductos = value;
                this.OnPropertyChanged("SucursalProductos");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class LstProductsGroups : ObservableCollection<SucursalProducto>
    {
        private int _ID;
        public int ID
        {
            get { return _ID; }
            set
            {
                if (_ID == value)
                    return;

                _ID = value;
                // Uses the protected OnPropertyChanged(PropertyChangedEventArgs) overload
                // inherited from ObservableCollection, so header changes go out on the same
                // PropertyChanged event as the collection's Count and indexer changes.
                OnPropertyChanged(new PropertyChangedEventArgs("ID"));
            }
        }

        private string _Categoria;

        public string Categoria
        {
            get { return _Categoria; }
            set
            {
                if (_Categoria == value)
                    return;

                _Categoria = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Categoria"));
            }
        }

        public ObservableCollection<SucursalProducto> Productos
        {
            // Exposes the group's own items under a property name, so adding to Productos adds to
            // this collection and raises its CollectionChanged.
            get { return this; }
        }
    }
}
