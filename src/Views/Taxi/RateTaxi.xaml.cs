/*
 * Shows a popup where the user rates a taxi service on several categories with one to five stars
 * and can add a general comment before sending the ratings. The constructor loads the categories
 * into a RateTaxiViewModel that is also the binding context, so star taps change the same items
 * the view shows. A NetworkService singleton event swaps the main content for a no-internet panel,
 * and the subscription is managed across appearing and disappearing. On continue, the ratings are
 * checked, built into a request and sent through CoreController, and the result decides between a
 * thank-you popup and an error alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models.Calificaciones;
using Velnobex.ViewModels.Taxi;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Velnobex.Views.Taxi
{
    public partial class RateTaxi : PopupPage
    {
        #region ShakeCommand

        /// <summary>
        /// Must be assigned before the retry button is used offline, because TryConnection_Clicked
        /// executes it directly.
        /// </summary>
        ICommand shakeCommand;

        public ICommand ShakeCommand
        {
            get => shakeCommand;
            set
            {
                // Assigning the same instance again raises no PropertyChanged.
                if (Equals(shakeCommand, value))
                    return;

                shakeCommand = value;
                OnPropertyChanged(nameof(ShakeCommand));
            }
        }
        #endregion
        int IdTaxi;
        /// <summary>
        /// Set while a submission is running or has succeeded, so repeated taps on continue do
        /// nothing.
        /// </summary>
        bool ContinueAction;
        RateTaxiViewModel _ViewModel;
        Services.NetworkService NetworkService;
        public RateTaxi(List<TipoCalificacionServicio> listCalificaciones, int idTaxi)
        {
            InitializeComponent();
            IdTaxi = idTaxi;
            BindingContext = _ViewModel = new RateTaxiViewModel();
            _ViewModel.LoadCalificaciones(listCalificaciones);
            NetworkService = Services.NetworkService.Instance;
            // The constructor subscribes once, and OnAppearing subscribes again after removing the
            // handler.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing first means the handler is never attached twice, whether the popup appears
            // for the first time or comes back after being hidden.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches from the singleton so a hidden popup no longer toggles its panels.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        private void NetworkService_NetworkListenerEvent()
        {
            // Only full Internet access counts as online; every other NetworkAccess value shows
            // the NoInternet panel.
            if (NetworkService.NetworkStatus == Xamarin.Essentials.NetworkAccess.Internet)
            {
                ContentMain.IsVisible = true;
                NoInternet.IsVisible = false;
            }
            else
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
            }
        }
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            // When the network is back, this does nothing; the panels are switched by the network
            // event, not by this button.
            if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
                ShakeCommand.Execute(null);

        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        private void QualifyTrip_Tapped(object sender, EventArgs e)
        {
            var starSelected = sender as Label;
            // Gets the rated category from the CommandParameter of the label's first gesture
            // recognizer, so each star label needs a TapGestureRecognizer at index 0 bound to its
            // CalificacionUI.
            var viewModel = (RateTaxiViewModel.CalificacionUI)(starSelected.GestureRecognizers[0] as TapGestureRecognizer).CommandParameter;
            // Finds the category by IdCalificacion in the view model's collection.
            var item = _ViewModel.Calificaciones.ToList().Find(x => x.IdCalificacion == viewModel.IdCalificacion);

            // Star N fills stars 1 to N, empties the rest and sets the score to twice N, so star3
            // gives three full stars and 6, and star5 gives 10. Any other AutomationId changes
            // nothing.
            switch (starSelected.AutomationId)
            {
                case "star1":
                    item.Star1 = (string)Application.Current.Resources["StarFull"];
                    item.Star2 = (string)Application.Current.Resources["StarEmpty"];
                    item.Star3 = (string)Application.Current.Resources["StarEmpty"];
                    item.Star4 = (string)Application.Current.Resources["StarEmpty"];
                    item.Star5 = (string)Application.Current.Resources["StarEmpty"];
                    item.Calificacion = 2;
                    break;
                case "star2":
                    item.Star1 = (string)Application.Current.Resources["StarFull"];
                    item.Star2 = (string)Application.Current.Resources["StarFull"];
                    item.Star3 = (string)Application.Current.Resources["StarEmpty"];
                    item.Star4 = (string)Application.Current.Resources["StarEmpty"];
                    item.Star5 = (string)Application.Current.Resources["StarEmpty"];
                    item.Calificacion = 4;
                    break;
                case "star3":
                    item.Star1 = (string)Application.Current.Resources["StarFull"];
                    item.Star2 = (string)Application.Current.Resources["StarFull"];
                    item.Star3 = (string)Application.Current.Resources["StarFull"];
                    item.Star4 = (string)Application.Current.Resources["StarEmpty"];
                    item.Star5 = (string)Application.Current.Resources["StarEmpty"];
                    item.Calificacion = 6;
                    break;
                case "star4":
                    item.Star1 = (string)Application.Current.Resources["StarFull"];
                    item.Star2 = (string)Application.Current.Resources["StarFull"];
                    item.Star3 = (string)Application.Current.Resources["StarFull"];
                    item.Star4 = (string)Application.Current.Resources["StarFull"];
                    item.Star5 = (string)Application.Current.Resources["StarEmpty"];
                    item.Calificacion = 8;
                    break;
                case "star5":
                    item.Star1 = (string)Application.Current.Resources["StarFull"];
                    item.Star2 = (string)Application.Current.Resources["StarFull"];
                    item.Star3 = (string)Application.Current.Resources["StarFull"];
                    item.Star4 = (string)Application.Current.Resources["StarFull"];
                    item.Star5 = (string)Application.Current.Resources["StarFull"];
                    item.Calificacion = 10;
                    break;
            }
        }

        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // Because a tap always sets a score from 2 to 10, a score of 0 means that
                    // category was never rated.
                    if (_ViewModel.Calificaciones.ToList().Find(x => x.Calificacion == 0) != null)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Selecciona todas las calificaciones.", Popups.Type.Error, false), true);
                        // Cleared so the user can rate the missing categories and press continue
                        // again.
                        ContinueAction = false;
                        return;
                    }
                    List<CalificacionServicioRegistroTaxi> listCalToSend = new List<CalificacionServicioRegistroTaxi>();
                    // Each category becomes one record that carries its score, its comment, the
                    // taxi id as id_servicio and a fixed id_tipo_servicio of 4.
                    _ViewModel.Calificaciones.ForEach(c => listCalToSend.Add(new CalificacionServicioRegistroTaxi
                    {
                        id_tipo_calificacion = c.IdCalificacion,
                        calificacion = c.Calificacion,
                        comentario = c.Comentario,
                        id_servicio = IdTaxi,
                        id_tipo_servicio = 4
                    }));

                    // The request combines the per-category records with the general comment typed
                    // in comentariGeneral.
                    var RateTaxi = await CoreController.SendRateTaxi(new CalificacionTaxiRegistro
                    {
                        calificacion = listCalToSend,
                        comentario = comentariGeneral.Text,
                        id_servicio = IdTaxi
                    });
                    // Success needs both a successful call and a true result from the server.
                    // ContinueAction stays set afterwards, so the same ratings cannot be sent
                    // twice.
                    if (RateTaxi.IsSuccess() && RateTaxi.Result.Result)
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new GratitudeTaxi(), true);
                    else
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error al enviar las califiaciones.", Popups.Type.Error, false), true);
                        // Cleared after a failed send so the user can try again.
                        ContinueAction = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with device information and the method name, and no
                // alert is shown.
                var resultado = CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "RateTaxi", "btnContinuar_Clicked"));
            }
        }
    }
}
