/*
 * Shows a popup that broadcasts an "Actualizar" message as soon as it is built. Tapping status
 * closes it and opens MyOrdersPage as a scaled popup, and the OpenPage flag lets this happen only
 * once. On iOS a downward swipe closes it. When it disappears, it takes the first NegocioPage out
 * of the navigation stack.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcceptedPage : PopupPage
    {
        /// <summary>
        /// Set on the first tap and never cleared, so later taps on this instance do nothing.
        /// </summary>
        bool OpenPage;
        public AcceptedPage()
        {
            InitializeComponent();
            SendMessage();
        }

        async void Status_Clicked(object sender, System.EventArgs e)
        {
            if (OpenPage) return;
            OpenPage = true;
            // This removal is not awaited, so the push below can start before the popup has
            // closed.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
            var page = new Popups.MyOrdersPage(true);
            page.Animation = CreateAnimation();
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page);
        }
        void SendMessage()
        {
            // The string itself is the sender, so subscribers must use string as their sender
            // type.
            MessagingCenter.Send<string>("Actualizar", "Actualizar");
        }

        IPopupAnimation CreateAnimation()
        {
            // The animation grows and shrinks from 1.2 scale at the centre over 400 ms, and the
            // background does not animate.
            return new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 400,
                DurationOut = 400,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };
        }

        void SwipeGestureRecognizer_Swiped(System.Object sender, Xamarin.Forms.SwipedEventArgs e)
        {
            if(e.Direction == SwipeDirection.Down)
            {
                // Other platforms ignore a downward swipe.
                if (Device.RuntimePlatform == "iOS")
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
        }

        protected override void OnDisappearing()
        {

            var page = Navigation.NavigationStack.ToList().Find(x => x.GetType() == typeof(Redesign.NegocioPage));
            if (page != null)
            {
                // Any exception from the removal is swallowed, so base.OnDisappearing still runs.
                try
                {
                    Navigation.RemovePage(page);
                }
                catch (Exception)
                {

                }
            }
            base.OnDisappearing();
        }
    }
}
