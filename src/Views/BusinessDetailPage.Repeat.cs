/*
 * Adds to the popup page a nested delegate type for callbacks that take no arguments and return
 * nothing.
 */
using Rg.Plugins.Popup.Services;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ImageCircle.Forms.Plugin.Abstractions;

namespace Velnobex.Views
{
    public partial class BusinessDetailPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Being nested, code outside the class refers to it as BusinessDetailPage.UpdateTotals.
        /// </summary>
        public delegate void UpdateTotals();
        
    }
}
