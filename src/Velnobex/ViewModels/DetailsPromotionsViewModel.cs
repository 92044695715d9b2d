/*
 * Holds the display state for one combo: name, branch, description, total text and its products.
 * The constructor copies the combo's fields into notifying properties. It then walks each
 * product's complements to set a variation label and a line amount on the product objects.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class DetailsPromotionsViewModel : INotifyPropertyChanged
    {
        public void OnPropertyChanged([CallerMemberName]  string caller = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        public event PropertyChangedEventHandler PropertyChanged;



        ObservableCollection<ProductoCombo> products;
        public ObservableCollection<ProductoCombo> Products
        {
            get => products;
            set
            {
                if (Equals(Products, value))
                    return;
                products = value;
                OnPropertyChanged();
            }
        }

        string sucursal;
        public string Sucursal
        {
            get => sucursal;
            set
            {
                if (string.Equals(sucursal, value))
                    return;
                sucursal = value;
                OnPropertyChanged();
            }
        }

        string descripcion;
        public string Descripcion
        {
            get => descripcion;
            set
            {
                if (string.Equals(descripcion, value))
                    return;

                // Null is stored as an empty string; the check compares the raw value, so setting
                // null when the field is already empty still notifies.
                descripcion = value ?? "";
                OnPropertyChanged();
            }
        }

        string total;
        public string Total
        {
            get => total;
            set
            {
                if (string.Equals(total, value))
                    return;
                total = value;
                OnPropertyChanged();
            }
        }

        string comboName;
        public string ComboName
        {
            get => comboName;
            set
            {
                if (string.Equals(comboName, value))
                    return;
                // Stores a prefixed label, e.g. "Familiar" becomes "Nombre: Familiar"; since the
                // check compares the raw value with the prefixed field, repeating a name still
                // notifies.
                comboName = $"Nombre: {value}";
                OnPropertyChanged();
            }
        }

        public DetailsPromotionsViewModel(ComboCliente combo)
        {
            Descripcion = combo.descripcion;
            Sucursal = combo.sucursal;
            Products = new ObservableCollection<ProductoCombo>(combo.Productos);
            ComboName = combo.nombre;
            Total = $"${combo.precioCombo}";

            foreach (var item in combo.Productos)
            {
                if (item.complementosDetalle != null)
                {
                    // Products without complement details keep their existing importe2 and
                    // variacion.
                    item.importe2 = item.precioRegular * item.cantidad;
                    item.variacion = null;
                    foreach (var item2 in item.complementosDetalle)
                    {
                        // With several complements, the "nombre descripcion" entries are joined
                        // with commas; with one, that entry alone; with none, variacion stays
                        // null.
                        if (item.complementosDetalle.Count > 1)
                        {
                            item.variacion = string.IsNullOrEmpty(item.variacion)
                                ? (item2.nombre + " " + item2.descripcion)
                                : item.variacion + ", " + (item2.nombre + " " + item2.descripcion);
                        }
                        else
                        {
                            item.variacion = (item2.nombre + " " + item2.descripcion);
                        }

                        // Each costo is added once, not multiplied by cantidad; e.g. price 50,
                        // quantity 2 and costs 5 and 10 give 115.
                        item.importe2 = item.importe2 + System.Convert.ToDecimal(item2.costo);
                    }

                }
            }
        }

        public DetailsPromotionsViewModel()
        {

        }


    }
}
