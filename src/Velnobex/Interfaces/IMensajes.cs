/*
 * Contract with one method, LongAlert, that takes a message string.
 */
namespace Velnobex.Interfaces
{
    public interface IMensajes
    {
        void LongAlert(string message);
    }
}
