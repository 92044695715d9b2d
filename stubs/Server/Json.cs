// Stand-in for the Velnobex backend (not the real server): JSON in and out with Newtonsoft, as the client does.
using System.Text;
using Newtonsoft.Json;
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public static class Json
    {
        public static readonly JsonSerializerSettings Settings = new()
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        public static string Serialize(object value) => JsonConvert.SerializeObject(value, Settings);

        // Reads the request body as T. Empty body or JSON null gives (default, true); malformed JSON gives (default, false).
        public static async Task<(T Value, bool Ok, string Error)> ReadBody<T>(HttpRequest request)
        {
            string text;
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                text = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text) || text.Trim() == "null")
                return (default, true, null);
            try
            {
                return (JsonConvert.DeserializeObject<T>(text, Settings), true, null);
            }
            catch (JsonException ex)
            {
                return (default, false, ex.Message);
            }
        }

        static IResult Write(object value, int httpStatus) =>
            Results.Content(Serialize(value), "application/json; charset=utf-8", Encoding.UTF8, httpStatus);

        // Single-wrapped routes (client: Transaction<X>): X itself is the body.
        public static IResult Bare(object value, int httpStatus = 200) => Write(value, httpStatus);

        // Double-wrapped routes (client: Transaction<Transaction<X>>): HTTP 200 with the server envelope.
        public static IResult Env(object result, int statusCode = 200, string log = null, int tipoPromo = 0) =>
            Write(new Envelope { Result = result, StatusCode = statusCode, Log = log, TipoPromo = tipoPromo }, 200);

        // An HTTP-level failure: the body is the plain message, which the client's APIService puts in Transaction.Log.
        public static IResult HttpError(int httpStatus, string log) =>
            Results.Content(log ?? "", "text/plain; charset=utf-8", Encoding.UTF8, httpStatus);
    }
}
