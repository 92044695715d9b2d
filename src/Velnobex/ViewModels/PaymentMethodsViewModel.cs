/*
 * Exposes the customer's saved payment cards for display. GetCards asks OpenPayMethods for the
 * cards. SetInfoCards builds display items from the card list held in the shared singleton, adding
 * a type label, a brand image and whether the card is the customer's favorite. CardImage,
 * VisibleMSj and VisibleCard are bindable values with equality guards; like CreditCards, each
 * raises change events through a private twin property.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Velnobex.Controller;
using Velnobex.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using static Velnobex.Models.CreditCard;

namespace Velnobex.ViewModels
{
    public class PaymentMethodsViewModel : INotifyPropertyChanged
    {
        OpenPayMethods openPayMethods = new OpenPayMethods();
        private List<InfoCard> tarjetas = new List<InfoCard>();

        /// <summary>
        /// Stores the list and raises events for both names; Equals compares references, so only a
        /// different list instance counts as a change.
        /// </summary>
        private List<InfoCard> creditCards
        {
            get => tarjetas;
            set
            {
                if (Equals(creditCards, value))
                    return;

                tarjetas = value;
                OnPropertyChanged(nameof(CreditCards));
                OnPropertyChanged(propertyName: nameof(creditCards));
            }
        }
        /// <summary>
        /// The setter goes through creditCards, so a change raises CreditCards from both setters.
        /// </summary>
        public List<InfoCard> CreditCards
        {
            get => creditCards;
            set
            {
                if (Equals(creditCards, value))
                    return;

                creditCards = value;
                OnPropertyChanged();
            }
        }

        private ImageSource imagenTarjeta;
        private ImageSource cardImage
        {
            get => imagenTarjeta;
            set
            {
                if (Equals(imagenTarjeta, value))
                    return;

                imagenTarjeta = value;
                OnPropertyChanged(nameof(CardImage));
                OnPropertyChanged(propertyName : nameof(cardImage));
            }
        }
        public ImageSource CardImage
        {
            get => cardImage;
            set
            {
                if (Equals(CardImage, value))
                    return;

                cardImage = value;
                OnPropertyChanged();
            }
        }

        private bool mensajeVisible;
        private bool visibleMsj
        {
            get => mensajeVisible;
            set
            {
                if (mensajeVisible == value)
                    return;

                mensajeVisible = value;
                OnPropertyChanged(nameof(VisibleMSj));
                OnPropertyChanged(propertyName: nameof(visibleMsj));
            }
        }
        public bool VisibleMSj
        {
            get => visibleMsj;
            set
            {
                if (VisibleMSj == value)
                    return;

                visibleMsj = value;
                OnPropertyChanged();
            }
        }

        private bool tarjetaVisible;
        private bool visibleCard
        {
            get => tarjetaVisible;
            set
            {
                if (tarjetaVisible == value)
                    return;

                tarjetaVisible = value;
                OnPropertyChanged(nameof(VisibleCard));
                OnPropertyChanged(propertyName: nameof(visibleCard));
            }
        }
        public bool VisibleCard
        {
            get => visibleCard;
            set
            {
                if (VisibleCard == value)
                    return;

                visibleCard = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns a plain Task, so callers get no cards from it; SetInfoCards reads the singleton
        /// list instead.
        /// </summary>
        public async Task GetCards() => await openPayMethods.GetCreditCards();

        /// <summary>
        /// Returns a new list on each call; when the singleton list is null the result is empty,
        /// not null.
        /// </summary>
        public List<InfoCard> SetInfoCards()
        {
            var cards = new List<InfoCard>();
            var list = Singleton.SingletonClass.getInstance.lisrCards;
            if (list != null)
            {
                foreach (var item in list)
                {
                    ImageSource imagePath = SelectImage(item.Brand);
                    // Looks up the card by ID among the logged-in customer's saved cards; a card
                    // with no match counts as not favorite.
                    bool favorita = Clases.AppEnvironment.LogInCliente.MisTarjetas.Find(x => x.id_tarjeta == item.Id)?.favorita ?? false;
                    // The match is case-sensitive: only "credit" gives the credit label, and every
                    // other value, including "Credit", gives the debit label.
                    string tipoTarjeta = item.Type.Equals("credit") ? "Tarjeta de crédito" : "Tarjeta de débito";

                    cards.Add(new InfoCard()
                    {
                        TypeCard = tipoTarjeta,
                        Name = item.HolderName,
                        Bank_Name = item.BankName,
                        NumberCard = item.CardNumber,
                        CardImage = imagePath,
                        CardId = item.Id,
                        Selected = favorita
                    });
                }
            }

            return cards;
        }

        /// <summary>
        /// Maps the brand code to a bundled image file, and the string converts implicitly to an
        /// ImageSource. Unknown or null brands fall to the default "pagar.png".
        /// </summary>
        private ImageSource SelectImage(string typeCard)
        {
            switch (typeCard)
            {
                case "carnet":
                    return "carnet.png";
                case "american_express":
                    return "americanE.png";
                case "mastercard":
                    return "mastercard.png";
                case "visa":
                    return "visa.png";
                default:
                    return "pagar.png";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
