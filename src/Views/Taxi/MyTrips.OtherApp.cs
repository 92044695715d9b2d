/*
 * Popup page that shows one trip's data by binding it to its myTrips element.
 */
using Rg.Plugins.Popup.Pages;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi {
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class MyTrips : PopupPage {
        public MyTrips(tripTaxiData myTripsPop) {
            InitializeComponent();
            // Must follow InitializeComponent, which creates myTrips.
            this.myTrips.BindingContext = myTripsPop;
        }
    }
}
