// Stand-in for the Velnobex backend (not the real server): /api/Core/… routes (app logs, account update).
using System.Text;
using Newtonsoft.Json;
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Routes
{
    public static class Core
    {
        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<bool>>. Body Log. Called from catch blocks, before login too: always answers 200.
            app.MapPost("/api/Core/App/Logs", async (HttpContext ctx, Store store) =>
            {
                string raw;
                using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                    raw = await reader.ReadToEndAsync();
                Log log = null;
                try { log = string.IsNullOrWhiteSpace(raw) ? null : JsonConvert.DeserializeObject<Log>(raw, Json.Settings); }
                catch (JsonException) { }
                var entry = store.AgregarLog(log, raw, Auth.SesionOf(ctx, store));
                return Json.Env(true, 200, $"Log {entry.ID} registrado.");
            });

            // Transaction<Transaction<List<string>>>. Body ConfiguracionCuentaCliente: the logged-in customer's password, birth date,
            // photo and phone. Inner result: the names of the fields that changed.
            app.MapPut("/api/Core/ActualizarCuenta/Cliente", async (HttpContext ctx, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null || s.Invitado) return Auth.NoSession();
                var (b, ok, _) = await Json.ReadBody<ConfiguracionCuentaCliente>(ctx.Request);
                if (!ok || b == null) return Json.Env(null, 400, "La solicitud no es válida.");
                if (b.id_usuario != s.id_usuario) return Json.Env(null, 403, "No puedes modificar otra cuenta.");
                var cuenta = store.CuentaPorId(b.id_usuario);
                if (cuenta == null) return Json.Env(null, 404, "El cliente no existe.");
                if (!string.IsNullOrWhiteSpace(b.celular) && !b.celular.Trim().All(char.IsDigit))
                    return Json.Env(null, 400, "Por favor ingrese solo números.");
                var cambios = new List<string>();
                lock (store.Sync)
                {
                    if (!string.IsNullOrEmpty(b.contraseña) && b.contraseña != cuenta.contraseña) { cuenta.contraseña = b.contraseña; cambios.Add("contraseña"); }
                    if (b.fechaNacimiento != default && b.fechaNacimiento != cuenta.fechaNacimiento) { cuenta.fechaNacimiento = b.fechaNacimiento; cambios.Add("fechaNacimiento"); }
                    if (!string.IsNullOrEmpty(b.foto) && b.foto != cuenta.foto) { cuenta.foto = b.foto; cambios.Add("foto"); }
                    if (!string.IsNullOrWhiteSpace(b.celular) && b.celular.Trim() != cuenta.celular) { cuenta.celular = b.celular.Trim(); cambios.Add("celular"); }
                }
                return Json.Env(cambios, 200, cambios.Count == 0 ? "Sin cambios." : "Cuenta actualizada.");
            });
        }
    }
}
