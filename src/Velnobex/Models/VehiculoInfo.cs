/*
 * Nests the VehiculoServer enum, whose only member, VehiculoPersonalizado, equals one.
 */
namespace Velnobex.Models
{
    public class VehiculoInfo
    {
        public enum VehiculoServer
        {
            VehiculoPersonalizado = 1
        }
    }
}
