// Stand-in for the Velnobex backend (not the real server): chats of orders, favors, taxi trips and the administrator, their members and
// messages (list, unread count, messages after an id, seen marks, sending text/location/photo, chat photo uploads and downloads), the
// service chats made on their first request, and /stub/chats/… routes through which the other member writes (pushing the hub message
// `Chats`) or the chat is closed.
namespace Velnobex.Backend.Routes
{
    public static class ChatRoutes
    {
        // Body of EnviarMensaje (ChatMensajeNuevo) and NuevoMensaje (ChatMensajeRegistro), and of /stub/chats/{id}/mensaje.
        public class MensajeEntrante
        {
            public int id_chat { get; set; }
            public int id_remitente { get; set; }
            public string mensaje { get; set; }
            public decimal? latitud { get; set; }
            public decimal? longitud { get; set; }
            public List<string> files { get; set; }
        }

        const string Cerrado = "No puedes responder a esta conversación, ya no se encuentra disponible";


        // ChatMensajesInfo as the client reads it.
        static object Mensaje(Store store, ChatServidor chat, ChatMensaje m)
        {
            var integrante = chat.integrantes.FirstOrDefault(i => i.ID == m.id_remitente);
            var cuenta = integrante == null ? store.CuentaPorId(m.id_remitente) : null;
            return new
            {
                m.ID, id_chat = chat.ID, m.id_remitente, m.mensaje, m.fechaCreacion,
                tipoUsuarioRemitente = integrante?.tipoUsuario ?? "Cliente",
                nombreRemitente = integrante?.nombre ?? cuenta?.nombre,
                chat.nombreNegocio,
                fotoRemitente = integrante?.foto ?? cuenta?.foto,
                m.latitud, m.longitud,
                files = m.files.Select(f => new { fileUrl = f }).ToList(),
            };
        }

        // ChatInfo as the client reads it, for the customer.
        static object Info(Store store, ChatServidor chat)
        {
            var ultimo = chat.mensajes.LastOrDefault();
            return new
            {
                chat.ID, chat.id_pedido, chat.id_servicio, chat.id_tipo_servicio, chat.fechaCreacion, chat.activo,
                mensajesNuevos = store.MensajesNuevos(chat, chat.id_cliente),
                ultimoMensaje = ultimo == null ? null : Mensaje(store, chat, ultimo),
                Integrantes = chat.integrantes.Select(i => new { i.ID, i.tipoUsuario, i.foto }).ToList(),
            };
        }

        // The customer sends a message (text, location or uploaded photos) to one of their chats.
        static async Task<IResult> Enviar(HttpContext ctx, Store store)
        {
            var cuenta = Auth.CuentaOf(ctx, store);
            if (cuenta == null) return Auth.NoSession();
            var (body, ok, _) = await Json.ReadBody<MensajeEntrante>(ctx.Request);
            if (!ok || body == null) return Json.Env(false, 400, "La solicitud no es válida.");
            lock (store.Sync)
            {
                var chat = store.ChatDe(body.id_chat, cuenta.id_usuario);
                if (chat == null) return Json.Env(false, 404, "El chat no existe.");
                if (body.id_remitente != cuenta.id_usuario) return Json.Env(false, 403, "No puedes enviar mensajes por otro usuario.");
                if (!chat.activo) return Json.Env(false, 400, Cerrado);
                var files = body.files ?? new List<string>();
                if (string.IsNullOrWhiteSpace(body.mensaje) && files.Count == 0) return Json.Env(false, 400, "El mensaje está vacío.");
                if (files.Any(f => !store.FotosChat.ContainsKey(f))) return Json.Env(false, 400, "La foto no existe.");
                store.AgregarMensaje(chat, new ChatMensaje { id_remitente = cuenta.id_usuario, mensaje = body.mensaje, latitud = body.latitud, longitud = body.longitud, files = files });
                return Json.Env(true, 200, "Mensaje enviado.");
            }
        }

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<List<ChatInfo>>>: the customer's chats, the latest message first.
            app.MapGet("/api/Informacion/Cliente/Chats", (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                    return Json.Env(store.Chats.Where(c => c.id_cliente == cuenta.id_usuario)
                        .OrderByDescending(c => c.mensajes.LastOrDefault()?.fechaCreacion ?? c.fechaCreacion).Select(c => Info(store, c)).ToList());
            });

            // Transaction<Transaction<int>>: messages of the customer's chats they have not seen.
            app.MapGet("/api/Informacion/Cliente/Chats/MensajesNuevos", (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                    return Json.Env(store.Chats.Where(c => c.id_cliente == cuenta.id_usuario).Sum(c => store.MensajesNuevos(c, cuenta.id_usuario)));
            });

            // Transaction<List<ChatMensajesInfo>> (single-wrapped): the messages after idUltimoMensaje, oldest first.
            app.MapGet("/api/Informacion/Cliente/Chat/Mensajes/{idChat}/{idUltimoMensaje}", (HttpContext ctx, int idChat, int idUltimoMensaje, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var chat = store.ChatDe(idChat, cuenta.id_usuario);
                    if (chat == null) return Json.HttpError(404, "El chat no existe.");
                    return Json.Bare(chat.mensajes.Where(m => m.ID > idUltimoMensaje).OrderBy(m => m.ID).Select(m => Mensaje(store, chat, m)).ToList());
                }
            });

            // Transaction<List<ChatInfo>> (single-wrapped): the chat of the customer's order with its business (made on the first request).
            app.MapGet("/api/Informacion/Cliente/Chat/PedidoChats/{idPedido}/{idSucursal}", (HttpContext ctx, int idPedido, Guid idSucursal, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var chat = store.ChatDePedido(cuenta.id_usuario, idPedido, idSucursal);
                    if (chat == null) return Json.HttpError(404, "El pedido no existe.");
                    return Json.Bare(new[] { Info(store, chat) });
                }
            });

            // Transaction<Transaction<ChatInfo>>: the chat of the customer's envío (2), favor (3) or taxi trip (4) with its courier/driver, made on
            // its first request; 404 for an unknown or foreign service or one nobody took yet.
            foreach (var (ruta, tipo) in new[] { ("Envio", 2), ("Favor", 3), ("TaxiServicio", 4) })
                app.MapGet($"/api/Informacion/Cliente/{ruta}/Chat/{{idServicio}}", (HttpContext ctx, long idServicio, Store store) =>
                {
                    var cuenta = Auth.CuentaOf(ctx, store);
                    if (cuenta == null) return Auth.NoSession();
                    lock (store.Sync)
                    {
                        var chat = store.ChatDeServicio(cuenta.id_usuario, tipo, idServicio, out var error);
                        return chat == null ? Json.Env(null, 404, error) : Json.Env(Info(store, chat));
                    }
                });

            // Transaction<Transaction<bool>>: a message to an order or administrator chat (also photos of any chat).
            app.MapPost("/api/Core/Chat/Cliente/EnviarMensaje", Enviar);

            // Transaction<Transaction<bool>>: a message to a service chat.
            app.MapPost("/api/Core/Cliente/Chats/NuevoMensaje", Enviar);

            // Transaction<Transaction<bool>>: the customer saw these messages (JSON array of ids) of their chats.
            app.MapPut("/api/Core/Chat/Cliente/MensajeVisto", async (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (ids, ok, _) = await Json.ReadBody<List<int>>(ctx.Request);
                if (!ok) return Json.Env(false, 400, "La solicitud no es válida.");
                lock (store.Sync)
                    foreach (var m in store.Chats.Where(c => c.id_cliente == cuenta.id_usuario).SelectMany(c => c.mensajes).Where(m => ids?.Contains(m.ID) == true))
                        m.vistoPor.Add(cuenta.id_usuario);
                return Json.Env(true);
            });

            // Transaction<Transaction<string>>: a chat photo (multipart "file"); answers its relative path. Only PNG or JPEG images are kept.
            app.MapPost("/api/Archivos/Chats/{filename}", async (HttpContext ctx, string filename, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                if (!ctx.Request.HasFormContentType) return Json.Env(null, 400, "La solicitud no es válida.");
                var file = (await ctx.Request.ReadFormAsync()).Files.GetFile("file");
                if (file == null) return Json.Env(null, 400, "La solicitud no es válida.");
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                var bytes = ms.ToArray();
                var png = bytes.Length > 8 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47;
                var jpg = bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF;
                if (!png && !jpg) return Json.Env(null, 400, "El formato de la imagen es incorrecto.");
                var ruta = $"images/chats/{cuenta.id_usuario}_{Path.GetFileName(filename)}";
                lock (store.Sync) store.FotosChat[ruta] = bytes;
                return Json.Env(ruta);
            });

            // GET of a chat photo, as the app loads it from {URL}/{fileUrl}.
            app.MapGet("/images/chats/{nombre}", (string nombre, Store store) =>
            {
                lock (store.Sync)
                    return store.FotosChat.TryGetValue("images/chats/" + nombre, out var bytes) ? Results.File(bytes, "image/png") : Results.NotFound();
            });

            // Stand-in only: the chats kept.
            app.MapGet("/stub/chats", (Store store) => { lock (store.Sync) return Json.Bare(store.Chats.ToList()); });

            // Stand-in only: the other member (id_remitente, else the first one) writes to the chat; the customer's app gets `Chats`.
            app.MapPost("/stub/chats/{idChat}/mensaje", async (HttpContext ctx, int idChat, Store store, HubPush push) =>
            {
                var (body, ok, _) = await Json.ReadBody<MensajeEntrante>(ctx.Request);
                if (!ok || body == null || string.IsNullOrWhiteSpace(body.mensaje) && (body.files?.Count ?? 0) == 0) return Json.HttpError(400, "El mensaje está vacío.");
                ChatServidor chat;
                ChatMensaje mensaje;
                lock (store.Sync)
                {
                    chat = store.Chats.FirstOrDefault(c => c.ID == idChat);
                    if (chat == null) return Json.HttpError(404, "El chat no existe.");
                    var integrante = chat.integrantes.FirstOrDefault(i => body.id_remitente == 0 || i.ID == body.id_remitente);
                    if (integrante == null) return Json.HttpError(400, "El remitente no es integrante del chat.");
                    if (!chat.activo) return Json.HttpError(400, Cerrado);
                    mensaje = store.AgregarMensaje(chat, new ChatMensaje { id_remitente = integrante.ID, mensaje = body.mensaje, latitud = body.latitud, longitud = body.longitud, files = body.files ?? new() });
                }
                await push.ToUser(chat.id_cliente, "Chats");
                return Json.Bare(new { mensaje.ID });
            });

            // Stand-in only: the chat is closed (the order or service ended); the customer can no longer write.
            app.MapPost("/stub/chats/{idChat}/cerrar", (int idChat, Store store) =>
            {
                lock (store.Sync)
                {
                    var chat = store.Chats.FirstOrDefault(c => c.ID == idChat);
                    if (chat == null) return Json.HttpError(404, "El chat no existe.");
                    chat.activo = false;
                    return Json.Bare(true);
                }
            });
        }
    }
}
