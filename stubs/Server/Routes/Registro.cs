// Stand-in for the Velnobex backend (not the real server): sign-up, referral code check, verification codes (SMS activation,
// password recovery), account activation and password change.
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Routes
{
    public static class Registro
    {
        public const string MsgCorreoRegistrado = "El correo ingresado ya esta registrado. Intenta con uno diferente";
        public const string MsgCodigoReferenciaIncorrecto = "Lo sentimos, el código de referencia es incorrecto.";
        public const string MsgCodigoIncorrecto = "El código ingresado es incorrecto o ha expirado.";
        public const string MsgCelularRegistrado = "El número ingresado ya esta registrado. Ingresa uno nuevo";
        public const string MsgCelularInvalido = "El teléfono debe tener 10 digitos.";

        // Body of SignUp (client NuevoCliente; id_tipo_registro: 0 Velnobex, 1 Apple, 2 Google, 3 Facebook).
        public class NuevoCliente
        {
            public string correo { get; set; }
            public string contraseña { get; set; }
            public string celular { get; set; }
            public string nombre { get; set; }
            public string apellidos { get; set; }
            public string foto { get; set; }
            public bool registroManual { get; set; }
            public string codigoVelnobex { get; set; }
            public int id_tipo_registro { get; set; }
        }

        // Body of ValidarCodigo and ActivarCuenta (client VerificarCodigo / CodigoVarificacion).
        public class CodigoCliente
        {
            public string correo { get; set; }
            public string celular { get; set; }
            public string codigoVerificacion { get; set; }
        }

        public class CodigoValidado
        {
            public bool valido { get; set; }
            public string correo { get; set; }
        }

        // Body of ActualizarContrasena (client UsuarioRecuperacion).
        public class UsuarioRecuperacion
        {
            public string codigo { get; set; }
            public string correo { get; set; }
            public string nuevaContraseña { get; set; }
        }

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<bool>>. Creates the account (active) in the partner; inner 403 when the e-mail is taken,
            // inner 400 when a referral code is given that no account of the partner has.
            app.MapPost("/api/Usuarios/Cliente/SignUp/{idSocio}", async (HttpContext ctx, string idSocio, Store store) =>
            {
                var (b, ok, _) = await Json.ReadBody<NuevoCliente>(ctx.Request);
                if (!ok || b == null || string.IsNullOrWhiteSpace(b.correo) || string.IsNullOrWhiteSpace(b.contraseña) || string.IsNullOrWhiteSpace(b.nombre))
                    return Json.Env(false, 400, Usuarios.MsgSolicitudInvalida);
                if (!Guid.TryParse(idSocio, out var socio) || store.Socio(socio) == null)
                    return Json.Env(false, 404, Usuarios.MsgSocioInexistente);
                Cuenta referente = null;
                if (!string.IsNullOrWhiteSpace(b.codigoVelnobex) && (referente = store.CuentaPorCodigoReferencia(b.codigoVelnobex, socio)) == null)
                    return Json.Env(false, 400, MsgCodigoReferenciaIncorrecto);
                lock (store.Sync)
                {
                    if (store.CuentaPorCorreo(b.correo, socio) != null)
                        return Json.Env(false, 403, MsgCorreoRegistrado);
                    var cuenta = store.AgregarCuenta(new Cuenta
                    {
                        id_socio = socio,
                        correo = b.correo.Trim(),
                        contraseña = b.contraseña,
                        nombre = b.nombre.Trim(),
                        apellidos = b.apellidos ?? "",
                        celular = b.celular ?? "",
                        foto = b.foto,
                        id_tipo_registro = b.id_tipo_registro,
                        registroManual = b.registroManual,
                        codigoVelnobex = store.NuevoCodigoReferencia(),
                    });
                    if (referente != null)
                        store.Referidos.Add(new Referido { id_usuario = cuenta.id_usuario, id_usuario_referente = referente.id_usuario, codigo = referente.codigoVelnobex, fecha = DateTime.UtcNow });
                }
                return Json.Env(true, 200, "Cuenta creada.");
            });

            // Transaction<Transaction<bool>>: whether an account of the partner has that referral code (inner 200 either way).
            app.MapGet("/api/Informacion/Cliente/CodigoReferencia/{codigo}/{idSocio}", (string codigo, string idSocio, Store store) =>
            {
                if (!Guid.TryParse(idSocio, out var socio))
                    return Json.Env(false, 400, Usuarios.MsgSolicitudInvalida);
                var valido = store.CuentaPorCodigoReferencia(codigo, socio) != null;
                return Json.Env(valido, 200, valido ? "Código de referencia válido." : MsgCodigoReferenciaIncorrecto);
            });

            // Transaction<Transaction<string>>: the partner's WhatsApp support number.
            app.MapGet("/api/Informacion/Catalogos/ContactoVelnobexWhatsApp", (Store store) => Json.Env(store.ContactoWhatsApp));

            // Transaction<Transaction<string>>: password recovery. Sends a code to the e-mail (the path's name says SMS); the inner
            // result is the code (the client compares what the user types with it, then the server checks it again).
            app.MapPut("/api/Usuarios/CodigoVerificacion/SMS/{correo}", (string correo, Store store) =>
            {
                var cuenta = store.CuentaPorCorreo(correo, Guid.Empty);
                if (cuenta == null)
                    return Json.Env(null, 404, Usuarios.MsgCorreoNoRegistrado);
                var c = store.GenerarCodigo(cuenta.correo, null);
                return Json.Env(c.codigo, 200, "Código enviado.");
            });

            // Transaction<Transaction<string>>: activation code sent by SMS to `telefono` for the account of `email`; inner result = the code.
            app.MapPut("/api/Usuarios/CodigoVerificacion/SMS/V2/{email}/{telefono}/{idSocio}", (string email, string telefono, string idSocio, Store store) =>
            {
                Guid.TryParse(idSocio, out var socio);
                var cuenta = store.CuentaPorCorreo(email, socio);
                if (cuenta == null)
                    return Json.Env(null, 404, Usuarios.MsgCorreoNoRegistrado);
                if (telefono.Length != 10 || !telefono.All(char.IsDigit))
                    return Json.Env(null, 400, MsgCelularInvalido);
                var otra = store.CuentaPorCelular(telefono, cuenta.id_socio);
                if (otra != null && otra.id_usuario != cuenta.id_usuario)
                    return Json.Env(null, 403, MsgCelularRegistrado);
                var c = store.GenerarCodigo(cuenta.correo, telefono);
                return Json.Env(c.codigo, 200, "Código enviado.");
            });

            // Transaction<Transaction<CodigoValidado>>: checks the code kept for the e-mail (and, for a code sent to a phone, that
            // phone). Inner 403: the phone belongs to another account.
            app.MapPut("/api/Usuarios/ValidarCodigo", async (HttpContext ctx, Store store) =>
            {
                var (b, ok, _) = await Json.ReadBody<CodigoCliente>(ctx.Request);
                if (!ok || b == null || string.IsNullOrWhiteSpace(b.correo))
                    return Json.Env(null, 400, Usuarios.MsgSolicitudInvalida);
                var cuenta = store.CuentaPorCorreo(b.correo, Guid.Empty);
                if (cuenta == null)
                    return Json.Env(null, 404, Usuarios.MsgCorreoNoRegistrado);
                var c = store.CodigoVigente(cuenta.correo, b.codigoVerificacion);
                if (c == null || (!string.IsNullOrWhiteSpace(b.celular) && c.celular != null && c.celular != b.celular.Trim()))
                    return Json.Env(new CodigoValidado { valido = false, correo = cuenta.correo }, 400, MsgCodigoIncorrecto);
                var otra = string.IsNullOrWhiteSpace(b.celular) ? null : store.CuentaPorCelular(b.celular.Trim(), cuenta.id_socio);
                if (otra != null && otra.id_usuario != cuenta.id_usuario)
                    return Json.Env(new CodigoValidado { valido = false, correo = cuenta.correo }, 403, MsgCelularRegistrado);
                lock (store.Sync) c.validado = true;
                return Json.Env(new CodigoValidado { valido = true, correo = cuenta.correo }, 200, "Código válido.");
            });

            // Transaction<Transaction<string>>: activates the account with its (validated) code and keeps the phone it was sent to.
            app.MapPut("/api/Usuarios/Cuenta/ActivarCuenta", async (HttpContext ctx, Store store) =>
            {
                var (b, ok, _) = await Json.ReadBody<CodigoCliente>(ctx.Request);
                if (!ok || b == null || string.IsNullOrWhiteSpace(b.correo))
                    return Json.Env(null, 400, Usuarios.MsgSolicitudInvalida);
                var cuenta = store.CuentaPorCorreo(b.correo, Guid.Empty);
                if (cuenta == null)
                    return Json.Env(null, 404, Usuarios.MsgCorreoNoRegistrado);
                var c = store.CodigoVigente(cuenta.correo, b.codigoVerificacion);
                if (c == null || !c.validado)
                    return Json.Env(null, 400, MsgCodigoIncorrecto);
                lock (store.Sync)
                {
                    cuenta.activada = true;
                    if (!string.IsNullOrWhiteSpace(c.celular)) cuenta.celular = c.celular;
                }
                store.UsarCodigo(c);
                return Json.Env("Cuenta activada.", 200, "Cuenta activada.");
            });

            // Transaction<Transaction<bool>>: sets a new password with the recovery code (validated) sent to the e-mail's owner.
            app.MapPut("/api/Usuarios/ActualizarContrasena/{idSocio}", async (HttpContext ctx, string idSocio, Store store) =>
            {
                var (b, ok, _) = await Json.ReadBody<UsuarioRecuperacion>(ctx.Request);
                if (!ok || b == null || string.IsNullOrWhiteSpace(b.correo) || string.IsNullOrWhiteSpace(b.nuevaContraseña))
                    return Json.Env(false, 400, Usuarios.MsgSolicitudInvalida);
                Guid.TryParse(idSocio, out var socio);
                var cuenta = store.CuentaPorCorreo(b.correo, socio);
                if (cuenta == null)
                    return Json.Env(false, 404, Usuarios.MsgCorreoNoRegistrado);
                var c = store.CodigoVigente(cuenta.correo, b.codigo);
                if (c == null || !c.validado)
                    return Json.Env(false, 400, MsgCodigoIncorrecto);
                lock (store.Sync) cuenta.contraseña = b.nuevaContraseña;
                store.UsarCodigo(c);
                foreach (var s in store.SesionesActivas(cuenta.id_usuario))
                    store.CerrarSesion(s, "Contraseña cambiada");
                return Json.Env(true, 200, "Contraseña actualizada.");
            });
        }
    }
}
