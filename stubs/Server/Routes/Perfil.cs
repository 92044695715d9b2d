// Stand-in for the Velnobex backend (not the real server): profile and info routes: profile photo, account deletion and reactivation, reward
// points and gifts, the partner's links, support contacts and support URLs, from what the store holds.
using System.Globalization;

namespace Velnobex.Backend.Routes
{
    public static class Perfil
    {
        static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);


        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<List<SocioLinks>>>: tipo 1 social networks, 2 legal documents.
            app.MapGet("/api/Informacion/Usuarios/Links/{idSocio}/{tipo}", (Guid idSocio, byte tipo, Store store) =>
            {
                lock (store.Sync)
                    return Json.Env(store.Links.Where(l => l.id_socio == idSocio && l.tipo == tipo)
                        .Select(l => new { l.id_link, l.link, l.descripcion, l.imgLink }).ToList());
            });

            // Transaction<Transaction<List<ContactoSoporte>>>: the contacts for the customer's address.
            app.MapGet("/api/Informacion/Socio/ContactoAdministrador/RepartidorV2/{lat}/{lng}/{idSocio}", (string lat, string lng, Guid idSocio, Store store) =>
                Json.Env(store.ContactosEn(idSocio, D(lat), D(lng)).Select(c => new { c.id_SoporteTipoContacto, c.descripcion, c.prefijo, c.numero }).ToList()));

            // Transaction<Transaction<List<ContactoSoporte>>>: the partner-wide contacts, the phone (type 1) first.
            app.MapGet("/api/Informacion/Socio/ContactoAdministrador/Repartidor/{idSocio}", (Guid idSocio, Store store) =>
            {
                lock (store.Sync)
                    return Json.Env(store.ContactosSoporte.Where(c => c.id_socio == idSocio && c.id_zona_urbana == null).OrderBy(c => c.id_SoporteTipoContacto)
                        .Select(c => new { c.id_SoporteTipoContacto, c.descripcion, c.prefijo, c.numero }).ToList());
            });

            // Transaction<Transaction<string>>: the text DeleteAccount shows (1 active account, 2 deletion requested; {DATE} filled in by the app).
            app.MapGet("/api/Informacion/DeleteMessages/{tipo}", (int tipo) => tipo == 2
                ? Json.Env("Tu cuenta será eliminada el {DATE}. Puedes reactivarla antes de esa fecha.")
                : Json.Env("Al eliminar tu cuenta se borrarán tus datos, pedidos y puntos. Tendrás unos días para reactivarla."));

            // Transaction<Transaction<bool>>: the logged-in customer asks for deletion with their password (status 2 until reactivated).
            app.MapPost("/api/Usuarios/Cliente/DarBaja/Informacion/{idCliente}/{password}", (HttpContext ctx, int idCliente, string password, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null || s.Invitado) return Auth.NoSession();
                if (s.id_usuario != idCliente) return Json.Env(false, 403, "No puedes modificar otra cuenta.");
                lock (store.Sync)
                {
                    var cuenta = store.CuentaPorId(idCliente);
                    if (cuenta == null) return Json.Env(false, 404, "El cliente no existe.");
                    if (cuenta.contraseña != password) return Json.Env(false, 400, "La contraseña es incorrecta.");
                    cuenta.status = 2;
                    store.Bajas[idCliente] = DateTime.Now.Date.AddDays(store.DiasParaEliminar);
                    return Json.Env(true, 200, "Solicitud de eliminación registrada.");
                }
            });

            // Transaction<Transaction<bool>>: the customer takes the deletion request back.
            app.MapPost("/api/Usuarios/Cliente/Reactivar/Informacion/{idCliente}", (HttpContext ctx, int idCliente, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null || s.Invitado) return Auth.NoSession();
                if (s.id_usuario != idCliente) return Json.Env(false, 403, "No puedes modificar otra cuenta.");
                lock (store.Sync)
                {
                    var cuenta = store.CuentaPorId(idCliente);
                    if (cuenta == null || cuenta.status != 2) return Json.Env(false, 400, "La cuenta no tiene una solicitud de eliminación.");
                    cuenta.status = 1;
                    store.Bajas.Remove(idCliente);
                    return Json.Env(true, 200, "Cuenta reactivada.");
                }
            });

            // Transaction<Transaction<string>>: the date the account will be deleted.
            app.MapGet("/api/Usuarios/Cliente/Informacion/DiasRestantes/{idCliente}", (int idCliente, Store store) =>
            {
                lock (store.Sync)
                    return store.Bajas.TryGetValue(idCliente, out var fecha)
                        ? Json.Env(fecha.ToString("dd/MM/yyyy"), 200) : Json.Env(null, 404, "La cuenta no tiene una solicitud de eliminación.");
            });

            // Transaction<Transaction<string>>: a customer's profile photo (multipart "file", named "{id_usuario}_…"); answers its
            // relative path. Only PNG or JPEG images are kept.
            app.MapPost("/api/Archivos/Clientes/{filename}", async (HttpContext ctx, string filename, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                if (!filename.StartsWith(cuenta.id_usuario + "_")) return Json.Env(null, 403, "No puedes modificar otra cuenta.");
                if (!ctx.Request.HasFormContentType) return Json.Env(null, 400, "La solicitud no es válida.");
                var file = (await ctx.Request.ReadFormAsync()).Files.GetFile("file");
                if (file == null) return Json.Env(null, 400, "La solicitud no es válida.");
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                var bytes = ms.ToArray();
                var png = bytes.Length > 8 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47;
                var jpg = bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF;
                if (!png && !jpg) return Json.Env(null, 400, "El formato de la imagen es incorrecto.");
                var ruta = "images/clientes/" + filename;
                lock (store.Sync) store.Fotos[ruta] = bytes;
                return Json.Env(ruta);
            });

            // Transaction<Transaction<bool>>: sets the customer's photo to an uploaded one (path with "/" sent as "-").
            app.MapPut("/api/Core/ActualizarFoto/Cliente/{foto}", (HttpContext ctx, string foto, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var ruta = store.Fotos.Keys.FirstOrDefault(k => k.Replace("/", "-") == foto && k.StartsWith("images/clientes/" + cuenta.id_usuario + "_"));
                    if (ruta == null) return Json.Env(false, 404, "La foto no existe.");
                    cuenta.foto = ruta;
                    return Json.Env(true, 200, "Foto actualizada.");
                }
            });

            // GET of an uploaded photo, as the app loads it from {URL}/{foto}.
            app.MapGet("/images/clientes/{nombre}", (string nombre, Store store) =>
            {
                lock (store.Sync)
                    return store.Fotos.TryGetValue("images/clientes/" + nombre, out var bytes) ? Results.File(bytes, "image/png") : Results.NotFound();
            });

            // Transaction<Transaction<int>>: the logged-in customer's reward points.
            app.MapGet("/api/Informacion/Cliente/VelnobexPuntos/Total", (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                return cuenta == null ? Auth.NoSession() : Json.Env(cuenta.totalVelnobexPuntos);
            });

            // Transaction<Transaction<List<HistoricoVelnobexPuntosInfo>>>: the points earned, newest first.
            app.MapGet("/api/Informacion/Cliente/VelnobexPuntos/Historico", (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                    return Json.Env(store.MovimientosPuntos.Where(m => m.id_usuario == cuenta.id_usuario && m.valor > 0)
                        .OrderByDescending(m => m.fecha).Select(m => new { m.fecha, m.valor }).ToList());
            });

            // Transaction<Transaction<List<VelnobexPremios>>>: the partner's active gifts in stock.
            app.MapGet("/api/Informacion/Catalogos/VelnobexPremios/{lat}/{lng}", (HttpContext ctx, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null) return Auth.NoSession();
                lock (store.Sync)
                    return Json.Env(store.Premios.Where(p => p.id_socio == s.id_socio && p.activo && p.stock > 0).OrderBy(p => p.valorVelnobexPuntos)
                        .Select(p => new { p.ID, p.nombre, p.descripción, p.valorVelnobexPuntos, p.urlPortada, p.urlProducto, p.stock, activo = (bool?)p.activo }).ToList());
            });

            // Transaction<Transaction<bool>>: redeems a gift with the customer's points (enough points and stock needed).
            app.MapPost("/api/Core/Cliente/VelnobexPuntos/ReclamarPremio/{idPremio}", (HttpContext ctx, int idPremio, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var premio = store.Premios.FirstOrDefault(p => p.ID == idPremio && p.id_socio == cuenta.id_socio && p.activo);
                    if (premio == null || premio.stock <= 0) return Json.Env(false, 404, "El premio ya no está disponible.");
                    if (cuenta.totalVelnobexPuntos < premio.valorVelnobexPuntos) return Json.Env(false, 400, "No tienes puntos suficientes para este premio.");
                    premio.stock--;
                    store.MoverPuntos(cuenta, -premio.valorVelnobexPuntos, premio.ID);
                    return Json.Env(true, 200, $"Canjeaste {premio.nombre}.");
                }
            });

            // Transaction<Transaction<UrlSoporte>>.
            app.MapGet("/api/Informacion/Soporte/Velnobex", (Store store) =>
                store.Soporte == null ? Json.Env(null, 404, "Sin datos de soporte.") : Json.Env(store.Soporte));
        }
    }
}
