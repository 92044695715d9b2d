/*
 * Order summary for a customer, with branch, total, status and an optional set of delivery ratings
 * for product, courier, service and customer.
 */
using System;

namespace Velnobex.Models
{
    public class PedidoResumenCliente
    {
        public int ID { get; set; }
        public Guid id_sucursal { get; set; }
        public string sucursal { get; set; }
        public string foto { get; set; }
        public DateTime? fechaCreacion { get; set; }
        public decimal total { get; set; }
        public int id_estatus { get; set; }
        public string descripcion { get; set; }
        public bool entregaDomicilio { get; set; }
        public EntregaCalificaciones EntregaCalificaciones { get; set; }
        /// <summary>
        /// Starts as true, and Text starts as SEGUIR, until a caller sets other values.
        /// </summary>
        public bool HasQualify { get; set; } = true;
        public string Text { get; set; } = "SEGUIR";
        public string comentarioRechazo { get; set; }
        public bool IsPast { get; set; }
    }
    
    public class EntregaCalificaciones
    {
        public Guid id_sucursal { get; set; }
        public int id_pedido { get; set; }
        /// <summary>
        /// Each rating is nullable, so an aspect that was not rated stays null instead of reading
        /// as zero.
        /// </summary>
        public int? productoCalificacion { get; set; }
        public string productoComentario { get; set; }
        public int? repartidorCalificacion { get; set; }
        public string repartidorComentario { get; set; }
        public int? servicioCalificacion { get; set; }
        public string servicioComentario { get; set; }
        public int? clienteCalificacion { get; set; }
        public string clienteComentario { get; set; }
    }
}
