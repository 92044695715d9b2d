/*
 * Presents a stored discount bundle as a Producto cart line. The constructor turns each discounted
 * product into a Producto line and sums the discounted and regular prices of all of them. The
 * quantity setter applies a stock limit, rescales every line and copies the new count back to the
 * source DescuentoShoppingCar. Update persists that source object through its DAO, or deletes it
 * when the quantity is zero. The constructor also calls Update when building the line fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Plugin.Media.Abstractions;
using Velnobex.DAO;
using Xamarin.Forms.Internals;

namespace Velnobex.Models
{
    public class DescuentoShoppingCarItem : Producto
    {
        /// <summary>
        /// Sum of the regular prices of the bundle's products, kept next to precio for comparison
        /// with the discounted sum.
        /// </summary>
        public decimal PrecioRegular
        {
            get => _precioRegular;
            set => SetValue(ref _precioRegular, value);
        }

        private decimal _precioRegular;

        public DescuentoShoppingCarItem()
        {
        }

        public DescuentoShoppingCarItem(DescuentoShoppingCar descuento)
        {
            // Assigned before the try because both CastProduct and Update read Descuento.
            Descuento = descuento;
            try
            {
                Fotos = descuento.Fotos?.ConvertAll(x => new FotosProducto() { foto = x.foto, id_producto = x.id_descuento });
                foto = Fotos?.FirstOrDefault()?.foto;
                Productos = descuento.Productos?.ConvertAll(p => CastProduct(p, descuento.Cantidad)) ?? new List<Producto>();
                // These are unit sums and are not multiplied by each product's cantidad: products
                // at 30 and 20 give precio 50.
                precio = descuento.Productos?.Sum(x => x.precioDescuento) ?? 0;
                PrecioRegular = descuento.Productos?.Sum(x => x.precioRegular) ?? 0;
                IsCombo = false;
                IsProducto = false;
                IsDescuento = true;
                cantidad = descuento.Cantidad;
                id_sucursal = descuento.id_sucursal;
                id_socio = Productos.Count == 0 ? 0 : Productos[0].id_socio;
            }
            catch (Exception)
            {
                // Any failure while building the line ends here. Update then deletes or rewrites
                // the source record, depending on the quantity reached so far, which is still 1
                // unless the cantidad assignment above already ran.
                Update();
            }
        }
        /// <summary>
        /// Scales each product's amount by the bundle count. Price is the discounted price and cost
        /// is the regular price. The branch is taken from Descuento, not from the product.
        /// </summary>
        private Producto CastProduct(ProductoDescuento p, int cant)
            => new Producto()
            {
                _ID = Guid.NewGuid().ToString(),
                IDServer = p.id_producto,
                cantidad = p.cantidad * cant,
                descripcion = p.nombreProducto,
                nombre = p.nombreProducto,
                precio = p.precioDescuento,
                costo = p.precioRegular,
                id_socio = p.id_socio,
                id_sucursal = Descuento.id_sucursal
            };

        private int _cantidad = 1;
        public override int cantidad
        {
            get => _cantidad;
            set
            {
                if (_cantidad == value)
                    return;

                // Same stock rule as the combo line: a null stock allows any value, and otherwise
                // stock must be positive and at least the new value. Unlike the combo line, there
                // is no total to recompute here.
                if (_cantidad != value)
                    if (Descuento.stock == null || (stockAviable && Descuento.stock.GetValueOrDefault() >= value))
                    {
                        SetValue(ref _cantidad, value);
                        // Quantities are rebuilt as the bundle's per-unit amount times the new
                        // count. Lines with no matching id_producto become 0.
                        Productos?.ForEach(x => x.cantidad = (Descuento.Productos?.Find(c => c.id_producto == x.IDServer)?.cantidad ?? 0) * value);
                        Descuento.Cantidad = value;
                    }

                // Always raised, so a refused change still makes listeners re-read the old
                // quantity.
                OnPropertyChanged();
            }
        }

        public string descripcion => string.Join(", ", Productos?.ConvertAll(x => x.nombre) ?? new List<string>());

        public new string nombre => Descuento.nombre;

        bool stockAviable => Descuento.stock == null ? false : Descuento.stock > 0;

        public List<Producto> Productos
        {
            get => _productos;
            set
            {
                if (Equals(_productos, value))
                    return;
                _productos = value;
                OnPropertyChanged(nameof(descripcion));
                OnPropertyChanged(nameof(Productos));
            }
        }

        private List<Producto> _productos;

        public DescuentoShoppingCar Descuento
        {
            get => _descuento;
            set
            {
                if (Equals(_descuento, value))
                    return;
                _descuento = value;
                OnPropertyChanged(nameof(nombre));
                OnPropertyChanged(nameof(stockAviable));
                OnPropertyChanged(nameof(Descuento));
            }
        }

        private DescuentoShoppingCar _descuento;

        public override void Update()
        {
            // A zero quantity removes the stored bundle by _ID. Otherwise the current Descuento is
            // written back.
            if (cantidad == 0)
                DescuentoShoppingCarDAO.Instance.Collection.Delete(x => x._ID == Descuento._ID);
            else
                DescuentoShoppingCarDAO.Instance.Collection.Update(Descuento);
        }
    }
}
