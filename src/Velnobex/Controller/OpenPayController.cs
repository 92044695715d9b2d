using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velnobex.OpenPay;
using Velnobex.OpenPay.Clases;
using Velnobex.Services;

namespace Velnobex.Controller
{
    public static class OpenPayController
    {
        private static readonly Dictionary<int, string> Causas = new Dictionary<int, string>
        {
            { 1000, "Ocurrió un error interno en el servidor de Openpay." },
            { 1001, "Los datos de la tarjeta no tienen el formato correcto." },
            { 1002, "La llamada no está autenticada o la autenticación es incorrecta." },
            { 1003, "La operación no se pudo completar porque el valor de uno o más de los datos no es correcto." },
            { 1004, "Un servicio necesario para el procesamiento de la transacción no se encuentra disponible." },
            { 1005, "Uno de los recursos requeridos no existe." },
            { 2004, "El número de tarjeta es inválido." },
            { 2005, "La fecha de expiración de la tarjeta es anterior a la fecha actual." },
            { 2006, "El código de seguridad de la tarjeta (CVV) no fue proporcionado." },
            { 2007, "El número de tarjeta es de prueba, solamente puede usarse en Sandbox." },
            { 2009, "El código de seguridad de la tarjeta (CVV) es inválido." },
            { 3001, "La tarjeta fue declinada." },
            { 3002, "La tarjeta ha expirado." },
            { 3003, "La tarjeta no tiene fondos suficientes." },
            { 3004, "La tarjeta ha sido identificada como una tarjeta robada." },
            { 3005, "La tarjeta ha sido identificada como una tarjeta fraudulenta." },
            { 3006, "La operación no está permitida para este cliente o esta transacción." },
            { 3008, "La tarjeta no es soportada en transacciones en línea." },
            { 3009, "La tarjeta fue reportada como perdida." },
            { 3010, "El banco ha restringido la tarjeta." },
            { 3011, "El banco ha solicitado que la tarjeta sea retenida. Contacte al banco." },
            { 3012, "Se requiere solicitar al banco autorización para realizar este pago." }
        };

        private static bool production;

        public static void Init(bool production)
        {
            OpenPayController.production = production;
        }

        public static Task<OpenpayRequest> CreateInstance()
        {
            var baseUrl = (Environment.GetEnvironmentVariable("VELNOBEX_OPENPAY_URL") ?? APIService.API_URL).TrimEnd('/');
            var merchantId = Environment.GetEnvironmentVariable("VELNOBEX_OPENPAY_MERCHANT") ?? string.Empty;
            var publicKey = Environment.GetEnvironmentVariable("VELNOBEX_OPENPAY_KEY") ?? string.Empty;

            return Task.FromResult(new OpenpayRequest(baseUrl, merchantId, publicKey));
        }

        public static ErrorOpenPay GetError(OpenpayException exception)
        {
            return new ErrorOpenPay
            {
                Causa = Causas.TryGetValue(exception.ErrorCode, out var causa) ? causa : exception.Message
            };
        }
    }
}
