// Stand-in for the Velnobex backend (not the real server): taxi trips: price by vehicle and distance, requested and scheduled trips, the
// customer's lists, QR check, cancel and reorder, passenger position and ratings; /stub/taxi/… act for the driver (accept with a QR code,
// positions, status changes up to the end of the trip) and push TaxiServicioAceptado / TaxiServicioPosicion / TaxiServicioEstatus.
using System.Globalization;
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Routes
{
    public static class TaxiRoutes
    {
        const string NoExiste = "No existe el viaje indicado.";
        const int VehiculoTaxi = 5;

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<CostosTaxi>>: the price of a trip of kmTotal km by the vehicle type's rate, when (lat, lng) is covered.
            app.MapGet("/api/Informacion/Cliente/TaxiServicioCostoTotal/{lat}/{lng}/{tipoVehiculo}/{kmTotal}", (HttpContext ctx, string lat, string lng, int tipoVehiculo, string kmTotal, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null) return Auth.NoSession();
                if (!Num(lat, out var la) || !Num(lng, out var ln) || !Num(kmTotal, out var km) || km < 0) return Json.Env(null, 400, "Datos del viaje no válidos.");
                if (store.ZonaDe(s.id_socio, la, ln) == null) return Json.Env(null, 404, "Por el momento no tenemos cobertura en estas direcciones.");
                var costo = store.CostoTaxi(tipoVehiculo, km);
                return costo == null ? Json.Env(null, 400, "No hay tarifa para ese tipo de vehículo.") : Json.Env(costo);
            });

            // Transaction<Transaction<long>>: a trip now; the new trip's id (the app then waits for a driver).
            app.MapPost("/api/Core/Cliente/TaxiServicio", async (HttpContext ctx, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                var (r, ok, _) = await Json.ReadBody<TaxiRegistro>(ctx.Request);
                if (!ok || r == null) return Json.Env(0L, 400, "La solicitud no es válida.");
                var (v, error) = NuevoViaje(store, s, r.DireccionOrigen, r.DireccionDestino, r.kmDestinoCliente, r.tiempoAproximado, r.Pago?.id_metodo_pago ?? -1, r.Pago?.pagaCon);
                if (error != null) return Json.Env(0L, 400, error);
                v.comentario = r.comentario;
                v.id_estatus = Store.TaxiBuscando;
                return Json.Env(store.AgregarViaje(v).id);
            });

            // Transaction<Transaction<bool>>: a trip for a later date.
            app.MapPost("/api/Core/Cliente/TaxiServicioProgramado", async (HttpContext ctx, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                var (r, ok, _) = await Json.ReadBody<TaxiRegistro>(ctx.Request);
                if (!ok || r == null) return Json.Env(false, 400, "La solicitud no es válida.");
                if (r.fechaProgramada == null || r.fechaProgramada.Value.Year < 2000) return Json.Env(false, 400, "Selecciona una fecha para tu viaje.");
                if (r.fechaProgramada.Value.ToUniversalTime() <= DateTime.UtcNow) return Json.Env(false, 400, "La fecha de tu viaje ya pasó.");
                var (v, error) = NuevoViaje(store, s, r.DireccionOrigen, r.DireccionDestino, r.kmDestinoCliente, r.tiempoAproximado, r.Pago?.id_metodo_pago ?? -1, r.Pago?.pagaCon);
                if (error != null) return Json.Env(false, 400, error);
                v.comentario = r.comentario;
                v.fechaProgramada = r.fechaProgramada.Value.ToUniversalTime();
                v.id_estatus = Store.TaxiProgramado;
                store.AgregarViaje(v);
                return Json.Env(true, 200, "Servicio programado exitosamente.");
            });

            // Transaction<Transaction<List<InformacionTaxi>>>: the customer's trips: 1 under way, 0 past, -1 cancelled, -2 scheduled; newest first.
            app.MapGet("/api/Informacion/Cliente/TaxiServicio/{idEstatus:int}", (HttpContext ctx, int idEstatus, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                Func<int, bool> filtro = idEstatus switch
                {
                    1 => e => e >= Store.TaxiBuscando && e <= Store.TaxiEnCurso,
                    0 => e => e >= Store.TaxiTerminado && e < Store.TaxiCancelado,
                    -1 => e => e == Store.TaxiCancelado,
                    -2 => e => e == Store.TaxiProgramado,
                    _ => null,
                };
                if (filtro == null) return Json.Env(new List<object>(), 400, "Filtro no válido.");
                List<ViajeTaxi> viajes;
                lock (store.Sync) viajes = store.Viajes.Where(v => v.id_cliente == s.id_usuario && filtro(v.id_estatus)).OrderByDescending(v => v.id).ToList();
                return Json.Env(viajes.Select(store.InfoTaxi).ToList());
            });

            // Transaction<Transaction<List<InformacionTaxi>>>: one trip (a list of one).
            app.MapGet("/api/Informacion/Cliente/TaxiServicioEspecifico/{id}", (HttpContext ctx, long id, Store store) =>
                ConViaje(ctx, store, id, v => Json.Env(new List<object> { store.InfoTaxi(v) })));

            // Transaction<Transaction<List<EstatusServicio>>>: the statuses a trip goes through.
            app.MapGet("/api/Informacion/Cliente/TaxiServicioEstatus", (HttpContext ctx, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                lock (store.Sync) return Json.Env(store.EstatusTaxi.ToList());
            });

            // Transaction<Transaction<List<ServicioEstatusActual>>>: the statuses the trip went through, in order.
            app.MapGet("/api/Informacion/Cliente/TaxiServicioEstatusActual/{id}", (HttpContext ctx, long id, Store store) =>
                ConViaje(ctx, store, id, v => { lock (store.Sync) return Json.Env(v.Historial.ToList()); }));

            // Transaction<Transaction<Posicion>>: the driver's last position.
            app.MapGet("/api/Informacion/Cliente/TaxiServicioUbicacion/{id}", (HttpContext ctx, long id, Store store) =>
                ConViaje(ctx, store, id, v =>
                {
                    lock (store.Sync)
                    {
                        var p = v.PosicionesTaxista.LastOrDefault();
                        return p == null ? Json.Env(null, 404, "El taxista aún no comparte su ubicación.")
                            : Json.Env(new { id = v.PosicionesTaxista.Count, id_servicio = v.id, p.id_estatus, p.latitud, p.longitud, p.fecha, p.id_usuario });
                    }
                }));

            // Transaction<Transaction<bool>>: the code the passenger read from the driver's phone is this trip's; only once the driver arrived.
            app.MapGet("/api/Informacion/Cliente/TaxiServicioValidarQR/{qr}/{id}", (HttpContext ctx, string qr, long id, Store store) =>
                ConViaje(ctx, store, id, v =>
                {
                    lock (store.Sync)
                    {
                        if (v.id_estatus != Store.TaxiEnDireccion) return Json.Env(false, 409, "El taxista aún no llega a tu dirección.");
                        v.QrLeidos.Add(qr);
                        if (qr != v.qr) return Json.Env(false);
                        store.CambiarEstatusTaxi(v, Store.TaxiQrValidado);
                        return Json.Env(true);
                    }
                }));

            // Transaction<Transaction<bool>>: the passenger goes on with the driver although the QR did not match.
            app.MapPut("/api/Core/Cliente/TaxiServicioContinuarLessQR/{id}", (HttpContext ctx, long id, Store store) =>
                ConViaje(ctx, store, id, v =>
                {
                    lock (store.Sync)
                    {
                        if (v.id_estatus != Store.TaxiEnDireccion) return Json.Env(false, 409, "El taxista aún no llega a tu dirección.");
                        v.sinQr = true;
                        store.CambiarEstatusTaxi(v, Store.TaxiQrValidado);
                        return Json.Env(true);
                    }
                }));

            // Transaction<Transaction<bool>>: cancels a trip (requested or scheduled) before the ride starts, with the customer's reason.
            app.MapPut("/api/Core/Cliente/TaxiServicio/Cancelar/{id}/{motivo}", (HttpContext ctx, long id, string motivo, Store store) =>
                ConViaje(ctx, store, id, v =>
                {
                    if (string.IsNullOrWhiteSpace(motivo)) return Json.Env(false, 400, "Indica el motivo de la cancelación.");
                    var error = store.CambiarEstatusTaxi(v, Store.TaxiCancelado, motivo.Trim());
                    return error == null ? Json.Env(true, 200, "Servicio cancelado correctamente") : Json.Env(false, 409, error);
                }));

            // Transaction<Transaction<long>>: a past or cancelled trip asked for again (same addresses, today's price), paid with the given method.
            app.MapPut("/api/Core/Cliente/TaxiServicio/Reordenar/{id}/{tipoPago}/{pagaCon?}", (HttpContext ctx, long id, int tipoPago, string pagaCon, Store store) =>
                ConViaje(ctx, store, id, (v, s) =>
                {
                    if (v.id_estatus < Store.TaxiTerminado || v.id_estatus == Store.TaxiProgramado) return Json.Env(0L, 409, "Solo puedes volver a pedir un viaje pasado o cancelado.");
                    var (n, error) = NuevoViaje(store, s, v.Origen, v.Destino, (decimal)v.kmDestinoCliente, v.tiempoAproximado, tipoPago, pagaCon);
                    if (error != null) return Json.Env(0L, 400, error);
                    n.reordenDe = v.id;
                    n.id_estatus = Store.TaxiBuscando;
                    return Json.Env(store.AgregarViaje(n).id);
                }));

            // Transaction<Transaction<long>>: the QR did not match: this trip is cancelled and the same trip asked for again.
            app.MapPut("/api/Core/Cliente/TaxiServicio/CancelarReordenar/{id}", (HttpContext ctx, long id, Store store) =>
                ConViaje(ctx, store, id, (v, s) =>
                {
                    if (v.id_estatus < Store.TaxiAsignado || v.id_estatus > Store.TaxiEnDireccion) return Json.Env(0L, 409, "El viaje ya no se puede volver a pedir.");
                    var (n, error) = NuevoViaje(store, s, v.Origen, v.Destino, (decimal)v.kmDestinoCliente, v.tiempoAproximado, v.Pago.id_metodo_pago, v.Pago.pagaCon);
                    if (error != null) return Json.Env(0L, 400, error);
                    store.CambiarEstatusTaxi(v, Store.TaxiCancelado, "Error en el código QR");
                    n.reordenDe = v.id;
                    n.id_estatus = Store.TaxiBuscando;
                    return Json.Env(store.AgregarViaje(n).id);
                }));

            // Transaction<Transaction<bool>>: the passenger's position during the ride.
            app.MapPost("/api/Core/Cliente/TaxiServicio/Posicion", async (HttpContext ctx, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                var (p, ok, _) = await Json.ReadBody<PosicionCliente>(ctx.Request);
                if (!ok || p == null) return Json.Env(false, 400, "La posición no es válida.");
                var v = store.Viaje(s.id_usuario.Value, p.id_servicio);
                if (v == null) return Json.Env(false, 404, NoExiste);
                lock (store.Sync)
                {
                    if (v.id_estatus != Store.TaxiQrValidado && v.id_estatus != Store.TaxiEnCurso) return Json.Env(false, 409, "El viaje no está en curso.");
                    v.PosicionesCliente.Add(new PosicionTaxi { id_estatus = p.id_estatus, latitud = p.latitud, longitud = p.longitud, fecha = DateTime.UtcNow, id_usuario = s.id_usuario.Value });
                }
                return Json.Env(true);
            });

            // Transaction<Transaction<List<TipoCalificacionServicio>>>: what the customer rates after a trip.
            app.MapGet("/api/Informacion/Cliente/TaxiServicio/TipoCalificaciones", (HttpContext ctx, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                lock (store.Sync) return Json.Env(store.CalificacionesTaxi.ToList());
            });

            // Transaction<Transaction<bool>>: rates a finished trip once, every kind with 1–10.
            app.MapPost("/api/Core/Cliente/TaxiServicio/Calificar", async (HttpContext ctx, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                var (r, ok, _) = await Json.ReadBody<CalificarTaxi>(ctx.Request);
                if (!ok || r == null) return Json.Env(false, 400, "La calificación no es válida.");
                var v = store.Viaje(s.id_usuario.Value, r.id_servicio);
                if (v == null) return Json.Env(false, 404, NoExiste);
                lock (store.Sync)
                {
                    if (v.id_estatus < Store.TaxiTerminado || v.id_estatus >= Store.TaxiCancelado) return Json.Env(false, 409, "Solo puedes calificar un viaje terminado.");
                    if (v.Calificaciones.Count > 0) return Json.Env(false, 409, "Ya calificaste este viaje.");
                    var l = r.calificacion ?? new();
                    if (store.CalificacionesTaxi.Any(t => !l.Any(c => c.id_tipo_calificacion == t.ID && c.calificacion >= 1 && c.calificacion <= 10)))
                        return Json.Env(false, 400, "Selecciona todas las calificaciones.");
                    v.Calificaciones.AddRange(l.Select(c => new CalificacionTaxi { id_tipo_calificacion = c.id_tipo_calificacion, calificacion = c.calificacion, comentario = c.comentario }));
                    v.comentarioCalificacion = r.comentario;
                }
                return Json.Env(true);
            });

            // ---- acting for the driver ----
            app.MapGet("/stub/taxi", (Store store) => { lock (store.Sync) return Json.Bare(store.Viajes.ToList()); });

            // The first free driver accepts a waiting trip: he gets it with a new QR code and his position; the customer is told.
            app.MapPost("/stub/taxi/{id}/aceptar", async (long id, Store store, HubPush push) =>
            {
                ViajeTaxi v; Taxista t;
                lock (store.Sync)
                {
                    v = store.Viajes.FirstOrDefault(x => x.id == id);
                    if (v == null) return Json.HttpError(404, NoExiste);
                    if (v.id_estatus != Store.TaxiBuscando) return Json.HttpError(409, "El viaje no está esperando taxista.");
                    var ocupados = store.Viajes.Where(x => x.id_estatus >= Store.TaxiAsignado && x.id_estatus <= Store.TaxiEnCurso).Select(x => x.id_taxista).ToHashSet();
                    t = store.Taxistas.FirstOrDefault(x => !ocupados.Contains(x.id));
                    if (t == null) return Json.HttpError(409, "No hay taxistas libres.");
                    v.id_taxista = t.id;
                    v.qr = $"VLX-{v.id}-{Guid.NewGuid().ToString("N")[..6].ToUpperInvariant()}";
                    store.CambiarEstatusTaxi(v, Store.TaxiAsignado);
                    v.PosicionesTaxista.Add(new PosicionTaxi { id_estatus = v.id_estatus, latitud = t.latitud, longitud = t.longitud, fecha = DateTime.UtcNow, id_usuario = t.id });
                }
                await push.ToUser(v.id_cliente, "TaxiServicioAceptado", v.qr);
                return Json.Bare(new { v.id, v.qr, id_taxista = t.id });
            });

            // The driver's position on the way.
            app.MapPost("/stub/taxi/{id}/posicion/{lat}/{lng}", async (long id, string lat, string lng, Store store, HubPush push) =>
            {
                if (!Num(lat, out var la) || !Num(lng, out var ln)) return Json.HttpError(400, "Coordenadas no válidas.");
                ViajeTaxi v;
                lock (store.Sync)
                {
                    v = store.Viajes.FirstOrDefault(x => x.id == id);
                    if (v == null) return Json.HttpError(404, NoExiste);
                    if (v.id_taxista == null || v.id_estatus > Store.TaxiEnCurso) return Json.HttpError(409, "El viaje no tiene taxista en curso.");
                    v.PosicionesTaxista.Add(new PosicionTaxi { id_estatus = v.id_estatus, latitud = la, longitud = ln, fecha = DateTime.UtcNow, id_usuario = v.id_taxista.Value });
                }
                await push.ToUser(v.id_cliente, "TaxiServicioPosicion", v.id);
                return Json.Bare(true);
            });

            // The driver moves the trip on (3 on the way, 4 arrived, 6 ride started, 7 ended), one status after the other.
            app.MapPost("/stub/taxi/{id}/estatus/{idEstatus}", (long id, int idEstatus, Store store, HubPush push) => Estatus(id, idEstatus, store, push));
            app.MapPost("/stub/taxi/{id}/terminar", (long id, Store store, HubPush push) => Estatus(id, Store.TaxiTerminado, store, push));
        }

        static async Task<IResult> Estatus(long id, int idEstatus, Store store, HubPush push)
        {
            ViajeTaxi v;
            lock (store.Sync) v = store.Viajes.FirstOrDefault(x => x.id == id);
            if (v == null) return Json.HttpError(404, NoExiste);
            if (idEstatus == Store.TaxiAsignado || v.id_taxista == null) return Json.HttpError(409, "El viaje no ha sido aceptado por un taxista.");
            var error = store.CambiarEstatusTaxi(v, idEstatus);
            if (error != null) return Json.HttpError(409, error);
            await push.ToUser(v.id_cliente, "TaxiServicioEstatus", new { id_servicio = (int)v.id, id_status = idEstatus });
            return Json.Bare(new { v.id, v.id_estatus });
        }

        // A new trip of the session's customer: both addresses, at least 300 m apart, the origin covered, priced by today's rate and paid
        // with a method the partner takes for taxis within its limits.
        static (ViajeTaxi, string) NuevoViaje(Store store, SesionServidor s, DireccionServicioRegistro o, DireccionServicioRegistro d, decimal metros, int segundos, int metodo, string pagaCon)
        {
            if (o == null || d == null || o.latitud == 0 && o.longitud == 0 || d.latitud == 0 && d.longitud == 0) return (null, "Selecciona las direcciones de origen y destino.");
            if (Store.DistanciaKm((double)o.latitud, (double)o.longitud, (double)d.latitud, (double)d.longitud) < 0.3)
                return (null, "La distancia mínima para ordenar un taxi es de 300 mts, verifica tus direcciones.");
            if (store.ZonaDe(s.id_socio, (double)o.latitud, (double)o.longitud) == null) return (null, "Por el momento no tenemos cobertura en estas direcciones.");
            var costo = store.CostoTaxi(VehiculoTaxi, (double)metros / 1000);
            MetodoPagoServicio m;
            lock (store.Sync) m = store.MetodosPagoServicio.FirstOrDefault(x => x.id_tipo_servicio == Store.TipoTaxi && x.id_metodo_pago == metodo && x.activo);
            if (m == null) return (null, "Selecciona un método de pago.");
            if (costo.costo_total > m.montoMaximo) return (null, $"El monto máximo para este método de pago es de ${m.montoMaximo}.");
            if (costo.costo_total < m.montoMinimo) return (null, $"El monto mínimo para este método de pago es de ${m.montoMinimo}.");
            return (new ViajeTaxi
            {
                id_cliente = s.id_usuario.Value, id_socio = s.id_socio, kmDestinoCliente = (double)metros, tiempoAproximado = segundos,
                Origen = o, Destino = d,
                Pago = new PagoTaxi { id_metodo_pago = metodo, pagaCon = pagaCon, costoVariable = costo.costo_base, costoAdicional = costo.costo_extra, costoEnvio = costo.costo_total, costoEstimadoTotal = costo.costo_total, costoTotal = costo.costo_total },
            }, null);
        }

        static IResult ConViaje(HttpContext ctx, Store store, long id, Func<ViajeTaxi, IResult> f) => ConViaje(ctx, store, id, (v, _) => f(v));

        static IResult ConViaje(HttpContext ctx, Store store, long id, Func<ViajeTaxi, SesionServidor, IResult> f)
        {
            var s = Auth.SesionOf(ctx, store);
            if (s?.id_usuario == null) return Auth.NoSession();
            var v = store.Viaje(s.id_usuario.Value, id);
            return v == null ? Json.Env(null, 404, NoExiste) : f(v, s);
        }

        static bool Num(string t, out double v) => double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }

    public class PosicionCliente
    {
        public long id_servicio { get; set; }
        public int id_estatus { get; set; }
        public double latitud { get; set; }
        public double longitud { get; set; }
    }

    public class CalificarTaxi
    {
        public long id_servicio { get; set; }
        public string comentario { get; set; }
        public List<CalificacionTaxi> calificacion { get; set; }
    }
}
