/*
 * Describes a product inside a combo, with its quantity, optional combo and regular prices, and a
 * list of complement names.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ProductosCombo
    {
        public int id_combo { get; set; }
        public int id_producto { get; set; }
        public string nombreProducto { get; set; }
        public string descripcion { get; set; }
        public int cantidad { get; set; }
        /// <summary>
        /// Both prices are nullable, so a missing price stays null rather than 0.
        /// </summary>
        public double? precioCombo { get; set; }
        public double? precioRegular { get; set; }
        public DateTime fecha { get; set; }
        public bool nuevo { get; set; }
        public List<ComplementoCombo> complementosCombo { get; set; }
    }

    public class ComplementoCombo
    {
        public string nombreComplemento { get; set; }
    }
}
