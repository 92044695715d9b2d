/*
 * Shows a popup with two taxi options, each opening its own popup, and swaps the main content for
 * a no-internet panel whenever the shared network service raises its event. The constructor
 * subscribes to that event, OnAppearing re-subscribes and OnDisappearing unsubscribes. Back closes
 * the page at most once per instance.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using System.Windows.Input;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaxiOptions : PopupPage
    {
        /// <summary>
        /// The setter raises PropertyChanged only when a different command is assigned, so bindings
        /// update just on real changes.
        /// </summary>
        ICommand backCommand; public ICommand BackCommand
        {
            get => backCommand;
            set
            {
                if (object.Equals(backCommand, value))
                {
                    return;
                }
                backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }
        ICommand shakeCommand; public ICommand ShakeCommand
        {
            get => shakeCommand;
            set
            {
                if (object.Equals(shakeCommand, value))
                {
                    return;
                }
                shakeCommand = value;
                OnPropertyChanged("ShakeCommand");
            }
        }
        Services.NetworkService NetworkService;

        public TaxiOptions()
        {
            InitializeComponent();
            BackCommand = new Command(Back);

            NetworkService = Services.NetworkService.Instance;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps one subscription, since the constructor has already
            // subscribed and the page may appear more than once.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        private void NetworkService_NetworkListenerEvent()
        {
            // Any status other than full Internet, such as constrained or local access, counts as
            // offline here.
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

        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            // When online the click does nothing in this handler; when offline ShakeCommand gives
            // the feedback.
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
                return;
            }
        }
        /// <summary>
        /// Set on the first Back and never reset, so repeated taps cannot request removal of the
        /// same page twice.
        /// </summary>
        bool BackAction = false;
        void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }
        private void Ahora_Tapped(object sender, EventArgs e)
        {
            // The popup is pushed only if no popup of exactly this type is already on the stack,
            // so quick double taps do not open duplicates.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(DirectionsTaxi)) == null)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new DirectionsTaxi(), true);
            }
        }
        private void Programar_Tapped(object sender, EventArgs e)
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(ProgramTaxi)) == null)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ProgramTaxi(), true);
            }
        }
    }
}
