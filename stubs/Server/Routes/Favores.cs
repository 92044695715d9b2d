// Stand-in for the Velnobex backend (not the real server): favors and deliveries (errands): payment methods per service, zones, commission and
// cost, each envío/favor stored with its items, addresses, people and payment, its status (moved by /stub/… for the courier) and ratings.
using System.Globalization;
using System.Text;
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Routes
{
    public static class FavoresRoutes
    {
        static readonly string[] Rutas = { "", "", "Envio", "Favor" };

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<List<MetodoPagoServicio>>>: the payment methods of a service type (2 envío, 3 favor, 4 taxi).
            app.MapGet("/api/Informacion/Cliente/Servicios/MetodosPago/{idTipoServicio}", (HttpContext ctx, int idTipoServicio, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                lock (store.Sync)
                    return Json.Env(store.MetodosPagoServicio.Where(m => m.id_tipo_servicio == idTipoServicio).ToList());
            });

            // Transaction<Transaction<bool>>: both points lie in the same zone of the partner.
            app.MapGet("/api/Informacion/Cliente/Servicio/Direcciones/ValidarZona/{latO}/{lngO}/{latD}/{lngD}/{idSocio}", (HttpContext ctx, string latO, string lngO, string latD, string lngD, string idSocio, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                if (!Guid.TryParse(idSocio, out var socio) || store.Socio(socio) == null) return Json.Env(false, 404, "No existe el socio indicado.");
                if (!Num(latO, out var a) || !Num(lngO, out var b) || !Num(latD, out var c) || !Num(lngD, out var d)) return Json.Env(false, 400, "Coordenadas no válidas.");
                return Json.Env(store.ZonaComun(socio, a, b, c, d) != null);
            });

            // Transaction<Transaction<List<ComisionServicio>>>: the commissions of the zone covering the point for a service type.
            app.MapGet("/api/Informacion/{idSocio}/Cliente/Comisiones/{lat}/{lng}/{tipoServicio}", (HttpContext ctx, string idSocio, string lat, string lng, int tipoServicio, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                if (!Guid.TryParse(idSocio, out var socio) || store.Socio(socio) == null) return Json.Env(new List<object>(), 404, "No existe el socio indicado.");
                if (!Num(lat, out var la) || !Num(lng, out var ln)) return Json.Env(new List<object>(), 400, "Coordenadas no válidas.");
                var zona = store.ZonaDe(socio, la, ln);
                if (zona == null) return Json.Env(new List<object>(), 404, SinCobertura);
                return Json.Env(store.Comisiones(zona.idZona, tipoServicio));
            });

            // Transaction<Transaction<List<CostoServicio>>>: the cost of an envío / favor between two points of one zone.
            foreach (var tipo in new[] { Store.TipoEnvio, Store.TipoFavor })
                app.MapPut($"/api/Informacion/Cliente/{Rutas[tipo]}/CostoServicio/{{idSocio}}", async (HttpContext ctx, string idSocio, Store store) =>
                {
                    if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                    if (!Guid.TryParse(idSocio, out var socio) || store.Socio(socio) == null) return Json.Env(new List<object>(), 404, "No existe el socio indicado.");
                    var (d, ok, _) = await Json.ReadBody<DistanciaFavor>(ctx.Request);
                    if (!ok || d == null) return Json.Env(new List<object>(), 400, "La solicitud no es válida.");
                    if (!string.Equals(d.codigoPaisOrigen, d.codigoPaisDestino, StringComparison.OrdinalIgnoreCase))
                        return Json.Env(new List<object>(), 400, "El origen y el destino deben estar en el mismo país.");
                    if (store.ZonaComun(socio, (double)d.latitudOrigen, (double)d.longitudOrigen, (double)d.latitudDestino, (double)d.longitudDestino) == null)
                        return Json.Env(new List<object>(), 400, MismaZona);
                    return Json.Env(store.Costos(tipo, (double)d.latitudOrigen, (double)d.longitudOrigen, (double)d.latitudDestino, (double)d.longitudDestino));
                });

            // Transaction<Transaction<List<string>>>: item names for a purchase favor that contain the text typed.
            app.MapGet("/api/Informacion/Cliente/Favor/Busqueda/Articulos/V2/{busqueda}", (HttpContext ctx, string busqueda, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var q = Normal(busqueda);
                lock (store.Sync)
                    return Json.Env(store.ArticulosFavor
                        .Concat(store.Servicios.Where(s => s.id_cliente == cuenta.id_usuario && s.id_tipo_servicio == Store.TipoFavor).SelectMany(s => s.Articulos).Select(a => a.nombre))
                        .Where(n => q.Length > 0 && Normal(n).Contains(q)).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
            });

            // Transaction<Transaction<string>>: an item photo of a favor (multipart "file"); answers its relative path.
            app.MapPost("/api/Archivos/Articulos/{filename}", async (HttpContext ctx, string filename, Store store) =>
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
                var ruta = $"images/articulos/{cuenta.id_usuario}_{Path.GetFileName(filename).Replace(' ', '_')}";
                lock (store.Sync) store.FotosArticulos[ruta] = bytes;
                return Json.Env(ruta);
            });

            app.MapGet("/images/articulos/{nombre}", (string nombre, Store store) =>
            {
                lock (store.Sync)
                    return store.FotosArticulos.TryGetValue("images/articulos/" + nombre, out var bytes) ? Results.File(bytes, "image/png") : Results.NotFound();
            });

            // Transaction<Transaction<bool>>: a new envío / favor of the customer.
            foreach (var tipo in new[] { Store.TipoEnvio, Store.TipoFavor })
                app.MapPost($"/api/Core/Cliente/{Rutas[tipo]}", async (HttpContext ctx, Store store) =>
                {
                    var cuenta = Auth.CuentaOf(ctx, store);
                    if (cuenta == null) return Auth.NoSession();
                    var (r, ok, _) = await Json.ReadBody<ServicioRegistro>(ctx.Request);
                    if (!ok || r == null) return Json.Env(false, 400, "La solicitud no es válida.");
                    var (servicio, error) = Registrar(store, cuenta, tipo, r);
                    return servicio == null ? Json.Env(false, 400, error) : Json.Env(true, 200, $"Se registró tu {(tipo == Store.TipoEnvio ? "envío" : "favor")} {servicio.id_servicio}.");
                });

            // Transaction<Transaction<PaginationClass<List<ServicioClienteInfo>>>>: the customer's envíos and favores, 1 in progress, 2 past, 3 cancelled.
            app.MapGet("/api/Informacion/Cliente/Servicio/Favor/Envio/{filtro}", (HttpContext ctx, int filtro, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                if (filtro < 1 || filtro > 3) return Json.Env(null, 400, "El filtro no es válido.");
                lock (store.Sync)
                {
                    var lista = store.Servicios.Where(s => s.id_cliente == cuenta.id_usuario && filtro switch
                    {
                        1 => s.id_estatus != Store.EstatusCancelado && s.id_estatus != Store.EstatusConcluido,
                        2 => s.id_estatus == Store.EstatusConcluido,
                        _ => s.id_estatus == Store.EstatusCancelado,
                    }).OrderByDescending(s => s.fechaCreacion).ToList();
                    return Json.Env(new { Result = lista, Page = 1, TotalItemCount = lista.Count, PageSize = lista.Count });
                }
            });

            foreach (var tipo in new[] { Store.TipoEnvio, Store.TipoFavor })
            {
                var ruta = Rutas[tipo];

                // Transaction<Transaction<List<EstatusServicio>>>: the statuses of the service type.
                app.MapGet($"/api/Informacion/Cliente/{ruta}/Estatus", (HttpContext ctx, Store store) =>
                    Auth.SesionOf(ctx, store) == null ? Auth.NoSession() : Json.Env(store.EstatusServicios[tipo]));

                // Transaction<Transaction<List<VServicioEstatus>>>: the statuses the service went through.
                app.MapGet($"/api/Informacion/Cliente/{ruta}/Estatus/{{idServicio}}", (HttpContext ctx, long idServicio, Store store) =>
                {
                    var cuenta = Auth.CuentaOf(ctx, store);
                    if (cuenta == null) return Auth.NoSession();
                    lock (store.Sync)
                    {
                        var s = Servicio(store, cuenta, tipo, idServicio);
                        // The taxi pages ask this route for a trip's statuses too (one table of services on the backend).
                        var viaje = s == null ? store.Viaje(cuenta.id_usuario, idServicio) : null;
                        if (viaje != null)
                            return Json.Env(viaje.Historial.Select(e => new { id_servicio = viaje.id, e.id_estatus, e.fechaRegistro }).ToList());
                        return s == null ? Json.Env(new List<object>(), 404, NoExiste)
                            : Json.Env(s.Estatus.Select(e => new { e.id_servicio, e.id_estatus, id_tipo_usuario = e.id_estatus == Store.EstatusSolicitado ? 2 : 3, e.estatus, e.fechaRegistro }).ToList());
                    }
                });

                // Transaction<Transaction<ServicioEstatusActual>>: the service's current status.
                app.MapGet($"/api/Informacion/Cliente/{ruta}/EstatusActual/{{idServicio}}", (HttpContext ctx, long idServicio, Store store) =>
                {
                    var cuenta = Auth.CuentaOf(ctx, store);
                    if (cuenta == null) return Auth.NoSession();
                    lock (store.Sync)
                    {
                        var s = Servicio(store, cuenta, tipo, idServicio);
                        return s == null ? Json.Env(null, 404, NoExiste) : Json.Env(new { s.id_estatus, fechaRegistro = s.Estatus.Last().fechaRegistro });
                    }
                });

                // Transaction<Transaction<List<TipoCalificacionServicio>>>: what the customer rates.
                app.MapGet($"/api/Informacion/Cliente/{ruta}/TipoCalificaciones", (HttpContext ctx, Store store) =>
                    Auth.SesionOf(ctx, store) == null ? Auth.NoSession() : Json.Env(store.TiposCalificacion[tipo]));

                // Transaction<Transaction<bool>>: the customer rates a concluded service, every category once.
                app.MapPost($"/api/Core/Cliente/{ruta}/Calificar", async (HttpContext ctx, Store store) =>
                {
                    var cuenta = Auth.CuentaOf(ctx, store);
                    if (cuenta == null) return Auth.NoSession();
                    var (c, ok, _) = await Json.ReadBody<CalificacionesFavor>(ctx.Request);
                    if (!ok || c == null) return Json.Env(false, 400, "La solicitud no es válida.");
                    lock (store.Sync)
                    {
                        var s = Servicio(store, cuenta, tipo, c.id_servicio);
                        if (s == null) return Json.Env(false, 404, NoExiste);
                        if (s.id_estatus != Store.EstatusConcluido) return Json.Env(false, 400, "Solo puedes calificar un servicio concluido.");
                        if (s.Calificaciones.Count > 0) return Json.Env(false, 409, "Este servicio ya fue calificado.");
                        var tipos = store.TiposCalificacion[tipo];
                        var lista = c.Calificaciones ?? new();
                        if (lista.Count != tipos.Count || tipos.Any(t => lista.Count(x => x.id_tipo_calificacion == t.ID) != 1)
                            || lista.Any(x => x.calificacion < 1 || x.calificacion > 10))
                            return Json.Env(false, 400, "Selecciona todas las calificaciones.");
                        var id = store.Servicios.SelectMany(x => x.Calificaciones).Select(x => x.ID).DefaultIfEmpty(0).Max();
                        s.Calificaciones.AddRange(lista.Select(x => new ServicioCalificacion
                        {
                            ID = ++id, id_servicio = s.id_servicio, id_tipo_servicio = tipo, id_tipo_calificacion = x.id_tipo_calificacion,
                            tipoCalificacion = tipos.First(t => t.ID == x.id_tipo_calificacion).tipo, calificacion = x.calificacion, comentario = x.comentario,
                        }));
                        s.comentarioSugerencia = c.comentarioSugerencia;
                    }
                    return Json.Env(true, 200, "Calificación registrada.");
                });
            }

            // Stand-in only: the envíos and favores kept.
            app.MapGet("/stub/favores", (Store store) => { lock (store.Sync) return Json.Bare(store.Servicios.ToList()); });

            // Stand-in only: the courier moves an envío / favor to a status (the next one, or 2 cancelled with a reason before pick-up);
            // the customer's app gets `ServicioEstatus`.
            app.MapPost("/stub/favores/{idServicio}/estatus/{idEstatus}", async (HttpContext ctx, long idServicio, int idEstatus, Store store, HubPush push) =>
            {
                var (body, _, _) = await Json.ReadBody<Dictionary<string, string>>(ctx.Request);
                ServicioCliente s;
                lock (store.Sync)
                {
                    s = store.Servicios.FirstOrDefault(x => x.id_servicio == idServicio);
                    if (s == null) return Json.HttpError(404, NoExiste);
                    var error = store.CambiarEstatus(s, idEstatus);
                    if (error != null) return Json.HttpError(400, error);
                    if (idEstatus == Store.EstatusCancelado) s.comentarioRechazo = body?.GetValueOrDefault("comentario");
                }
                await push.ToUser(s.id_cliente, "ServicioEstatus", new { id_servicio = s.id_servicio, id_status = s.id_estatus });
                return Json.Bare(s);
            });
        }

        const string SinCobertura = "Lo sentimos, por el momento no contamos con cobertura en tu zona.";
        const string MismaZona = "La dirección de origen y destino deben estar dentro de la misma zona.";
        const string NoExiste = "No existe el servicio indicado.";

        // Checks what the app sends and keeps it, with the cost and commission worked out here.
        static (ServicioCliente, string) Registrar(Store store, Cuenta cuenta, int tipo, ServicioRegistro r)
        {
            if (r.DireccionOrigen == null) return (null, "Selecciona una dirección de origen.");
            if (r.DireccionDestino == null) return (null, "Selecciona una dirección de destino.");
            var o = r.DireccionOrigen; var d = r.DireccionDestino;
            lock (store.Sync)
                foreach (var x in new[] { o, d })
                    if (x.id_direccion != null && !cuenta.direcciones.Any(c => c.ID == x.id_direccion)) return (null, "No existe la dirección indicada.");
            if (o.id_direccion != null && o.id_direccion == d.id_direccion || o.latitud == d.latitud && o.longitud == d.longitud)
                return (null, "La dirección de origen y destino no pueden ser las mismas.");
            var zona = store.ZonaComun(cuenta.id_socio, (double)o.latitud, (double)o.longitud, (double)d.latitud, (double)d.longitud);
            if (zona == null) return (null, MismaZona);

            ServicioPersona Persona(PersonaServicioRegistro p, int uso) => p == null ? null : new ServicioPersona { id_tipo_usuario_envio = uso, id_tipo_persona = p.id_tipo_persona, nombre = p.nombre, parentesco = p.parentesco };
            ServicioPersona entrega, recibe;
            if (tipo == Store.TipoEnvio)
            {
                foreach (var (p, quien) in new[] { (r.ClienteProporciona, "proporcionará"), (r.ClienteRecibe, "recibirá") })
                {
                    if (p == null || p.id_tipo_persona < 1 || p.id_tipo_persona > 3) return (null, $"Selecciona quién {quien} el objeto.");
                    if (p.id_tipo_persona == 2 && (string.IsNullOrWhiteSpace(p.nombre) || string.IsNullOrWhiteSpace(p.parentesco)))
                        return (null, $"Ingresa el nombre y el vínculo de quien {quien} el objeto.");
                    if (p.id_tipo_persona == 2 && p.nombre.Any(ch => !char.IsLetter(ch) && !char.IsSeparator(ch))) return (null, "Solo puedes ingresar letras en el campo nombre.");
                }
                if (r.ClienteProporciona.id_tipo_persona != 2 && r.ClienteProporciona.id_tipo_persona == r.ClienteRecibe.id_tipo_persona)
                    return (null, "No puede recibir el envío la misma persona, intenta con un nuevo destinatario.");
                entrega = Persona(r.ClienteProporciona, 1);
                recibe = Persona(r.ClienteRecibe, 2);
            }
            else
            {
                entrega = null;
                recibe = new ServicioPersona { id_tipo_usuario_envio = 2, id_tipo_persona = 1, nombre = cuenta.nombre };
            }

            var articulos = r.Articulos ?? new();
            if (articulos.Count == 0) return (null, tipo == Store.TipoEnvio ? "Agrega por lo menos un articulo." : "Agrega por lo menos un producto.");
            if (articulos.Count > 10) return (null, "Haz alcanzado el limite de productos.");
            if (articulos.Any(a => string.IsNullOrWhiteSpace(a.nombre))) return (null, "Ingresa el nombre del producto.");
            if (articulos.Any(a => a.cantidad < 1 || a.cantidad > 10)) return (null, "La cantidad de cada producto debe ser de 1 a 10.");
            lock (store.Sync)
                if (articulos.Any(a => a.foto != null && !store.FotosArticulos.ContainsKey(a.foto))) return (null, "No existe la foto del producto.");

            var pago = r.Pago ?? new();
            MetodoPagoServicio metodo;
            lock (store.Sync) metodo = store.MetodosPagoServicio.FirstOrDefault(m => m.id_tipo_servicio == tipo && m.id_metodo_pago == pago.id_metodo_pago && m.activo);
            if (metodo == null) return (null, "Selecciona un método de pago.");
            var costo = store.Costos(tipo, (double)o.latitud, (double)o.longitud, (double)d.latitud, (double)d.longitud).FirstOrDefault(c => c.id_tipo_vehiculo == 4);
            if (costo == null) return (null, "Ocurrió un error al calcular el costo de envio, reintenta más tarde.");
            if (!costo.valido) return (null, costo.log);
            var comisiones = store.Comisiones(zona.idZona, tipo);
            var comision = (comisiones.FirstOrDefault(c => c.id_metodo_pago == pago.id_metodo_pago) ?? comisiones.FirstOrDefault(c => c.id_metodo_pago == null))?.valor ?? 0;
            if (pago.costoEnvio != costo.costoEnvio) return (null, "El costo del servicio cambió, vuelve a intentarlo.");
            decimal total;
            if (tipo == Store.TipoEnvio)
            {
                total = costo.costoEnvio + comision;
                if (pago.costoTotal != total) return (null, "El costo del servicio cambió, vuelve a intentarlo.");
            }
            else
            {
                if (pago.costoEstimadoProductos <= 0) return (null, "Agrega el costo estimado de tus productos.");
                total = pago.costoEstimadoProductos + costo.costoEnvio + comision;
            }
            if (total > metodo.montoMaximo) return (null, $"El monto máximo de este método de pago es de ${metodo.montoMaximo}.");
            if (total < metodo.montoMinimo) return (null, $"El monto mínimo de este método de pago es de ${metodo.montoMinimo}.");

            ServicioDireccion Dir(DireccionServicioRegistro x, int t) => new()
            {
                id_tipo_servicio = tipo, id_tipo_direccion = t, tipoDireccion = t == 1 ? "Origen" : "Destino", id_direccion = x.id_direccion, pais = x.pais, calle = x.calle,
                colonia = x.colonia, numeroInterior = x.numeroInterior, numeroExterior = x.numeroExterior, ciudad = x.ciudad, estado = x.estado,
                codigoPostal = x.codigoPostal, CP = x.CP, latitud = x.latitud, longitud = x.longitud, referencia = x.referencia,
            };
            long idArticulo;
            lock (store.Sync) idArticulo = store.Servicios.SelectMany(s => s.Articulos).Select(a => a.ID).DefaultIfEmpty(0).Max();
            var servicio = store.AgregarServicio(new ServicioCliente
            {
                id_cliente = cuenta.id_usuario, id_socio = cuenta.id_socio, id_zona_urbana = zona.idZona, id_tipo_servicio = tipo, comentario = r.comentario,
                eta = costo.eta, kmDestinoCliente = costo.distanciaEnvio,
                Articulos = articulos.Select(a => new ServicioArticulo { ID = ++idArticulo, nombre = a.nombre.Trim(), cantidad = a.cantidad, foto = a.foto }).ToList(),
                DireccionOrigen = Dir(o, 1), DireccionDestino = Dir(d, 2), ClienteProporciona = entrega, ClienteRecibe = recibe,
                Pago = new ServicioPagoInfo
                {
                    fechaPago = DateTime.UtcNow, id_metodo_pago = metodo.id_metodo_pago, costoEnvio = costo.costoEnvio, comisionVelnobex = comision, pagaCon = pago.pagaCon,
                    costoEstimadoProductos = tipo == Store.TipoFavor ? pago.costoEstimadoProductos : 0,
                    costoEstimadoTotal = tipo == Store.TipoFavor ? total : 0,
                    costoTotalFavor = tipo == Store.TipoEnvio ? total : 0,
                },
            });
            return (servicio, null);
        }

        static ServicioCliente Servicio(Store store, Cuenta cuenta, int tipo, long id) =>
            store.Servicios.FirstOrDefault(s => s.id_servicio == id && s.id_cliente == cuenta.id_usuario && s.id_tipo_servicio == tipo);


        static bool Num(string t, out double v) => double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out v);

        static string Normal(string s)
        {
            var d = (s ?? "").Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
            return new string(d.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
        }
    }
}
