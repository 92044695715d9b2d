/*
 * One status entry for a pedido, with its status id and text; the date and the collection time may
 * be null.
 */
using System;

namespace Velnobex.Clases
{
    public class VPedidoEstatus
    {
        public int id_pedido { get; set; }
        public int id_estatus { get; set; }
        public string estatus { get; set; }
        public DateTime? fecha { get; set; }
        public TimeSpan? horaRecoleccion { get; set; }
    }
}
