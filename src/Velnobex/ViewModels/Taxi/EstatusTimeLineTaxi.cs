/*
 * Lists taxi timeline states with explicit values from seven through eleven.
 */
namespace Velnobex.ViewModels.Taxi
{
    public enum EstatusTimeLineTaxi
    {
        ServicioTermiando = 7,
        CobroRealizado = 8,
        ConductorLiberado = 9,
        FinalizadoIncidencia = 10,
        Ok = 11
    }
}
