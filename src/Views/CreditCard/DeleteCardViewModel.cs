/*
 * Read-only card summary for a delete-card screen: the constructor copies the number, image and
 * type from an InfoCard into three bindable properties.
 */
using Velnobex.Models;
using static Velnobex.Models.CreditCard.InfoCard;

namespace Velnobex.ViewModels
{
    public class DeleteCardViewModel
    {
        #region Data 
        #region Varibales
        Models.CreditCard.InfoCard infoCard;

        #endregion
        #region Getter and Setter 
        string _numberCard { get; set; }
        Xamarin.Forms.ImageSource _cardImage { get; set; }
        string _typeCard { get; set; }
        #endregion

        #region Bindings
        /// <summary>
        /// These properties raise no change notification, so a value set after construction does
        /// not update a bound view.
        /// </summary>
        public string NumberCard
        {
            get => _numberCard;
            set
            {
                _numberCard = value;
            }

        }
        public Xamarin.Forms.ImageSource CardImage
        {
            get => _cardImage;
            set
            {
                _cardImage = value;
            }

        }
        public string TypeCard
        {
            get => _typeCard;
            set
            {
                _typeCard = value;
            }

        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// infoCard must not be null; its values are read once here.
        /// </summary>
        public DeleteCardViewModel(Models.CreditCard.InfoCard infoCard)
        {
            NumberCard = infoCard.NumberCard;
            CardImage = infoCard.CardImage;
            TypeCard = infoCard.TypeCard;
        }

        #endregion

    }
}
