/*
 * Order states with fixed numeric codes; 4 and 7 have no member, so casting those gives an unnamed
 * value.
 */
namespace Velnobex.Views.Popups
{
    public enum PedidoEstatus
    {
        Espera = 1,
        Rechazado = 2,
        Aceptado = 3,
        EnPreparacion = 5,
        PedidoListo = 6,
        PedidoRecolectado = 8,
        EnDireccionCliente = 9,
        LlegadaDestino = 10,
        Entregado = 11,
        ArchivadoDelivery = 12
    }
}
