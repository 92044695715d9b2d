/*
 * Shows a prize in a popup bound to a CanjearRegaloViewModel built from it, and raises
 * actionCanjear with that prize when the view model reports it redeemable. A flag blocks repeat
 * taps while a click is handled, and the exit button removes the popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.Clases.Methods;



namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpCanjearRegalo : PopupPage
    {
        CanjearRegaloViewModel CanjearRegaloViewModel;
        Velnobex.Models.VelnobexPremios _regalo;

        public delegate void ActionCanjear(bool isCanjeable, Velnobex.Models.VelnobexPremios regalo);
        public event ActionCanjear actionCanjear;
        /// <summary>
        /// Guards Canjear_Clicked against re-entry and is reset to false once the handler finishes
        /// without throwing.
        /// </summary>
        bool actionBoton = false;

        public PopUpCanjearRegalo(Velnobex.Models.VelnobexPremios regalo)
        {
            InitializeComponent();
            _regalo = regalo;
            
            CanjearRegaloViewModel = new CanjearRegaloViewModel(regalo);
            this.BindingContext = CanjearRegaloViewModel;
        }

        private async void Canjear_Clicked(object sender, EventArgs e)
        {
            if (!actionBoton)
            {
                actionBoton = true;
                PopupPage loader = Loader();
                try
                {
                    if (CanjearRegaloViewModel.IsCanjeable)
                    {
                        // Raised only when IsCanjeable is true, so subscribers always receive
                        // true; with no subscriber nothing happens.
                        actionCanjear?.Invoke(CanjearRegaloViewModel.IsCanjeable, _regalo);
                    }

                    actionBoton = false;
                 }
                catch (Exception exe)
                {
                    // Errors, including any thrown by a subscriber, are logged with this file and
                    // method name before the loader popup is removed.
                    await CoreController.SendLogError(GetInfoDevice(exe.Message, "PopUpCanjearRegalo.xaml.cs", "Canjear_Clicked"));
                    
                    _ = PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }

        private async void Exit_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }
    }
}
