// Stand-in for the Velnobex backend (not the real server): combos and discounts of the businesses that deliver to the
// customer, redeemed by their short codes (the promotions list, Home banners), a combo or discount by id, the coupons
// (Store.Carrito's) the customer can use and the search of a typed or scanned code (combo or coupon, redeeming the coupon),
// and the record of menus opened by QR.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Velnobex.Backend.Routes
{
    public static class PromocionesRoutes
    {
        static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        // CuponInfo as the client reads it (Store.CuponInfo) with the businesses it applies to (none: all).
        static JObject CuponJson(Store store, CuponTienda c)
        {
            var info = JObject.FromObject(Store.CuponInfo(c, c.sucursales.Count == 1 ? store.Negocio(c.sucursales[0]) : null));
            info["SucursalesParticipantes"] = JArray.FromObject(c.sucursales.Select(id => new { id_cupon = c.ID, id_sucursal = id, sucursal = store.Negocio(id)?.sucursal }));
            return info;
        }

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<List<ComboCliente>>>: the partner's combos with stock left, of businesses that deliver to the point.
            app.MapGet("/api/Informacion/Cliente/Combo/CombosDisponibles/{lat}/{lng}/{idSocio}", (HttpContext ctx, string lat, string lng, string idSocio, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                var cerca = store.NegociosCercanos(Guid.TryParse(idSocio, out var g) ? g : Guid.Empty, D(lat), D(lng)).Select(n => n.ID).ToHashSet();
                lock (store.Sync)
                    return Json.Env(store.Combos.Where(c => cerca.Contains(c.id_sucursal) && store.ExistenciasCombo(sesion.id_usuario, c) != 0)
                        .Select(c => store.ComboJson(c)).ToList());
            });

            // Transaction<object> over the server envelope: the combo (tipoPromo 2) or discount (tipoPromo 1) of a short code;
            // result null with the reason otherwise.
            app.MapGet("/api/Informacion/Cliente/Cupon/{codigo}", (HttpContext ctx, string codigo, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var combo = store.Combos.FirstOrDefault(c => string.Equals(c.codigo_corto, codigo, StringComparison.OrdinalIgnoreCase));
                    if (combo != null)
                        return store.ExistenciasCombo(sesion.id_usuario, combo) == 0
                            ? Json.Env(null, 409, "Por el momento ya no hay más existencias de este combo.")
                            : Json.Env(store.ComboJson(combo), 200, null, 2);
                    var descuento = store.Descuentos.FirstOrDefault(d => string.Equals(d.codigo_corto, codigo, StringComparison.OrdinalIgnoreCase));
                    if (descuento != null)
                        return descuento.stock == 0
                            ? Json.Env(null, 409, "Por el momento ya no hay más existencias de este descuento.")
                            : Json.Env(store.DescuentoJson(descuento), 200, null, 1);
                    return Json.Env(null, 404, "El código no corresponde a ningún combo ni descuento.");
                }
            });

            // Transaction<Transaction<List<CuponInfo>>>: the coupons (Store.Carrito's) the caller can use now, of any business or
            // of businesses that deliver to the point; one to be redeemed first shows once redeemed.
            app.MapGet("/api/Informacion/Cliente/Cupones/Disponibles/{lat}/{lng}", (HttpContext ctx, string lat, string lng, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                if (sesion.id_usuario == null) return Json.Env(new List<object>());
                var cerca = store.NegociosCercanos(sesion.id_socio, D(lat), D(lng)).Select(n => n.ID).ToHashSet();
                lock (store.Sync)
                    return Json.Env(store.Checkout.cupones
                        .Where(c => c.sucursales.Count == 0 || c.sucursales.Any(cerca.Contains))
                        .Where(c => store.RevisarCupon(c, sesion.id_usuario.Value, c.sucursales.FirstOrDefault(cerca.Contains), null, DateTime.Now) == null)
                        .Select(c => CuponJson(store, c)).ToList());
            });

            // Transaction<Transaction<CuponBusqueda>>: what a typed or scanned code is: a combo (tipo 1) or a coupon (tipo 0, which
            // counts as redeemed by the caller); valido false with the reason otherwise.
            app.MapGet("/api/Informacion/Cliente/Cupones/Busqueda/{codigo}/{lat}/{lng}", (HttpContext ctx, string codigo, string lat, string lng, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                if (sesion.id_usuario == null) return Json.Env(new { valido = false }, 401, "Inicia sesión para usar códigos de promoción.");
                lock (store.Sync)
                {
                    var combo = store.Combos.FirstOrDefault(c => string.Equals(c.codigo_corto, codigo, StringComparison.OrdinalIgnoreCase));
                    if (combo != null)
                        return store.ExistenciasCombo(sesion.id_usuario, combo) == 0
                            ? Json.Env(new { valido = false }, 409, "Por el momento ya no hay más existencias de este combo.")
                            : Json.Env(new { valido = true, tipo = 1, Combo = store.ComboJson(combo) });
                    var cupon = store.Cupon(codigo);
                    if (cupon == null) return Json.Env(new { valido = false }, 404, "El código ingresado no es válido.");
                    var usuario = sesion.id_usuario.Value;
                    var nuevo = cupon.canjeable && (!store.CuponesCanjeados.TryGetValue(usuario, out var mios) || !mios.Contains(cupon.ID));
                    if (cupon.canjeable) (store.CuponesCanjeados.TryGetValue(usuario, out var m) ? m : store.CuponesCanjeados[usuario] = new()).Add(cupon.ID);
                    var porque = store.RevisarCupon(cupon, usuario, cupon.sucursales.FirstOrDefault(), null, DateTime.Now);
                    if (porque == null) return Json.Env(new { valido = true, tipo = 0, Cupon = CuponJson(store, cupon) });
                    if (nuevo) store.CuponesCanjeados[usuario].Remove(cupon.ID);
                    return Json.Env(new { valido = false }, 409, porque);
                }
            });

            // Transaction<Transaction<List<NotificacionCupon>>>: a coupon as its push notification shows it: name, code, type, value,
            // uses left for the caller, and three lines (benefits, "Vigencia: …", participating businesses).
            app.MapGet("/api/Informacion/Administrador/Cupones/InfoCuponNotificacion/{idCupon:int}", (HttpContext ctx, int idCupon, Store store) =>
            {
                var sesion = Auth.SesionOf(ctx, store);
                if (sesion == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var c = store.Checkout.cupones.FirstOrDefault(x => x.ID == idCupon);
                    if (c == null) return Json.Env(new List<object>(), 404, "El cupón no existe.");
                    var usos = c.cantidadDisponible - store.CuponesUsados.Count(u => u.idCupon == c.ID);
                    var valor = c.id_tipo_monto == 2 ? $"{c.valor * 100:0.##}%" : $"${c.valor:0.00}";
                    string[] lineas =
                    {
                        $"{valor} de descuento en {(c.id_tipo_cupon_aplicable switch { 2 => "el costo de envío", 3 => "el total de tu compra", _ => "el subtotal de tu compra" })}"
                            + (c.aplicableMontoMaximo ? $", hasta ${c.montoMaximo:0.00}" : "") + (c.montoMinimoCompra > 0 ? $", en compras desde ${c.montoMinimoCompra:0.00}" : ""),
                        c.vigencia == null ? "" : $"Vigencia: {c.vigencia:dd/MM/yyyy}",
                        string.Join(", ", c.sucursales.Select(id => store.Negocio(id)?.sucursal)),
                    };
                    return Json.Env(new List<object> { new
                    {
                        idCupon = c.ID, nombreCupon = c.nombre, c.codigo, idTipoCupon = (int)c.id_tipo_monto, nombreTipoCupon = c.id_tipo_monto == 2 ? "Porcentaje" : "Monto",
                        c.valor, exclusivoUsuario = c.canjeable, existenciasUsuario = Math.Max(0, usos),
                        infoNotificacionCupon = lineas.Select((d, i) => new { idCupon = c.ID, id_tipo_descripcion = i + 1, nombreDescripcion = new[] { "Beneficios", "Vigencia", "Sucursales" }[i], descripcion = d }),
                    } });
                }
            });

            // Transaction<Combo>: a business's combo (bare).
            app.MapGet("/api/Informacion/Cliente/Combo/{idSucursal}/{idCombo}", (HttpContext ctx, Guid idSucursal, int idCombo, Store store) =>
            {
                var combo = store.Combo(idCombo);
                if (combo == null || combo.id_sucursal != idSucursal) return Json.HttpError(404, "El combo no existe.");
                lock (store.Sync)
                    return Json.Bare(store.ComboJson(combo));
            });

            // Transaction<Descuento>: a business's discount (bare).
            app.MapGet("/api/Informacion/Cliente/Descuento/{idSucursal}/{idDescuento}", (Guid idSucursal, int idDescuento, Store store) =>
            {
                lock (store.Sync)
                {
                    var d = store.Descuentos.FirstOrDefault(x => x.ID == idDescuento && x.id_sucursal == idSucursal);
                    return d == null ? Json.HttpError(404, "El descuento no existe.") : Json.Bare(store.DescuentoJson(d));
                }
            });

            // Transaction<Transaction<bool>>: records that a business's menu was opened by its QR (MenuInterno).
            app.MapPut("/api/Core/ConsultaMenu/MenuInterno", async (HttpContext ctx, Store store) =>
            {
                var (body, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Json.Env(false, 400, error ?? "Falta la consulta.");
                if (!Guid.TryParse((string)body["id_sucursal_negocio"], out var id) || store.Negocio(id) == null) return Json.Env(false, 404, "El negocio no existe.");
                lock (store.Sync)
                    store.ConsultasMenu.Add(body);
                return Json.Env(true);
            });
        }
    }
}
