/*
 * Holds the complements chosen for order products and converts detailed complement groups into the
 * selection list of ProductoComplementos. CastComplementos flattens each group's entries into one
 * selection per entry, copying the group's ID, product and title onto every entry.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class PedidoProductosComplementos
    {
        public long id_pedido_producto { get; set; }
        public long id_rel_complemento_lista { get; set; }
        public decimal? costo { get; set; }
        public string descripcion { get; set; }
        /// <summary>
        /// The text form is only the description, which ComplementosPedProd joins with commas.
        /// </summary>
        public override string ToString()
        {
            return descripcion;
        }
    }
    public class PedidoProductosComplementosGet : PedidoProductosComplementos
    {
        public long id_complemento { get; set; }
    }
    public class ComplementoDetalle
    {
        public long ID { get; set; }
        public int id_producto { get; set; }
        public decimal? costo { get; set; }
        public string Titulo { get; set; }
        public string ComplementosString { get; set; }
        public List<PedidoProductosComplementosGet> ProductosComplementos { get; set; }
    }

    public class ComplementosDetalle
    {
        public int id_combo { get; set; }
        public int id_producto { get; set; }
        public int id_rel_complemento_lista { get; set; }
        public double costo { get; set; }
        public string descripcion { get; set; }
        public string nombre { get; set; }
    }

    public static class ComplementoDetalleExtension
    {
        /// <summary>
        /// Returns an empty list, not null, when the input is null or empty.
        /// </summary>
        public static List<ProductoComplementos.ListComplementosSelected>
            CastComplementos(this List<ComplementoDetalle> complementoDetalles)
        {
            var result = new List<ProductoComplementos.ListComplementosSelected>();
            if (complementoDetalles != null && complementoDetalles.Count > 0)
            {
                foreach (ComplementoDetalle element in complementoDetalles)
                {
                    // Each group's ProductosComplementos must be non-null, since it is enumerated
                    // directly.
                    foreach (PedidoProductosComplementosGet complemento in element.ProductosComplementos)
                    {
                        // Each selection gets a fresh random _ID, and a missing cost becomes 0.
                        // Example: a group with two entries yields two selections that share
                        // IDComplementoResp and Nombre but differ in idComplemento.
                        ProductoComplementos.ListComplementosSelected list_CS = new ProductoComplementos.ListComplementosSelected()
                        {
                            _ID = Guid.NewGuid().ToString(),
                            IDComplementoResp = element.ID,
                            IDProducto = element.id_producto,
                            idComplemento = complemento.id_rel_complemento_lista,
                            costo = complemento.costo.GetValueOrDefault(),
                            Nombre = element.Titulo
                        };
                        result.Add(list_CS);
                    }
                }
            }
            return result;
        }
    }
}
