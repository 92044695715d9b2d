/*
 * Lists payment methods; Tarjeta is the only member, with value 1.
 */
namespace Velnobex.Enums
{
    public enum METODOS_PAGO
    {
        Tarjeta = 1
    }
}
