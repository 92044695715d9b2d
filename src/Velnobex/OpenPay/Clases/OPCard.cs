/*
 * Holds card details as strings, which OpenpayRequest.CreateToken copies into the snake_case
 * fields of the token request body.
 */
namespace Velnobex.OpenPay.Clases
{
    public class OPCard
    {
        public string CardNumber { get; set; }
        public string HolderName { get; set; }
        public string Cvv2 { get; set; }
        public string ExpirationMonth { get; set; }
        public string ExpirationYear { get; set; }
    }
}
