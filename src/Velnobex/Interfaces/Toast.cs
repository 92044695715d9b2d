/*
 * Contract with one method, Show, that takes a message string.
 */
namespace Velnobex.Interfaces
{
    public interface Toast
    {
        void Show(string message);
    }
}
