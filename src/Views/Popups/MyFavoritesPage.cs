/*
 * Partial popup page class that declares a parameterless callback delegate type.
 */
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Views.Popups
{
    public partial class MyFavoritesPage : PopupPage
    {
        /// <summary>
        /// Any parameterless method returning void matches this delegate.
        /// </summary>
        public delegate void UpdateTotals();
    }
}
