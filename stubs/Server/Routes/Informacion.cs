// Stand-in for the Velnobex backend (not the real server): /api/Informacion/… routes (partner, app version, configuration, addresses).
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Routes
{
    public static class Informacion
    {
        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<List<ApplicationInfo>>>: the partner(s) whose app has this package name.
            app.MapGet("/api/Informacion/codigoAplicacion/{packageName}", (string packageName, Store store) =>
            {
                var socios = store.SociosPorPaquete(packageName);
                if (socios.Count == 0)
                    return Json.Env(new List<ApplicationInfo>(), 404, "No existe una aplicación registrada con ese código.");
                return Json.Env(socios.Select(s => new ApplicationInfo { id_socio = s.id_socio, appleId = s.appleId, nombre = s.nombre, packageName = s.packageName }).ToList());
            });

            // Transaction<Transaction<List<Socio>>>: the partner's own data (name and support e-mail).
            app.MapGet("/api/Informacion/InformacionSocio/{idSocio}", (string idSocio, Store store) =>
            {
                var socio = Guid.TryParse(idSocio, out var id) ? store.Socio(id) : null;
                if (socio == null)
                    return Json.Env(new List<object>(), 404, "No existe el socio indicado.");
                lock (store.Sync)
                    return Json.Env(new List<object> { new { ID = socio.id_socio, socio.nombre, socio.correo } });
            });

            // Transaction<Transaction<bool>>: true when the app's version may still be used on that system (1 Android, 2 iOS).
            app.MapGet("/api/Informacion/Cliente/App/UltimaVersion/{sistemaO}/{lastVersion}", (string sistemaO, string lastVersion, Store store) =>
            {
                if (!int.TryParse(sistemaO, out var os))
                    return Json.Env(false, 400, "Sistema operativo no válido.");
                List<VersionApp> versiones;
                lock (store.Sync) versiones = store.Socios.SelectMany(s => s.versiones).Where(v => v.os == os).ToList();
                if (versiones.Count == 0)
                    return Json.Env(false, 404, "No hay versiones publicadas para ese sistema operativo.");
                var version = ParseVersion(lastVersion);
                if (version == null)
                    return Json.Env(false, 200, "La versión de la aplicación no es válida.");
                var minima = versiones.Select(v => ParseVersion(v.minima ?? v.ultima)).Where(v => v != null).DefaultIfEmpty(new Version(0, 0, 0, 0)).Min();
                var ultima = versiones.Select(v => v.ultima).FirstOrDefault();
                return version >= minima
                    ? Json.Env(true, 200, $"Versión vigente. Última versión: {ultima}")
                    : Json.Env(false, 200, $"Hay una nueva versión disponible: {ultima}");
            });

            // Transaction<Transaction<List<ConfiguracionesApp>>>: colours (id_tipo_color_app 1 secondary, 2 primary) and services.
            app.MapGet("/api/Informacion/Configuracion/Colores/Servicios/{idSocio}", (string idSocio, Store store) =>
            {
                var socio = Guid.TryParse(idSocio, out var id) ? store.Socio(id) : null;
                if (socio == null)
                    return Json.Env(new List<ConfiguracionesApp>(), 404, "No existe el socio indicado.");
                lock (store.Sync)
                    return Json.Env(new List<ConfiguracionesApp>
                    {
                        new() { idConfiguracion = socio.idConfiguracion, ID = socio.id_socio, listaColores = socio.colores.ToList(), listaServicios = socio.servicios.ToList() },
                    });
            });

            // Transaction<List<DireccionCliente>> (single-wrapped: a bare array): the logged-in customer's addresses.
            app.MapGet("/api/Informacion/Cliente/Direcciones/{id_cliente}", (HttpContext ctx, string id_cliente, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null) return Auth.NoSession();
                if (!int.TryParse(id_cliente, out var id) || s.id_usuario != id)
                    return Json.HttpError(403, "No puedes consultar las direcciones de otro cliente.");
                var cuenta = store.CuentaPorId(id);
                lock (store.Sync) return Json.Bare(cuenta?.direcciones.ToList() ?? new List<Direccion>());
            });
        }

        // "1.2.3" (any trailing non-digits ignored) → Version; null when there is no leading number.
        public static Version ParseVersion(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var parts = new List<int>();
            foreach (var piece in text.Trim().Split('.'))
            {
                var digits = new string(piece.TakeWhile(char.IsDigit).ToArray());
                if (digits.Length == 0 || !int.TryParse(digits, out var n)) break;
                parts.Add(n);
                if (digits.Length != piece.Length || parts.Count == 4) break;
            }
            if (parts.Count == 0) return null;
            while (parts.Count < 4) parts.Add(0);
            return new Version(parts[0], parts[1], parts[2], parts[3]);
        }
    }
}
