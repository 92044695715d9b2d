/*
 * Loads a combo or a discount from InformacionController for a branch id and an item id. It turns
 * the products into quantity and name rows and exposes the price and name as bindable strings.
 * SetInfo sets PrecioCombo and NameCombo as a side effect and returns the rows to its caller
 * without storing them in ProdcutsCombo, so a view that binds the list must assign it. Each setter
 * skips notification when the value is unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
      public class DetailComboViewmodel : INotifyPropertyChanged
    {
        private List<ProdcutosCombo> prodcutsCombo = new List<ProdcutosCombo>();

        public List<ProdcutosCombo> ProdcutsCombo
        {
            get => prodcutsCombo;
            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning a new
                // list with identical contents still raises PropertyChanged.
                if (Equals(ProdcutsCombo, value))
                    return;

                prodcutsCombo = value;
                OnPropertyChanged();
            }
        }

        private string precioCombo;

        public string PrecioCombo
        {
            get => precioCombo;
            set
            {
                if (string.Equals(precioCombo, value)) return;
                precioCombo = value;
                OnPropertyChanged();
            }
        }

        private string nameCombo;

        public string NameCombo
        {
            get => nameCombo;
            set
            {
                if (string.Equals(nameCombo, value)) return;
                nameCombo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Display row for one product line; the quantity is kept as text like the name so both
        /// bind directly.
        /// </summary>
        public class ProdcutosCombo
        {
            public string Quantity { get; set; }
            public string Product { get; set; }
        }

        #region Metodos
        /// <summary>
        /// descuento chooses between the discount endpoint and the combo endpoint. On either path a
        /// failed call returns an empty list and leaves the price and name at their previous
        /// values.
        /// </summary>
        public async Task<List<ProdcutosCombo>> SetInfo(Guid id_sucursal, int iD, bool descuento)
        {
            List<ProdcutosCombo> prodcutosDescuento = new List<ProdcutosCombo>();
            if (descuento)
            {

                var descuentoTransaction = await InformacionController.GetDescuento(id_sucursal, iD);
                if (descuentoTransaction.IsSuccess())
                {
                    foreach (var productoDescuento in descuentoTransaction.Result.Productos)
                    {
                        prodcutosDescuento.Add(new ProdcutosCombo { Product = productoDescuento.nombreProducto, Quantity = productoDescuento.cantidad.ToString() });
                    }

                    // The discount price is summed per line, e.g. lines of 20×2 and 15×1 give
                    // "$55": a literal dollar sign followed by the number's default formatting.
                    PrecioCombo = $"${descuentoTransaction.Result.Productos.Sum(x => x.precioDescuento * x.cantidad)}";
                    NameCombo = descuentoTransaction.Result.nombre;
                }

                return prodcutosDescuento;
            }

            var combo = await InformacionController.GetCombo(id_sucursal, iD);
            if (combo.IsSuccess())
            {
                foreach (var productoCombo in combo.Result.Productos)
                {

                    prodcutosDescuento.Add(new ProdcutosCombo { Quantity = productoCombo.cantidad.ToString(), Product = productoCombo.nombreProducto });
                }
                // A combo carries its own total price, so no per-line sum is needed on this path.
                PrecioCombo = $"${combo.Result.precioCombo}";
                NameCombo = combo.Result.nombre;
            }

            return prodcutosDescuento;
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this,
                                    new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
