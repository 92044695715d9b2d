/*
 * Shows a message in a popup and passes the user's choice, Evento.Si or Evento.No, to each handler
 * subscribed to Confirm.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmDialog : PopupPage
    {
        public event Action<Evento> Confirm
        {
            add
            {
                actions.Add(value);
            }
            remove
            {
                actions.Remove(value);
            }
        }

        /// <summary>
        /// Backs the Confirm event; a handler added twice runs twice.
        /// </summary>
        List<Action<Evento>> actions = new List<Action<Evento>>();

        public ConfirmDialog(string msg)
        {
            this.msg = msg;
            // Creates the XAML controls, so it must run before the lblMessage assignment.
            this.InitializeComponent();

            // Taps outside the popup don't dismiss it.
            CloseWhenBackgroundIsClicked = false;
            lblMessage.Text = msg;
        }

        string msg;
        bool ResultSended = false;


        private void Confirm_Clicked(object sender, EventArgs e)
        {
            if (!ResultSended) {
                // Set before invoking, so repeated taps send Si only once.
                ResultSended = true;
                actions.ForEach(x => x?.Invoke(Evento.Si));
            }
        }
        private void Cancel_Clicked(object sender, EventArgs e)
        {
            actions.ForEach(x => x?.Invoke(Evento.No));
        }
    }
}
