/*
 * Lists four vehicle kinds with the fixed values 1, 3, 4 and 5.
 */
namespace Velnobex.Enums
{
    public enum TipoVehiculoEnum
    {
        Empresarial = 1,
        Bici = 3,
        Moto = 4,
        Carro = 5
    }
}
