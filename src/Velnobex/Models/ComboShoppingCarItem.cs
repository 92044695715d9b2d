/*
 * Wraps a combo stored in the cart as a Producto, so the cart can list it next to single products.
 * The constructor copies the combo's photos, branch and quantity, and turns each combo component
 * into its own Producto line. The quantity setter is the one place that keeps three things in
 * step: the component quantities, the source combo's Cantidad and Importe. Combo has to be
 * assigned before anything else, because the quantity setter, precio and nombre all read it.
 * Update then writes the combo back to its DAO collection, or deletes it there when the quantity
 * has reached zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velnobex.DAO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Velnobex.Models
{
    public class ComboShoppingCarItem : Producto
    {
        /// <summary>
        /// Total for the whole line. It is recomputed as quantity times precioCombo whenever an
        /// accepted quantity change happens.
        /// </summary>
        public decimal Importe
        {
            get => _importe;
            set => SetValue(ref _importe, value);
        }

        private decimal _importe;

        public ComboShoppingCarItem()
        {
        }

        public ComboShoppingCarItem(ComboShoppingCar combo)
        {
            // Assigned first because the cantidad assignment below runs the stock check against
            // Combo.
            Combo = combo;
            Fotos = combo.Fotos?.ConvertAll(x => new FotosProducto() { foto = x.foto, id_producto = x.id_combo });
            foto = Fotos?.FirstOrDefault()?.foto;
            Productos = Combo.Productos.ConvertAll(p => CastProduct(p, combo.Cantidad));
            IsCombo = true;
            IsProducto = false;
            IsDescuento = false;
            cantidad = combo.Cantidad;
            id_sucursal = combo.id_sucursal;
            Importe = combo.Cantidad * combo.precioCombo;
            // Takes the partner id from the first component, or 0 when the combo has no
            // components.
            id_socio = Productos.Count == 0 ? 0 : Productos[0].id_socio;
        }
        /// <summary>
        /// Gives each component a fresh Guid _ID and scales its per-combo amount by the combo
        /// count, so 2 units per combo times 3 combos gives 6. Price and cost are both taken from
        /// the component's precioCombo.
        /// </summary>
        private Producto CastProduct(ProductoCombo p, int cant)
            => new Producto()
            {
                _ID = Guid.NewGuid().ToString(),
                IDServer = p.id_producto,
                cantidad = p.cantidad*cant,
                descripcion = p.descripcion,
                nombre = p.nombreProducto,
                precio = p.precioCombo,
                costo = p.precioCombo,
                id_socio = p.id_socio,
                id_sucursal = p.id_sucursal,
                id_combo = p.id_combo
            };

        private int _cantidad = 1;
        public List<Producto> Productos
        {
            get => _productos;
            set
            {
                // The descripcion notification is raised because descripcion is built from these
                // product names.
                if (Equals(_productos, value))
                    return;
                _productos = value;
                OnPropertyChanged(nameof(descripcion));
                OnPropertyChanged(nameof(Productos));
            }
        }

        private List<Producto> _productos;

        public override int cantidad
        {
            get => _cantidad;
            set
            {
                if (_cantidad == value)
                    return;

                // A null stock means no limit. Otherwise stock must be above zero and at least the
                // new value: with stock 5, a value of 6 is refused and a value of 5 is accepted.
                if (_cantidad != value)
                    if (Combo.stock == null || (stockAviable && Combo.stock.GetValueOrDefault() >= value))
                    {
                        SetValue(ref _cantidad, value);
                        // Each line's quantity is rebuilt from the combo definition rather than
                        // from its current value, matched by IDServer. A line with no match drops
                        // to 0.
                        Productos?.ForEach(x => x.cantidad = (Combo.Productos?.Find(c => c.id_producto == x.IDServer)?.cantidad ?? 0) * value);
                        Combo.Cantidad = value;
                        // With precioCombo 50 and value 3, Importe becomes 150.
                        Importe = Combo.Cantidad * Combo.precioCombo;
                    }
                // Raised even when the change is refused, so listeners re-read the unchanged
                // quantity.
                OnPropertyChanged();
            }
        }

        bool stockAviable => Combo.stock == null ? false : Combo.stock > 0;

        public override decimal precio => Combo.precioCombo;

        /// <summary>
        /// Joins the component names, for example "Pan, Café". It yields an empty string when
        /// Productos is null.
        /// </summary>
        public string descripcion => string.Join(", ", Productos?.ConvertAll(x => x.nombre) ?? new List<string>());

        /// <summary>
        /// Declared with new, so it hides the base nombre: code reading through a Producto
        /// reference still gets the base value, not the combo name.
        /// </summary>
        public new string nombre => Combo.nombre;

        public ComboShoppingCar Combo
        {
            get => _combo;
            set
            {
                if (Equals(_combo, value))
                    return;
                _combo = value;
                OnPropertyChanged(nameof(stockAviable));
                OnPropertyChanged(nameof(precio));
                OnPropertyChanged(nameof(nombre));
                OnPropertyChanged(nameof(Combo));
            }
        }

        private ComboShoppingCar _combo;

        public override void Update()
        {
            // A zero quantity removes the stored combo, matched by _ID. Any other quantity
            // overwrites the stored record with Combo.
            if (cantidad == 0)
                ComboShoppingCarDAO.Instance.Collection.Delete(x => x._ID == Combo._ID);
            else
                ComboShoppingCarDAO.Instance.Collection.Update(Combo);
        }
    }
}
