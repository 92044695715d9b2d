/*
 * Records one cart log entry that points at an element through id_elemento.
 */
using System;

namespace Velnobex.Models.Carrito
{
    public class CarritoLogs
    {
        public Int64 ID { get; set; }
        public Int64 id_carrito { get; set; }
        public string log { get; set; }
        public DateTime fecha { get; set; }
        public Int64 id_elemento { get; set; }
        public int id_tipo_elemento { get; set; } // Producto, Complemento, Combo, ProductosCombo
        /// <summary>
        /// Lists the four kinds named in id_tipo_elemento's comment, numbered 1 to 4.
        /// </summary>
        public enum ELEMENT_TYPE
        {
            PRODUCTO = 1, COMPLEMENTO = 2, COMBO = 3, PRODUCTO_COMBO = 4
        }
    }
}
