/*
 * Declares the popup page's state: booking and password lists, a places request, collections of
 * accounts and locations, and a cancellation source for place requests.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using FFImageLoading.Forms;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Velnobex.Services;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Location = Velnobex.Assets.RestClasses.Location;

namespace Velnobex.Views.Redesign.Popups
{
    public partial class SearchPage : PopupPage
    {
        private List<CheckoutBookingDTO> checks;
        private PlacesRequest googlePlacesRequest;
        /// <summary>
        /// Starts as null, unlike listOfPlaces, until something assigns it.
        /// </summary>
        private ObservableCollection<AccountDTO> listOfPeople;
        /// <summary>
        /// Created empty with the page, so it is non-null from construction.
        /// </summary>
        private ObservableCollection<Location> listOfPlaces = new ObservableCollection<Location>();
        /// <summary>
        /// Constructed with the page, so its token can be read from the start without a null check.
        /// </summary>
        private CancellationTokenSource objPlaceRequestTokenSource = new CancellationTokenSource();

        private List<PasswordsDTO> passwords;
    }
}
