/*
 * Product line in a cart: identifiers, display data, stock rules, quantity, nullable prices,
 * chosen complements and display flags. CastComplementosCarrito converts complements into
 * ProductoComplementos.ListComplementosSelected entries.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models.Carrito
{
    public class ProductoCarrito
    {
        public long? ID { get; set; }
        public long? id_detalle { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public string foto { get; set; }
        public int calificacion { get; set; }
        public int stock { get; set; }
        public bool venderSinStock { get; set; }
        public int cantidad { get; set; }
        public double? precio { get; set; }
        public double? precioRegular { get; set; }
        public double? costo_complementos { get; set; }
        public double? costo_final { get; set; }
        public string comentario { get; set; }
        public List<Complemento> complementos { get; set; }
        public string complementosString { get; set; }
        public bool ExistsComentario { get; set; }
        public bool ExistsComplemento { get; set; }
        public bool ShowDescripcion { get; set; }
        public bool IsEditable { get; set; }
        public bool IsFavorite { get; set; }
        public bool? nuevo { get; set; }
        public bool? eliminar { get; set; }

        /// <summary>
        /// Works on the list passed in, not on this product's complementos property, and a null
        /// argument throws. Each entry gets a fresh GUID string as _ID, so converting the same list
        /// twice yields different IDs. A null response ID and a null cost both become 0, and the
        /// cost changes from double to decimal.
        /// </summary>
        public List<ProductoComplementos.ListComplementosSelected> CastComplementosCarrito(List<Complemento> complementos)
        {
            return complementos.ConvertAll(complemento => new ProductoComplementos.ListComplementosSelected
            {
                _ID = Guid.NewGuid().ToString(),
                IDComplementoResp = complemento.id_complemento_resp ?? 0,
                IDProducto = (int)complemento.id_producto,
                idComplemento = complemento.id_complemento,
                costo = (decimal)(complemento.costo ?? 0),
                Nombre = complemento.descripcion
            });
        }
    }
}
