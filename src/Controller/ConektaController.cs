/*
 * Wraps the payment-related API routes under /api/Conekta, each as a single awaited APIService
 * Get, Post, Put or Delete. Most methods ask for a Transaction payload, so the caller receives a
 * Transaction nested in a Transaction. Several routes end with AppEnvironment.IdSuc, and the token
 * route also uses AppEnvironment.IdSocio. These values are read at call time, so they must be set
 * before any of these methods run. Request bodies are passed as plain objects, so their shape is
 * decided by the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Models.Conekta;
using Velnobex.Services;

namespace Velnobex.Controller
{
    public class ConektaController
    {
        public static async Task<Transaction<Transaction<object>>> AddClientConekta(object customer)
        {
            return await APIService.Post<Transaction<object>>(APIService.URL + "/api/Conekta/customer", customer);
        }

        public static async Task<Transaction<Transaction<object>>> AddCardClient(string idCliente, object card)
        {
            return await APIService.Post<Transaction<object>>(APIService.URL + "/api/Conekta/customer/PaymentSource/" + idCliente, card);
        }
        public static async Task<Transaction<Transaction<object>>> DeleteCard(string idCliente, string idCard)
        {
            // Builds a route such as customer/PaymentSource/{idCliente}/{idCard}/{IdSuc}, with the
            // client, card and IdSuc in that order.
            return await APIService.Delete<Transaction<object>>(string.Format("{0}/api/Conekta/customer/PaymentSource/{1}/{2}/{3}", APIService.URL, idCliente, idCard, AppEnvironment.IdSuc));
        }
        public static async Task<Transaction<object>> CreatePaymentOrder(int idOrder, object infoConekta)
        {
            // The type argument here is object rather than Transaction<object>, so this returns a
            // single Transaction level, unlike its neighbours.
            return await APIService.Post<object>(string.Format("{0}/api/Conekta/orderMyAPP/{1}/{2}", APIService.URL, idOrder, AppEnvironment.IdSuc), infoConekta);
        }

        public static async Task<Transaction<Transaction<object>>> GetInfoCustomerConekta()
        {
            return await APIService.Get<Transaction<object>>(string.Format("{0}/api/Conekta/customer/{1}", APIService.URL, AppEnvironment.IdSuc));
        }

        public static async Task<Transaction<Transaction<object>>> SetDefaultCard(object cardDefault)
        {
            return await APIService.Put<Transaction<object>>(APIService.URL + "/api/Conekta/customer", cardDefault);
        }



        public static async Task<Transaction<Transaction<List<TokenSucursal>>>> GetTokenConekta()
        {
            // IdSocio comes before IdSuc in the path. Swapping the two arguments would address a
            // different resource.
            return await APIService.Get<Transaction<List<TokenSucursal>>>(string.Format("{0}/api/conekta/TokenDelivery/{1}/{2}", APIService.URL, AppEnvironment.IdSocio, AppEnvironment.IdSuc));
        }

    }
}
