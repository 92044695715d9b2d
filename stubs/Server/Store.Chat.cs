// Stand-in for the Velnobex backend (not the real server): chats of orders (id_tipo_servicio 1), envíos (2), favors (3), taxi trips (4) and
// the partner's administrator (no service), each with its customer, its other members and its messages (text, photo, location) and who saw
// each message; the photos uploaded to chats. Service chats are made for the customer's own service with the courier/driver who took it, order
// chats for the customer's own order with its business. Seed key "chats": chats of the seed customer and the courier who takes envíos/favors.
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public class ChatIntegrante
    {
        public int ID { get; set; }
        public string tipoUsuario { get; set; }     // "Administrador Negocio", "Administrador", "Repartidor"
        public string nombre { get; set; }
        public string foto { get; set; }
    }

    public class ChatMensaje
    {
        public int ID { get; set; }
        public int id_remitente { get; set; }
        public string mensaje { get; set; }
        public DateTime fechaCreacion { get; set; }
        public decimal? latitud { get; set; }
        public decimal? longitud { get; set; }
        public List<string> files { get; set; } = new();
        public HashSet<int> vistoPor { get; set; } = new();
    }

    public class ChatServidor
    {
        public int ID { get; set; }
        public int id_cliente { get; set; }
        public int? id_pedido { get; set; }
        public Guid? id_sucursal { get; set; }
        public long? id_servicio { get; set; }
        public int? id_tipo_servicio { get; set; }
        public string nombreNegocio { get; set; }    // business (order chat) or partner (administrator chat) the messages come from
        public DateTime fechaCreacion { get; set; } = DateTime.UtcNow;
        public bool activo { get; set; } = true;
        public List<ChatIntegrante> integrantes { get; set; } = new();
        public List<ChatMensaje> mensajes { get; set; } = new();
    }

    public class ChatSeed
    {
        public List<ChatServidor> chats { get; set; } = new();
        public ChatIntegrante repartidor { get; set; }
    }

    public partial class Store
    {
        public List<ChatServidor> Chats { get; } = new();
        public Dictionary<string, byte[]> FotosChat { get; } = new();   // uploaded chat photos by relative path
        public ChatIntegrante RepartidorChat { get; set; }
        int nextChatId = 1, nextMensajeId = 1;

        void CargarChat(SeedData seed)
        {
            RepartidorChat = seed?.chats?.repartidor ?? new ChatIntegrante { ID = 900, tipoUsuario = "Repartidor", nombre = "Repartidor" };
            foreach (var chat in seed?.chats?.chats ?? new())
            {
                var mensajes = chat.mensajes;
                chat.mensajes = new();
                NuevoChat(chat);
                foreach (var m in mensajes) AgregarMensaje(chat, m);
            }
        }

        // Keeps a new chat (an ID is given if it has none).
        public ChatServidor NuevoChat(ChatServidor chat)
        {
            lock (Sync)
            {
                if (chat.ID == 0) chat.ID = nextChatId;
                nextChatId = Math.Max(nextChatId, chat.ID + 1);
                Chats.Add(chat);
                return chat;
            }
        }

        // Adds a message to a chat: its sender has seen it.
        public ChatMensaje AgregarMensaje(ChatServidor chat, ChatMensaje mensaje)
        {
            lock (Sync)
            {
                mensaje.ID = nextMensajeId++;
                if (mensaje.fechaCreacion == default) mensaje.fechaCreacion = DateTime.UtcNow;
                mensaje.vistoPor.Add(mensaje.id_remitente);
                chat.mensajes.Add(mensaje);
                return mensaje;
            }
        }

        public ChatServidor ChatDe(int idChat, int idUsuario)
        {
            lock (Sync) return Chats.FirstOrDefault(c => c.ID == idChat && c.id_cliente == idUsuario);
        }

        const int EstatusRepartidorAsignado = 3;      // "Repartidor asignado" of envíos and favors

        // The courier/driver who took a service (2 envío, 3 favor, 4 taxi) of the customer, as the chat's member; null with the reason
        // when the service is unknown, someone else's or not taken yet. A taxi trip keeps its driver (on acceptance); envíos and favors
        // keep no courier of their own: the one who takes them ("Repartidor asignado") is the seed's courier.
        public ChatIntegrante AsignadoA(int idUsuario, int tipo, long idServicio, out string error)
        {
            lock (Sync)
            {
                error = "No existe el servicio indicado.";
                if (tipo == TipoTaxi)
                {
                    var v = Viaje(idUsuario, idServicio);
                    if (v == null) return null;
                    var t = Taxistas.FirstOrDefault(x => x.id == v.id_taxista);
                    error = t == null ? "El viaje aún no tiene taxista asignado." : null;
                    return t == null ? null : new ChatIntegrante { ID = t.id, tipoUsuario = "Repartidor", nombre = $"{t.nombre} {t.apellidos}", foto = t.fotoRepartidor };
                }
                var s = Servicios.FirstOrDefault(x => x.id_servicio == idServicio && x.id_tipo_servicio == tipo && x.id_cliente == idUsuario);
                if (s == null) return null;
                var asignado = s.Estatus.Any(e => e.id_estatus == EstatusRepartidorAsignado);
                error = asignado ? null : "El servicio aún no tiene repartidor asignado.";
                return asignado ? RepartidorChat : null;
            }
        }

        // The chat of a service of the customer with its courier/driver; made on its first request. Null (with the reason) as AsignadoA.
        public ChatServidor ChatDeServicio(int idUsuario, int tipo, long idServicio, out string error)
        {
            lock (Sync)
            {
                error = null;
                var chat = Chats.FirstOrDefault(c => c.id_cliente == idUsuario && c.id_tipo_servicio == tipo && c.id_servicio == idServicio);
                if (chat != null) return chat;
                var integrante = AsignadoA(idUsuario, tipo, idServicio, out error);
                return integrante == null ? null : NuevoChat(new ChatServidor { id_cliente = idUsuario, id_tipo_servicio = tipo, id_servicio = idServicio, integrantes = { integrante } });
            }
        }

        // The chat of the customer's order with its business; made on its first request. Null when the order is not the customer's at that business.
        public ChatServidor ChatDePedido(int idUsuario, int idPedido, Guid idSucursal)
        {
            lock (Sync)
            {
                var chat = Chats.FirstOrDefault(c => c.id_cliente == idUsuario && c.id_pedido == idPedido && c.id_sucursal == idSucursal);
                if (chat != null) return chat;
                var pedido = Pedido(idPedido);
                var negocio = Negocios.FirstOrDefault(n => n.ID == idSucursal);
                if (pedido == null || pedido.id_usuario != idUsuario || pedido.id_sucursal != idSucursal || negocio == null) return null;
                return NuevoChat(new ChatServidor
                {
                    id_cliente = idUsuario, id_pedido = idPedido, id_sucursal = idSucursal, id_tipo_servicio = 1, nombreNegocio = negocio.sucursal,
                    integrantes = { new ChatIntegrante { ID = 100000 + Negocios.IndexOf(negocio), tipoUsuario = "Administrador Negocio", nombre = negocio.sucursal, foto = negocio.foto } },
                });
            }
        }

        public int MensajesNuevos(ChatServidor chat, int idUsuario)
        {
            lock (Sync) return chat.mensajes.Count(m => !m.vistoPor.Contains(idUsuario));
        }
    }
}

namespace Velnobex.Backend.Models
{
    public partial class SeedData
    {
        public Velnobex.Backend.ChatSeed chats { get; set; }
    }
}
