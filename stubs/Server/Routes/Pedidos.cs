// Stand-in for the Velnobex backend (not the real server): the customer's orders (lists by state, timeline, contents,
// rating), their favourite products (list, saved complements, removal), and /stub/pedidos/… acting for the business or
// courier (moves an order's status and pushes `Pedidos` to the customer). The caller is the session named by the `token` header.
using Newtonsoft.Json.Linq;

namespace Velnobex.Backend.Routes
{
    public static class PedidosRoutes
    {
        static string Descripcion(PedidoCliente p) =>
            string.Join(", ", p.Productos.Select(l => $"{l.cantidad} {l.nombreProducto}").Concat(p.Combos.Select(c => $"{c.cantidad} {c.nombreCombo}")));

        // PedidoResumenCliente as the client reads it.
        static object Resumen(PedidoCliente p, Negocio n) => new
        {
            ID = p.ID, p.id_sucursal, sucursal = n?.sucursal, foto = n?.foto, p.fechaCreacion, total = p.totalPagado, p.id_estatus,
            descripcion = Descripcion(p), p.entregaDomicilio, EntregaCalificaciones = p.Calificacion, p.comentarioRechazo,
        };

        // PedidoInfo: the lines with their chosen options (ComplementosPedProd per group), payment and delivery.
        static object Info(PedidoCliente p, Store store) => new
        {
            p.ID, p.id_sucursal, p.direccion, p.entregaDomicilio,
            PedidoPago = new { id_pedido = p.ID, p.tipoPago, p.importe, p.propina, p.costoEnvio, p.totalPagado, fechaPago = p.fechaCreacion, PedidoTransacciones = new List<object>() },
            Combos = p.Combos.Select(c => new { id_pedido = p.ID, c.id_combo, c.nombreCombo, c.precioRegular, c.precioCombo, c.cantidad, activo = true }).ToList(),
            Descuentos = new List<object>(),
            cupones = new List<object>(),
            Productos = p.Productos.Select(l =>
            {
                var (prod, _) = store.Producto(l.id_producto);
                var elegidas = store.OpcionesElegidas(new CarritoLinea { id_producto = l.id_producto, complementos = l.complementos });
                return new
                {
                    l.ID, id_pedido = p.ID, l.id_producto, l.nombreProducto, descripcion = (string)prod?["descripcion"], foto = (string)prod?["foto"],
                    l.precio, l.cantidad, precioRegular = l.precio, stock = (int?)prod?["stock"] ?? 0, venderSinStock = (bool?)prod?["venderSinStock"] ?? false,
                    ComplementosString = elegidas.Count == 0 ? null : string.Join(", ", elegidas.Select(o => (string)o["descripcion"])),
                    l.costo_complementos, l.costo_final,
                    Complementos = elegidas.Count == 0 ? null : elegidas.GroupBy(o => (long)o["id_complemento"]).Select(g => new
                    {
                        ID = g.Key, id_pedido = p.ID, id_pedido_producto = l.ID, id_producto = l.id_producto, nombre = (string)g.First()["nombre"],
                        ProductosComplementos = g.Select(o => new { id_pedido_producto = l.ID, id_complemento = g.Key, id_rel_complemento_lista = (long)o["id_complemento_resp"], costo = (decimal?)o["costo"], descripcion = (string)o["descripcion"] }).ToList(),
                    }).ToList(),
                };
            }).ToList(),
        };

        public static void Map(WebApplication app)
        {
            // Transaction<List<PedidoResumenCliente>> (bare): the caller's orders of one tab (1 in progress, 2 past, 3 cancelled), newest first, paged.
            app.MapGet("/api/Informacion/Cliente/Pedidos/{opcion:int}/{pagina:int}/{elementos:int}", (HttpContext ctx, int opcion, int pagina, int elementos, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                if (opcion is < 1 or > 3 || pagina < 1 || elementos < 1) return Json.HttpError(400, "Parámetros no válidos.");
                lock (store.Sync)
                    return Json.Bare(store.Pedidos.Where(p => p.id_usuario == sesion.id_usuario && Store.OpcionDe(p) == opcion).OrderByDescending(p => p.ID)
                        .Skip((pagina - 1) * elementos).Take(elementos).Select(p => Resumen(p, store.Negocios.FirstOrDefault(n => n.ID == p.id_sucursal))).ToList());
            });

            // Transaction<PedidoResumenCliente> (bare): one of the caller's orders of that business (an order's push opens it).
            app.MapGet("/api/Informacion/Cliente/Pedido/{idPedido:long}/{idSucursal:guid}", (HttpContext ctx, long idPedido, Guid idSucursal, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                var p = store.Pedido(idPedido);
                if (p == null || p.id_usuario != sesion.id_usuario || p.id_sucursal != idSucursal) return Json.HttpError(404, "El pedido no existe.");
                lock (store.Sync)
                    return Json.Bare(Resumen(p, store.Negocios.FirstOrDefault(n => n.ID == p.id_sucursal)));
            });

            // Transaction<Transaction<List<VPedidoEstatus>>>: the order's status steps in order, with the pick-up time once accepted.
            app.MapGet("/api/Informacion/Cliente/Pedidos/PedidoEstatus/{idPedido:long}", (HttpContext ctx, long idPedido, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                var p = store.Pedido(idPedido);
                if (p == null || p.id_usuario != sesion.id_usuario) return Json.Env(new List<object>(), 404, "El pedido no existe.");
                lock (store.Sync)
                    return Json.Env(p.Estatus.Select(e => new { id_pedido = p.ID, e.id_estatus, estatus = Store.EstatusPedido[e.id_estatus], e.fecha, p.horaRecoleccion }).ToList());
            });

            // Transaction<PedidoInfo> (bare): what the order contained.
            app.MapGet("/api/Informacion/Cliente/Pedidos/Info/{idPedido:long}", (HttpContext ctx, long idPedido, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                var p = store.Pedido(idPedido);
                if (p == null || p.id_usuario != sesion.id_usuario) return Json.HttpError(404, "El pedido no existe.");
                lock (store.Sync)
                    return Json.Bare(Info(p, store));
            });

            // Transaction<Transaction<bool>>: rates a delivered order once (CalificacionEntregaProducto; the app's stars give 2–10):
            // product and service required, courier only (and then required) for home delivery.
            app.MapPut("/api/Core/CalificacionEntrega/Cliente", async (HttpContext ctx, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                var (body, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Json.HttpError(400, error ?? "Falta la calificación.");
                var p = store.Pedido((long?)body["id_pedido"] ?? 0);
                if (p == null || p.id_usuario != sesion.id_usuario) return Json.Env(false, 404, "El pedido no existe.");
                int? Estrellas(string k) => body[k]?.Type is JTokenType.Integer or JTokenType.Float ? (int)body[k] : null;
                var producto = Estrellas("productoCalificacion") ?? 0;
                var repartidor = Estrellas("repartidorCalificacion") ?? 0;
                var servicio = Estrellas("servicioCalificacion") ?? 0;
                lock (store.Sync)
                {
                    if (p.id_estatus != Store.PedidoEntregado) return Json.Env(false, 409, "Solo puedes calificar un pedido entregado.");
                    if (p.Calificacion != null) return Json.Env(false, 1505, "Este pedido ya fue calificado.");
                    if (producto is < 1 or > 10) return Json.Env(false, 400, "Asigne una calificación al producto");
                    if (p.entregaDomicilio ? repartidor is < 1 or > 10 : repartidor != 0) return Json.Env(false, 400, p.entregaDomicilio ? "Asigne una calificación al repartidor" : "Un pedido recogido en sucursal no tiene repartidor.");
                    if (servicio is < 1 or > 10) return Json.Env(false, 400, "Asigne una calificación al servicio");
                    p.Calificacion = new JObject
                    {
                        ["id_sucursal"] = p.id_sucursal, ["id_pedido"] = p.ID, ["productoCalificacion"] = producto, ["productoComentario"] = (string)body["productoComentario"],
                        ["repartidorCalificacion"] = repartidor, ["repartidorComentario"] = (string)body["repartidorComentario"],
                        ["servicioCalificacion"] = servicio, ["servicioComentario"] = (string)body["servicioComentario"],
                    };
                }
                return Json.Env(true);
            });

            // Transaction<List<VProductoFavorito>> (bare): the caller's favourite products with their price, stock and rating; ID is
            // the product's (the app looks the product up and deletes the favourite by it).
            app.MapGet("/api/Informacion/Cliente/ProductosFavoritos/{idCliente:int}", (HttpContext ctx, int idCliente, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                if (sesion.id_usuario != idCliente) return Json.HttpError(401, "No puedes ver favoritos de otro cliente.");
                lock (store.Sync)
                    return Json.Bare(store.ProductosFavoritos.Where(f => f.id_cliente == idCliente).Select(f =>
                    {
                        var (p, n) = store.Producto(f.id_producto);
                        return p == null ? null : new
                        {
                            ID = f.id_producto, f.id_cliente, f.id_sucursal, f.id_producto, nombre = (string)p["nombre"], descripcion = (string)p["descripcion"],
                            precio = Store.Precio(p), n.id_giroComercial, n.calificacion, foto = (string)p["foto"], stock = (int?)p["stock"] ?? 0,
                            venderSinStock = (bool?)p["venderSinStock"] ?? false,
                        };
                    }).Where(x => x != null).ToList());
            });

            // Transaction<Transaction<List<long>>>: the options the caller saved with a favourite product.
            app.MapGet("/api/Informacion/Cliente/ProductosFavoritos/Complementos/{idProducto:long}", (HttpContext ctx, long idProducto, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion?.id_usuario == null) return Auth.NoSession();
                lock (store.Sync)
                    return Json.Env(store.ComplementosFavoritos.TryGetValue((sesion.id_usuario.Value, idProducto), out var ids) ? ids.ToList() : new List<long>());
            });

            // Transaction<Transaction<bool>>: saves the options chosen with a favourite product (JSON array of option ids).
            app.MapPut("/api/Core/Cliente/ProductosFavoritos/Complementos/{idProducto:long}", async (HttpContext ctx, long idProducto, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion?.id_usuario == null) return Auth.NoSession();
                var (ids, ok, error) = await Json.ReadBody<List<long>>(ctx.Request);
                if (!ok) return Json.HttpError(400, error);
                var (p, _) = store.Producto(idProducto);
                if (p == null) return Json.Env(false, 404, "El producto no existe.");
                var opciones = (p["complementos"] as JArray)?.SelectMany(g => g["relComplementosListas"] as JArray ?? new JArray()).Select(o => (long)o["ID"]).ToList() ?? new();
                if ((ids ?? new()).Except(opciones).Any()) return Json.Env(false, 400, "El complemento elegido no es de este producto.");
                lock (store.Sync)
                    store.ComplementosFavoritos[(sesion.id_usuario.Value, idProducto)] = ids ?? new();
                return Json.Env(true);
            });

            // Transaction<Transaction<bool>>: the product is no longer the caller's favourite (nor its saved options).
            app.MapDelete("/api/Core/ProductosFavoritos/Cliente/{idProducto:long}", (HttpContext ctx, long idProducto, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion?.id_usuario == null) return Auth.NoSession();
                var idCliente = sesion.id_usuario.Value;
                lock (store.Sync)
                {
                    store.ComplementosFavoritos.Remove((idCliente, idProducto));
                    return store.ProductosFavoritos.RemoveAll(f => f.id_cliente == idCliente && f.id_producto == idProducto) > 0
                        ? Json.Env(true) : Json.Env(false, 404, "El producto no está en tus favoritos.");
                }
            });

            // Acting for the business or courier: moves the order to a status ({id_estatus, horaRecoleccion "hh:mm:ss" UTC, comentario})
            // and pushes `Pedidos` to the customer's app.
            app.MapPost("/stub/pedidos/{idPedido:long}/estatus", async (long idPedido, HttpContext ctx, Store store, HubPush push) =>
            {
                var (body, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Json.HttpError(400, error ?? "Falta el estatus.");
                TimeSpan? hora = TimeSpan.TryParse((string)body["horaRecoleccion"], out var h) ? h : null;
                var motivo = store.CambiarEstatus(idPedido, (int?)body["id_estatus"] ?? 0, hora, (string)body["comentario"], DateTime.UtcNow);
                if (motivo != null) return Json.Env(false, 409, motivo);
                await push.ToUser(store.Pedido(idPedido).id_usuario, "Pedidos");
                return Json.Env(true);
            });
        }
    }
}
