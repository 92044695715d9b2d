/*
 * Describes one complement chosen for a cart product, keyed by cart and product ids.
 */
using System;
using System.Text.Json.Serialization;

namespace Velnobex.Models.Carrito
{
    public class Complemento
    {
        public Int64? ID { get; set; }
        public Int64 id_carrito { get; set; }
        public Int64 id_producto { get; set; }
        public int id_complemento { get; set; }
        public Int64? id_complemento_resp { get; set; }
        public string nombre { get; set; }
        public double? costo { get; set; }
        public string descripcion { get; set; }
        public bool? nuevo { get; set; }
        /// <summary>
        /// eliminar starts false, whereas nuevo starts null.
        /// </summary>
        public bool? eliminar { get; set; } = false;

        /// <summary>
        /// This JsonIgnore comes from System.Text.Json, so only that serializer skips it. A null
        /// nombre or descripcion becomes empty text.
        /// </summary>
        [JsonIgnore]
        public string complementosJoin { get => this.nombre +": "+ this.descripcion; }
    }
}
