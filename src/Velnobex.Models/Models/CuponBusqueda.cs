/*
 * Result of a code lookup: a validity flag, the code's kind, and coupon and combo slots.
 */
namespace Velnobex.Models
{
    public class CuponBusqueda
    {
        public bool valido { get; set; }
        public TIPO_CODIGO tipo { get; set; }
        public CuponInfo Cupon { get; set; }
        public ComboCliente Combo { get; set; }
    }
}
