/*
 * New chat message: chat and sender IDs, text, optional order, decimal coordinates, file strings,
 * and a member list that starts empty.
 */
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ChatMensajeNuevo
    {
        public int id_chat { get; set; }
        public int id_remitente { get; set; }
        public string mensaje { get; set; }
        public int? id_pedido { get; set; }
        public decimal? latitud { get; set; }
        public decimal? longitud { get; set; }
        public string[] files { get; set; }
        public List<IntegranteInfo> Integrantes { get; set; } = new List<IntegranteInfo>();
    }
}
