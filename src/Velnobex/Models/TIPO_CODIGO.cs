/*
 * Lists two code kinds, CUPON and COMBO, valued zero and one.
 */
namespace Velnobex.Models
{
    public enum TIPO_CODIGO
    {
        CUPON,
        COMBO
    }
}
