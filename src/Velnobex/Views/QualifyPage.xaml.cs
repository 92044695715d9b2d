/*
 * Shows a popup where the customer rates an order's food, delivery person and service on five
 * stars each. Each rating is kept as a score from 0 to 10, where 0 means not rated. The
 * constructor loads any ratings already on the order, draws them with SetStars and locks the rows
 * that have them. After that, star taps overwrite the three scores at two points per star.
 * Qualify_Clicked checks the scores through IsQualifyCorrect and sends them, with the three
 * comment texts, through CoreController.QualifyProducto; on success it shows the shared dialog,
 * and dismissing that dialog also removes this page.
 */
using System;
using Plugin.FacebookClient.Helpers;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualifyPage : PopupPage
    {
        //Variables
        int calificacionComida = 0;
        /// <summary>
        /// All three scores, including the food score above, run from 0 to 10 with 0 meaning not
        /// yet rated; a star tap stores twice the star's position, so the third star gives 6, and
        /// IsQualifyCorrect rejects any score still at 0 (the delivery score only for home
        /// delivery).
        /// </summary>
        int calificacionServicio = 0;
        int calificacionRepartidor = 0;
        /// <summary>
        /// Order being rated, given to the constructor; it supplies the delivery mode, any earlier
        /// ratings, and the order and branch ids sent with the new rating.
        /// </summary>
        PedidoResumenCliente pedido;

        /// <summary>
        /// Success dialog, created once in the constructor and pushed by Qualify_Clicked; its
        /// Confirm and Disappearing handlers are wired once, so every push of this same instance
        /// reuses them.
        /// </summary>
        AlertDialog dialog;
        /// <summary>
        /// Icon strings for the empty and filled star, read from the application resources when the
        /// page is constructed and assigned to the star labels' Text by every star-drawing method.
        /// </summary>
        string starEmpty = (string)Application.Current.Resources["MB_STAR_EMPTY"];//Star icon
        string starFull = (string)Application.Current.Resources["MB_STAR_FILL"];//Star icon

        /// <summary>
        /// Submission guard for Qualify_Clicked: cleared when a submission starts, set back to true
        /// only when validation or the server call fails, so after a successful submission the
        /// button does nothing more.
        /// </summary>
        bool btnQualifyEnabled = true;
        /// <summary>
        /// The order is stored before SetQualify runs because SetQualify reads it, and SetQualify
        /// must follow InitializeComponent because it touches the named controls that
        /// InitializeComponent creates.
        /// </summary>
        public QualifyPage(PedidoResumenCliente pedido)
        {
            this.pedido = pedido;
            InitializeComponent();
            SetQualify();
            dialog = new AlertDialog();
            dialog.Confirm += Dialog_Confirm;
            dialog.Disappearing += Dialog_Disappearing;
            comentarioComida.Unfocused += ComentarioComida_Unfocused;
            comentarioRepartidor.Unfocused += ComentarioRepartidor_Unfocused;
            comentarioServicio.Unfocused += ComentarioServicio_Unfocused;
        }

        /// <summary>
        /// Once the service comment box loses focus, waits 300 ms, shows the test view, then hides
        /// it one second later; both timer callbacks return false, so each fires only once per
        /// focus loss.
        /// </summary>
        private void ComentarioServicio_Unfocused(object sender, FocusEventArgs e)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () => {
                test.IsVisible = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                    test.IsVisible = false;
                    return false;
                });
                return false;
            });
        }
        /// <summary>
        /// Same delayed one-second show and hide of the test view as the service handler, here for
        /// the delivery comment box.
        /// </summary>
        private void ComentarioRepartidor_Unfocused(object sender, FocusEventArgs e)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () => {
                test.IsVisible = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                    test.IsVisible = false;
                    return false;
                });
                return false;
            });
        }
        /// <summary>
        /// Same delayed one-second show and hide of the test view, here for the food comment box.
        /// </summary>
        private void ComentarioComida_Unfocused(object sender, FocusEventArgs e)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () => {
                test.IsVisible = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                    test.IsVisible = false;
                    return false;
                });
                return false;
            });
        }

        /// <summary>
        /// Runs whenever the success dialog leaves the screen and removes this rating page with
        /// animation, so closing the dialog also ends the rating flow.
        /// </summary>
        private void Dialog_Disappearing(object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        /// <summary>
        /// Only an Accept confirmation removes the dialog; any other confirmation value leaves it
        /// on screen.
        /// </summary>
        void Dialog_Confirm(CalificacionConfirm obj)
        {
            if(obj == CalificacionConfirm.Accept)
            {
                PopupNavigation.Instance.RemovePageAsync(dialog, true);
            }
        }


        /// <summary>
        /// Prepares the page from the order before it is shown; if the order is not home delivery,
        /// the delivery person section is hidden and IsQualifyCorrect will not require that score.
        /// </summary>
        void SetQualify()
        {
            if(pedido.entregaDomicilio == false) 
            {
                InfoRepartidor.IsVisible = false;
            }
            // Earlier ratings are applied only when the order carries them; without them all
            // scores stay 0 and SetStars is not called here.
            if (pedido.EntregaCalificaciones != null)
            {
                calificacionComida = pedido.EntregaCalificaciones.productoCalificacion.Value;
                calificacionRepartidor = pedido.EntregaCalificaciones.repartidorCalificacion.Value;
                calificacionServicio = pedido.EntregaCalificaciones.servicioCalificacion.Value;
                // A score of 0 counts as unrated, so that row stays enabled; for example, food 8,
                // delivery 0 and service 6 disable only the food and service rows, letting the
                // customer rate just the delivery person.
                if(calificacionComida > 0) 
                {
                    stlProducto.IsEnabled = false;
                }
                if(calificacionRepartidor > 0)
                {
                    stlRepartidor.IsEnabled = false;
                }
                if (calificacionServicio > 0)
                {
                    stlServicio.IsEnabled = false;
                }
                SetStars();
            }
        }


        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
        }



        /// <summary>
        /// Draws each stored score as five star icons: 1 and 2 show one star, 3 and 4 two, 5 and 6
        /// three, 7 to 9 four, and 10 five. Any other value, including 0, negatives and anything
        /// above 10, empties all five stars and resets that score to 0, so IsQualifyCorrect will
        /// then ask for a rating. The three switches are independent and handle food, delivery and
        /// service in turn.
        /// </summary>
        private void SetStars() {

            // ESTRELLA COMIDA

            switch (calificacionComida)
            {
                case 1:
                    Star1.Text = starFull;
                    Star2.Text = starEmpty;
                    Star3.Text = starEmpty;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 1;
                    break;
                // A 2 is what a tap on the first star stores, so a reloaded score from a tap
                // redraws the same single star.
                case 2:
                    Star1.Text = starFull;
                    Star2.Text = starEmpty;
                    Star3.Text = starEmpty;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 2;
                    break;
                case 3:
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starEmpty;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 3;
                    break;
                case 4:
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starEmpty;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 4;
                    break;
                case 5:
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starFull;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 5;
                    break;
                case 6:
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starFull;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 6;
                    break;
                case 7:
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starFull;
                    Star4.Text = starFull;
                    Star5.Text = starEmpty;
                    calificacionComida = 7;
                    break;
                case 8:
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starFull;
                    Star4.Text = starFull;
                    Star5.Text = starEmpty;
                    calificacionComida = 8;
                    break;
                // A 9 can only come from stored data, since taps give even scores, and it is drawn
                // as four stars like 7 and 8.
                case 9:
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starFull;
                    Star4.Text = starFull;
                    Star5.Text = starEmpty;
                    calificacionComida = 9;
                    break;
                case 10:
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starFull;
                    Star4.Text = starFull;
                    Star5.Text = starFull;
                    calificacionComida = 10;
                    break;
                // Scores outside 1 to 10, such as 12 or -1, land here, and the food score becomes
                // 0.
                default:
                    Star1.Text = starEmpty;
                    Star2.Text = starEmpty;
                    Star3.Text = starEmpty;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 0;
                    break;
            }

            // ESTRELLA REPARTIDOR

            switch (calificacionRepartidor)
            {
                // Same score-to-star mapping as the food switch, applied to the R labels of the
                // delivery row.
                case 1:
                    Star1R.Text = starFull;
                    Star2R.Text = starEmpty;
                    Star3R.Text = starEmpty;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 1;
                    break;
                case 2:
                    Star1R.Text = starFull;
                    Star2R.Text = starEmpty;
                    Star3R.Text = starEmpty;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 2;
                    break;
                case 3:
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starEmpty;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 3;
                    break;
                case 4:
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starEmpty;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 4;
                    break;
                case 5:
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starFull;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 5;
                    break;
                case 6:
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starFull;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 6;
                    break;
                case 7:
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starFull;
                    Star4R.Text = starFull;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 7;
                    break;
                case 8:
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starFull;
                    Star4R.Text = starFull;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 8;
                    break;
                case 9:
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starFull;
                    Star4R.Text = starFull;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 9;
                    break;
                case 10:
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starFull;
                    Star4R.Text = starFull;
                    Star5R.Text = starFull;
                    calificacionRepartidor = 10;
                    break;
                // An out-of-range delivery score is reset to 0 here; IsQualifyCorrect requires a
                // delivery score only for home delivery orders.
                default:
                    Star1R.Text = starEmpty;
                    Star2R.Text = starEmpty;
                    Star3R.Text = starEmpty;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 0;
                    break;
            }

            // ESTRELLA SERVICIO

            switch (calificacionServicio)
            {
                // Same score-to-star mapping again, applied to the S labels of the service row.
                case 1:
                    Star1S.Text = starFull;
                    Star2S.Text = starEmpty;
                    Star3S.Text = starEmpty;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 1;
                    break;
                case 2:
                    Star1S.Text = starFull;
                    Star2S.Text = starEmpty;
                    Star3S.Text = starEmpty;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 2;
                    break;
                case 3:
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starEmpty;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 3;
                    break;
                case 4:
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starEmpty;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 4;
                    break;
                case 5:
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starFull;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 5;
                    break;
                case 6:
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starFull;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 6;
                    break;
                case 7:
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starFull;
                    Star4S.Text = starFull;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 7;
                    break;
                case 8:
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starFull;
                    Star4S.Text = starFull;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 8;
                    break;
                case 9:
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starFull;
                    Star4S.Text = starFull;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 9;
                    break;
                case 10:
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starFull;
                    Star4S.Text = starFull;
                    Star5S.Text = starFull;
                    calificacionServicio = 10;
                    break;
                default:
                    Star1S.Text = starEmpty;
                    Star2S.Text = starEmpty;
                    Star3S.Text = starEmpty;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 0;
                    break;

            }



        }

        /// <summary>
        /// Handles a tap on one of the food star labels. The label's AutomationId picks the star;
        /// the stars up to it are filled, the rest emptied, and the food score becomes twice its
        /// position, so star4 gives 8. The sender must be a Label. An AutomationId outside star1 to
        /// star5 leaves both the stars and the score unchanged.
        /// </summary>
        private void QualifyFood_Tapped(object sender, System.EventArgs e)
        {
            var action = (sender as Label).AutomationId;
            switch (action)
            {
                case "star1":
                    Star1.Text = starFull;
                    Star2.Text = starEmpty;
                    Star3.Text = starEmpty;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 2;
                    break;
                case "star2":
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starEmpty;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 4;
                    break;
                case "star3":
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starFull;
                    Star4.Text = starEmpty;
                    Star5.Text = starEmpty;
                    calificacionComida = 6;
                    break;
                case "star4":
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starFull;
                    Star4.Text = starFull;
                    Star5.Text = starEmpty;
                    calificacionComida = 8;
                    break;
                case "star5":
                    Star1.Text = starFull;
                    Star2.Text = starFull;
                    Star3.Text = starFull;
                    Star4.Text = starFull;
                    Star5.Text = starFull;
                    calificacionComida = 10;
                    break;
            }
        }
        /// <summary>
        /// Same two-points-per-star scheme as QualifyFood_Tapped for the service row, keyed by
        /// AutomationIds star1S to star5S; for example, star3S fills three stars and sets the
        /// service score to 6.
        /// </summary>
        private void QualifyService_Tapped(object sender, System.EventArgs e)
        {
            var action = (sender as Label).AutomationId;
            switch (action)
            {
                case "star1S":
                    Star1S.Text = starFull;
                    Star2S.Text = starEmpty;
                    Star3S.Text = starEmpty;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 2;
                    break;
                case "star2S":
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starEmpty;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 4;
                    break;
                case "star3S":
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starFull;
                    Star4S.Text = starEmpty;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 6;
                    break;
                case "star4S":
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starFull;
                    Star4S.Text = starFull;
                    Star5S.Text = starEmpty;
                    calificacionServicio = 8;
                    break;
                case "star5S":
                    Star1S.Text = starFull;
                    Star2S.Text = starFull;
                    Star3S.Text = starFull;
                    Star4S.Text = starFull;
                    Star5S.Text = starFull;
                    calificacionServicio = 10;
                    break;
            }
        }
        /// <summary>
        /// Same scheme for the delivery row, keyed by AutomationIds star1R to star5R; for example,
        /// star2R fills two stars and sets the delivery score to 4.
        /// </summary>
        private void QualifyRepartidor_Tapped(object sender, System.EventArgs e)
        {
            var action = (sender as Label).AutomationId;
            switch (action)
            {
                case "star1R":
                    Star1R.Text = starFull;
                    Star2R.Text = starEmpty;
                    Star3R.Text = starEmpty;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 2;
                    break;
                case "star2R":
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starEmpty;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 4;
                    break;
                case "star3R":
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starFull;
                    Star4R.Text = starEmpty;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 6;
                    break;
                case "star4R":
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starFull;
                    Star4R.Text = starFull;
                    Star5R.Text = starEmpty;
                    calificacionRepartidor = 8;
                    break;
                case "star5R":
                    Star1R.Text = starFull;
                    Star2R.Text = starFull;
                    Star3R.Text = starFull;
                    Star4R.Text = starFull;
                    Star5R.Text = starFull;
                    calificacionRepartidor = 10;
                    break;
            }
        }

        /// <summary>
        /// Closes this rating page from a tap gesture without sending anything to the server.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Sends the three scores and comments. The guard is cleared before validation, so a second
        /// click during the awaited server call returns at once; IsQualifyCorrect restores the
        /// guard itself when it rejects the input.
        /// </summary>
        private async void Qualify_Clicked(object sender, System.EventArgs e)
        {
            if(!btnQualifyEnabled) return;
            btnQualifyEnabled = false;
            if (!IsQualifyCorrect()) return;
            // Empty or null comment texts are sent as string.Empty, so no comment field in the
            // request is null; the order id and branch id come from the order given to the
            // constructor.
            var result = await CoreController.QualifyProducto(new CalificacionEntregaProducto() {
                id_pedido = pedido.ID,
                id_sucursal = pedido.id_sucursal,
                productoCalificacion = calificacionComida,
                repartidorCalificacion = calificacionRepartidor,
                servicioCalificacion = calificacionServicio,
                productoComentario = string.IsNullOrEmpty(comentarioComida.Text) ? string.Empty : comentarioComida.Text,
                repartidorComentario = string.IsNullOrEmpty(comentarioRepartidor.Text) ? string.Empty : comentarioRepartidor.Text,
                servicioComentario = string.IsNullOrEmpty(comentarioServicio.Text) ? string.Empty : comentarioServicio.Text
            }); 
            // Both the call result and its inner Result must report success. If either fails, the
            // button is re-enabled and the same server error alert appears. On success the shared
            // dialog is pushed and the button stays disabled.
            if (result.IsSuccess())
            {
                if (result.Result.IsSuccess()) 
                {
                    await PopupNavigation.Instance.PushAsync(dialog, true);
                }
                else
                {
                    btnQualifyEnabled = true;
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error con el servidor", Type.Error, false), true);
                }
            }
            else
            {
                btnQualifyEnabled = true;
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error con el servidor", Type.Error, false), true);
            }
        }


        /// <summary>
        /// Checks food, then delivery, then service, and stops at the first score still at 0. It
        /// shows a warning for that one score and re-enables the submit guard. The alert pushes are
        /// not awaited, so false is returned right away while the popup opens.
        /// </summary>
        private bool IsQualifyCorrect()
        {
            if(calificacionComida == 0) 
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Asigne una calificación al producto", Type.Warning, false), true);
                btnQualifyEnabled = true;
                return false;
            }
            // The delivery score is required only for home delivery, matching SetQualify hiding
            // that section for other orders.
            if(calificacionRepartidor == 0 && pedido.entregaDomicilio)
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Asigne una calificación al repartidor", Type.Warning, false), true);
                btnQualifyEnabled = true;
                return false;
            }
            if(calificacionServicio == 0)
            {
                PopupNavigation.Instance.PushAsync(new AlertDialog("Asigne una calificación al servicio", Type.Warning, false), true);
                btnQualifyEnabled = true;
                return false;
            }
            return true;
        }
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Records this page's name in App.Vista each time the page appears, before the base
        /// handling runs.
        /// </summary>
        protected override void OnAppearing()
        {
            App.Vista = "QualifyPage";
            base.OnAppearing();
        }
        /// <summary>
        /// Only a rightward swipe on iOS closes the page; on other platforms, and in other
        /// directions, the swipe is ignored.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
    }
}
