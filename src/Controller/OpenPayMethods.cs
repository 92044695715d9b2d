/*
 * Wraps the backend's card-payment routes for the signed-in client: registering the client with
 * the payment provider, charging, and listing, adding, editing and deleting stored cards. Calls
 * made through APIService.Post check two status codes against 200: the outer one from the wrapper
 * APIService returns, and the inner one from the ApiResponse body. The provider client id is
 * shared through the singleton's id_OpenPay, with AppEnvironment.MiUsuario.openpayId as the
 * fallback, and CreateClient writes both places. Card results live in two places: the singleton's
 * lisrCards, filled by GetCreditCards, and the session's MisTarjetas list, updated by
 * CreateCreditCard and SetNewCardAsFavorite.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Velnobex.DAO;
using Velnobex.Models;

namespace Velnobex.Controller
{
    /// <summary>
    /// CrateCargo is the only static member; the instance methods hold no fields and read the
    /// session from Clases.AppEnvironment and the singleton.
    /// </summary>
    public class OpenPayMethods
    {
        /// <summary>
        /// Returns true only when both statuses are 200. On success, the body's Log field holds the
        /// new provider client id rather than an error text. Exceptions are logged and rethrown,
        /// unlike the other public methods, which never rethrow.
        /// </summary>
        public async Task<bool> CreateClient(CustomerOP customerOP)
        {
            try
            {
                
                var resp = await Services.APIService.Post<ApiResponse>($"{Services.APIService.URL}/api/Core/PagoOP/Cliente/AgregarCliente", customerOP);
                // Outer check on the wrapper's own status; resp.Result is read only after this
                // passes.
                if (!resp.StatusCode.Equals(200))
                {
                    Console.WriteLine($"Error al crear cliente, {resp.Log}");
                    return false;
                }
                // Inner check on the ApiResponse status, so a request that reached the server can
                // still be rejected here.
                if (!resp.Result.StatusCode.Equals(200))
                {
                    Console.WriteLine($"Error al crear el cliente, {resp.Result.Log}");
                    return false;
                }
                // The singleton is written first, so GetCreditCards and DeleteCard, which prefer
                // id_OpenPay, see the id even when no local client row exists.
                Singleton.SingletonClass.getInstance.SaveIDOP(resp.Result.Log);


                // The local row is found by the signed-in user's id. If there is none,
                // AppEnvironment.MiUsuario.openpayId is also left unchanged.
                var dbCliente = ClienteDAO.Instance.Collection.FindOne(x => x.id_usuario == Clases.AppEnvironment.LogInCliente.MiUsuario.id_usuario);
                if (dbCliente != null)
                {
                    dbCliente.openpayId = resp.Result.Log;
                    Clases.AppEnvironment.MiUsuario.openpayId = dbCliente.openpayId;
                    ClienteDAO.Instance.Collection.Update(dbCliente);
                }
                
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error al crear cliente, {e}");
                throw;
            }
        }

        /// <summary>
        /// Returns (success, payload, error). The values are (true, Result, null) when both
        /// statuses are 200, (false, null, Log) for a rejected request, and (false, null, null)
        /// after an exception. A null error text on failure is therefore what marks an exception.
        /// </summary>
        internal static async Task<(bool, string, string)> CrateCargo(CargoOP cargoOP)
        {
            try
            {
                var resp = await Services.APIService.Post<ApiResponse>($"{Services.APIService.URL}/api/Core/PagoOP/Cargos/Cargo", cargoOP);
                if (!resp.StatusCode.Equals(200))
                {
                    Console.WriteLine($"Error al realizar el cargo con tarjeta, { resp.Log}");
                    return (false, null, resp.Log);
                }
                if (!resp.Result.StatusCode.Equals(200))
                {
                    Console.WriteLine($"Error al realizar el cargo con tarjeta, {resp.Result.Log}");
                    return (false, null, resp.Result.Log);
                }
                return (true, resp.Result.Result, null);
            }
            catch (Exception e1)
            {
                Console.WriteLine("Error al realizar el pago");
                return (false, null, null);
            }
        }

        /// <summary>
        /// Refreshes the singleton's lisrCards and returns nothing; callers read the list
        /// afterwards. Any exception is swallowed. GetStringAsync throws on a non-success HTTP
        /// status before the list is reset, so a failed request leaves the previous list in place.
        /// </summary>
        public async Task GetCreditCards()
        {
            try
            {
                using (var md = new HttpClient())
                {
                    // This route uses a raw HttpClient, and the session token is sent as a "token"
                    // header.
                    md.DefaultRequestHeaders.Add("token", Clases.AppEnvironment.LogInCliente.MiSesion.Token.ToString());
                    // Prefers the id saved by CreateClient in the singleton and falls back to the
                    // user's stored openpayId; if both are null, the URL ends with an empty
                    // segment.
                    var id = Singleton.SingletonClass.getInstance.id_OpenPay == null ? Clases.AppEnvironment.MiUsuario.openpayId : Singleton.SingletonClass.getInstance.id_OpenPay;
                    var resp = await md.GetStringAsync($"{Services.APIService.URL}/api/Core/PagoOP/Tarjetas/{id}");
                    // The body is a bare JSON array of cards, not an ApiResponse envelope.
                    var cards = JsonConvert.DeserializeObject<List<CardOP>>(resp);
                    // Reset before the count check so that an empty array leaves lisrCards null
                    // rather than an empty list: "[]" gives null, while a two-card array gives a
                    // list of two.
                    Singleton.SingletonClass.getInstance.lisrCards = null;
                    if (!cards.Count.Equals(0))
                    {
                        Singleton.SingletonClass.getInstance.lisrCards = cards;
                    }
                }
            }
            catch (Exception e1)
            {
            }
        }

        /// <summary>
        /// On success, appends the card to the session's MisTarjetas. The singleton's lisrCards is
        /// not touched, so GetCreditCards is needed to refresh it.
        /// </summary>
        public async Task<bool> CreateCreditCard(AddCardOP addCardOP, bool isFavorite)
        {
            try
            {
                // Must run before the post: when isFavorite is true, it sets addCardOP.favorita,
                // which is sent in the request body.
                SetNewCardAsFavorite(addCardOP, isFavorite);
                var resp = await Services.APIService.Post<ApiResponseCard>($"{Services.APIService.URL}/api/Core/PagoOP/Tarjetas/AgregarTarjeta", addCardOP);
                if (!resp.StatusCode.Equals(200))
                {
                    Console.WriteLine($"Error en peticion, {resp.Log}");
                    return false;
                }
                if (!resp.Result.StatusCode.Equals(200))
                {
                    Console.WriteLine($"Error en petición con openpay, {resp.Result.Log}");
                    return false;
                }

                var card = new CardDB();
                card.idCard = resp.Result.Log;
                card.type = resp.Result.Result.Brand;
                card.numberCard = resp.Result.Result.CardNumber;
                card.isDefault = isFavorite;


                var list = new List<EditFavoriteCard>();
                // The body's Log carries the new card id and its Result the brand and card number,
                // which become the session entry; id_cliente is the user id as a string.
                Clases.AppEnvironment.LogInCliente.MisTarjetas.Add(new OpenPayTarjetas
                {
                    favorita = isFavorite,
                    id_cliente = Clases.AppEnvironment.LogInCliente.MiUsuario.id_usuario.ToString(),
                    id_tarjeta = resp.Result.Log,
                    tipo = resp.Result.Result.Brand,
                    numero = resp.Result.Result.CardNumber
                });

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error al crear la tarjeta, {e}");
                return false;
            }
        }

        /// <summary>
        /// Does nothing when isFavorite is false, leaving addCardOP.favorita as the caller set it.
        /// Otherwise List.Find clears only the first card marked favorita, so the local list keeps
        /// at most one favorite only if it had at most one before.
        /// </summary>
        private void SetNewCardAsFavorite(AddCardOP addCardOP, bool isFavorite)
        {
            if (isFavorite)
            {
                var oldCard = Clases.AppEnvironment.LogInCliente.MisTarjetas.Find(x => x.favorita);
                if (oldCard != null) oldCard.favorita = false;
                addCardOP.favorita = true;
            }
        }

        /// <summary>
        /// Sends the whole AddCardOP to the edit route and applies the same two status checks as
        /// CreateCreditCard; neither local card list is updated here.
        /// </summary>
        public async Task<bool> EditCard(AddCardOP addCardOP)
        {
            try
            {
                var resp = await Services.APIService.Post<ApiResponse>($"{Services.APIService.URL}/api/Core/PagoOP/Tarjetas/EditarTarjeta", addCardOP);
                if (!resp.StatusCode.Equals(200))
                {
                    Console.WriteLine($"Error en peticion, {resp.Log}");
                    return false;
                }
                if (!resp.Result.StatusCode.Equals(200))
                {
                    Console.WriteLine($"Erro en petición con openpay, {resp.Result.Log}");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error al editar la tarjeta, {e}");
                return false;
            }
        }

        /// <summary>
        /// Identifies the card by the client's provider id, chosen as in GetCreditCards, plus the
        /// card id, in a POST with an empty body. Success is judged only from the status inside the
        /// parsed ApiResponse. A body that doesn't parse ends in the catch and gives false. Neither
        /// lisrCards nor MisTarjetas is changed.
        /// </summary>
        public async Task<bool> DeleteCard(string idCard)
        {
            try
            {
                using (var md = new HttpClient())
                {
                    md.DefaultRequestHeaders.Add("token", Clases.AppEnvironment.LogInCliente.MiSesion.Token.ToString());
                    var id = Singleton.SingletonClass.getInstance.id_OpenPay == null ? Clases.AppEnvironment.MiUsuario.openpayId : Singleton.SingletonClass.getInstance.id_OpenPay;
                    var url = $"{Services.APIService.URL}/api/Core/PagoOP/Tarjetas/EliminarTarjeta/{id}/{idCard}";
                    var content = new StringContent("");
                    var resp = await md.PostAsync(url, content);
                    var contetnJsonResult = await resp.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<ApiResponse>(contetnJsonResult);

                    if (!result.StatusCode.Equals(200))
                    {
                        Console.WriteLine($"Error en peticion, {result.Log}");
                        return false;
                    }


                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error al eliminar la tarjeta, {e}");
                return false;
            }
        }

        /// <summary>
        /// Synchronous overload that takes the provider id explicitly and waits on .Result. It
        /// returns the body's Result on status 200, the body's Log on any other status, and null
        /// only when an exception is caught, so a non-null return does not by itself mean success.
        /// </summary>
        public string DeleteCard(string idOpenPay, string idCard)
        {
            try
            {
                using (var md = new HttpClient())
                {
                    md.DefaultRequestHeaders.Add("token", Clases.AppEnvironment.LogInCliente.MiSesion.Token.ToString());
                    var url = $"{Services.APIService.URL}/api/Core/PagoOP/Tarjetas/EliminarTarjeta/{idOpenPay}/{idCard}";
                    var resp = md.PostAsync(url, new StringContent("")).Result;
                    var result = JsonConvert.DeserializeObject<ApiResponse>(resp.Content.ReadAsStringAsync().Result);

                    return result.StatusCode.Equals(200) ? result.Result : result.Log;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error al eliminar la tarjeta, {e}");
                return null;
            }
        }

        /// <summary>
        /// Sets or clears a card's favorite flag with a PUT on a route outside PagoOP. Only the
        /// outer wrapper status is checked, not the body's. Exceptions become false without
        /// logging, and the local card lists are not updated.
        /// </summary>
        public async Task<bool> EditFavorite(string idCard, bool favorite)
        {
            try
            {
                var editFC = new EditFavoriteCard();
                editFC.id_tarjeta = idCard;
                editFC.id_cliente = Clases.AppEnvironment.MiUsuario.id_usuario.ToString();
                editFC.favorita = favorite;

                var resp = await Services.APIService.Put<ApiResponse>($"{Services.APIService.URL}/api/Core/Tarjetas/Cliente", editFC);
                if (!resp.StatusCode.Equals(200))
                {
                    Console.WriteLine($"Error al actualizar la tarjeta, {resp.Log}");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Serializes content as UTF-8 application/json and posts it to a path relative to
        /// APIService.URL. The reply is deserialized into TResult without checking the HTTP status.
        /// The send is waited on synchronously; only reading the body is awaited. Exceptions
        /// propagate unchanged.
        /// </summary>
        private async Task<TResult> PostRequest<T, TResult>(string controller, T content)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(Services.APIService.URL);
                    var json = JsonConvert.SerializeObject(content);
                    var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = httpClient.PostAsync(controller, httpContent).GetAwaiter().GetResult();
                    return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception e1)
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow as PostRequest, but with PUT and a text/json content type. Exceptions from
        /// sending or parsing are rethrown by both catch blocks and propagate to the caller.
        /// </summary>
        private async Task<TResult> PutRequest<T, TResult>(string controller, T content)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(Services.APIService.URL);
                    TResult result = default(TResult);
                    try
                    {
                        var json = JsonConvert.SerializeObject(content);
                        var httpContent = new StringContent(json, Encoding.UTF8, "text/json");
                        var response = httpClient.PutAsync(controller, httpContent).GetAwaiter().GetResult();
                        result = JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception e2)
                    {
                        throw;
                    }
                    return result;
                }
            }
            catch (Exception e1)
            {
                throw;
            }
        }
    }
}
