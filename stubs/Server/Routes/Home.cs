// Stand-in for the Velnobex backend (not the real server): Home, banners, businesses (info, distance), "Ver todos" and search
// routes; what they return is what the store holds for businesses that deliver to the point asked about.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Velnobex.Backend.Routes
{
    public static class Home
    {
        static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        static DateTime Ahora() => DateTime.Now;

        // SucursalClienteLogIn / Sucursal (search) as the client reads them.
        static object Sucursal(Negocio n, double lat, double lng)
        {
            var distancia = Store.DistanciaKm(n, lat, lng);
            var abierto = Store.Abierto(n, Ahora());
            return new
            {
                n.ID, n.id_socio, n.codigoVinculacion, n.id_giroComercial, n.id_actividad_comercial, n.sucursal, n.telefono, n.foto,
                n.menuDigital, n.direccion, n.calle, n.noExt, n.colonia, n.municipio, n.estado, n.latitud, n.longitud, n.tiempoPreparacion, n.calificacion,
                distancia, distanciaText = $"{distancia:0.0} km", redioEntrega = n.radioEntrega,
                abierta = abierto, negAbierto = abierto, activa = true, disponible = abierto, tipo_filtro = 1,
                horario = new { dia = Ahora().DayOfWeek.ToString(), abierto, horaInicio = n.horaInicio, horaFin = n.horaFin, numeroDia = (int)Ahora().DayOfWeek },
                HorarioSemanal = Store.HorarioSemanal(n), Productos = n.productos,
            };
        }

        static object Info(Negocio n) => new
        {
            n.ID, n.id_socio, n.sucursal, n.telefono, n.direccion, n.id_zona_urbana, n.calificacion, n.foto, radioEntrega = n.radioEntrega,
            n.latitud, n.longitud, menu = n.menuDigital, activa = true, disponible = Store.Abierto(n, Ahora()),
            Horario = new { dia = Ahora().DayOfWeek.ToString(), abierto = Store.Abierto(n, Ahora()), horaInicio = n.horaInicio, horaFin = n.horaFin, numeroDia = (int)Ahora().DayOfWeek },
            HorarioSemanal = Store.HorarioSemanal(n),
            Categorias = n.categorias, Productos = n.productos, Combos = new List<object>(), Descuentos = new List<object>(),
        };

        static List<object> Banners(Store store, Guid idSocio, Func<Banner, bool> which)
        {
            lock (store.Sync)
                return store.Banners.Where(b => b.activa && b.id_socio == idSocio && which(b))
                    .Select(b => (object)new { b.ID, b.foto, b.activa, b.id_tipo_publicidad, b.id_sucursal, b.id_producto, b.codigoCortoCombo, b.codigoCupon }).ToList();
        }

        static bool Contiene(string texto, string busqueda) => (texto ?? "").Contains(busqueda ?? "", StringComparison.OrdinalIgnoreCase);

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<ClienteHome>>: the partner's activities with the businesses that deliver to the point
            // (nearest first), and the banners of those businesses (or of none, when they have no business).
            app.MapPut("/api/Informacion/Cliente/Home", async (HttpContext ctx, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                var (body, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Json.Env(null, 400, "Solicitud no válida. " + error);
                var idSocio = body.Value<string>("idSocio") is string s && Guid.TryParse(s, out var g) ? g : Guid.Empty;
                double lat = body.Value<double>("latitud"), lng = body.Value<double>("longitud");
                var cercanos = store.NegociosCercanos(idSocio, lat, lng, body.Value<int?>("idActividadComenrcial"));
                var socio = store.Socio(idSocio);
                List<Actividad> actividades;
                lock (store.Sync) actividades = store.Actividades.Where(a => a.id_socio == idSocio).ToList();
                var lista = actividades.Where(a => cercanos.Any(n => n.id_actividad_comercial == a.ID)).Select(a => new
                {
                    a.ID, a.actividad,
                    Sucursales = cercanos.Where(n => n.id_actividad_comercial == a.ID).Select(n => Sucursal(n, lat, lng)).ToList(),
                    GirosComerciales = cercanos.Where(n => n.id_actividad_comercial == a.ID).Select(n => n.id_giroComercial).Distinct()
                        .Select(id => new { ID = id, giro = socio?.girosComerciales.FirstOrDefault(x => x.ID == id)?.giro }).ToList(),
                }).ToList();
                var ids = cercanos.Select(n => n.ID).ToHashSet();
                var publicidad = Banners(store, idSocio, b => !b.informativo && (b.id_sucursal == null || ids.Contains(b.id_sucursal.Value)));
                return Json.Env(new { ActividadesComerciales = lista, Publicidad = publicidad });
            });

            // Transaction<Transaction<List<Publicidad>>>: the partner's informative banners.
            app.MapGet("/api/Informacion/Cliente/Home/Banners/Informativos/{idSocio}", (string idSocio, Store store) =>
                Json.Env(Banners(store, Guid.TryParse(idSocio, out var g) ? g : Guid.Empty, b => b.informativo)));

            // Transaction<Transaction<List<Publicidad>>>: banners of the activity's businesses that deliver to the point.
            app.MapGet("/api/Informacion/Cliente/Publicidad/GiroComercial/{lat}/{lng}/{idActividad}", (HttpContext ctx, string lat, string lng, int idActividad, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                var ids = store.NegociosCercanos(sesion.id_socio, D(lat), D(lng), idActividad).Select(n => n.ID).ToHashSet();
                return Json.Env(Banners(store, sesion.id_socio, b => !b.informativo && b.id_sucursal != null && ids.Contains(b.id_sucursal.Value)));
            });

            // Transaction<Transaction<List<ubicacionNegocioDelivery>>>: where the partner's businesses are (a guest's Home uses the first).
            app.MapGet("/api/Informacion/Socio/ubicacionesSucursales/Clientes/{idSocio}", (string idSocio, Store store) =>
            {
                var id = Guid.TryParse(idSocio, out var g) ? g : Guid.Empty;
                lock (store.Sync)
                {
                    var lista = store.Negocios.Where(n => n.id_socio == id).Select(n => new { n.id_socio, n.sucursal, n.latitud, n.longitud }).ToList();
                    return lista.Count == 0 ? Json.Env(lista, 404, "El socio no tiene sucursales.") : Json.Env(lista);
                }
            });

            // Transaction<Transaction<ZonaSucursal>>: the business that serves a zone.
            app.MapGet("/api/Informacion/SucursalZona/{idZona}", (int idZona, Store store) =>
            {
                Zona z;
                lock (store.Sync) z = store.Zonas.FirstOrDefault(x => x.idZona == idZona);
                return z == null ? Json.Env(null, 404, "No existe la zona indicada.") : Json.Env(new { z.idSucursal, Zona = z.zona, z.idZona });
            });

            // Transaction<SucursalInfo> (single-wrapped): a business with its products.
            IResult InfoSucursal(string id, Store store)
            {
                var n = Guid.TryParse(id, out var g) ? store.Negocio(g) : null;
                if (n == null) return Json.HttpError(404, "No existe la sucursal indicada.");
                JObject info;
                lock (store.Sync) info = JObject.FromObject(Info(n));
                store.AgregarPagoYEntrega(info, n);
                return Json.Bare(info);
            }
            app.MapGet("/api/Informacion/Cliente/InformacionSucursal/{idSocio}/{id}", (string idSocio, string id, Store store) => InfoSucursal(id, store));
            app.MapGet("/api/Informacion/Cliente/InformacionSucursal/{id}", (string id, Store store) => InfoSucursal(id, store));

            // Transaction<Transaction<SucursalInfo>>: a business's digital menu by its link code.
            app.MapGet("/api/Informacion/Sucursal/Menu/{codigo}", (string codigo, Store store) =>
            {
                Negocio n;
                lock (store.Sync) n = store.Negocios.FirstOrDefault(x => string.Equals(x.codigoVinculacion, codigo, StringComparison.OrdinalIgnoreCase));
                if (n == null) return Json.Env(null, 404, "No existe un negocio con ese código.");
                if (!n.menuDigital) return Json.Env(Info(n), 200, "La sucursal no cuenta con menú digital.");
                var info = JObject.FromObject(Info(n));
                info["MenuInfo"] = store.MenuDe(n.ID) ?? new JObject { ["Pages"] = new JArray(), ["pdf_url"] = null };
                return Json.Env(info);
            });

            // Transaction<Transaction<List<DisponibilidadHorarioSucursalV2>>>: whether the zone of the point takes orders now, with
            // its delivery hours (UTC); the client reads element 0 even on failure.
            app.MapPut("/api/Informacion/Cliente/Zona/ValidarHorarioSucursal", async (HttpContext ctx, Store store) =>
            {
                var (b, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || b == null) return Json.Env(new[] { new { status = false } }, 400, "Solicitud no válida. " + error);
                var zona = store.ZonaDe(Guid.TryParse(b.Value<string>("idSocio"), out var g) ? g : Guid.Empty, b.Value<double>("latitud"), b.Value<double>("longitud"));
                if (zona == null) return Json.Env(new[] { new { status = false } }, 404, "No hay servicio en tu ubicación.");
                var hoy = DateTime.Today;
                var horario = new { status = Ahora().TimeOfDay >= zona.horaInicio && Ahora().TimeOfDay <= zona.horaFin,
                    horaInicio = (hoy + zona.horaInicio).ToUniversalTime(), horaFin = (hoy + zona.horaFin).ToUniversalTime() };
                return horario.status ? Json.Env(new[] { horario }) : Json.Env(new[] { horario }, 404, "Por el momento no es posible realizar pedidos.");
            });

            // Transaction<Transaction<SucursalProducto>>: a product by its id.
            app.MapGet("/api/Informacion/Cliente/Sucursal/Producto/{id}", (int id, Store store) =>
            {
                lock (store.Sync)
                {
                    var p = store.Negocios.SelectMany(n => n.productos).FirstOrDefault(x => x.Value<int>("ID") == id);
                    return p == null ? Json.Env(null, 404, "No existe el producto indicado.") : Json.Env(p);
                }
            });

            // Transaction<Transaction<double>>: km from the point to the business.
            app.MapGet("/api/Informacion/Cliente/Sucursal/Distancia/{lat}/{lng}/{id}", (string lat, string lng, string id, Store store) =>
            {
                var n = Guid.TryParse(id, out var g) ? store.Negocio(g) : null;
                return n == null ? Json.Env(0.0, 404, "No existe la sucursal indicada.") : Json.Env(Store.DistanciaKm(n, D(lat), D(lng)));
            });

            // Transaction<PaginationClass<SearchResponse>> (bare): the businesses of an activity that deliver to the point, paged.
            app.MapPut("/api/Informacion/Cliente/Search/V3_5", async (HttpContext ctx, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                var (b, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || b == null) return Json.HttpError(400, "Solicitud no válida. " + error);
                double lat = b.Value<double>("lat"), lng = b.Value<double>("lng");
                var search = b.Value<string>("search");
                var lista = store.NegociosCercanos(Guid.Parse(b.Value<string>("idSocio")), lat, lng, b.Value<int?>("idActividadComercial"))
                    .Where(n => string.IsNullOrEmpty(search) || Contiene(n.sucursal, search)).ToList();
                int page = Math.Max(1, b.Value<int?>("page") ?? 1), size = Math.Max(1, b.Value<int?>("pageSize") ?? 30);
                return Json.Bare(new
                {
                    Result = new { Socio = new List<object>(), Sucursals = lista.Skip((page - 1) * size).Take(size).Select(n => Sucursal(n, lat, lng)).ToList(), Productos = new List<object>() },
                    Page = page, TotalItemCount = lista.Count, PageSize = size,
                });
            });

            // Transaction<Transaction<List<SucursalHorarioActual>>>: open or closed now, for each business asked about.
            app.MapPost("/api/Core/Cliente/Sucursal/Horario", async (HttpContext ctx, Store store) =>
            {
                var (ids, ok, error) = await Json.ReadBody<List<Guid>>(ctx.Request);
                if (!ok) return Json.Env(null, 400, "Solicitud no válida. " + error);
                return Json.Env((ids ?? new()).Select(store.Negocio).Where(n => n != null)
                    .Select(n => new { id_sucursal = n.ID, abierto = Store.Abierto(n, Ahora()) }).ToList());
            });

            // Transaction<Transaction<List<BusquedaCoincidencias>>>: names of nearby businesses and products that contain the text.
            app.MapPut("/api/Informacion/Cliente/Search/Coincidencias", async (HttpContext ctx, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                var (b, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || b == null) return Json.Env(null, 400, "Solicitud no válida. " + error);
                var texto = b.Value<string>("busqueda");
                var cercanos = store.NegociosCercanos(Guid.Parse(b.Value<string>("idSocio")), b.Value<double>("latitud"), b.Value<double>("longitud"), b.Value<int?>("idActividadComercial"));
                var lista = cercanos.Where(n => Contiene(n.sucursal, texto)).Select(n => new { IsSucursal = true, id_producto = 0, id_sucursal = n.ID, DescInfo = n.sucursal })
                    .Concat(cercanos.SelectMany(n => n.productos.Where(p => Contiene(p.Value<string>("nombre"), texto))
                        .Select(p => new { IsSucursal = false, id_producto = p.Value<int>("ID"), id_sucursal = n.ID, DescInfo = p.Value<string>("nombre") })))
                    .Take(Math.Max(1, b.Value<int?>("numeroCoincidencias") ?? 15)).ToList();
                return Json.Env(lista);
            });

            // Transaction<PaginationClass<SearchResponse>> (bare): nearby businesses and products that contain the text.
            app.MapPut("/api/Informacion/Cliente/Search/V4", async (HttpContext ctx, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                var (b, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || b == null) return Json.HttpError(400, "Solicitud no válida. " + error);
                double lat = b.Value<double>("lat"), lng = b.Value<double>("lng");
                var texto = b.Value<string>("search");
                lock (store.Sync) store.Busquedas.Add(texto);
                var cercanos = store.NegociosCercanos(Guid.Parse(b.Value<string>("idSocio")), lat, lng, b.Value<int?>("idActividadComercial"));
                var sucursales = cercanos.Where(n => Contiene(n.sucursal, texto)).ToList();
                var productos = cercanos.SelectMany(n => n.productos.Where(p => Contiene(p.Value<string>("nombre"), texto)).Select(p =>
                {
                    var r = (JObject)p.DeepClone();
                    r["Fotos"] ??= new JArray();
                    r["abierta"] = Store.Abierto(n, Ahora());
                    return r;
                })).ToList();
                int page = Math.Max(1, b.Value<int?>("page") ?? 1), size = Math.Max(1, b.Value<int?>("pageSize") ?? 30);
                return Json.Bare(new
                {
                    Result = new
                    {
                        Socio = new List<object>(),
                        Sucursals = sucursales.Skip((page - 1) * size).Take(size).Select(n => Sucursal(n, lat, lng)).ToList(),
                        Productos = productos.Skip((page - 1) * size).Take(size).ToList(),
                    },
                    Page = page, TotalItemCount = sucursales.Count + productos.Count, PageSize = size,
                });
            });
        }
    }
}
