// Stand-in for the Velnobex backend (not the real server): saved cards by token, no payment is made. The partner's Conekta keys
// (seed key "tarjetas"), each customer's Conekta account with its cards (made from the stand-in SDK's token: bin, last digits,
// expiry) and the default card; OpenPay tokens (issued by the stand-in tokens route from the card typed), customers and cards.
using System.Globalization;
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public class LlaveConekta
    {
        public long ID { get; set; }
        public Guid id_socio { get; set; }
        public string PublicKey { get; set; }
        public string Privatekey { get; set; }
    }

    public class TarjetasSeed
    {
        public List<LlaveConekta> llavesConekta { get; set; } = new();
        public List<string> binesDebito { get; set; } = new();   // card bins of debit cards (the rest are credit)
    }

    public class FuenteConekta
    {
        public string id { get; set; }
        public string token { get; set; }
        public string bin { get; set; }
        public string last4 { get; set; }
        public string brand { get; set; }
        public string card_type { get; set; }
        public string exp_month { get; set; }
        public string exp_year { get; set; }
        public long created_at { get; set; }
    }

    public class ClienteConekta
    {
        public string id { get; set; }
        public int id_usuario { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public long created_at { get; set; }
        public string default_payment_source_id { get; set; }
        public List<FuenteConekta> fuentes { get; set; } = new();
    }

    public class TokenOpenPay
    {
        public string id { get; set; }
        public string numero { get; set; }
        public string titular { get; set; }
        public string mes { get; set; }
        public string año { get; set; }
        public bool usado { get; set; }
    }

    public class TarjetaOpenPay
    {
        public string Id { get; set; }
        public int id_usuario { get; set; }
        public string openpayId { get; set; }
        public string Brand { get; set; }
        public string Type { get; set; }
        public string HolderName { get; set; }
        public string CardNumber { get; set; }     // masked: bin, X's, last four
        public string ExpirationMonth { get; set; }
        public string ExpirationYear { get; set; }
        public bool favorita { get; set; }
    }

    public partial class Store
    {
        public List<LlaveConekta> LlavesConekta { get; } = new();
        public List<string> BinesDebito { get; } = new();
        public List<ClienteConekta> ClientesConekta { get; } = new();
        public List<TokenOpenPay> TokensOpenPay { get; } = new();
        public List<TarjetaOpenPay> TarjetasOpenPay { get; } = new();

        void CargarTarjetas(SeedData seed)
        {
            LlavesConekta.AddRange(seed?.tarjetas?.llavesConekta ?? new());
            BinesDebito.AddRange(seed?.tarjetas?.binesDebito ?? new());
        }

        public static string Marca(string numero) =>
            numero.StartsWith("34") || numero.StartsWith("37") ? "american_express"
            : numero.StartsWith("4") ? "visa"
            : int.TryParse(numero.Substring(0, 2), out var d2) && d2 >= 51 && d2 <= 55 || int.TryParse(numero.Substring(0, 4), out var d4) && d4 >= 2221 && d4 <= 2720 ? "mastercard"
            : "carnet";

        public string Tipo(string numero) { lock (Sync) return BinesDebito.Contains(numero.Substring(0, 6)) ? "debit" : "credit"; }

        public static bool Luhn(string numero)
        {
            var suma = 0;
            for (int i = 0; i < numero.Length; i++)
            {
                var d = numero[numero.Length - 1 - i] - '0';
                if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
                suma += d;
            }
            return suma % 10 == 0;
        }

        // Both kinds of saved card of a customer (the cart may pay with them): Conekta sources and OpenPay cards.
        public (List<FuenteConekta> Conekta, string DefaultConekta, List<TarjetaOpenPay> OpenPay) TarjetasDe(int idUsuario)
        {
            lock (Sync)
            {
                var cliente = ClientesConekta.FirstOrDefault(c => c.id_usuario == idUsuario);
                return (cliente?.fuentes.ToList() ?? new(), cliente?.default_payment_source_id, TarjetasOpenPay.Where(t => t.id_usuario == idUsuario).ToList());
            }
        }

        public ClienteConekta ClienteConektaDe(int idUsuario) { lock (Sync) return ClientesConekta.FirstOrDefault(c => c.id_usuario == idUsuario); }

        // The Conekta customer object as Conekta answers it (snake_case; payment_sources.data[] with `default`).
        public static object ConektaJson(ClienteConekta c) => new
        {
            c.id, @object = "customer", livemode = false, c.name, c.email, c.phone, c.created_at, c.default_payment_source_id,
            payment_sources = new { @object = "list", has_more = false, total = c.fuentes.Count, data = c.fuentes.Select(f => FuenteJson(c, f)).ToList() },
        };

        public static object FuenteJson(ClienteConekta c, FuenteConekta f) => new
        {
            f.id, @object = "payment_source", type = "card", f.created_at, f.last4, f.bin, f.card_type, f.exp_month, f.exp_year, f.brand,
            name = c.name, parent_id = c.id, @default = f.id == c.default_payment_source_id, visible_on_checkout = true,
        };

        // The stand-in Conekta SDK's token: "tok_" + 16 hex + bin (6) + last four (4) + month (2) + year (4).
        public static FuenteConekta FuenteDeToken(string token)
        {
            var t = token ?? "";
            // Card data is read back out of the token itself: every character from index 20 on
            // must be a digit, giving the bin (20–25), last four (26–29), month (30–31) and year
            // (32–35). A token issued by Conekta is an opaque id from which no card details can be
            // read, so only tokens in this stub's own format pass, and any other token gives null.
            if (!t.StartsWith("tok_") || t.Length != 4 + 32 || !t.Substring(20).All(char.IsDigit)) return null;
            var bin = t.Substring(20, 6);
            return new FuenteConekta
            {
                id = "src_" + Guid.NewGuid().ToString("N").Substring(0, 16), token = t, bin = bin, last4 = t.Substring(26, 4),
                exp_month = t.Substring(30, 2), exp_year = t.Substring(32, 4), brand = Marca(bin), created_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
        }

        public static bool Vencida(string mes, string año)
        {
            if (!int.TryParse(mes, NumberStyles.None, CultureInfo.InvariantCulture, out var m) || m < 1 || m > 12) return true;
            if (!int.TryParse(año, NumberStyles.None, CultureInfo.InvariantCulture, out var a)) return true;
            if (a < 100) a += 2000;
            var hoy = DateTime.Now;
            return a < hoy.Year || (a == hoy.Year && m < hoy.Month);
        }

        // Keeps what the login hands out (MisTarjetas) in step with the customer's OpenPay cards.
        public void SincronizarOpenPay(int idUsuario)
        {
            lock (Sync)
            {
                var cuenta = Cuentas.FirstOrDefault(c => c.id_usuario == idUsuario);
                if (cuenta == null) return;
                cuenta.tarjetasOpenPay = TarjetasOpenPay.Where(t => t.id_usuario == idUsuario).Select((t, i) => new OpenPayTarjetas
                {
                    ID = i + 1, id_cliente = idUsuario.ToString(), id_tarjeta = t.Id, favorita = t.favorita, numero = t.CardNumber, tipo = t.Brand,
                }).ToList();
            }
        }
    }
}

namespace Velnobex.Backend.Models
{
    public partial class SeedData
    {
        public TarjetasSeed tarjetas { get; set; }
    }
}
