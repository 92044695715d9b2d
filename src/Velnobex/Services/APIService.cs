/*
 * Sends JSON requests to the app's server and wraps each outcome in a Transaction holding the
 * status code, the deserialized result or an error log. Every verb overload funnels into Send,
 * which adds the session token header when one exists and runs the request under its own timeout.
 * It also retries only when an exception is thrown. Get(url, 2, 30), for example, makes up to
 * three tries of 30 seconds each.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Velnobex.Clases;

namespace Velnobex.Services
{
    public static class APIService
    {
        /// <summary>
        /// The timeout is infinite so that only the per-request CancellationTokenSource in Send
        /// decides when a call gives up, not the client's own default.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public static string URL { get; set; }

        /// <summary>
        /// This is read from the environment on every access; trailing slashes are trimmed so
        /// callers can append "/path".
        /// </summary>
        public static string API_URL => (Environment.GetEnvironmentVariable("VELNOBEX_API_URL") ?? "http://127.0.0.1:5080").TrimEnd('/');

        public static string Ambiente => App.PRODUCTION ? "Producción" : "Desarrollo";

        /// <summary>
        /// The short overloads use a 15-second timeout and no retries, which means a single
        /// attempt.
        /// </summary>
        public static Task<Transaction<T>> Get<T>(string url) => Send<T>(HttpMethod.Get, url, null, false, 15);

        public static Task<Transaction<T>> Get<T>(string url, int retries, int timeoutSeconds) => Send<T>(HttpMethod.Get, url, null, false, timeoutSeconds, retries);

        /// <summary>
        /// Put and Post always send content: when no body is given, the JSON text null is
        /// serialized as the body.
        /// </summary>
        public static Task<Transaction<T>> Put<T>(string url) => Send<T>(HttpMethod.Put, url, null, true, 15);

        public static Task<Transaction<T>> Put<T>(string url, object body) => Send<T>(HttpMethod.Put, url, body, true, 15);

        public static Task<Transaction<T>> Put<T>(string url, object body, int retries, int timeoutSeconds) => Send<T>(HttpMethod.Put, url, body, true, timeoutSeconds, retries);

        public static Task<Transaction<T>> Post<T>(string url) => Send<T>(HttpMethod.Post, url, null, true, 15);

        public static Task<Transaction<T>> Post<T>(string url, object body) => Send<T>(HttpMethod.Post, url, body, true, 15);

        public static Task<Transaction<T>> Post<T>(string url, object body, int timeoutSeconds) => Send<T>(HttpMethod.Post, url, body, true, timeoutSeconds);

        /// <summary>
        /// Get and Delete never attach content.
        /// </summary>
        public static Task<Transaction<T>> Delete<T>(string url) => Send<T>(HttpMethod.Delete, url, null, false, 15);

        /// <summary>
        /// The upload goes as one multipart part named file with a 60-second limit; the server's
        /// answer is itself read as a Transaction&lt;string&gt;.
        /// </summary>
        public static Task<Transaction<Transaction<string>>> SendProfilePhoto(string url, string filename, byte[] data)
        {
            var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(data), "file", filename);
            return Send<Transaction<string>>(HttpMethod.Post, url, content, true, 60);
        }

        /// <summary>
        /// Attempts run from 0 through retries. An HTTP response of any status returns at once, and
        /// only thrown exceptions (network failure, timeout, undeserializable JSON) lead to another
        /// try.
        /// </summary>
        private static async Task<Transaction<T>> Send<T>(HttpMethod method, string url, object body, bool hasBody, int timeoutSeconds, int retries = 0)
        {
            var transaction = new Transaction<T>();
            for (int attempt = 0; attempt <= retries; attempt++)
            {
                try
                {
                    var request = new HttpRequestMessage(method, url);
                    // A request made without a logged-in session, or whose session has no token,
                    // goes out without the token header.
                    var token = AppEnvironment.LogInCliente?.MiSesion?.Token;
                    if (token != null)
                        request.Headers.Add("token", token.ToString());
                    // Ready-made HttpContent, such as multipart, is sent as is; any other body is
                    // serialized to JSON only when hasBody is set.
                    if (body is HttpContent httpContent)
                        request.Content = httpContent;
                    else if (hasBody)
                        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                    // A timeout of zero or less falls back to 15 seconds. Expiry cancels
                    // SendAsync, which by default also buffers the body, and is caught below as an
                    // exception.
                    using (var cancel = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : 15)))
                    using (var response = await client.SendAsync(request, cancel.Token))
                    {
                        string text = await response.Content.ReadAsStringAsync();
                        // The status is stored before deserializing; if deserializing throws, the
                        // catch overwrites it with 400.
                        transaction.StatusCode = (int)response.StatusCode;
                        // On an error status, the body text becomes Log, or the reason phrase when
                        // the body is blank.
                        if (response.IsSuccessStatusCode)
                            transaction.Result = JsonConvert.DeserializeObject<T>(text);
                        else
                            transaction.Log = string.IsNullOrWhiteSpace(text) ? response.ReasonPhrase : text;
                        return transaction;
                    }
                }
                catch (Exception e)
                {
                    // El servidor no respondió: los llamadores lo tratan como 400
                    transaction.StatusCode = 400;
                    // Each failed try overwrites Log, so after the last one only the final
                    // exception message remains.
                    transaction.Log = e.Message;
                }
            }
            // This is reached only when every attempt threw, and then it carries status 400 and
            // the last message.
            return transaction;
        }
    }
}
