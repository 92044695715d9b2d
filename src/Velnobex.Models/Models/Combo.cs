/*
 * Describes a branch's combo offer with its photos, component products and codes, and turns
 * component products into cart rows. CastProductsCombo maps each ProductoCombo to a ProductosCombo
 * from the cart namespace, casting decimal prices to double and stamping the current time.
 * ProductoCombo computes its line total from price and quantity, and keeps two members out of
 * Json.NET serialization.
 */
using System;
using System.Collections.Generic;
using Velnobex.Models.Carrito;
namespace Velnobex.Models
{
    public class Combo
    {
        /// <summary>
        /// A Guid kept apart from the int ID below; ComboShoppingCar declares an int _ID that hides
        /// this one.
        /// </summary>
        public Guid _ID { get; set; }

        public int ID { get; set; }
        public Guid id_sucursal { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public decimal precioRegular { get; set; }
        public decimal precioCombo { get; set; }
        public int? stock { get; set; }
        /// <summary>
        /// Defaults to the local time at creation, so a new combo's validity starts now unless it
        /// is overwritten.
        /// </summary>
        public DateTime? vigenciaInicio { get; set; } = DateTime.Now;
        public DateTime? vigenciaFin { get; set; }
        public bool vigente { get; set; }
        public bool exclusivo { get; set; }
        public string QR { get; set; }
        public List<FotosCombo> Fotos { get; set; }
        public List<ProductoCombo> Productos { get; set; }
        public List<CodigosCombo> Codigos { get; set; }
        public int CantidadVendida { get; set; }

        public int id_socio { get; set; }
        public string comentario { get; set; }

        public bool activo { get; set; } = true;
    }

    public static class ComboCarritoExtension
    {
        /// <summary>
        /// Walks productoCombos in order, one output row per input. A null list makes the foreach
        /// throw, and the empty catch returns an empty list; an error partway returns the rows
        /// built so far.
        /// </summary>
        public static List<ProductosCombo> CastProductsCombo(this Combo combo, List<ProductoCombo> productoCombos)
        {
            List<ProductosCombo> productCombos = new List<ProductosCombo>();
            try
            {
                foreach (ProductoCombo product in productoCombos)
                {
                    // Each row is marked nuevo and dated now; the decimal-to-double cast turns
                    // 49.90m into the double nearest 49.9.
                    ProductosCombo productoCombo = new ProductosCombo
                    {
                        id_combo = product.id_combo,
                        id_producto = product.id_producto,
                        cantidad = product.cantidad,
                        precioCombo = (double)product.precioCombo,
                        precioRegular = (double)product.precioRegular,
                        fecha = DateTime.Now,
                        nuevo = true
                    };
                    productCombos.Add(productoCombo);
                }
            }
            catch (Exception)
            {
            }
            return productCombos;
        }
    }

    public class FotosCombo
    {
        public int ID { get; set; }
        public int id_combo { get; set; }
        public string foto { get; set; }
    }

    public class ProductoCombo
    {
        public int id_combo { get; set; }
        public int id_producto { get; set; }
        public Guid id_sucursal { get; set; }
        public int id_socio { get; set; }
        public string descripcion { get; set; }
        public string nombreProducto { get; set; }
        public decimal precioRegular { get; set; }
        public decimal precioCombo { get; set; }
        /// <summary>
        /// Recomputed on every read and never stored: precioCombo 45.50 with cantidad 2 gives
        /// 91.00. importe2 is settable on its own and not tied to this.
        /// </summary>
        public decimal importe => (precioCombo * (decimal)cantidad);
        public decimal importe2 { get; set; }
        public int cantidad { get; set; } = 1;
        public List<ComplementosDetalle> complementosDetalle { get; set; }
        public string foto { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string variacion { get; set; }
        /// <summary>
        /// True for any non-null variacion, even an empty string; false only for null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Visible
        {
            get
            {
                if (variacion != null)
                {
                    return true;
                }
                return false;                
            }            
        }
    }

    public class CodigosCombo
    {
        public int id_combo { get; set; }
        public string codigo { get; set; }
        public string codigo_corto { get; set; }
    }
}
