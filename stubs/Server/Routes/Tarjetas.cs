// Stand-in for the Velnobex backend (not the real server): saved cards by token, no payment is made. Conekta: the partner's public
// key, the customer's Conekta account (created on demand), its cards and default card. OpenPay: the tokens route the app's
// OpenPayController calls (a token made from the card typed), the customer's OpenPay account, its cards (add from token, edit, favourite, delete).
using Newtonsoft.Json.Linq;
using Velnobex.Backend.Models;

namespace Velnobex.Backend.Routes
{
    /// <summary>
    /// Registers the card routes for both payment services on the web app, keeping customers,
    /// tokens and cards in the shared Store; a card typed into the OpenPay tokens route is saved
    /// only when AgregarTarjetaFromToken later spends that token.
    /// </summary>
    public static class TarjetasRoutes
    {

        // OpenPay-shaped answers the client reads as ApiResponse / ApiResponseCard.
        static IResult Op(object result, int statusCode = 200, string log = null) => Json.Bare(new { result, statusCode, log });

        static string Digitos(string s) => new string((s ?? "").Where(c => c != ' ' && c != '-').ToArray());

        static IResult ErrorOpenPay(int code, string description) =>
            Json.Bare(new { category = "request", error_code = code, description, http_code = 400 }, 400);

        public static void Map(WebApplication app)
        {
            // ---- Conekta ----

            // Transaction<Transaction<List<TokenSucursal>>>: the partner's Conekta public key.
            app.MapGet("/api/conekta/TokenDelivery/{idSocio}/{idSuc}", (Guid idSocio, string idSuc, Store store) =>
            {
                lock (store.Sync)
                {
                    var llaves = store.LlavesConekta.Where(l => l.id_socio == idSocio).Select(l => new { l.ID, l.id_socio, l.PublicKey, activo = true }).ToList();
                    return llaves.Count == 0 ? Json.Env(llaves, 404, "El socio no tiene cuenta de Conekta.") : Json.Env(llaves);
                }
            });

            // Transaction<Transaction<object>>: the customer's Conekta account (inner 404: none yet, the app creates it).
            app.MapGet("/api/Conekta/customer/{idSuc}", (HttpContext ctx, string idSuc, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var c = store.ClienteConektaDe(cuenta.id_usuario);
                    return c == null ? Json.Env(null, 404, "El cliente no tiene cuenta en Conekta.") : Json.Env(Store.ConektaJson(c));
                }
            });

            // Transaction<Transaction<object>>: creates the customer's Conekta account (name, phone, e-mail as the app sends them).
            app.MapPost("/api/Conekta/customer", async (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (body, ok, _) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Json.Env(null, 400, "Datos del cliente inválidos.");
                lock (store.Sync)
                {
                    if (!store.LlavesConekta.Any(l => l.id_socio == cuenta.id_socio)) return Json.Env(null, 400, "El socio no tiene cuenta de Conekta.");
                    var c = store.ClienteConektaDe(cuenta.id_usuario);
                    if (c != null) return Json.Env(Store.ConektaJson(c), 200, "El cliente ya existe.");
                    var correo = (string)body["email"];
                    if (string.IsNullOrWhiteSpace((string)body["name"]) || string.IsNullOrWhiteSpace(correo)) return Json.Env(null, 400, "El nombre y el correo son obligatorios.");
                    c = new ClienteConekta
                    {
                        id = "cus_" + Guid.NewGuid().ToString("N").Substring(0, 17), id_usuario = cuenta.id_usuario, name = (string)body["name"],
                        email = correo, phone = (string)body["phone"], created_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    };
                    store.ClientesConekta.Add(c);
                    cuenta.id_customer_conekta = c.id;
                    return Json.Env(Store.ConektaJson(c));
                }
            });

            // Transaction<Transaction<object>>: the default card; the body is a ValueTuple {Item1: customer, Item2: card, Item3: IdSuc}.
            app.MapPut("/api/Conekta/customer", async (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (body, ok, _) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Json.Env(null, 400, "Datos inválidos.");
                lock (store.Sync)
                {
                    var c = store.ClienteConektaDe(cuenta.id_usuario);
                    if (c == null || c.id != (string)body["Item1"]) return Json.Env(null, 404, "El cliente no existe.");
                    var fuente = c.fuentes.FirstOrDefault(f => f.id == (string)body["Item2"]);
                    if (fuente == null) return Json.Env(null, 404, "La tarjeta no existe.");
                    c.default_payment_source_id = fuente.id;
                    return Json.Env(Store.ConektaJson(c));
                }
            });

            // Transaction<Transaction<object>>: adds a card from a Conekta token {token, type:"card", id_sucursal}; the first one is the default.
            app.MapPost("/api/Conekta/customer/PaymentSource/{idCliente}", async (HttpContext ctx, string idCliente, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (body, ok, _) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Json.Env(null, 400, "Datos inválidos.");
                lock (store.Sync)
                {
                    var c = store.ClienteConektaDe(cuenta.id_usuario);
                    if (c == null || c.id != idCliente) return Json.Env(null, 404, "El cliente no existe.");
                    if ((string)body["type"] != "card") return Json.Env(null, 400, "Tipo de método de pago no soportado.");
                    var token = (string)body["token"];
                    if (store.ClientesConekta.Any(x => x.fuentes.Any(f => f.token == token))) return Json.Env(null, 400, "El token ya fue utilizado.");
                    var fuente = Store.FuenteDeToken(token);
                    if (fuente == null) return Json.Env(null, 400, "El token no es válido.");
                    if (c.fuentes.Any(f => f.bin == fuente.bin && f.last4 == fuente.last4 && f.exp_month == fuente.exp_month && f.exp_year == fuente.exp_year))
                        return Json.Env(null, 400, "La tarjeta ya está registrada.");
                    fuente.card_type = store.Tipo(fuente.bin);
                    c.fuentes.Add(fuente);
                    c.default_payment_source_id ??= fuente.id;
                    return Json.Env(Store.FuenteJson(c, fuente));
                }
            });

            // Transaction<Transaction<object>>: deletes a card; if it was the default, the oldest remaining one becomes the default.
            app.MapDelete("/api/Conekta/customer/PaymentSource/{idCliente}/{idCard}/{idSuc}", (HttpContext ctx, string idCliente, string idCard, string idSuc, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var c = store.ClienteConektaDe(cuenta.id_usuario);
                    if (c == null || c.id != idCliente) return Json.Env(null, 404, "El cliente no existe.");
                    var fuente = c.fuentes.FirstOrDefault(f => f.id == idCard);
                    if (fuente == null) return Json.Env(null, 404, "La tarjeta no existe.");
                    var json = Store.FuenteJson(c, fuente);
                    c.fuentes.Remove(fuente);
                    if (c.default_payment_source_id == fuente.id) c.default_payment_source_id = c.fuentes.FirstOrDefault()?.id;
                    return Json.Env(json);
                }
            });

            // ---- OpenPay ----

            // OpenPay's tokens API (the app's OpenPayController posts to {VELNOBEX_OPENPAY_URL}/v1/{merchant}/tokens): checks the card
            // as OpenPay does and keeps it under a one-use token id.
            app.MapPost("/v1/{**resto}", async (HttpContext ctx, string resto, Store store) =>
            {
                // OpenPay authenticates each call with the merchant's key and checks the merchant
                // id in the path, but this route reads no credentials and ignores whatever
                // precedes "tokens", so any merchant id and any caller is accepted.
                if (resto == null || !(resto == "tokens" || resto.EndsWith("/tokens"))) return Results.NotFound();
                var (body, ok, _) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return ErrorOpenPay(1001, "The request is not valid JSON");
                var numero = Digitos((string)body["card_number"]);
                var titular = ((string)body["holder_name"])?.Trim();
                var mes = ((string)body["expiration_month"])?.Trim();
                var año = ((string)body["expiration_year"])?.Trim();
                var cvv = ((string)body["cvv2"])?.Trim() ?? "";
                if (numero.Length < 13 || numero.Length > 19 || !numero.All(char.IsDigit) || !Store.Luhn(numero))
                    return ErrorOpenPay(2004, "The card number verification digit is invalid");
                if (string.IsNullOrWhiteSpace(titular)) return ErrorOpenPay(1001, "holder_name is required");
                if (!int.TryParse(mes, out var m) || m < 1 || m > 12) return ErrorOpenPay(1001, "expiration_month must be a valid month");
                if (Store.Vencida(mes, año)) return ErrorOpenPay(2005, "The expiration date has already passed");
                var largoCvv = Store.Marca(numero) == "american_express" ? 4 : 3;
                if (cvv.Length != largoCvv || !cvv.All(char.IsDigit)) return ErrorOpenPay(1001, $"cvv2 length must be {largoCvv} digits");
                var token = new TokenOpenPay { id = "k" + Guid.NewGuid().ToString("N").Substring(0, 19), numero = numero, titular = titular, mes = mes, año = año };
                lock (store.Sync) store.TokensOpenPay.Add(token);
                // OpenPay's token object carries more fields than this, such as the creation date
                // and the billing address; this answer holds only the id and these card fields.
                return Json.Bare(new
                {
                    token.id,
                    card = new { card_number = numero.Substring(0, 6) + new string('X', numero.Length - 10) + numero.Substring(numero.Length - 4), holder_name = titular, expiration_month = mes, expiration_year = año, brand = Store.Marca(numero) },
                });
            });

            // Transaction<ApiResponse>: the customer's OpenPay account (Log = its id); an existing account is handed back.
            app.MapPost("/api/Core/PagoOP/Cliente/AgregarCliente", async (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (body, ok, _) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Op(null, 400, "Datos del cliente inválidos.");
                lock (store.Sync)
                {
                    if (!string.IsNullOrEmpty(cuenta.openpayId)) return Op(null, 200, cuenta.openpayId);
                    if (string.IsNullOrWhiteSpace((string)body["name"]) || string.IsNullOrWhiteSpace((string)body["email"])) return Op(null, 400, "El nombre y el correo son obligatorios.");
                    cuenta.openpayId = "a" + Guid.NewGuid().ToString("N").Substring(0, 19);
                    return Op(null, 200, cuenta.openpayId);
                }
            });

            // Transaction<ApiResponseCard>: saves the card of an OpenPay token {Id, Favorite}; the first card or a Favorite one is the favourite.
            app.MapPut("/api/Core/PagoOP/Tarjetas/{idClienteOP}/AgregarTarjetaFromToken", async (HttpContext ctx, string idClienteOP, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (body, ok, _) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Op(null, 400, "Datos inválidos.");
                lock (store.Sync)
                {
                    if (string.IsNullOrEmpty(cuenta.openpayId) || cuenta.openpayId != idClienteOP) return Op(null, 404, "El cliente de OpenPay no existe.");
                    var token = store.TokensOpenPay.FirstOrDefault(t => t.id == (string)body["Id"]);
                    if (token == null) return Op(null, 404, "El token de la tarjeta no existe.");
                    if (token.usado) return Op(null, 400, "El token de la tarjeta ya fue utilizado.");
                    var mias = store.TarjetasOpenPay.Where(t => t.id_usuario == cuenta.id_usuario).ToList();
                    var enmascarado = token.numero.Substring(0, 6) + new string('X', token.numero.Length - 10) + token.numero.Substring(token.numero.Length - 4);
                    if (mias.Any(t => t.CardNumber == enmascarado && t.ExpirationMonth == token.mes && t.ExpirationYear == token.año)) return Op(null, 400, "La tarjeta ya está registrada.");
                    token.usado = true;
                    var favorita = mias.Count == 0 || (bool?)body["Favorite"] == true;
                    if (favorita) mias.ForEach(t => t.favorita = false);
                    var tarjeta = new TarjetaOpenPay
                    {
                        Id = Guid.NewGuid().ToString(), id_usuario = cuenta.id_usuario, openpayId = idClienteOP, Brand = Store.Marca(token.numero), Type = store.Tipo(token.numero),
                        HolderName = token.titular, CardNumber = enmascarado, ExpirationMonth = token.mes, ExpirationYear = token.año, favorita = favorita,
                    };
                    store.TarjetasOpenPay.Add(tarjeta);
                    store.SincronizarOpenPay(cuenta.id_usuario);
                    return Op(new { tarjeta.Id, tarjeta.Type, tarjeta.Brand, tarjeta.HolderName, tarjeta.CardNumber, BankName = (string)null }, 200, tarjeta.Id);
                }
            });

            // The customer's OpenPay cards, a bare List<CardOP> (the app reads the body with its own HttpClient).
            app.MapGet("/api/Core/PagoOP/Tarjetas/{openpayId}", (HttpContext ctx, string openpayId, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    if (string.IsNullOrEmpty(cuenta.openpayId) || cuenta.openpayId != openpayId) return Json.HttpError(404, "El cliente de OpenPay no existe.");
                    return Json.Bare(store.TarjetasOpenPay.Where(t => t.id_usuario == cuenta.id_usuario)
                        .Select(t => new { t.Id, t.Type, t.Brand, t.HolderName, BankName = (string)null, t.CardNumber }).ToList());
                }
            });

            // Transaction<ApiResponse>: edits a card's holder and expiry (AddCardOP; the number can't change); the CVV is checked.
            app.MapPost("/api/Core/PagoOP/Tarjetas/EditarTarjeta", async (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (body, ok, _) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Op(null, 400, "Datos inválidos.");
                lock (store.Sync)
                {
                    var tarjeta = store.TarjetasOpenPay.FirstOrDefault(t => t.id_usuario == cuenta.id_usuario && t.Id == (string)body["idCard"]);
                    var idCliente = (string)body["idCliente"];
                    if (tarjeta == null || (idCliente != null && idCliente != tarjeta.openpayId)) return Op(null, 404, "La tarjeta no existe.");
                    var mes = ((string)body["expiration_month"])?.Trim();
                    var año = ((string)body["expiration_year"])?.Trim();
                    if (Store.Vencida(mes, año)) return Op(null, 400, "La fecha de expiración no es válida.");
                    var cvv = ((string)body["cvv2"])?.Trim() ?? "";
                    if (cvv.Length != (tarjeta.Brand == "american_express" ? 4 : 3) || !cvv.All(char.IsDigit)) return Op(null, 400, "El código de seguridad no es válido.");
                    if (!string.IsNullOrWhiteSpace((string)body["holder_name"])) tarjeta.HolderName = ((string)body["holder_name"]).Trim();
                    tarjeta.ExpirationMonth = mes;
                    tarjeta.ExpirationYear = año;
                    return Op(tarjeta.Id, 200, "Tarjeta actualizada.");
                }
            });

            // ApiResponse (bare): deletes a card; Result = the deleted card's id.
            app.MapPost("/api/Core/PagoOP/Tarjetas/EliminarTarjeta/{openpayId}/{idCard}", (HttpContext ctx, string openpayId, string idCard, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                lock (store.Sync)
                {
                    var tarjeta = store.TarjetasOpenPay.FirstOrDefault(t => t.id_usuario == cuenta.id_usuario && t.Id == idCard && t.openpayId == openpayId);
                    if (tarjeta == null) return Op(null, 404, "La tarjeta no existe.");
                    store.TarjetasOpenPay.Remove(tarjeta);
                    store.SincronizarOpenPay(cuenta.id_usuario);
                    return Op(tarjeta.Id, 200, "Tarjeta eliminada.");
                }
            });

            // Transaction<ApiResponse>: makes a card the favourite (EditFavoriteCard {id_tarjeta, favorita}), the others not.
            app.MapPut("/api/Core/Tarjetas/Cliente", async (HttpContext ctx, Store store) =>
            {
                var cuenta = Auth.CuentaOf(ctx, store);
                if (cuenta == null) return Auth.NoSession();
                var (body, ok, _) = await Json.ReadBody<JObject>(ctx.Request);
                if (!ok || body == null) return Json.HttpError(400, "Datos inválidos.");
                lock (store.Sync)
                {
                    var mias = store.TarjetasOpenPay.Where(t => t.id_usuario == cuenta.id_usuario).ToList();
                    var tarjeta = mias.FirstOrDefault(t => t.Id == (string)body["id_tarjeta"]);
                    if (tarjeta == null) return Json.HttpError(404, "La tarjeta no existe.");
                    var favorita = (bool?)body["favorita"] ?? false;
                    if (favorita) mias.ForEach(t => t.favorita = false);
                    tarjeta.favorita = favorita;
                    store.SincronizarOpenPay(cuenta.id_usuario);
                    return Op(tarjeta.Id, 200, "Tarjeta actualizada.");
                }
            });
        }
    }
}
