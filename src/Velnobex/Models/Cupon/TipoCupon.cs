/*
 * Coupon type codes as integer constants: products total 1, shipping 2, total payable 3.
 */
namespace Velnobex.Models.Cupon
{
    public static class TipoCupon
    {
        public const int TotalProductos = 1;
        public const int CostoEnvio = 2;
        public const int TotalPagar = 3;
    }
}
