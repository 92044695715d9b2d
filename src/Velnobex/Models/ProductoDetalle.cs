/*
 * Plain data for a product detail screen: product text, price, photos, star strings, rating,
 * stock, the add-on groups and the add-ons chosen. Importe is the only computed member.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Velnobex.Models.Carrito;
using Xamarin.Forms;

namespace Velnobex.Models
{
    public class ProductoDetalle
    {
        public string _ID { get; set; }

        public string NameProducto { get; set; }
        public string DescripcionProducto { get; set; }
        public decimal Precio { get; set; }
        public string Foto { get; set; }
        public string Star1 { get; set; }
        public string Star2 { get; set; }
        public string Star3 { get; set; }
        public string Star4 { get; set; }
        public string Star5 { get; set; }
        /// <summary>
        /// The Carrito type comes from Velnobex.Models.Carrito, so it is written as
        /// Carrito.Carrito.
        /// </summary>
        public Carrito.Carrito carrito { get; set; }
        public int Calificacion { get; set; }
        public int Stock { get; set; }
        public bool ExistInventario { get; set; }
        public string FotoSucursal { get; set; }
        public string Comentario { get; set; }
        public int Cantidad { get; set; }
        public bool esFavorito { get; set; }
        public bool VenderSinStock { get; set; }
        public Guid id_sucursal { get; set; }
        public int id_producto { get; set; }
        public int id_socio { get; set; }
        /// <summary>
        /// Computed on each read and never stored: Cantidad 3 at Precio 12.50 gives 37.50.
        /// </summary>
        public decimal Importe => Cantidad * Precio;

        /// <summary>
        /// The add-ons appear in three shapes: the groups on offer, flat selected records, and cart
        /// complements.
        /// </summary>
        public List<ProductoComplementos> complementosProductos { get; set; }
        public List<ProductoComplementos.ListComplementosSelected> ListcomplementosProductos { get; set; }
        public List<Carrito.Complemento> complementos { get; set; }
    }
}
