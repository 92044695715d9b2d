// Stand-in for the Velnobex backend (not the real server): the SignalR hub /ToogleHub and the helper that pushes messages to a user's connections.
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public class ToogleHub : Hub
    {
        readonly Store store;

        public ToogleHub(Store store) { this.store = store; }

        public override Task OnConnectedAsync()
        {
            lock (store.Sync)
                store.Conexiones[Context.ConnectionId] = new HubConexion { ConnectionId = Context.ConnectionId, Conectado = DateTime.UtcNow };
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            lock (store.Sync)
                if (store.Conexiones.TryGetValue(Context.ConnectionId, out var c)) c.Desconectado = DateTime.UtcNow;
            return base.OnDisconnectedAsync(exception);
        }

        // Sent every 4 s by a logged-in client. Records the ping on the session and ties the session to this connection.
        public void Ping(string token)
        {
            if (!Guid.TryParse(token, out var t)) return;
            var s = store.SesionActiva(t);
            if (s == null) return;
            var now = DateTime.UtcNow;
            lock (store.Sync)
            {
                s.UltimoPing = now;
                s.Pings++;
                s.SocketConnection = Context.ConnectionId;
                if (store.Conexiones.TryGetValue(Context.ConnectionId, out var c)) { c.UltimoPing = now; c.Token = t; }
            }
        }
    }

    // Server → client messages the app listens for: LogOut, LogOutUser(reason), DisabledDelivery, Chats, Pedidos,
    // TaxiServicioAceptado(qr), TaxiServicioPosicion(idServicio), TaxiServicioEstatus({id_servicio,id_status}), ServicioEstatus(...).
    public class HubPush
    {
        readonly IHubContext<ToogleHub> hub;
        readonly Store store;

        public HubPush(IHubContext<ToogleHub> hub, Store store) { this.hub = hub; this.store = store; }

        public async Task ToConnection(string connectionId, string method, object[] args, SesionServidor sesion = null)
        {
            if (string.IsNullOrEmpty(connectionId)) return;
            args ??= Array.Empty<object>();
            lock (store.Sync)
                store.Pushes.Add(new PushRecord
                {
                    Fecha = DateTime.UtcNow, ConnectionId = connectionId, Token = sesion?.Token, id_usuario = sesion?.id_usuario,
                    Metodo = method, Args = JArray.FromObject(args),
                });
            await hub.Clients.Client(connectionId).SendCoreAsync(method, args);
        }

        public Task ToSession(SesionServidor sesion, string method, params object[] args) =>
            ToConnection(sesion?.SocketConnection, method, args, sesion);

        // Every active session of the user (a user may be logged in on several devices until one logs the others out).
        public async Task ToUser(int idUsuario, string method, params object[] args)
        {
            foreach (var s in store.SesionesActivas(idUsuario))
                await ToSession(s, method, args);
        }
    }
}
