/*
 * Declares PaymentMethodSelected, a handler type nested in PaymentMethods that receives one
 * InfoCard and returns nothing.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Velnobex.Helpers;
using static Velnobex.Models.CreditCard;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace Velnobex.Views.Popups
{
    public partial class PaymentMethods : PopupPage
    {
        #region Events

        public delegate void PaymentMethodSelected(InfoCard card);

        #endregion
    }
}
