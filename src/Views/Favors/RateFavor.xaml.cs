/*
 * A popup page that collects a score for each rating category, plus a general comment, for one
 * service and sends them to the backend. The constructor loads the categories into a
 * RateFavorViewModel that serves as the binding context. Tapping a star label updates the matching
 * category's star images and numeric score. The continue button checks that every category has a
 * score, builds a CalificacionesRegistro and sends it through one of two CoreController calls
 * chosen by the service type. Two boolean flags stop repeated back and submit actions while one is
 * in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Models.Calificaciones;
using Velnobex.ViewModels.Favors;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RateFavor : Rg.Plugins.Popup.Pages.PopupPage
    {
        private ICommand backCommand;
        /// <summary>
        /// Set on the first back action and never cleared, so later back commands on the same page
        /// instance do nothing.
        /// </summary>
        private Boolean backAction;

        public ICommand BackCommand
        {
            get => backCommand;
            set
            {
                if (Equals(backCommand, value))
                    return;
                backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }
        public Boolean BackAction
        {
            get => backAction;

            // Private so that only Back can change it; the setter raises change notification only
            // when the value actually differs.
            private set
            {
                if (backAction == value)
                    return;
                backAction = value;
                OnPropertyChanged(nameof(BackAction));
            }
        }
    
        private readonly RateFavorViewModel _ViewModel;
        /// <summary>
        /// Submit guard: true while a send is in progress, reset on every finished path, including
        /// the catch block.
        /// </summary>
        private Boolean ContinueAction = false;
        private readonly Int64 IdServicio;
        private readonly Int64 IdTipoServicio;

        public RateFavor(List<TipoCalificacionServicio> listCalificaciones, Int64 idServicio, Int32 idTipoServicio)
        {
            InitializeComponent();
            // BackCommand is set before BindingContext, so it calls OnPropertyChanged while the
            // page is still its own context.
            BackCommand = new Command(Back);
            IdServicio = idServicio;
            IdTipoServicio = idTipoServicio;
            // The view model is both the binding context and the source the handlers read, so star
            // taps and the submit see the same CalificacionUI objects.
            BindingContext = _ViewModel = new RateFavorViewModel();
            _ViewModel.LoadCalificaciones(listCalificaciones);

        }
        private void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                // Closes the popup named calificaciones in XAML. The returned task is not awaited.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(calificaciones);

            }
        }
        private void QualifyTrip_Tapped(object sender, EventArgs e)
        {
            Label item = sender as Label;
            // The tapped label's first gesture recognizer must carry the category's CalificacionUI
            // as its CommandParameter. The match is then made by IdCalificacion against the view
            // model's list.
            RateFavorViewModel.CalificacionUI itemIterativo = ((TapGestureRecognizer)item.GestureRecognizers[0]).CommandParameter as RateFavorViewModel.CalificacionUI;
            RateFavorViewModel.CalificacionUI model = _ViewModel.Calificaciones.ToList().Find(x=> x.IdCalificacion == itemIterativo.IdCalificacion);

            // The AutomationId "starN" fills stars 1..N, empties the rest and sets the score to
            // 2×N. For example, star3 gives three full stars, two empty ones and Calificacion = 6.
            // Any other id leaves the model unchanged.
            switch (item.AutomationId)
            {
                case "star1":
                    model.Star1 = (String)Application.Current.Resources["StarFull"];
                    model.Star2 = (String)Application.Current.Resources["StarEmpty"];
                    model.Star3 = (String)Application.Current.Resources["StarEmpty"];
                    model.Star4 = (String)Application.Current.Resources["StarEmpty"];
                    model.Star5 = (String)Application.Current.Resources["StarEmpty"];
                    model.Calificacion = 2;
                    break;
                case "star2":
                    model.Star1 = (String)Application.Current.Resources["StarFull"];
                    model.Star2 = (String)Application.Current.Resources["StarFull"];
                    model.Star3 = (String)Application.Current.Resources["StarEmpty"];
                    model.Star4 = (String)Application.Current.Resources["StarEmpty"];
                    model.Star5 = (String)Application.Current.Resources["StarEmpty"];
                    model.Calificacion =  4;
                    break;
                case "star3":
                    model.Star1 = (String)Application.Current.Resources["StarFull"];
                    model.Star2 = (String)Application.Current.Resources["StarFull"];
                    model.Star3 = (String)Application.Current.Resources["StarFull"];
                    model.Star4 = (String)Application.Current.Resources["StarEmpty"];
                    model.Star5 = (String)Application.Current.Resources["StarEmpty"];
                    model.Calificacion = 6;
                    break;
                case "star4":
                    model.Star1 = (String)Application.Current.Resources["StarFull"];
                    model.Star2 = (String)Application.Current.Resources["StarFull"];
                    model.Star3 = (String)Application.Current.Resources["StarFull"];
                    model.Star4 = (String)Application.Current.Resources["StarFull"];
                    model.Star5 = (String)Application.Current.Resources["StarEmpty"];
                    model.Calificacion = 8;
                    break;
                case "star5":
                    model.Star1 = (String)Application.Current.Resources["StarFull"];
                    model.Star2 = (String)Application.Current.Resources["StarFull"];
                    model.Star3 = (String)Application.Current.Resources["StarFull"];
                    model.Star4 = (String)Application.Current.Resources["StarFull"];
                    model.Star5 = (String)Application.Current.Resources["StarFull"];
                    model.Calificacion = 10;
                    break;
                default:
                    break;
            }
           

        }
        private async void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Ignores taps while an earlier submit is still running. Every branch below clears
                // the flag when it ends.
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // A score of 0 marks an unrated category, since star taps only assign 2 to 10.
                    // One unrated category is enough to block sending and show an error.
                    if (_ViewModel.Calificaciones.ToList().Find(x => x.Calificacion == 0) != null)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona todas las calificaciones.", Views.Popups.Type.Error));
                        ContinueAction = false;
                    }
                    else
                    {
                        CalificacionesRegistro calificacion = new CalificacionesRegistro();
                        List<CalificacionServicioRegistro> listCalToSend = new List<CalificacionServicioRegistro>();

                        // Copies each category's id, score and comment into the outgoing list, in
                        // the view model's order.
                        _ViewModel.Calificaciones.ForEach(c =>
                        {
                            listCalToSend.Add(new CalificacionServicioRegistro
                            {
                                id_tipo_calificacion = c.IdCalificacion,
                                calificacion = c.Calificacion,
                                comentario = c.Comentario
                            });
                        });

                        calificacion.Calificaciones = listCalToSend;
                        // The general comment comes from the comentariGeneral element defined in
                        // XAML.
                        calificacion.comentarioSugerencia = comentariGeneral.Text;
                        calificacion.id_servicio = IdServicio;

                        // IdTipoServicio is widened from the Int32 constructor argument, so the
                        // literal 2 compares as a long. Type 2 goes through SendCalificacionEnvio;
                        // every other type falls through to SendCalificacionFavor.
                        if (IdTipoServicio.Equals(2))
                        {
                            Transaction<Transaction<Boolean>> jacomereloquequiera = await CoreController.SendCalificacionEnvio(calificacion);

                            // Success needs both the outer transaction to succeed and its inner
                            // Boolean result to be true. Otherwise the popup stays open so the
                            // user can try again.
                            if (jacomereloquequiera.IsSuccess() && jacomereloquequiera.Result.Result)
                            {
                                // The rating popup is removed before the success alert is pushed,
                                // so the alert is not stacked on top of it.
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(calificaciones);
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Calificación enviada correctamente.", Views.Popups.Type.Success));
                                ContinueAction = false;
                            }
                            else
                            {
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al enviar la califiación.", Views.Popups.Type.Error));
                                ContinueAction = false;
                            }
                            // Returns here so the favor endpoint below is not also called for type
                            // 2.
                            return;
                        }
                        

                        Transaction<Transaction<Boolean>> jacome = await CoreController.SendCalificacionFavor(calificacion);

                        // Same two-level success check as the type 2 branch.
                        if (jacome.IsSuccess() && jacome.Result.Result)
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(calificaciones);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Calificación enviada correctamente.", Views.Popups.Type.Success));
                            ContinueAction = false;
                        }
                        else
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al enviar la califiación.", Views.Popups.Type.Error));
                            ContinueAction = false;
                        }

                        return;

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation, sending or popup navigation is logged with the
                // device info, the class and the method name. Clearing ContinueAction then allows
                // another attempt.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, nameof(RateFavor), nameof(btnContinuar_Clicked)));
                ContinueAction = false;
                return;
            }
        }

        /// <summary>
        /// A right swipe closes the page only on iOS. On other platforms the swipe is ignored, and
        /// it does not set BackAction.
        /// </summary>
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                }

            }
        }

    }
}
