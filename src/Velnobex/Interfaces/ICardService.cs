/*
 * Contract of three void, argument-less calls. None of them returns a value.
 */
namespace Velnobex.Interfaces
{
    public interface ICardService
    {
        void StartCapture();
        void GetCardNumber();
        void GetCardHolderName();
    }
}
