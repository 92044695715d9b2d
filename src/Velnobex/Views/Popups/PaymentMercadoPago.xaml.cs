/*
 * Shows a yes/no payment popup. Subscribers to Confirm are kept in a list, and each button
 * notifies all of them with Si or No before removing the popup from the popup stack.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class PaymentMercadoPago : PopupPage
    {
        #region
        public enum Evento
        {
            No = 0,
            Si = 1,
        }
        #endregion
        #region events
        public event System.Action<PaymentMercadoPago.Evento> Confirm
        {
            add { actions.Add(value); }
            remove { actions.Remove(value); }
        }
        #endregion
        #region
        /// <summary>
        /// This is a plain list, so a handler added twice is called twice, and removing it drops
        /// only one occurrence.
        /// </summary>
        private System.Collections.Generic.List<System.Action<PaymentMercadoPago.Evento>> actions = new System.Collections.Generic.List<System.Action<PaymentMercadoPago.Evento>>();
        #endregion
        #region constructors
        public PaymentMercadoPago()
        {
            InitializeComponent();
        }
        #endregion
        #region
        async void btnClose_Clicked(System.Object sender, System.EventArgs e)
        {
            // Null entries are skipped, and all subscribers run before the page is removed.
            actions.ForEach(x => x?.Invoke(Evento.No));
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            actions.ForEach(x => x?.Invoke(Evento.Si));
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
        #endregion
    }
}
