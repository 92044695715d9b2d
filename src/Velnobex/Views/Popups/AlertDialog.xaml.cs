/*
 * Shows a popup with a message and an icon picked by a type value. The parameterized constructor
 * fills in both and can turn the accept button into an add-address action. Accept_Clicked then
 * closes the popup, opens AdressSendPage when that flag is set, and clears App.isPageOpen. The
 * parameterless constructor shows a fixed rating-success message and, on accept, calls each
 * Confirm handler instead.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertDialog : PopupPage
    {
        /// <summary>
        /// Handlers go into a list instead of a delegate field, so a handler added twice runs
        /// twice, and remove drops one occurrence.
        /// </summary>
        public event Action<CalificacionConfirm> Confirm
        {
            add => actions.Add(value);
            remove => actions.Remove(value);
        }
        private List<Action<CalificacionConfirm>> actions = new List<Action<CalificacionConfirm>>();
        private string msg;
        private bool Add_Address;
        public AlertDialog(string msg, Type type, bool Add_Address = false)
        {
            this.msg = msg;
            this.Add_Address = Add_Address;
            InitializeComponent();
            // Runs after InitializeComponent because it writes to img and lblMessage.
            ShowDialog(msg, type);
            if (Add_Address)
            {
                btnAccept.WidthRequest = 140;
                btnAccept.Text = "Agregar dirección";
            }
        }

        void ShowDialog(string msg, Type type)
        {
            // A type with no case here leaves img unchanged but still sets the message.
            switch (type)
            {
                case Type.Success:
                    img.Source = "ic_success";
                    break;
                case Type.Warning:
                    img.Source = "ic_warning";
                    break;
                case Type.Error:
                    img.Source = "ic_error";
                    break;
                case Type.Car:
                    img.Source = "resource://Velnobex.Svg.ShoppingCarGray.svg";
                    break;                
                case Type.Ticket:
                    img.Source = "resource://Velnobex.Svg.ticket.svg";
                    break;
            }
            lblMessage.Text = msg;
        }

        async void Accept_Clicked(object sender, System.EventArgs e)
        {
            if (Add_Address)
            {
                // The removal is not awaited, so pushing the address page starts without waiting
                // for the close to finish.
                _ = PopupNavigation.Instance.RemovePageAsync(this, true);
                await PopupNavigation.Instance.PushAsync(new AdressSendPage(), true);
            }
            else
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
            App.isPageOpen = false;
        }

        public AlertDialog()
        {
            InitializeComponent();
            lblMessage.Text = "Calificación exitosa";
            img.Source = "ic_success";
            btnAccept.Clicked += BtnAccept_Clicked;
        }
        private void BtnAccept_Clicked(object sender, EventArgs e)
        {
            // Handlers run in the order they were added, and null entries are skipped.
            actions.ForEach(x => x?.Invoke(CalificacionConfirm.Accept));
        }
    }
}
