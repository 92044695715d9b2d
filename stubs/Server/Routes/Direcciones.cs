// Stand-in for the Velnobex backend (not the real server): shipping addresses (add, update/favourite, delete), zone coverage, and the Google Places/Directions routes the app calls.
using System.Globalization;
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Routes
{
    /// <summary>
    /// Registers the address, zone-coverage and Google-shaped map routes on the web app; the
    /// address and zone routes read and change the shared Store, and the directions route uses no
    /// stored data.
    /// </summary>
    public static class Direcciones
    {
        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<List<ZonaUrbana>>>: the partner's zones with their coverage polygons.
            app.MapGet("/api/Informacion/ZonasUrbanas/Poligonos/{idSocio}", (string idSocio, Store store) =>
            {
                if (!Guid.TryParse(idSocio, out var id) || store.Socio(id) == null)
                    return Json.Env(new List<object>(), 404, "No existe el socio indicado.");
                lock (store.Sync)
                    return Json.Env(store.Zonas.Where(z => z.id_socio == id)
                        .Select(z => new { ID = z.idZona, nombre = z.zona, Poligonos = new List<List<object>> { Store.Poligono(z) } }).ToList());
            });

            // Transaction<Transaction<int?>>: the zone of the session's partner that covers the point, null when none.
            app.MapGet("/api/Informacion/Cliente/Zona/ValidarZona/{lat}/{lng}", (HttpContext ctx, string lat, string lng, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null) return Auth.NoSession();
                if (!double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var la) || !double.TryParse(lng, NumberStyles.Float, CultureInfo.InvariantCulture, out var ln))
                    return Json.Env(null, 400, "Coordenadas no válidas.");
                var zona = store.ZonaDe(s.id_socio, la, ln);
                return Json.Env(zona?.idZona);
            });

            // Transaction<Transaction<bool>>: adds an address of the logged-in customer.
            app.MapPost("/api/Core/DireccionesEnvio/Cliente/{idSocio}", async (HttpContext ctx, string idSocio, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (d, ok, _) = await Json.ReadBody<Direccion>(ctx.Request);
                if (!ok || d == null) return Json.Env(false, 400, "La dirección no es válida.");
                if (string.IsNullOrWhiteSpace(d.nombre) || string.IsNullOrWhiteSpace(d.calle))
                    return Json.Env(false, 400, "Faltan datos de la dirección.");
                lock (store.Sync)
                    if (cuenta.direcciones.Any(x => string.Equals(x.nombre?.Trim(), d.nombre.Trim(), StringComparison.OrdinalIgnoreCase)))
                        return Json.Env(false, 409, "Ya tienes una dirección con ese nombre.");
                return store.AgregarDireccion(cuenta, d) == null
                    ? Json.Env(false, 400, "Lo sentimos, por el momento no contamos con cobertura en tu zona.")
                    : Json.Env(true, 200, "Dirección registrada correctamente");
            });

            // Transaction<Transaction<bool>>: updates one of the customer's addresses (also its favourite flag).
            app.MapPut("/api/Core/DireccionesEnvio/Cliente", async (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (d, ok, _) = await Json.ReadBody<Direccion>(ctx.Request);
                if (!ok || d == null) return Json.Env(false, 400, "La dirección no es válida.");
                var zona = store.ZonaDe(cuenta.id_socio, (double)d.latitud, (double)d.longitud);
                lock (store.Sync)
                {
                    var i = cuenta.direcciones.FindIndex(x => x.ID == d.ID);
                    if (i < 0) return Json.Env(false, 404, "No existe la dirección indicada.");
                    if (zona == null) return Json.Env(false, 400, "Lo sentimos, por el momento no contamos con cobertura en tu zona.");
                    d.id_cliente = cuenta.id_usuario;
                    d.id_zona_urbana = zona.idZona;
                    cuenta.direcciones[i] = d;
                    if (d.favorita)
                        foreach (var x in cuenta.direcciones) x.favorita = x == d;
                }
                return Json.Env(true, 200, "Dirección actualizada correctamente");
            });

            // Transaction<Transaction<bool>>: deletes an address; the favourite one stays.
            app.MapDelete("/api/Core/DireccionesEnvio/Cliente/{id}", (HttpContext ctx, int id, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var d = cuenta.direcciones.FirstOrDefault(x => x.ID == id);
                    if (d == null) return Json.Env(false, 404, "No existe la dirección indicada.");
                    if (d.favorita) return Json.Env(false, 400, "La dirección es favorita cambia de dirección para poder eliminarla.");
                    cuenta.direcciones.Remove(d);
                }
                return Json.Env(true);
            });

            // Google stand-in (VELNOBEX_GOOGLE_URL), in Google's JSON shape, from the seed's places.
            app.MapGet("/maps/api/place/autocomplete/json", (string input, Store store) =>
                Results.Json(new
                {
                    predictions = store.LugaresPorTexto(input).Select(l => new { description = l.nombre + ", " + l.direccion, place_id = l.place_id, structured_formatting = new { main_text = l.nombre, secondary_text = l.direccion } }),
                    status = store.LugaresPorTexto(input).Count == 0 ? "ZERO_RESULTS" : "OK",
                }));

            // Like the autocomplete route above, this route reads no key parameter, so it never
            // answers REQUEST_DENIED as Google does for a missing or invalid key.
            app.MapGet("/maps/api/place/details/json", (string placeid, Store store) =>
            {
                Lugar l;
                lock (store.Sync) l = store.Lugares.FirstOrDefault(x => x.place_id == placeid);
                return l == null
                    ? Results.Json(new { status = "NOT_FOUND" })
                    : Results.Json(new { result = new { place_id = l.place_id, name = l.nombre, formatted_address = l.direccion, geometry = new { location = new { lat = l.latitud, lng = l.longitud } } }, status = "OK" });
            });

            // A straight-line route: distance by the haversine formula, 30 km/h, the two points as the polyline.
            app.MapGet("/maps/api/directions/json", (string origin, string destination) =>
            {
                double[] Punto(string t) => (t ?? "").Split(',').Select(x => double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN).ToArray();
                var o = Punto(origin); var d = Punto(destination);
                // Google also accepts addresses and place ids as origin and destination and
                // geocodes them, but here only a "lat,lng" pair parses, so any other text gives
                // INVALID_REQUEST.
                if (o.Length != 2 || d.Length != 2 || o.Concat(d).Any(double.IsNaN))
                    return Results.Json(new { routes = new object[0], status = "INVALID_REQUEST" });
                var metros = (int)Math.Round(Store.DistanciaKm(o[0], o[1], d[0], d[1]) * 1000);
                var segundos = (int)Math.Round(metros / (30000.0 / 3600));
                // Google routes along roads and can return several routes, each leg with its
                // steps; this answer always holds one route with one leg and no steps, and its
                // duration comes from the fixed speed, not from traffic.
                return Results.Json(new
                {
                    routes = new[] { new { legs = new[] { new { distance = new { text = $"{metros / 1000.0:0.0} km", value = metros }, duration = new { text = $"{segundos / 60} min", value = segundos } } }, overview_polyline = new { points = Polilinea(o, d) } } },
                    status = "OK",
                });
            });
        }

        // Google's encoded polyline of the given points (lat, lng pairs).
        static string Polilinea(params double[][] puntos)
        {
            var sb = new System.Text.StringBuilder();
            long pLat = 0, pLng = 0;
            foreach (var p in puntos)
            {
                long lat = (long)Math.Round(p[0] * 1e5), lng = (long)Math.Round(p[1] * 1e5);
                Valor(sb, lat - pLat); Valor(sb, lng - pLng);
                pLat = lat; pLng = lng;
            }
            return sb.ToString();
        }

        static void Valor(System.Text.StringBuilder sb, long v)
        {
            v = v < 0 ? ~(v << 1) : v << 1;
            while (v >= 0x20) { sb.Append((char)((0x20 | (v & 0x1f)) + 63)); v >>= 5; }
            sb.Append((char)(v + 63));
        }

    }
}
