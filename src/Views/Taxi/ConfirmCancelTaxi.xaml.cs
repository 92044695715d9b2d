/*
 * Popup that tells subscribers of its Confirm event what the user chose: Si from the confirm
 * button, No from the cancel tap.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmCancelTaxi : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Confirm shares Si's value, so handlers cannot tell them apart.
        /// </summary>
        public enum Evento { Si, No, Confirm = Si }
        List<Action<Evento>> actions = new List<Action<Evento>>();
        public ConfirmCancelTaxi()
        {
            InitializeComponent();
        }
        void btnConfirm_Clicked(object sender, EventArgs e)
        {
            actions.ForEach(x => x?.Invoke(Evento.Si));
        }
        /// <summary>
        /// Handlers are kept in a plain list, so adding one twice makes it run twice.
        /// </summary>
        public event Action<Evento> Confirm
        {
            add { actions.Add(value); }
            remove { actions.Remove(value); }
        }

        void Cancel_Tapped(object sender, EventArgs e)
        {
            actions.ForEach(x => x?.Invoke(Evento.No));
        }
    }
}
