/*
 * Order-product complement record whose text form joins each complement's description with commas,
 * and gives an empty string when the list is null or empty.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ComplementosPedProd : Complementos
    {
        public int id_pedido { get; set; }
        public int id_pedido_producto { get; set; }
        public List<PedidoProductosComplementosGet> ProductosComplementos { get; set; }
        public override string ToString()
        {
            var prodComp = ProductosComplementos?.ConvertAll(x => x.ToString());
            if (prodComp?.Count > 0)
                return string.Join(", ", prodComp);
            return "";
        }
    }
}
