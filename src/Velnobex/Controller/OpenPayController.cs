/*
 * Builds OpenpayRequest instances from environment settings and turns an OpenpayException into an
 * ErrorOpenPay, while Init keeps a production flag in shared static state.
 */
using System;
using System.Threading.Tasks;
using Velnobex.OpenPay;
using Velnobex.OpenPay.Clases;
using Velnobex.Services;

namespace Velnobex.Controller
{
    public static class OpenPayController
    {
        private static bool production;

        public static void Init(bool production)
        {
            OpenPayController.production = production;
        }

        public static Task<OpenpayRequest> CreateInstance()
        {
            // When VELNOBEX_OPENPAY_URL is unset the base URL falls back to APIService.API_URL,
            // and trailing slashes are trimmed either way.
            var baseUrl = (Environment.GetEnvironmentVariable("VELNOBEX_OPENPAY_URL") ?? APIService.API_URL).TrimEnd('/');
            var merchantId = Environment.GetEnvironmentVariable("VELNOBEX_OPENPAY_MERCHANT") ?? string.Empty;
            var publicKey = Environment.GetEnvironmentVariable("VELNOBEX_OPENPAY_KEY") ?? string.Empty;

            // Task.FromResult returns an already completed task, so awaiting it does not yield.
            return Task.FromResult(new OpenpayRequest(baseUrl, merchantId, publicKey));
        }

        public static ErrorOpenPay GetError(OpenpayException exception)
        {
            // Only the exception message is carried over, into Causa.
            return new ErrorOpenPay
            {
                Causa = exception.Message
            };
        }
    }
}
