/*
 * Declares a parameterless, void-returning delegate type nested in the partial MyOrdersPage popup
 * page.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class MyOrdersPage : PopupPage
    {
        /// <summary>
        /// Any method that takes no arguments and returns nothing can be assigned to this type.
        /// </summary>
        public delegate void UpdateTotals();
    }
}
