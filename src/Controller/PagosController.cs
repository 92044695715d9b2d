/*
 * Posts a NewPreference to the backend's payment-preference routes and returns APIService's
 * wrapper around the server's Transaction<string> reply.
 */
using System;
using Velnobex.Services;
using Velnobex.Clases;
using Velnobex.Models;
using System.Threading.Tasks;

namespace Velnobex.Controller
{
    public class PagosController
    {
        public static async Task<Transaction<Transaction<string>>> SendMercadoPago(NewPreference preference) 
        {

            // This route sits directly under the base URL, while the other method uses
            // /API/mercadoPago/Pedido.
            return await APIService.Post<Transaction<string>>($"{APIService.URL}/mercadoPago/CrearPreferencia", preference);
        }

        public static async Task<Transaction<Transaction<string>>> GetPreferenceMercadoPago(NewPreference preference) 
        {

            return await APIService.Post<Transaction<string>>($"{APIService.URL}/API/mercadoPago/Pedido/CrearPreferencia", preference);
        }

    }
}
