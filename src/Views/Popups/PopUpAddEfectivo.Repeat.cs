/*
 * Adds a callback delegate type to the PopUpAddEfectivo popup page class.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class PopUpAddEfectivo : PopupPage
    {
        /// <summary>
        /// Handlers receive the selected amount twice, once as a string and once as an integer.
        /// </summary>
        public delegate void EfectivoResult(string montoSelected, int montoSelectedNum);
    }
}
