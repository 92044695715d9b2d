// Stand-in for the Velnobex backend (not the real server): registering or changing the customer's phone with a verification
// code: phone prefixes, wait time, phone taken, code by SMS/WhatsApp or e-mail (checked by ValidarCodigo, Routes/Registro.cs),
// phone saved.
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Routes
{
    public static class Telefono
    {
        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<List<PrefijosTelefonicos>>>.
            app.MapGet("/api/Informacion/Catalogos/PrefijosTelefonicos", (Store store) =>
            {
                lock (store.Sync) return Json.Env(store.Prefijos.OrderBy(p => p.secuencia).ToList());
            });

            // Transaction<Transaction<int>>: seconds before another code may be asked for.
            app.MapGet("/api/Usuarios/TiempoEspera", (Store store) => Json.Env(store.SegundosEsperaCodigo));

            // Transaction<Transaction<bool>>: true when another account of the partner already has this phone.
            app.MapGet("/api/Usuarios/ExistsCelular/{celular}/{idSocio}", (string celular, string idSocio, Store store) =>
            {
                if (!Guid.TryParse(idSocio, out var socio))
                    return Json.Env(false, 400, Usuarios.MsgSolicitudInvalida);
                return Json.Env(store.CuentaPorCelular(celular, socio) != null);
            });

            // Transaction<Transaction<string>>: a new code for that phone, sent by SMS/WhatsApp; the client gets it back.
            app.MapPut("/api/Usuarios/CodigoVerificacion/SMS/V3/{email}/{telefono}/{idSocio}", (string email, string telefono, string idSocio, Store store) =>
            {
                if (!Guid.TryParse(idSocio, out var socio) || string.IsNullOrWhiteSpace(telefono) || !telefono.All(char.IsDigit))
                    return Json.Env(null, 400, Usuarios.MsgSolicitudInvalida);
                var cuenta = store.CuentaPorCorreo(email, socio);
                if (cuenta == null)
                    return Json.Env(null, 404, Usuarios.MsgCorreoNoRegistrado);
                var otra = store.CuentaPorCelular(telefono, socio);
                if (otra != null && otra.id_usuario != cuenta.id_usuario)
                    return Json.Env(null, 1505, Registro.MsgCelularRegistrado);
                return Json.Env(store.GenerarCodigoTelefono(cuenta.correo, telefono).codigo, 200, "Código enviado.");
            });

            // Transaction<Transaction<bool>>: sends the code the client made to the account's e-mail.
            app.MapPut("/api/Usuarios/CodigoVerificacion/Correo/{idUsuario}/{codigo}", (HttpContext ctx, string idUsuario, string codigo, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null) return Auth.NoSession();
                if (!int.TryParse(idUsuario, out var id) || s.id_usuario != id || string.IsNullOrWhiteSpace(codigo))
                    return Json.Env(false, 400, Usuarios.MsgSolicitudInvalida);
                var cuenta = store.CuentaPorId(id);
                lock (store.Sync)
                {
                    store.Codigos.RemoveAll(x => string.Equals(x.correo, cuenta.correo, StringComparison.OrdinalIgnoreCase));
                    store.Codigos.Add(new CodigoVerificacion { correo = cuenta.correo, codigo = codigo.Trim(), creado = DateTime.UtcNow });
                }
                return Json.Env(true, 200, "Código enviado a tu correo.");
            });

            // Transaction<Transaction<bool>>: saves the caller's phone (inner 1505: another account has it).
            app.MapPut("/api/Usuarios/Celular/{idUsuario}/{celular}/{idPrefijo}", (HttpContext ctx, string idUsuario, string celular, string idPrefijo, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null) return Auth.NoSession();
                if (!int.TryParse(idUsuario, out var id) || s.id_usuario != id)
                    return Json.Env(false, 403, "No puedes cambiar el teléfono de otro cliente.");
                bool prefijoValido;
                lock (store.Sync) prefijoValido = int.TryParse(idPrefijo, out var p) && store.Prefijos.Any(x => x.ID == p);
                if (!prefijoValido || string.IsNullOrWhiteSpace(celular) || !celular.All(char.IsDigit))
                    return Json.Env(false, 400, Usuarios.MsgSolicitudInvalida);
                var cuenta = store.CuentaPorId(id);
                var otra = store.CuentaPorCelular(celular, cuenta.id_socio);
                if (otra != null && otra.id_usuario != id)
                    return Json.Env(false, 1505, Registro.MsgCelularRegistrado);
                lock (store.Sync)
                {
                    cuenta.celular = celular;
                    store.Codigos.RemoveAll(x => string.Equals(x.correo, cuenta.correo, StringComparison.OrdinalIgnoreCase) && x.validado);
                }
                return Json.Env(true, 200, "Teléfono actualizado.");
            });
        }
    }
}
