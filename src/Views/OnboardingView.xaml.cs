/*
 * Drives the onboarding carousel page: the main button moves the carousel forward one item at a
 * time, and the item-changed handler relabels that button "Iniciar" on the last item. That label
 * text is what the click handler reads to choose between advancing and replacing this page with
 * LoginPage. A tap gesture and the back button also replace it with LoginPage.
 */
using System.Linq;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingView : ContentPage
    {
        OnboardingViewModel _ViewModel;
        /// <summary>
        /// These flags are set while a navigation await is pending, so repeated taps don't push
        /// several login pages.
        /// </summary>
        bool CrearCuentaAction;
        bool LoginAction;
        public OnboardingView() 
        {
            InitializeComponent();
            this.BindingContext = _ViewModel = new OnboardingViewModel();
        }

        //Navegacion a login 
        async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (!LoginAction)
            {
                LoginAction = true;
                await Navigation.PushAsync(new LoginPage());
                // Removing this page after the push leaves LoginPage with no onboarding page
                // beneath it in the stack.
                Navigation.RemovePage(this);
                LoginAction = false;
            }
        }

        //Crear cuenta
        async void btnCrearCuenta_Clicked(object sender, System.EventArgs e)
        {
            if(lblBtn.Text.Equals("Iniciar") && !CrearCuentaAction)
            {
                CrearCuentaAction = true;
                await Navigation.PushAsync(new LoginPage());
                Navigation.RemovePage(this);
                CrearCuentaAction = false;
                return;
            }

            var posicion = CarouselOnBoarding.Position; ;

            // This compares against the last item's index field, so on the final item the button
            // does nothing more.
            if (posicion == _ViewModel.ItemOB.Last().index)
                return;

            CarouselOnBoarding.Position = posicion + 1;
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PushAsync(new LoginPage());
            Navigation.RemovePage(this);

            return !base.OnBackButtonPressed();
        }

        private void CarouselOnBoarding_PositionChanged(object sender, PositionChangedEventArgs e)
        {

        }

        private void CarouselOnBoarding_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            var last = _ViewModel.ItemOB.Last().index;
            if ((e.CurrentItem as Onboarding).index.Equals(last))
            {
                lblBtn.Text = "Iniciar";
                return;
            }

            lblBtn.Text = "Continuar";
        }
    }
}
