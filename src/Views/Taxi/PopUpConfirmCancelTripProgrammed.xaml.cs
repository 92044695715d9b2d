/*
 * Shows a message in a popup and reports the user's answer to every handler subscribed to Confirm.
 * The confirm button sends Evento.Si, the cancel tap sends Evento.No, and each then closes the
 * popup.
 */
using System;
using System.Collections.Generic;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpConfirmCancelTripProgrammed : PopupPage
    {
        
        public PopUpConfirmCancelTripProgrammed(string Message)
        { 
            
 
            InitializeComponent();

            this.lblMsj.Text = Message;

        }
        List<Action<Evento>> actions = new List<Action<Evento>>();
        /// <summary>
        /// Subscribing the same handler twice stores it twice, so it runs twice; remove drops one
        /// occurrence.
        /// </summary>
        public event Action<Evento> Confirm {
            add {
                actions.Add(value);
            }
            remove
            {
                actions.Remove(value);
            }
        }


        public enum Evento{
            /// <summary>
            /// Cofirmar and Yes equal Si, so handlers cannot tell them apart.
            /// </summary>
            Si,No,Cofirmar = Si,Yes = Si,
        }
        void btnConfirm_Clicked(System.Object sender, System.EventArgs e)
        {
            actions.ForEach(x => x?.Invoke(Evento.Si));
            // Runs after all handlers return; the removal is not awaited.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }

        void Cancel_Tapped(System.Object sender, System.EventArgs e)
        {
            actions.ForEach(x => x?.Invoke(Evento.No));
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
