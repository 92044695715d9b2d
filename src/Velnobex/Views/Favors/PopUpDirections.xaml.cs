/*
 * Lets the user pick one client address from ListDirectionsViewModel or the map option, then
 * reports the choice to the code that opened the popup. Tapping an address runs DirectionCommand
 * and tapping the map runs OpenMapCommand. Each command restyles the items so only the chosen one
 * is bold, arms the accept button and records the choice. The accept handler closes the popup and
 * raises DirectionSelectedEvent with the stored address, or MapaSelectedEvent when the map was the
 * last pick.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpDirections : Rg.Plugins.Popup.Pages.PopupPage
    {
        ICommand _openMapCommand;
        /// <summary>
        /// The setter ignores an equal value and otherwise raises a change notification so bindings
        /// pick up the new command.
        /// </summary>
        public ICommand OpenMapCommand
        {
            get
            {
                return _openMapCommand;
            }
            set
            {
                if (Equals(_openMapCommand, value))
                {
                    return;
                }

                _openMapCommand = value;

                OnPropertyChanged("OpenMapCommand");
            }
        }


        ICommand _directionCommand;
        /// <summary>
        /// Uses the same change-only notification; the command expects the tapped DireccionCliente
        /// as its parameter.
        /// </summary>
        public ICommand DirectionCommand
        {
            get
            {
                return _directionCommand;
            }
            set
            {
                if (Equals(_directionCommand, value))
                {
                    return;
                }

                _directionCommand = value;

                OnPropertyChanged("DirectionCommand");
            }
        }

        private ListDirectionsViewModel _ViewModel;

        public PopUpDirections()
        {
            InitializeComponent();

            BindingContext = _ViewModel = new ListDirectionsViewModel();

            OpenMapCommand = new Command(OpenMap);
            DirectionCommand = new Command(DirectionSelected);

            // Unsubscribing here means the button has no accept handler from this code until an
            // address or the map is chosen.
            btnAceptar.Clicked -= btnAceptar_Clicked;
        }

        private void DirectionSelected(object obj)
        {
            // A null parameter, or one that is not a DireccionCliente, leaves all state unchanged.
            DireccionCliente direccion = obj as DireccionCliente;

            if (direccion != null)
            {
                MapSelected = false; 
                frameMapa.BorderColor = Color.Transparent;
                lblMapa.Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"];

                // Clearing every address first keeps at most one highlighted before the chosen one
                // gets the bold style and black border.
                _ViewModel.Direccions.ForEach(d => { d.ColorFrameBorder = Color.Transparent; d.FontFamilyDirection = (Style)Application.Current.Resources["Label-Palanquin-Regular"]; });

                direccion.FontFamilyDirection = (Style)Application.Current.Resources["Label-Palanquin-Bold"];
                direccion.ColorFrameBorder = (Color)Color.Black;

                // Each selection adds the handler again, so one tap can run it several times; the
                // DirectionAction guard lets only the first run act.
                btnAceptar.Clicked += btnAceptar_Clicked;
                btnAceptar.BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"];

                DireccionClienteSelected = direccion;
            }
        }

        bool MapSelected;
        private void OpenMap(object obj)
        {
            // The stored address is kept here, so btnAceptar_Clicked must test MapSelected before
            // using DireccionClienteSelected.
            _ViewModel.Direccions.ForEach(d => { d.ColorFrameBorder = Color.Transparent; d.FontFamilyDirection = (Style)Application.Current.Resources["Label-Palanquin-Regular"]; });
            lblMapa.Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"];

            MapSelected = true;

            btnAceptar.Clicked += btnAceptar_Clicked;
            btnAceptar.BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"];
        }

        public delegate void DirectionSelectedE(DireccionCliente direccionCliente);
        public event DirectionSelectedE DirectionSelectedEvent;

        public delegate void MapaSelected();
        public event MapaSelected MapaSelectedEvent;

        private void btnClose_Clicked(object sender, EventArgs e)
        {
            // Closes without raising either selection event.
            PopupNavigation.Instance.PopAsync(true);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        DireccionCliente DireccionClienteSelected;

        bool DirectionAction, MapAction;

        protected override void OnAppearing()
        {
            // Resetting the guard lets the accept button act again each time the popup is shown.
            DirectionAction = false;
            MapAction = false;
            base.OnAppearing();
        }
        private async void btnAceptar_Clicked(object sender, EventArgs e)
        {
            if (!DirectionAction)
            {
                DirectionAction = true;

                // With nothing chosen, the guard is reopened so the user can retry after the
                // alert.
                if (DireccionClienteSelected == null && !MapSelected)
                {
                    DirectionAction = false;
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección", Views.Popups.Type.Error, false), true);
                }
                else
                {
                    if (MapSelected)
                    {
                        MapAction = true;
                        PopupNavigation.Instance.PopAsync(true);
                        MapaSelectedEvent?.Invoke();
                    }
                    else
                    {
                        PopupNavigation.Instance.PopAsync(true);
                        DirectionSelectedEvent?.Invoke(DireccionClienteSelected);
                    }
                }
            }
        }
    }
}
