/*
 * Turns card details into a token by posting them to a tokens endpoint under the merchant's path.
 * It authenticates with HTTP Basic, using the public key as the user name and an empty password.
 * One static HttpClient is shared by every instance, and each instance keeps only the base URL,
 * merchant id and key given at construction. Any non-success status becomes an OpenpayException
 * that carries the error body's code and description.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velnobex.OpenPay.Clases;

namespace Velnobex.OpenPay
{
    public class OpenpayRequest
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly string baseUrl;
        private readonly string merchantId;
        private readonly string publicKey;

        public OpenpayRequest(string baseUrl, string merchantId, string publicKey)
        {
            this.baseUrl = baseUrl;
            this.merchantId = merchantId;
            this.publicKey = publicKey;
        }

        public async Task<Token> CreateToken(OPCard card)
        {
            var body = new
            {
                card_number = card.CardNumber,
                holder_name = card.HolderName,
                cvv2 = card.Cvv2,
                expiration_month = card.ExpirationMonth,
                expiration_year = card.ExpirationYear
            };

            var request = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/v1/{merchantId}/tokens");
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(publicKey + ":")));
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            using (var response = await client.SendAsync(request))
            {
                var json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // A blank body gives an empty JObject, so both lookups yield null and the HTTP
                    // status code and reason phrase are used instead; a non-JSON body makes Parse
                    // throw.
                    var error = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
                    throw new OpenpayException((int?)error["error_code"] ?? (int)response.StatusCode, (string)error["description"] ?? response.ReasonPhrase);
                }

                return JsonConvert.DeserializeObject<Token>(json);
            }
        }
    }
}
