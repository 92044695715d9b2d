/*
 * Shows a popup summarizing either a favor or a shipment registration, chosen by an integer type.
 * Type 0 fills the view model from the favor registration and shows the favor section; type 1 uses
 * the shipment registration and shows the shipment section. Confirming opens a payment popup with
 * the same registrations. Cancelling asks for confirmation and, if confirmed, strips the
 * navigation stack down to Home pages and closes every popup. A shared network singleton switches
 * between the main content and a no-internet panel, and boolean flags block repeated taps while a
 * popup is open.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Controller;
using Velnobex.Services;
using Velnobex.ViewModels.Favors;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumeFavor : PopupPage
    {
        NetworkService NetworkService;
        private ResumeFavorViewModel _ViewModel;
        private FavorClienteRegistro FavorClienteRegistro;
        private EnvioClienteRegistro EnvioClienteRegistro;
        /// <summary>
        /// A value other than 0 or 1 takes the shipment branch in the constructor but leaves both
        /// sections hidden. For example, 2 fails both Equals checks.
        /// </summary>
        public int TypeService = 0; // 0 favor, 1 envio
        /// <summary>
        /// These four flags each guard one action against double taps. Most are cleared when the
        /// popup they opened disappears.
        /// </summary>
        private bool CancelAction = false;
        private bool GoToHomeAction = false;
        private bool ContinueAction = false;
        private bool BackAction = false;

        #region Commads

        private System.Windows.Input.ICommand _BackCommand;
        public System.Windows.Input.ICommand BackCommand
        {
            get => _BackCommand;
            set
            {
                if (Equals(_BackCommand, value))
                    return;
                _BackCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }

        private System.Windows.Input.ICommand _ShakeCommand;
        public System.Windows.Input.ICommand ShakeCommand
        {
            get => _ShakeCommand;
            set
            {
                if (Equals(_ShakeCommand, value))
                    return;
                _ShakeCommand = value;
                OnPropertyChanged("ShakeCommand");
            }
        }
        #endregion

        public ResumeFavor( int typeService, FavorClienteRegistro favorClienteRegistro = null, EnvioClienteRegistro envioClienteRegistro = null)
        {
            InitializeComponent();
            BackCommand = new Command(Back);
            FavorClienteRegistro = favorClienteRegistro;
            EnvioClienteRegistro = envioClienteRegistro;
            // The view model is the binding context, so the summary fields in the XAML resolve
            // against it.
            this.BindingContext = _ViewModel = new ResumeFavorViewModel();
            // For example, with typeService 1 only LoadInfoEnvio runs, and any favor registration
            // passed in is just stored for the payment popup.
            if (typeService.Equals(0))
            {
                _ViewModel.LoadInfoFavor(favorClienteRegistro);
            }
            else
            {
                _ViewModel.LoadInfoEnvio(envioClienteRegistro);
            }
            this.TypeService = typeService;
            TypeService = typeService;
            stackFavor.IsVisible = typeService.Equals(0);
            stackEnvio.IsVisible = typeService.Equals(1);

            NetworkService = NetworkService.Instance;
            // This handler is subscribed here and again in OnAppearing, which removes it first so
            // it stays attached only once.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        private void NetworkService_NetworkListenerEvent()
        {
            // Any status other than full Internet access counts as offline and shows the
            // no-internet panel.
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
            }
            else
            {
                ContentMain.IsVisible = true;
                NoInternet.IsVisible = false;
            }
        }

        private void Confirm_ConfirmTappedEvent()
        {
            try
            {
                // GoToHomeAction is never cleared after a successful run, so a second confirmation
                // on this instance does nothing.
                if (!GoToHomeAction)
                {
                    GoToHomeAction = true;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // A copy of the stack is iterated because RemovePage changes the live
                        // stack during the loop.
                        var listViews = App.Current.MainPage.Navigation.NavigationStack.ToList();
                        foreach (var item in listViews)
                        {
                            // Every page that is not a Home page is removed. A page that throws on
                            // removal is skipped, so the rest are still removed.
                            if (!(item is Redesign.Home))
                            {
                                try
                                {
                                    App.Current.MainPage.Navigation.RemovePage(item);
                                }
                                catch (Exception)
                                {
                                    //NO ACTION
                                }
                            }
                        }


                        // The stack is cleaned first, then all popups, including this one, are
                        // closed.
                        await PopupNavigation.Instance.TryPopAllAsync();
                    });
                    CancelAction = false;
                }
            }
            catch (Exception ex)
            {
                // This only catches errors raised before the main-thread work is queued; errors
                // inside the lambda are not caught here.
                GoToHomeAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeFavor.xaml.cs", "Confirm_ConfirmTappedEvent"));
            }
        }

        private void btnConfirm_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    PayFavor payPopup = new PayFavor(TypeService, FavorClienteRegistro, EnvioClienteRegistro);
                    // Clearing the flag when the payment popup closes lets the confirm button work
                    // again.
                    payPopup.Disappearing += (obj, s) =>
                    {
                        ContinueAction = false;
                    };
                    PopupNavigation.Instance.PushAsync(payPopup);
                }
            }
            catch (Exception ex)
            {
                ContinueAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeFavor.xaml.cs", "btnConfirm_Clicked"));
            }
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!CancelAction)
                {
                    CancelAction = true;
                    ConfirmCancelFavor popup = new ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu favor.");
                    PopupNavigation.Instance.PushAsync(popup);
                    // The handler is attached just after the push; confirming runs the
                    // return-to-Home sequence.
                    popup.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                    popup.Disappearing += (obj, s) =>
                    {
                        CancelAction = false;
                    };
                }
            }
            catch (Exception ex)
            {
                CancelAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResumeFavor.xaml.cs", "Cancel_Tapped"));
            }
        }

        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            // Once the connection is back, the network event has already restored the content, so
            // this only reacts while still offline.
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
            }
        }

        private void Back(object obj)
        {
            // BackAction is never reset, so Back removes this popup at most once.
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
        protected override void OnAppearing()
        {
            // The flag is also cleared on reappearing, in case the payment popup closed without
            // resetting it.
            ContinueAction = false;
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing while hidden stops network changes from touching this page's views.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only a right swipe on iOS closes the popup. This path does not check or set
            // BackAction.
            if (e.Direction == SwipeDirection.Right && Xamarin.Forms.Device.RuntimePlatform == "iOS")
                PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
