// Stand-in for the phone's ICardService (the camera card scanner): the camera reads the card a test sets (Next; null = the user
// cancels) and hands it to the app as the platform code does, through MessagingCenter "ScanFinished".
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Platform;
using Xamarin.Forms;

[assembly: Dependency(typeof(CardService))]
namespace Velnobex.Platform
{
    public class CardService : ICardService
    {
        public static CardInfoScanner Next { get; set; }

        public void StartCapture()
        {
            var card = Next;
            Next = null;
            if (card != null)
                MessagingCenter.Send(card, "ScanFinished");
        }

        public void GetCardNumber() { }

        public void GetCardHolderName() { }
    }
}
