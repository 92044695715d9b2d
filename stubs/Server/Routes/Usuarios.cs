// Stand-in for the Velnobex backend (not the real server): /api/Usuarios/… routes (login, logout, sessions, guests, account type).
using System.Net;
using Microsoft.AspNetCore.Http.Features;
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Routes
{
    public static class Usuarios
    {
        public const string MsgCorreoNoRegistrado = "El correo ingresado no esta registrado.";
        public const string MsgContraseñaIncorrecta = "La contraseña es incorrecta.";
        public const string MsgCuentaNoActivada = "Tu cuenta aún no ha sido activada.";
        public const string MsgUsuarioDeshabilitado = "Se ha deshabilitado tu usuario";
        public const string MsgDeliveryInactiva = "La delivery está inactiva";   // compared literally by LoginVM
        public const string MsgSocioInexistente = "No existe el socio indicado.";
        public const string MsgSolicitudInvalida = "La solicitud no es válida.";
        public const int StatusNoActivada = 23;

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<LogInCliente>>. Body LogInParametros.
            app.MapPut("/api/Usuarios/Cliente/LogIn", async (HttpContext ctx, Store store) =>
            {
                var (p, ok, _) = await Json.ReadBody<LogInParametros>(ctx.Request);
                if (!ok || p == null || string.IsNullOrWhiteSpace(p.correo))
                    return Json.Env(null, 400, MsgSolicitudInvalida);
                if (p.idSocio != Guid.Empty && store.Socio(p.idSocio) == null)
                    return Json.Env(null, 404, MsgSocioInexistente);
                var cuenta = store.CuentaPorCorreo(p.correo, p.idSocio);
                if (cuenta == null)
                    return Json.Env(null, 404, MsgCorreoNoRegistrado);
                if (cuenta.contraseña != (p.contraseña ?? ""))
                    return Json.Env(null, 401, MsgContraseñaIncorrecta);
                var socio = store.Socio(cuenta.id_socio);
                if (socio == null || !socio.deliveryActiva)
                    return Json.Env(null, 403, MsgDeliveryInactiva);
                if (!cuenta.habilitada)
                    return Json.Env(null, 403, MsgUsuarioDeshabilitado);
                if (!cuenta.activada)
                    return Json.Env(null, StatusNoActivada, MsgCuentaNoActivada);

                var s = store.AbrirSesion(cuenta, cuenta.id_socio, p.socketId);
                lock (store.Sync)
                {
                    s.TokenDispositivo = p.tokenDispositivo;
                    s.OS = p.OS;
                    s.AccountType = p.AccountType;
                    s.Version = p.version;
                    s.Latitud = p.latitud;
                    s.Longitud = p.longitud;
                    if (!string.IsNullOrWhiteSpace(p.tokenDispositivo)) cuenta.tokenDispositivo = p.tokenDispositivo;
                }
                return Json.Env(store.LogInDe(cuenta, s), 200, "Sesión iniciada.");
            });

            // Transaction<Transaction<bool>>. Body UsuarioLogOut. Ends the account's sessions; every ended session other than the
            // caller's own (token header) gets `LogOut` on its hub connection.
            app.MapPut("/api/Usuarios/Cliente/Cuenta/LogOut", async (HttpContext ctx, Store store, HubPush push) =>
            {
                var (b, ok, _) = await Json.ReadBody<UsuarioLogOut>(ctx.Request);
                if (!ok || b == null || string.IsNullOrWhiteSpace(b.correo))
                    return Json.Env(false, 400, MsgSolicitudInvalida);
                var cuenta = store.CuentaPorCorreo(b.correo, b.id_socio);
                if (cuenta == null)
                    return Json.Env(false, 404, MsgCorreoNoRegistrado);
                if (cuenta.contraseña != (b.contraseña ?? ""))
                    return Json.Env(false, 401, MsgContraseñaIncorrecta);

                var propia = Auth.TokenOf(ctx);
                var sesiones = store.SesionesActivas(cuenta.id_usuario);
                foreach (var s in sesiones)
                {
                    var esPropia = propia == s.Token;
                    store.CerrarSesion(s, esPropia ? "LogOut" : "LogOut desde otro dispositivo");
                    if (!esPropia) await push.ToSession(s, "LogOut");
                }
                return Json.Env(true, 200, $"Sesiones cerradas: {sesiones.Count}");
            });

            // Transaction<Transaction<bool>>: true when the account has an active session. E-mail and password come URL-encoded
            // (HttpUtility.UrlEncode: '+' for spaces), so they are decoded from the raw path.
            app.MapGet("/api/Usuarios/Cliente/Valida/SesionActiva/{email}/{password}/{userType}/{idSocio}", (HttpContext ctx, string idSocio, Store store) =>
            {
                var raw = (ctx.Features.Get<IHttpRequestFeature>()?.RawTarget ?? ctx.Request.Path.Value ?? "").Split('?')[0].TrimEnd('/').Split('/');
                if (raw.Length < 4) return Json.Env(false, 400, MsgSolicitudInvalida);
                var email = WebUtility.UrlDecode(raw[^4]);
                var password = WebUtility.UrlDecode(raw[^3]);
                Guid.TryParse(idSocio, out var socio);
                var cuenta = store.CuentaPorCorreo(email, socio);
                if (cuenta == null) return Json.Env(false, 404, MsgCorreoNoRegistrado);
                if (cuenta.contraseña != password) return Json.Env(false, 401, MsgContraseñaIncorrecta);
                var activas = store.SesionesActivas(cuenta.id_usuario).Count;
                return Json.Env(activas > 0, 200, activas > 0 ? $"Sesiones activas: {activas}" : "Sin sesiones activas");
            });

            // Transaction<Transaction<ClienteInfoRegistro>>: how the e-mail registered (inner 404: not registered).
            app.MapGet("/api/Usuarios/Cliente/Cuenta/RegistroManual/{correo}/{idSocio}", (string correo, string idSocio, Store store) =>
            {
                if (!Guid.TryParse(idSocio, out var socio))
                    return Json.Env(null, 400, MsgSolicitudInvalida);
                var cuenta = store.CuentaPorCorreo(correo, socio);
                if (cuenta == null)
                    return Json.Env(null, 404, MsgCorreoNoRegistrado);
                return Json.Env(new ClienteInfoRegistro { registroManual = cuenta.registroManual, id_tipo_registro = cuenta.id_tipo_registro });
            });

            // Transaction<Transaction<LogInInvitado>>. Body LoginInvitadoParametros {socketId, OS}.
            app.MapPost("/api/Usuarios/Invitados/Sesion", async (HttpContext ctx, Store store) =>
            {
                var (b, ok, _) = await Json.ReadBody<LoginInvitadoParametros>(ctx.Request);
                if (!ok) return Json.Env(null, 400, MsgSolicitudInvalida);
                var s = store.AbrirSesion(null, Guid.Empty, b?.socketId);
                lock (store.Sync) s.OS = b?.OS;
                return Json.Env(new LogInInvitado { MiSesion = Store.ToWire(s), MiUsuario = Store.ClienteInvitado() }, 200, "Sesión de invitado iniciada.");
            });

            // Transaction<Transaction<bool>>: ends a guest session.
            app.MapDelete("/api/Usuarios/Invitados/Sesion/{token}", (string token, Store store) =>
            {
                var s = Guid.TryParse(token, out var t) ? store.SesionActiva(t) : null;
                if (s == null || !s.Invitado)
                    return Json.Env(false, 404, "La sesión de invitado no existe o ya terminó.");
                store.CerrarSesion(s, "Invitado salió");
                return Json.Env(true);
            });

            // Transaction<Transaction<bool>>: the caller's (guest's) current location. No body.
            app.MapPost("/api/Usuarios/Invitados/Sesion/{lat}/{lng}", (HttpContext ctx, string lat, string lng, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null) return Auth.NoSession();
                if (!TryCoord(lat, out _) || !TryCoord(lng, out _))
                    return Json.Env(false, 400, "Coordenadas no válidas.");
                lock (store.Sync) { s.Latitud = lat.Replace(',', '.'); s.Longitud = lng.Replace(',', '.'); }
                return Json.Env(true);
            });

            // Transaction<LogInCliente> (single-wrapped). Body LogInInfoCliente {token, socketId, latitud, longitud}: ties a new
            // hub connection (and location) to an existing session.
            app.MapPut("/api/Usuarios/Cliente/LogIn/Info", async (HttpContext ctx, Store store) =>
            {
                var (b, ok, _) = await Json.ReadBody<LogInInfoCliente>(ctx.Request);
                if (!ok) return Json.HttpError(400, MsgSolicitudInvalida);
                var token = b != null && b.token != Guid.Empty ? b.token : Auth.TokenOf(ctx) ?? Guid.Empty;
                var s = store.SesionActiva(token);
                if (s == null) return Json.HttpError(404, "La sesión no existe o ya terminó.");
                lock (store.Sync)
                {
                    if (!string.IsNullOrWhiteSpace(b?.socketId)) s.SocketConnection = b.socketId;
                    if (b?.latitud != null) s.Latitud = b.latitud;
                    if (b?.longitud != null) s.Longitud = b.longitud;
                }
                if (s.Invitado)
                    return Json.Bare(new LogInCliente { MiSesion = Store.ToWire(s), MiUsuario = Store.ClienteInvitado() });
                var cuenta = store.CuentaPorId(s.id_usuario ?? 0);
                if (cuenta == null) return Json.HttpError(404, MsgCorreoNoRegistrado);
                return Json.Bare(store.LogInDe(cuenta, s));
            });
        }

        static bool TryCoord(string text, out double value) =>
            double.TryParse((text ?? "").Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
    }
}
