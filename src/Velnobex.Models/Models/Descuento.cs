/*
 * Describes a branch's discount offer with photos, affected products and codes. It is shaped like
 * Combo but carries an integer descuento instead of combo prices. ProductoDescuento holds both
 * regular and discounted prices, with a quantity that defaults to 1.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class Descuento
    {
        public int ID { get; set; }
        public Guid id_sucursal { get; set; }
        public int id_socio { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public int descuento { get; set; }
        /// <summary>
        /// Nullable, so a discount can carry no stock figure at all.
        /// </summary>
        public int? stock { get; set; }
        /// <summary>
        /// Defaults to the local time at creation.
        /// </summary>
        public DateTime? vigenciaInicio { get; set; } = DateTime.Now;
        public DateTime? vigenciaFin { get; set; }
        public bool vigente { get; set; }
        public bool exclusivo { get; set; }
        public string QR { get; set; }
        public List<FotosDescuento> Fotos { get; set; }
        public List<ProductoDescuento> Productos { get; set; }
        public List<CodigosDescuento> Codigos { get; set; }
        public int CantidadVendida { get; set; }

        public bool activo { get; set; } = true;
    }

    public class FotosDescuento
    {
        public int ID { get; set; }
        public int id_descuento { get; set; }
        public string foto { get; set; }
    }

    public class ProductoDescuento
    {
        public int id_descuento { get; set; }
        public int id_producto { get; set; }
        public int id_socio { get; set; }
        public int descuento { get; set; }
        public string nombreProducto { get; set; }
        public decimal precioRegular { get; set; }
        public decimal precioDescuento { get; set; }
        /// <summary>
        /// Starts at 1 so a newly built row counts one unit.
        /// </summary>
        public int cantidad { get; set; } = 1;
    }

    public class CodigosDescuento
    {
        public int id_descuento { get; set; }
        public string codigo { get; set; }
        public string codigo_corto { get; set; }
    }
}
