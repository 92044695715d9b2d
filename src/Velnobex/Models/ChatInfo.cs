/*
 * Chat summary: ID, optional order, service and service type IDs, creation date, active flag,
 * new-message count, last message and member list.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ChatInfo
    {
        public int ID { get; set; }
        public int? id_pedido { get; set; }
        public long? id_servicio { get; set; }
        public int? id_tipo_servicio { get; set; }
        public DateTime? fechaCreacion { get; set; }
        public bool? activo { get; set; }
        public int mensajesNuevos { get; set; }
        public ChatMensajesInfo ultimoMensaje { get; set; }
        public List<Integrante> Integrantes { get; set; }
    }
}
