/*
 * Rating of a delivered order, identified by order number and branch GUID. It holds an integer
 * score and a comment for each of the product, the courier and the service.
 */
using System;

namespace Velnobex.Models
{
    public class CalificacionEntregaProducto
    {
        public int id_pedido { get; set; }
        public Guid id_sucursal { get; set; }
        public int productoCalificacion { get; set; }
        public string productoComentario { get; set; }
        public int repartidorCalificacion { get; set; }
        public string repartidorComentario { get; set; }
        public int servicioCalificacion { get; set; }
        public string servicioComentario { get; set; }
    }
}
