/*
 * Exposes two fixed Spanish user messages as read-only static string properties.
 */
namespace Velnobex.Resources
{
    public static class AppResources
    {
        public static string ErrorEliminarTarjeta => "Ocurrió un error al eliminar la tarjeta";
        public static string SinHorario => "La sucursal no tiene horarios registrados";
    }
}
