// Stand-in for the Velnobex backend (not the real server): the cart's checkout: the caller's carts, quantities (stock
// checked), lines and carts deleted, shipping by distance and vehicle, coupons, sending orders (zones, cash limit,
// coupon, business open, stock checked; stored through Store.AgregarPedido), MercadoPago checkout links and SPEI data.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Velnobex.Backend.Routes
{
    public static class CarritoRoutes
    {
        static DateTime Ahora() => DateTime.Now;
        static double D(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        static (CarritoCliente Carrito, CarritoLinea Linea) LineaDe(Store store, int idUsuario, long idDetalle)
        {
            foreach (var c in store.Carritos.Where(c => c.id_usuario == idUsuario))
                foreach (var l in c.Lineas)
                    if (l.ID == idDetalle) return (c, l);
            return (null, null);
        }

        public static void Map(WebApplication app)
        {
            // Transaction<Transaction<List<Carrito>>>: all the caller's carts (one per business).
            app.MapGet("/api/Informacion/Cliente/Carrito", (HttpContext ctx, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s == null) return Auth.NoSession();
                lock (store.Sync)
                    return Json.Env(store.Carritos.Where(c => c.id_usuario == s.id_usuario && c.Lineas.Count > 0).Select(c => Productos.Carrito(c, store)).ToList());
            });

            // Transaction<Transaction<bool>>: a line's new quantity, up to the product's stock unless it sells without stock.
            app.MapPut("/api/Core/Cliente/UpdateCantidadProductoCarrito/{idDetalle}/{cantidad}", (HttpContext ctx, long idDetalle, int cantidad, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var (c, l) = LineaDe(store, s.id_usuario.Value, idDetalle);
                    if (l == null) return Json.Env(false, 404, "El producto ya no está en tu carrito.");
                    if (cantidad <= 0) return Json.Env(false, 400, "La cantidad debe ser mayor a cero.");
                    var (p, _) = store.Producto(l.id_producto);
                    if (p == null) return Json.Env(false, 404, "El producto ya no está en tu carrito.");
                    var otras = c.Lineas.Where(x => x != l && x.id_producto == l.id_producto).Sum(x => x.cantidad);
                    if (!((bool?)p["venderSinStock"] ?? false) && otras + cantidad > ((int?)p["stock"] ?? 0))
                        return Json.Env(false, 409, "La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto");
                    l.cantidad = cantidad;
                    c.fechaEdicion = Ahora();
                    return Json.Env(true);
                }
            });

            // Transaction<Transaction<bool>>: removes a line from the caller's cart.
            app.MapDelete("/api/Core/Cliente/DetalleCarrito/{idDetalle}", (HttpContext ctx, long idDetalle, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var (c, l) = LineaDe(store, s.id_usuario.Value, idDetalle);
                    if (l == null) return Json.Env(false, 404, "El producto ya no está en tu carrito.");
                    c.Lineas.Remove(l);
                    c.fechaEdicion = Ahora();
                    return Json.Env(true);
                }
            });

            // Transaction<Transaction<bool>>: removes one of the caller's carts.
            app.MapDelete("/api/Core/ClienteCarrito/{idCarrito}", (HttpContext ctx, long idCarrito, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                lock (store.Sync)
                    return store.Carritos.RemoveAll(c => c.ID == idCarrito && c.id_usuario == s.id_usuario) > 0
                        ? Json.Env(true) : Json.Env(false, 404, "El carrito no existe.");
            });

            // Transaction<List<EntregaCostoEnvioV2>> (bare): shipping per vehicle from the business to the client's point.
            app.MapPut("/api/Informacion/Cliente/CostoEnvio", async (HttpContext ctx, Store store) =>
            {
                if (Auth.SesionOf(ctx, store) == null) return Auth.NoSession();
                var (b, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || b == null) return Json.HttpError(400, error ?? "Falta la entrega.");
                var n = store.Negocio((Guid?)b["id_sucursal"] ?? Guid.Empty);
                if (n == null) return Json.HttpError(404, "No existe la sucursal indicada.");
                return Json.Bare(store.CostosEnvio(n, (double?)b["clienteLatitud"] ?? 0, (double?)b["clienteLongitud"] ?? 0));
            });

            // Transaction<Transaction<List<RepartoCostosFijosLimites>>>: purchase ranges of the fixed shipping costs.
            app.MapGet("/api/Informacion/Catalogos/RangosCostosFijos", (Store store) => { lock (store.Sync) return Json.Env(store.Checkout.rangosCostosFijos); });

            // Transaction<Transaction<CuponInfoCarrito>>: whether the coupon applies to the caller at the business (monto may be empty).
            app.MapGet("/api/Informacion/Cliente/Cupones/Validar/{codigo}/{lat}/{lng}/{sucursales}/{monto?}", (HttpContext ctx, string codigo, string lat, string lng, string sucursales, string monto, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                var n = Guid.TryParse(sucursales, out var g) ? store.Negocio(g) : null;
                if (n == null) return Json.Env(new { valido = false }, 404, "No existe la sucursal indicada.");
                var c = store.Cupon(codigo);
                var motivo = store.RevisarCupon(c, s.id_usuario.Value, n.ID, string.IsNullOrEmpty(monto) ? null : (decimal)D(monto), Ahora())
                    ?? (store.ZonaDe(n.id_socio, D(lat), D(lng)) == null ? "El cupón no aplica en tu zona." : null);
                return motivo == null ? Json.Env(new { valido = true, Cupon = Store.CuponInfo(c, n) }) : Json.Env(new { valido = false }, 200, motivo);
            });

            // Transaction<Transaction<List<Transaction<PedidoNuevo>>>>: sends the caller's orders (one per business); each is
            // checked (business open, stock, delivery zone and vehicle, payment method and its limits, coupon), shipping is
            // recomputed, stored, and the caller's cart of that business emptied. A refusal answers with its reason.
            app.MapPost("/api/Core/Pedidos/Cliente/V4/{tip?}", async (HttpContext ctx, string tip, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                var (pedidos, ok, error) = await Json.ReadBody<JArray>(ctx.Request);
                if (!ok || pedidos == null || pedidos.Count == 0) return Json.HttpError(400, error ?? "No tiene productos agregados");
                decimal propina = 0;
                if (!string.IsNullOrEmpty(tip) && (!decimal.TryParse(tip, NumberStyles.Number, CultureInfo.InvariantCulture, out propina) || propina < 0))
                    return Json.HttpError(400, "Ingresa una cantidad para propina valida.");
                var respuesta = new List<object>();
                lock (store.Sync)
                {
                    var revisados = new List<(JObject Pedido, Negocio Negocio, CuponTienda Cupon)>();
                    foreach (var pedido in pedidos.OfType<JObject>())
                    {
                        var n = store.Negocio((Guid?)pedido["id_sucursal"] ?? Guid.Empty);
                        if (n == null) return Json.HttpError(404, "No existe la sucursal indicada.");
                        var motivo = Revisar(store, s.id_usuario.Value, pedido, n, propina, out var cupon);
                        if (motivo != null) return Json.HttpError(409, motivo);
                        revisados.Add((pedido, n, cupon));
                    }
                    foreach (var (pedido, n, cupon) in revisados)
                    {
                        long id;
                        try { id = store.AgregarPedido(s.id_usuario.Value, pedido); }
                        catch (InvalidOperationException ex) { return Json.HttpError(409, ex.Message); }
                        var guardado = store.Pedido(id);
                        if (cupon != null)
                        {
                            guardado.descuento = Store.Descuento(cupon, guardado.importe, guardado.costoEnvio);
                            store.CuponesUsados.Add((s.id_usuario.Value, cupon.ID, id));
                        }
                        store.Carritos.RemoveAll(c => c.id_usuario == s.id_usuario && c.id_sucursal == n.ID);
                        pedido["ID"] = id;
                        var pago = (JObject)pedido["PedidoPago"];
                        pago["importe"] = guardado.importe;
                        pago["costoEnvio"] = guardado.costoEnvio;
                        pago["totalPagado"] = guardado.totalPagado + guardado.propina;
                        respuesta.Add(new { result = pedido, statusCode = 200, log = "Pedido enviado" });
                    }
                }
                return Json.Env(respuesta);
            });

            // Transaction<Transaction<string>>: the MercadoPago checkout link of one of the caller's orders paid with MercadoPago.
            app.MapPost("/API/mercadoPago/Pedido/CrearPreferencia", async (HttpContext ctx, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                var (b, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || b == null) return Json.HttpError(400, error ?? "Falta el pedido.");
                var p = store.Pedido((long?)b["idPedido"] ?? 0);
                if (p == null || p.id_usuario != s.id_usuario) return Json.Env(null, 404, "El pedido no existe.");
                if (p.tipoPago != 2) return Json.Env(null, 409, "El pedido no se paga con MercadoPago.");
                lock (store.Sync)
                {
                    var url = $"https://www.mercadopago.com.mx/checkout/v1/redirect?pref_id=VLX-{p.ID}&amount={(p.totalPagado + p.propina).ToString("0.00", CultureInfo.InvariantCulture)}&back_url={Uri.EscapeDataString((string)b["backURL"] ?? "")}";
                    store.PreferenciasMercadoPago[p.ID] = url;
                    return Json.Env(url);
                }
            });

            // Transaction<object> (the body is the envelope the app reads by hand): charges one of the caller's card orders to
            // one of their saved Conekta cards; the amount must be the order's total in cents. Recorded, no payment is made.
            app.MapPost("/api/Conekta/orderMyAPP/{idPedido}/{idSuc}", async (HttpContext ctx, long idPedido, string idSuc, Store store) =>
            {
                var s = Auth.SesionOf(ctx, store);
                if (s?.id_usuario == null) return Auth.NoSession();
                var (b, ok, error) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || b == null) return Json.HttpError(400, error ?? "Falta la orden.");
                object Respuesta(object result, int status, string log) => new { result, statusCode = status, log };
                var p = store.Pedido(idPedido);
                if (p == null || p.id_usuario != s.id_usuario) return Json.Bare(Respuesta(null, 404, "El pedido no existe."));
                if (p.tipoPago != 6) return Json.Bare(Respuesta(null, 409, "El pedido no se paga con tarjeta."));
                var cliente = store.ClienteConektaDe(s.id_usuario.Value);
                var fuente = (string)b.SelectToken("charges[0].payment_method.payment_source_id");
                if (cliente == null || (string)b.SelectToken("customer_info.customer_id") != cliente.id || !cliente.fuentes.Any(f => f.id == fuente))
                    return Json.Bare(Respuesta(null, 402, "La tarjeta no pertenece a tu cuenta."));
                var centavos = (long?)b["amount"] ?? 0;
                if (centavos != (long)((p.totalPagado + p.propina) * 100)) return Json.Bare(Respuesta(null, 402, "El monto no corresponde al pedido."));
                lock (store.Sync)
                {
                    var orden = new { id = $"ord_{p.ID}", @object = "order", amount = centavos, currency = "MXN", payment_status = "paid", payment_source_id = fuente };
                    store.CargosConekta[p.ID] = JObject.FromObject(orden);
                    return Json.Bare(Respuesta(orden, 200, "Pago realizado"));
                }
            });

            // Transaction<Transaction<SpeiDatos>>: the bank account that takes SPEI transfers in the zone.
            app.MapGet("/api/Socio/{idZona}/Spei", (int idZona, Store store) =>
            {
                lock (store.Sync)
                {
                    var c = store.Checkout.spei.FirstOrDefault(x => x.idZona == idZona);
                    var z = store.Zonas.FirstOrDefault(x => x.idZona == idZona);
                    return c == null ? Json.Env(null, 404, "La zona no tiene cuenta para transferencias.")
                        : Json.Env(new { c.id, id_sucursal = z?.idSucursal.ToString(), c.titular, c.clabe, c.banco, active = true });
                }
            });
        }

        // Null when the order can be sent, else the reason the app shows.
        static string Revisar(Store store, int idUsuario, JObject pedido, Negocio n, decimal propina, out CuponTienda cupon)
        {
            cupon = null;
            if (!Store.Abierto(n, Ahora())) return "Lo sentimos, el negocio se encuentra cerrado en este momento.";
            foreach (var item in (pedido["Productos"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var (p, _) = store.Producto((long?)item["id_producto"] ?? 0);
                if (p != null && !((bool?)p["venderSinStock"] ?? false) && ((int?)item["cantidad"] ?? 0) > ((int?)p["stock"] ?? 0))
                    return "Hay uno o más productos sin existencia";
            }
            if (pedido["PedidoPago"] is not JObject pago) pedido["PedidoPago"] = pago = new JObject();
            var domicilio = (bool?)pedido["entregaDomicilio"] ?? false;
            decimal envio = 0;
            if (domicilio)
            {
                double lat = (double?)pedido["clienteLatitud"] ?? 0, lng = (double?)pedido["clienteLongitud"] ?? 0;
                if (store.ZonaDe(n.id_socio, lat, lng) == null || Store.DistanciaKm(n, lat, lng) > (double)n.radioEntrega)
                    return "Lo sentimos, la dirección esta fuera de la zona de cobertura.";
                var vehiculo = store.Checkout.vehiculos.FirstOrDefault(v => v.ID == ((int?)pedido["id_tipo_vehiculo"] ?? 0));
                if (vehiculo == null) return "Seleccione un vehículo de entrega.";
                if ((decimal)Store.DistanciaKm(n, lat, lng) > vehiculo.kmMaximo) return $"No tenemos disponibilidad al momento para el envio con {vehiculo.tipoVehiculo}";
                envio = store.CostoEnvio(n, vehiculo.ID, lat, lng);
                if (!vehiculo.permiteEfectivo && (int?)pago["tipoPago"] == 0) return "El vehículo elegido no recibe pagos en efectivo.";
            }
            pago["costoEnvio"] = envio;
            pago["propina"] = propina;
            var tipoPago = (int?)pago["tipoPago"] ?? -1;
            var metodo = store.Socio(n.id_socio)?.metodosPago.FirstOrDefault(m => m.active && m.ID == tipoPago && store.Checkout.metodosPago.Contains(m.ID));
            if (metodo == null) return "Seleccione su método de pago.";
            var importe = (pedido["Productos"] as JArray)?.OfType<JObject>().Sum(i =>
            {
                var (p, _) = store.Producto((long?)i["id_producto"] ?? 0);
                var linea = new CarritoLinea { id_producto = (long?)i["id_producto"] ?? 0, complementos = (i["Complementos"] as JArray)?.Where(c => c.Type != JTokenType.Null).Select(c => (long)c).ToList() ?? new() };
                return p == null ? 0 : store.PrecioLinea(linea) * ((int?)i["cantidad"] ?? 0);
            }) ?? 0;
            importe += (pedido["Combos"] as JArray)?.OfType<JObject>().Sum(c => ((decimal?)c["precioCombo"] ?? 0) * ((int?)c["cantidad"] ?? 0)) ?? 0;
            var idCupon = (pedido["Cupones"] as JArray)?.Select(c => (int?)c).FirstOrDefault(c => c > 0);
            if (idCupon != null)
            {
                cupon = store.Checkout.cupones.FirstOrDefault(c => c.ID == idCupon);
                var motivo = store.RevisarCupon(cupon, idUsuario, n.ID, importe, Ahora());
                if (motivo != null) return motivo;
                if (cupon.id_tipo_cupon_aplicable == 2 && !domicilio) return "El cupón agregado solo aplica para entrgas a domicilio.";
            }
            var total = importe + envio - (cupon == null ? 0 : Store.Descuento(cupon, importe, envio));
            var tipo = tipoPago switch { 0 => "pago en efectivo", 4 => "pago con terminal", 6 => "pago con tarjeta", _ => "este método de pago" };
            if (total > metodo.montoMaximo) return $"Has excedido el monto máximo de compra para {tipo}. El monto máximo es de ${metodo.montoMaximo}";
            if (total < metodo.montoMinimo) return $"El monto mínimo para compras con {tipo.Replace("pago con ", "").Replace("pago en ", "")} es de ${metodo.montoMinimo} pesos.";
            return null;
        }
    }
}
