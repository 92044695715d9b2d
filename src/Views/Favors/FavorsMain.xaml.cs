/*
 * Offers two services on one page, each opened by tapping a frame. Availability is read once, at
 * construction, from the stored app configuration. A tap on an unavailable service shows a notice
 * popup; otherwise it opens the matching directions page. Network events switch between the
 * ContentMain and NoInternet panels. The handler is attached in the constructor and again in
 * OnAppearing, and detached in OnDisappearing.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Velnobex.Behaviors;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views.Popups.Notify;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavorsMain : ContentPage
    {
        /// <summary>
        /// Set by Back so the page is removed only once, however often the command fires; nothing
        /// resets it.
        /// </summary>
        bool BackAction;

        /// <summary>
        /// Only GetStatusService writes these; they default to false, so a service is treated as
        /// unavailable unless the configuration marks it active.
        /// </summary>
        bool AvailableFavor, AvailableEnvio;

        NetworkService NetworkService;

        ICommand shakeCommand;

        ICommand backCommand;

        /// <summary>
        /// TryConnection_Clicked calls Execute on this, so it must hold a command before that
        /// button is pressed while offline; the equality check skips a redundant PropertyChanged.
        /// </summary>
        public ICommand ShakeCommand
        {
            get { return shakeCommand; }
            set
            {
                if (Equals(shakeCommand, value))
                    return;

                shakeCommand = value;
                OnPropertyChanged(nameof(ShakeCommand));
            }
        }

        public ICommand BackCommand
        {
            get { return backCommand; }
            set
            {
                if (Equals(backCommand, value))
                    return;

                backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public FavorsMain()
        {
            InitializeComponent();

            BackCommand = new Command(Back);

            /*Manejo de conectividad de internet*/
            NetworkService = NetworkService.Instance;
            // GetStatusService runs only here, so availability stays fixed for the life of this
            // page instance.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
            GetStatusService();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps a single subscription, because the constructor already
            // attached one and OnAppearing can run many times.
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
            // Any status other than NetworkAccess.Internet, such as None or ConstrainedInternet,
            // shows the offline panel.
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

        void Back(object obj)
        {
            if (!BackAction)
            {

                BackAction = true;
                Navigation.RemovePage(this);
            }
        }

        /// <summary>
        /// The frame is disabled while the awaits run so repeated taps do nothing, and both
        /// branches enable it again afterwards.
        /// </summary>
        async void Favor_Tapped(object sender, EventArgs e)
        {
            ((Frame)sender).IsEnabled = false;

            if (!AvailableFavor)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new NotifyDialog("Lo sentimos, este servicio no se encuentra disponible en tu zona", "ic_error"));

                ((Frame)sender).IsEnabled = true;
            }
            else
            {
                // A DirectionsFavor already on the main navigation stack is not pushed a second
                // time; in that case the tap only re-enables the frame.
                var PageFavor = Application.Current.MainPage.Navigation.NavigationStack.ToList().Find(x => x.GetType() == typeof(DirectionsFavor));

                if (PageFavor == null)
                {                  
                    await Navigation.PushAsync(new DirectionsFavor());
                }

                ((Frame)sender).IsEnabled = true;
            }            
        }

        /// <summary>
        /// Follows Favor_Tapped, but the shipping page opens as an animated popup instead of a
        /// pushed page.
        /// </summary>
        async void Envio_Tapped(object sender, EventArgs e)
        {
            if (!AvailableEnvio)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new NotifyDialog("Lo sentimos, este servicio no se encuentra disponible en tu zona", "ic_error"));

                ((Frame)sender).IsEnabled = true;
            }
            else
            {
                var PageEnvio = Application.Current.MainPage.Navigation.NavigationStack.ToList().Find(x => x.GetType() == typeof(DirectionsShipping));

                if (PageEnvio == null)
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new DirectionsShipping(), true);

                ((Frame)sender).IsEnabled = true;                
            }            
        }

        void TryConnection_Clicked(object sender, EventArgs e)
        {
            // Online taps do nothing here, because the network event handler has already restored
            // the content.
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
            }
        }

        void GetStatusService()
        {
            // A thrown exception is swallowed and leaves both flags at false.
            try
            {
                // If no record's ID matches AppEnvironment.IdSocio, info is null, and the ?. and
                // ?? operators leave both flags false.
                var info = ConfiguracionesAppDAO.Instance.Collection.FindOne(x => x.ID == AppEnvironment.IdSocio);
                // Both flags come from the single entry with idTipoServicio 3, so they always hold
                // the same value.
                var FavorService = info?.listaServicios.Find(x => x.idTipoServicio == 3);

                AvailableFavor = FavorService?.activo ?? false;

                AvailableEnvio = FavorService?.activo ?? false;
            }
            catch (Exception)
            {
            }
        }

        void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only a right swipe on iOS removes the page, and BackAction is not set by this path.
            if (e.Direction == SwipeDirection.Right)
            {
                if (Device.RuntimePlatform == "iOS")
                    this.Navigation.RemovePage(this);
            }
        }
    }
}
