/*
 * Describes a combo placed in a cart: prices, stock, validity window, member products, and
 * per-cart quantity, flags and comment. precioCombo starts at 0 while precioRegular starts null.
 * productosCombo starts as an empty list rather than null.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models.Carrito
{
    public class ComboCarrito
    {
        public int? ID { get; set; }
        public string nombre { get; set; }
        public long id_detalle { get; set; }
        public double? precioCombo { get; set; } = 0;
        public double? precioRegular { get; set; }
        public int? stock { get; set; }
        public string foto { get; set; }
        public string descripcion { get; set; }
        public DateTime? vigenciaInicio { get; set; }
        public DateTime? vigenciaFin { get; set; }
        public bool? exclusivo { get; set; }
        public List<ProductosCombo> productosCombo { get; set; } = new List<ProductosCombo>();
        
        public int cantidad {get;set;}
        public bool? nuevo { get; set; }
        public bool? eliminar { get; set; }
        public string Comentario { get; set; }
    }
}
