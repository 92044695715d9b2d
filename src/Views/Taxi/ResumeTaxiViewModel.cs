/*
 * Tracks which payment card the taxi summary uses, defaulting to the logged-in client's favourite
 * card. The constructor calls SetFavoriteCard, which builds an InfoCard from the first card
 * flagged favorita and assigns it through CardDB. The CardDB setter then rewrites that card's type
 * into a display label and sets its image. CardIsSelected and ShowAddCard are set last, as
 * opposites, from whether a card was found.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Velnobex.Clases;
using static Velnobex.Models.CreditCard;

namespace Velnobex.ViewModels.Taxi
{
    public class ResumeTaxiViewModel : INotifyPropertyChanged
    {
        bool cardIsSelected;
        public bool CardIsSelected
        {
            get => cardIsSelected;
            set
            {
                if (cardIsSelected == value)
                {
                    return;
                }
                else
                {
                    cardIsSelected = value;
                    OnPropertyChanged();
                }
            }
        }
        bool showAddCard;
        public bool ShowAddCard
        {
            get => showAddCard;
            set
            {
                if(showAddCard == value)
                {
                    return;
                }
                else
                {
                    showAddCard = value;
                    OnPropertyChanged();
                }
            }
        }
        private InfoCard cardDB;

        public InfoCard CardDB
        {
            get { return cardDB; }
            set
            {
                // Reference comparison. On a new value the setter mutates the assigned InfoCard
                // itself. It needs a non-null value with a TypeCard and a favourite card in the
                // client's list, because the image is taken from the favourite's tipo, not from
                // the value.
                if(cardDB == value)
                {
                    return;
                }
                else
                {
                    Models.OpenPayTarjetas cardFav = AppEnvironment.LogInCliente.MisTarjetas?.Find(x => x.favorita);
                    cardDB = value;

                    // Case-sensitive match: only exactly "credit" gets the credit label, and every
                    // other type string is labelled debit.
                    string type = cardDB.TypeCard.Equals("credit") ? "Tarjeta de crédito" : "Tarjeta de débito";
                    cardDB.CardImage =  SelectImage(cardFav.tipo);
                    cardDB.TypeCard = type;
                    OnPropertyChanged();
                }
            }
        }
        public string SetText()
        {
            if (CardDB == null)
                return "Agregar nueva tarjeta";
            else
                return "Usar otro método de pago";
        }
        /// <summary>
        /// The returned file name string converts implicitly to an ImageSource. Unknown brands and
        /// null both fall to "pagar.png".
        /// </summary>
        ImageSource SelectImage(string typeCard)
        {
            return typeCard switch
            {
                "carnet" => "carnet.png",
                "american_express" => "americanE.png",
                "mastercard" => "mastercard.png",
                "visa" => "visa.png",
                _ => "pagar.png",
            };
        }

        /// <summary>
        /// Find returns the first favourite or null, and a null card list short-circuits through ?.
        /// to the same null return, leaving CardDB unchanged. Any exception, including one thrown
        /// inside the CardDB setter, is logged with its stack trace and turned into null.
        /// </summary>
        public InfoCard SetFavoriteCard()
        {
            try
            {
                Models.OpenPayTarjetas cardFav = AppEnvironment.LogInCliente.MisTarjetas?.Find(x => x.favorita);
                if (cardFav == null)
                    return null;

                CardDB = new InfoCard
                {
                    CardId = cardFav.id_tarjeta,
                    NumberCard = cardFav.numero,
                    TypeCard = cardFav.tipo,
                    CardImage = SelectImage(cardFav.tipo),
                    Bank_Name =  cardFav.nombreBanco
                };

                return CardDB;
            }
            catch (Exception ex)
            {
                Controller.CoreController.SendLogError(Methods.GetInfoDevice(ex.StackTrace, "ShoppingCarVM.cs", "SetFavoriteCard"));
                return null;
            }
        }
        public ResumeTaxiViewModel()
        {
            SetFavoriteCard();
            // Both flags start false, so only the one that becomes true raises PropertyChanged.
            CardIsSelected = (CardDB != null);
            ShowAddCard = (CardDB == null);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
