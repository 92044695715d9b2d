/*
 * Lists three person kinds with the fixed values 1, 2 and 3.
 */
namespace Velnobex.Enums
{
    public enum TipoPersona
    {
        Yo = 1,
        Alguien = 2,
        Propietario = 3
    }
}
