/*
 * Shows a confirmation popup with the given message. Confirming removes the popup first and then
 * raises ConfirmTappedEvent, while cancelling only removes it. Subscribers therefore run with the
 * popup already gone, and with no subscriber, confirming just closes it.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmCancelFavor : PopupPage
    {
        public delegate void ConfirmTapped();
        public event ConfirmTapped ConfirmTappedEvent;

        public ConfirmCancelFavor(string mensaje)
        {
            InitializeComponent();
            lblMessage.Text = mensaje;
        }

        // Confirma la cancelación y se cierra; quien abrió el popup regresa al inicio
        async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
            ConfirmTappedEvent?.Invoke();
        }

        async void Cancel_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }
    }
}
