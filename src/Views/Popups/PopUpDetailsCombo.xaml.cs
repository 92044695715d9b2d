/*
 * Shows combo details in a popup and reports a yes/no answer. The constructor binds a
 * DetailComboViewmodel, loads its products on a background task and assigns them on the main
 * thread. The buttons call each Confirm subscriber with the matching Evento.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using NativeMedia;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpDetailsCombo : PopupPage
    {
        private Guid id_sucursal;
        private int iD;

        /// <summary>
        /// Handlers are kept in a list, so they run in subscription order, and duplicates each run.
        /// </summary>
        public event Action<Evento> Confirm
        {
            add => actions.Add(value);
            remove => actions.Remove(value);
        }

        List<Action<Evento>> actions
           = new List<Action<Evento>>();

        public PopUpDetailsCombo(Guid id_sucursal, int iD, bool descuento)
        {
            InitializeComponent();

            // Tapping outside the popup does not dismiss it.
            this.CloseWhenBackgroundIsClicked = false;

            var detailC = new DetailComboViewmodel();
            BindingContext = detailC;

            // If loading fails, the error goes only to debug output and ProdcutsCombo stays unset.
            Task.Run(async () =>
            {
                try
                {
                    var result = await detailC.SetInfo(id_sucursal,iD, descuento);
                    // The bound property is set on the UI thread because it drives the view.
                    Device.BeginInvokeOnMainThread(() => detailC.ProdcutsCombo = result);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                }
            });

        }


        private void No_Clicked(object sender, EventArgs e)
        {
            actions
                .ForEach(x => x?.Invoke(Evento.No));
        }

        private void Si_Clicked(object sender, EventArgs e)
        {
            actions
                .ForEach(x => x?.Invoke(Evento.Si));
        }

        public enum Evento
        {
            No = 0,
            Si = 1,
        }
    }
}
