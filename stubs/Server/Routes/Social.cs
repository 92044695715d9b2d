// Stand-in for the Velnobex backend (not the real server): Apple sign-up, login and logout (Apple/SignUp, Apple/LogIn,
// Apple/Cuenta/LogOut). Facebook and Google sign up through SignUp (Routes/Registro.cs) with the provider's user id as
// password and log in through Cliente/LogIn; Apple accounts are found by their Apple user id.
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Models
{
    public class ClienteSignUpApple
    {
        public string correo { get; set; }
        public string contraseña { get; set; }
        public string celular { get; set; }
        public string nombre { get; set; }
        public string apellidos { get; set; }
        public string foto { get; set; }
        public string appleID { get; set; }
        public string codigoVelnobex { get; set; }
    }

    public class LogInApple
    {
        public string appleID { get; set; }
        public string socketId { get; set; }
        public string tokenDispositivo { get; set; }
        public string version { get; set; }
    }
}

namespace Velnobex.Backend.Routes
{
    public static class Social
    {
        public const int TipoApple = 1;
        public const string MsgSinCuentaApple = "No existe una cuenta creada con este correo, créala ahora.";   // compared literally by LoginVM

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<bool>>. Body ClienteSignUpApple (password = Apple user id). Inner 403 when the e-mail or the
            // Apple id already has an account, inner 400 when a referral code is given that no account of the partner has.
            app.MapPost("/api/Usuarios/Cliente/Apple/SignUp/{idSocio}", async (HttpContext ctx, string idSocio, Store store) =>
            {
                var (b, ok, _) = await Json.ReadBody<ClienteSignUpApple>(ctx.Request);
                if (!ok || b == null || string.IsNullOrWhiteSpace(b.appleID) || string.IsNullOrWhiteSpace(b.correo) || string.IsNullOrWhiteSpace(b.contraseña))
                    return Json.Env(false, 400, Usuarios.MsgSolicitudInvalida);
                if (!Guid.TryParse(idSocio, out var socio) || store.Socio(socio) == null)
                    return Json.Env(false, 404, Usuarios.MsgSocioInexistente);
                Cuenta referente = null;
                if (!string.IsNullOrWhiteSpace(b.codigoVelnobex) && (referente = store.CuentaPorCodigoReferencia(b.codigoVelnobex, socio)) == null)
                    return Json.Env(false, 400, Registro.MsgCodigoReferenciaIncorrecto);
                lock (store.Sync)
                {
                    if (store.CuentaPorCorreo(b.correo, socio) != null || store.CuentaApple(b.appleID, Guid.Empty) != null)
                        return Json.Env(false, 403, Registro.MsgCorreoRegistrado);
                    var cuenta = store.AgregarCuenta(new Cuenta
                    {
                        id_socio = socio,
                        correo = b.correo.Trim(),
                        contraseña = b.contraseña,
                        nombre = b.nombre ?? "",
                        apellidos = b.apellidos ?? "",
                        celular = b.celular ?? "",
                        foto = string.IsNullOrWhiteSpace(b.foto) ? null : b.foto,
                        id_tipo_registro = TipoApple,
                        registroManual = false,
                        codigoVelnobex = store.NuevoCodigoReferencia(),
                    });
                    store.CuentasApple[b.appleID] = cuenta.id_usuario;
                    if (referente != null)
                        store.Referidos.Add(new Referido { id_usuario = cuenta.id_usuario, id_usuario_referente = referente.id_usuario, codigo = referente.codigoVelnobex, fecha = DateTime.UtcNow });
                }
                return Json.Env(true, 200, "Cuenta creada.");
            });

            // Transaction<Transaction<bool>>: ends every session of the Apple account (their devices get `LogOut`).
            app.MapPut("/api/Usuarios/Cliente/Apple/Cuenta/LogOut/{userId}", async (string userId, Store store, HubPush push) =>
            {
                var cuenta = store.CuentaApple(userId, Guid.Empty);
                if (cuenta == null)
                    return Json.Env(false, 404, MsgSinCuentaApple);
                var sesiones = store.SesionesActivas(cuenta.id_usuario);
                foreach (var s in sesiones)
                {
                    store.CerrarSesion(s, "LogOut Apple");
                    await push.ToSession(s, "LogOut");
                }
                return Json.Env(true, 200, $"Sesiones cerradas: {sesiones.Count}");
            });

            // Transaction<Transaction<LogInCliente>>. Body LogInApple: the account is found by its Apple user id.
            app.MapPut("/api/Usuarios/Cliente/Apple/LogIn/{idSocio}", async (HttpContext ctx, string idSocio, Store store) =>
            {
                var (b, ok, _) = await Json.ReadBody<LogInApple>(ctx.Request);
                if (!ok || b == null || string.IsNullOrWhiteSpace(b.appleID) || !Guid.TryParse(idSocio, out var socioId))
                    return Json.Env(null, 400, Usuarios.MsgSolicitudInvalida);
                var cuenta = store.CuentaApple(b.appleID, socioId);
                if (cuenta == null)
                    return Json.Env(null, 404, MsgSinCuentaApple);
                var socio = store.Socio(cuenta.id_socio);
                if (socio == null || !socio.deliveryActiva)
                    return Json.Env(null, 403, Usuarios.MsgDeliveryInactiva);
                if (!cuenta.habilitada)
                    return Json.Env(null, 403, Usuarios.MsgUsuarioDeshabilitado);
                var s = store.AbrirSesion(cuenta, cuenta.id_socio, b.socketId);
                lock (store.Sync)
                {
                    s.TokenDispositivo = b.tokenDispositivo;
                    s.AccountType = TipoApple.ToString();
                    s.Version = b.version;
                    if (!string.IsNullOrWhiteSpace(b.tokenDispositivo)) cuenta.tokenDispositivo = b.tokenDispositivo;
                }
                return Json.Env(store.LogInDe(cuenta, s), 200, "Sesión iniciada.");
            });
        }
    }
}
