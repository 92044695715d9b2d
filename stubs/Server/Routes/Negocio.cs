// Stand-in for the Velnobex backend (not the real server): a business's products (complements, stock) and the customer's
// carts (product and combo lines) as the business page and the promotions add to them; the caller is the session named by the `token` header.
using Newtonsoft.Json.Linq;

namespace Velnobex.Backend.Routes
{
    public static class Productos
    {
        static DateTime Ahora() => DateTime.Now;

        // Carrito as the client reads it: its lines with the product's name, price and quantity.
        internal static object Carrito(CarritoCliente c, Store store) => new
        {
            c.ID, c.id_usuario, c.id_sucursal, c.fechaCreacion, c.fechaEdicion, nuevo = false,
            carritoDetalle = c.Lineas.Select(l =>
            {
                if (l.id_combo != null) return LineaCombo(c, l, store);
                var (p, _) = store.Producto(l.id_producto);
                return (object)new
                {
                    l.ID, id_carrito = c.ID, l.id_producto, nuevo = false,
                    producto = new
                    {
                        ID = l.id_producto, id_detalle = l.ID, nombre = (string)p["nombre"], descripcion = (string)p["descripcion"], foto = (string)p["foto"],
                        stock = (int?)p["stock"] ?? 0, venderSinStock = (bool?)p["venderSinStock"] ?? false, l.cantidad, l.comentario,
                        precio = Store.Precio(p), precioRegular = Store.Precio(p), costo_complementos = store.PrecioLinea(l) - Store.Precio(p),
                        costo_final = store.PrecioLinea(l) * l.cantidad, complementos = store.OpcionesElegidas(l), IsEditable = true,
                    },
                };
            }).ToList(),
        };

        // A combo line as the client reads it: no producto, the combo in comboCarrito (stock: the business's stock of the combo).
        static object LineaCombo(CarritoCliente c, CarritoLinea l, Store store)
        {
            var combo = store.Combo(l.id_combo.Value);
            var json = store.ComboJson(combo);
            return new
            {
                l.ID, id_carrito = c.ID, id_producto = (long?)null, l.id_combo, nuevo = false,
                comboCarrito = new
                {
                    ID = combo.ID, id_detalle = l.ID, combo.nombre, combo.descripcion, combo.foto, precioCombo = combo.precioCombo, precioRegular = json["precioRegular"],
                    stock = json["stock"], vigenciaInicio = c.fechaCreacion, vigenciaFin = (DateTime?)null, combo.exclusivo, l.cantidad, Comentario = l.comentario, nuevo = false,
                    productosCombo = json["Productos"],
                },
            };
        }

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<List<Carrito>>>: the caller's cart for the business (empty list when none).
            app.MapGet("/api/Informacion/Cliente/CarritoSucursal/{idSucursal}", (HttpContext ctx, Guid idSucursal, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                lock (store.Sync)
                    return Json.Env(store.Carritos.Where(c => c.id_usuario == sesion.id_usuario && c.id_sucursal == idSucursal).Select(c => Carrito(c, store)).ToList());
            });

            // Transaction<Transaction<CarritoGeneral>>: how many items and what they cost, over all the caller's carts.
            app.MapGet("/api/Informacion/Cliente/CarritoGeneral", (HttpContext ctx, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var lineas = store.Carritos.Where(c => c.id_usuario == sesion.id_usuario).SelectMany(c => c.Lineas).ToList();
                    return Json.Env(new { cantidad = lineas.Sum(l => l.cantidad), costo = lineas.Sum(l => store.PrecioLinea(l) * l.cantidad) });
                }
            });

            // Transaction<List<ProductoComplementos>>: the product's complements (bare list).
            app.MapGet("/api/Informacion/Producto/{idProducto}/Complementos", (long idProducto, Store store) =>
            {
                var (p, _) = store.Producto(idProducto);
                if (p == null) return Json.HttpError(404, "El producto no existe.");
                lock (store.Sync)
                    return Json.Bare(p["complementos"] ?? new JArray());
            });

            // Transaction<Transaction<bool>>: whether the caller can still add the product.
            app.MapGet("/api/Informacion/Cliente/InformacionSucursal/StockProductos/{idProducto}/{idSucursal}", (HttpContext ctx, long idProducto, string idSucursal, Store store) =>
                Json.Env(store.HayExistencias(Auth.SesionOf(ctx, store)?.id_usuario, idProducto)));

            // Transaction<Transaction<List<CarritoLogs>>>: adds a product (CarritoDetalle) to the caller's cart of its business.
            app.MapPut("/api/Carrito/carrito/agregarItem", async (HttpContext ctx, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                var (body, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Json.HttpError(400, error ?? "Falta el producto.");
                if (sesion.id_usuario == null) return Json.Env(new List<object>(), 401, "Inicia sesión para agregar productos a tu carrito.");
                var idCombo = (long?)body["id_combo"];
                if (idCombo != null)
                {
                    var combo = body["comboCarrito"] as JObject;
                    var porque = store.AgregarComboAlCarrito(sesion.id_usuario.Value, idCombo.Value, (int?)combo?["cantidad"] ?? 0, (string)combo?["Comentario"], Ahora());
                    return porque == null ? Json.Env(new List<object>()) : Json.Env(new List<object>(), 409, porque);
                }
                var idProducto = (long?)body["id_producto"];
                if (idProducto == null) return Json.Env(new List<object>(), 400, "Falta el producto.");
                var producto = body["producto"] as JObject;
                var complementos = (producto?["complementos"] as JArray)?.Select(c => (long?)c["id_complemento_resp"] ?? 0).ToList() ?? new List<long>();
                var motivo = store.AgregarAlCarrito(sesion.id_usuario.Value, idProducto.Value, (int?)producto?["cantidad"] ?? 0, (string)producto?["comentario"] ?? "", complementos, Ahora());
                return motivo == null ? Json.Env(new List<object>()) : Json.Env(new List<object>(), 409, motivo);
            });
            // Transaction<Transaction<bool>>: sets how many of a combo line of the caller's carts.
            app.MapPut("/api/Core/Cliente/UpdateCantidadComboCarrito/{idDetalle}/{cantidad}", (HttpContext ctx, long idDetalle, int cantidad, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                if (sesion.id_usuario == null) return Json.Env(false, 401, "Inicia sesión para cambiar tu carrito.");
                var porque = store.CambiarCantidadCombo(sesion.id_usuario.Value, idDetalle, cantidad);
                return porque == null ? Json.Env(true) : Json.Env(false, 409, porque);
            });

            // Transaction<Transaction<bool>>: marks a product as the caller's favourite (once).
            app.MapPost("/api/Core/ProductosFavoritos/Cliente", async (HttpContext ctx, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                var (body, ok, error) = await Json.ReadBody<ProductoFavoritoCliente>(ctx.Request);
                if (!ok || body == null) return Json.HttpError(400, error ?? "Falta el producto.");
                if (sesion.id_usuario == null || body.id_cliente != sesion.id_usuario) return Json.Env(false, 401, "No puedes guardar favoritos de otro cliente.");
                var (p, n) = store.Producto(body.id_producto);
                if (p == null) return Json.Env(false, 404, "El producto no existe.");
                lock (store.Sync)
                {
                    if (!store.ProductosFavoritos.Any(f => f.id_cliente == body.id_cliente && f.id_producto == body.id_producto))
                        store.ProductosFavoritos.Add(new ProductoFavoritoCliente { id_cliente = body.id_cliente, id_producto = body.id_producto, id_sucursal = n.ID });
                }
                return Json.Env(true);
            });

            // Transaction<Transaction<bool>>: the product is no longer the caller's favourite.
            app.MapDelete("/api/Core/ProductosFavoritos/Cliente/{idCliente}/{idProducto}", (HttpContext ctx, int idCliente, long idProducto, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                if (sesion.id_usuario != idCliente) return Json.Env(false, 401, "No puedes cambiar favoritos de otro cliente.");
                lock (store.Sync)
                    return store.ProductosFavoritos.RemoveAll(f => f.id_cliente == idCliente && f.id_producto == idProducto) > 0
                        ? Json.Env(true) : Json.Env(false, 404, "El producto no está en tus favoritos.");
            });
        }
    }
}
