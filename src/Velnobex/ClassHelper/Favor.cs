/*
 * Groups three nested classes inside Favor, none of which has any members.
 */
namespace Velnobex.ClassHelper
{
    public class Favor
    {
        public class DatosFavor
        {
        }

        public class ObjetoEnvio
        {
        }

        public class OrderPayment
        {
        }
    }
}
