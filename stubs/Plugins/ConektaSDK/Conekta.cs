// Stand-in for the Conekta Xamarin SDK (not the real package): Card and Token.Create, which validates the card and answers a Conekta-shaped token or error (no service is called); each token id is new and carries the card's bin, last four digits and expiry.
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ConektaSDK
{
    public static class Conekta
    {
        public static string PublicKey { get; set; }
        public static string ApiVersion { get; set; } = "0.3.0";
        public static string DeviceFingerprint { get; private set; }

        /// <summary>
        /// Only a random id is stored in this stub; nothing about the device is gathered or sent.
        /// </summary>
        public static void collectDevice()
        {
            DeviceFingerprint = Guid.NewGuid().ToString("N");
        }
    }

    public class Card
    {
        public Card(string name, string number, string cvc, string expMonth, string expYear)
        {
            Name = name;
            Number = number;
            Cvc = cvc;
            ExpMonth = expMonth;
            ExpYear = expYear;
        }

        public string Name { get; set; }
        public string Number { get; set; }
        public string Cvc { get; set; }
        public string ExpMonth { get; set; }
        public string ExpYear { get; set; }
    }

    public class Token
    {
        static JObject Error(string type, string code, string param, string message, string toPurchaser) => new JObject
        {
            ["object"] = "error",
            ["type"] = type,
            ["code"] = code,
            ["param"] = param,
            ["message"] = message,
            ["message_to_purchaser"] = toPurchaser
        };

        static string Digits(string s) => new string((s ?? "").Where(c => c != ' ' && c != '-').ToArray());

        public Task<JObject> Create(Card card, string platform)
        {
            if (card == null) throw new ArgumentNullException(nameof(card));
            if (string.IsNullOrWhiteSpace(Conekta.PublicKey))
                return Task.FromResult(Error("authentication_error", "conekta.errors.authentication.missing_key", null,
                    "Please include your public API key in the request.", "Acceso no autorizado."));

            var number = Digits(card.Number);
            if (number.Length < 13 || number.Length > 19 || !number.All(char.IsDigit))
                return Task.FromResult(Error("parameter_validation_error", "invalid_number", "card[number]",
                    "The card number is invalid.", "El número de la tarjeta es inválido."));

            if (string.IsNullOrWhiteSpace(card.Name))
                return Task.FromResult(Error("parameter_validation_error", "invalid_name", "card[name]",
                    "The cardholder name is missing.", "El nombre del tarjetahabiente es requerido."));

            var cvc = (card.Cvc ?? "").Trim();
            if (cvc.Length < 3 || cvc.Length > 4 || !cvc.All(char.IsDigit))
                return Task.FromResult(Error("parameter_validation_error", "invalid_cvc", "card[cvc]",
                    "The security code is invalid.", "El código de seguridad (CVC) es inválido."));

            if (!int.TryParse((card.ExpMonth ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var month) || month < 1 || month > 12 ||
                !int.TryParse((card.ExpYear ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var year))
                return Task.FromResult(Error("parameter_validation_error", "invalid_expiry_date", "card[exp_month]",
                    "The expiration date is invalid.", "La fecha de expiración es inválida."));

            if (year < 100) year += 2000;
            var now = DateTime.Now;
            if (year < now.Year || (year == now.Year && month < now.Month))
                return Task.FromResult(Error("parameter_validation_error", "expired_card", "card[exp_year]",
                    "The card has expired.", "La tarjeta ha expirado."));

            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes($"{number}|{month:00}|{year}|{card.Name.Trim()}|{Conekta.PublicKey}|{Guid.NewGuid()}"));
            // what a payment source shows of the card travels in the token: bin, last four digits, expiry
            var id = "tok_" + string.Concat(hash.Take(8).Select(b => b.ToString("x2"))) + number.Substring(0, 6) + number.Substring(number.Length - 4) + $"{month:00}{year}";
            return Task.FromResult(new JObject
            {
                ["id"] = id,
                ["object"] = "token",
                ["livemode"] = false,
                ["used"] = false,
                ["platform"] = platform
            });
        }
    }
}
