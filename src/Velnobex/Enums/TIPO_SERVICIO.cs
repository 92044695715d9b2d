/*
 * Lists two service types with the fixed values 4 and 5.
 */
namespace Velnobex.Enums
{
    public enum TIPO_SERVICIO
    {
        MERCADO = 4,
        PROGRAMA_PUNTOS = 5
    }
}
