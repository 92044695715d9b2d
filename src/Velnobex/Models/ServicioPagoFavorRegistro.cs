/*
 * Holds a payment method id, the paid-with amount as text, and the shipping, estimated,
 * additional, variable and total costs as decimals.
 */
namespace Velnobex.Models
{
    public class ServicioPagoFavorRegistro
    {
        public int id_metodo_pago { get; set; }
        public string pagaCon { get; set; }
        public decimal costoEnvio { get; set; }
        public decimal costoEstimadoProductos { get; set; }
        public decimal costoEstimadoTotal { get; set; }
        public decimal costoAdicional { get; set; }
        public decimal costoVariable { get; set; }
        public decimal costoTotal { get; set; }
    }
}
