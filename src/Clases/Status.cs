/*
 * Two separate sets of integer codes share the same numbers, 1 to 3 and 1 to 12, so EN_CURSO and
 * EN_ESPERA are both 1. The value being compared decides which set applies.
 */
namespace Velnobex.Clases
{
    public class Status
    {
        public const int EN_CURSO = 1;
        public const int PASADOS = 2;
        public const int CANCELADOS = 3;

        public const int EN_ESPERA = 1;
        public const int RECHAZADO = 2;
        public const int ACEPTADO = 3;
        public const int ASIGNADO = 4;
        public const int EN_PREPARACION = 5;
        public const int PEDIDO_LISTO = 6;
        public const int EN_CAMINO_A_ORIGEN = 7;
        public const int PEDIDO_RECOLECTADO = 8;
        public const int EN_CAMINO_A_DESTINO = 9;
        public const int LLEGADA_AL_DESTINO = 10;
        public const int ENTREGADO = 11;
        public const int ARCHIVADO = 12;

    }
}
