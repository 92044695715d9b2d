/*
 * Shows the user's favors as a popup page whose list comes from MyFavorsViewModel, filtered by the
 * segment the user picks. When the user taps an item, the page opens a detail, cancellation,
 * rating or timeline popup through PopupNavigation, choosing by the item's status. When one of
 * those popups disappears, the page reloads the list with the last chosen filter. Three boolean
 * flags shared across the handlers block double taps, and the singleton NetworkService switches
 * between the main content and the no-internet panel.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Models.Calificaciones;
using Velnobex.Services;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    public partial class MyFavors : PopupPage
    {
        #region "Variables"
        /// <summary>
        /// Holds the singleton NetworkService instance; the constructor subscribes to its
        /// NetworkListenerEvent, and segment and reconnect handlers read its NetworkStatus.
        /// </summary>
        NetworkService NetworkService;
        /// <summary>
        /// Holds the same object that is set as BindingContext, so each LoadListFavors call here
        /// refreshes what the XAML shows.
        /// </summary>
        private MyFavorsViewModel _viewModel;
        private ICommand _BackCommand;
        private ICommand _ButtonCommand;
        private ICommand _DetailCommand;
        private ICommand _ShakeCommand;
        /// <summary>
        /// The setters raise OnPropertyChanged because the commands are assigned after
        /// InitializeComponent; bindings created during InitializeComponent would otherwise keep
        /// the null values, and the equality check skips notifications for unchanged values.
        /// </summary>
        public ICommand BackCommand { get { return _BackCommand; } set { if (object.Equals(_BackCommand, value)) return; _BackCommand = value; OnPropertyChanged(nameof(BackCommand)); } }
        public ICommand ButtonCommand { get { return _ButtonCommand; } set { if (object.Equals(_ButtonCommand, value)) return; _ButtonCommand = value; OnPropertyChanged(nameof(ButtonCommand)); } }

        public ICommand DetailCommand { get { return _DetailCommand; } set { if (object.Equals(_DetailCommand, value)) return; _DetailCommand = value; OnPropertyChanged(nameof(DetailCommand)); } }

        /// <summary>
        /// TryConnection_Clicked executes this command when the device is still offline; the
        /// constructor does not assign it.
        /// </summary>
        public ICommand ShakeCommand { get { return _ShakeCommand; } set { if (object.Equals(_ShakeCommand, value)) return; _ShakeCommand = value; OnPropertyChanged(nameof(ShakeCommand)); } }
        /// <summary>
        /// Once set, this flag is never cleared, so Back asks PopupNavigation to remove the page at
        /// most once.
        /// </summary>
        Boolean BackAction = false;
        /// <summary>
        /// Blocks a second OpenDetailFavor while a detail popup is open; Details_Disappearing,
        /// OpenDetailCancelledPage_Disappearing and Timeline_Disappearing clear it.
        /// </summary>
        Boolean OpenDetailAction = false;
        /// <summary>
        /// Blocks repeated ActionButton runs; it is cleared on each early return, on failure, after
        /// cancellation or rating popups are pushed, and when a timeline or cancellation page
        /// disappears.
        /// </summary>
        Boolean ShowTimelineAction = false;

        /// <summary>
        /// Remembers the last filter applied by segment_SelectedItemChanged so disappear handlers
        /// can reload the same list; until the segment first changes it holds the enum's default
        /// value.
        /// </summary>
        MyFavorsViewModel.ESTATUS_FAVORES EstatusSelected;
        #endregion
        public MyFavors()
        {
            //Se hace la instancia del servicio de Red
            NetworkService = NetworkService.Instance;
            InitializeComponent();
            BackCommand = new Command(Back);
            ButtonCommand = new Command(ActionButton);
            DetailCommand = new Command(OpenDetailFavor);
            this.BindingContext = _viewModel = new MyFavorsViewModel();
            //Se suscribe a los eventos
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }
        #region "METODOS"
        /// <summary>
        /// Raised by NetworkService on connectivity changes; exactly one of ContentMain and
        /// NoInternet is visible after each call.
        /// </summary>
        private void NetworkService_NetworkListenerEvent()
        {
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


        /// <summary>
        /// Routes by the idEstatus already stored on the list item, without a server call: status 2
        /// opens the cancellation page, and any other status opens DetailsFavor with the page's
        /// shared popup animation.
        /// </summary>
        private async void OpenDetailFavor(object obj)
        {
            try
            {
                // The flag is set before the cast, and only a disappear handler clears it.
                if (!OpenDetailAction)
                {
                    OpenDetailAction = true;
                    var infoFavor = obj as MyFavorsViewModel.FavorUI;
                    if (infoFavor != null)
                    {
                        if (infoFavor.idEstatus.Equals(2))
                        {
                            OpenDetailFavorCanceled(infoFavor); 
                        }
                        else
                        {
                            DetailsFavor openDetailPage = new DetailsFavor(infoFavor);
                            openDetailPage.Animation = TimelinePageAnimation();
                            await PopupNavigation.Instance.PushAsync(openDetailPage, true);
                            openDetailPage.Disappearing += Details_Disappearing;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "MyFavors", "OpenDetailFavor"));
            }
        }

        private void Details_Disappearing(object sender, EventArgs e)
        {
            OpenDetailAction = false;
        }

        /// <summary>
        /// Unlike OpenDetailFavor, this asks the server for the current status first, using a
        /// different controller call for shipments (IdTipoServicio 2) than for other favors. For
        /// example, an item with IdTipoServicio 2 and server status 9 loads shipment rating types
        /// and opens RateFavor(list, ID, 2).
        /// </summary>
        private async void ActionButton(object obj)
        {
            try
            {
                //Se agrega una bandera para prevenir que se abra mas de una vez
                //debido al doble tap
                if (!ShowTimelineAction)
                {
                    ShowTimelineAction = true;
                    //Se obtiene el elemento
                    var infoFavor = obj as MyFavorsViewModel.FavorUI;
                    if (infoFavor == null)
                    {
                        ShowTimelineAction = false;
                        return;
                    }
                    //Evaluar el estatus del favor, para saber a donde va a ir
                    var idTipoServicio = infoFavor.IdTipoServicio;
                    //Se hace una condicion por si es un envio
                    if (idTipoServicio.Equals(2))
                    {
                        //Se obtiene el estatus del favor
                        var result = await InformacionController.GetEstatusActualEnvio((int)infoFavor.ID);
                        // The outer result and its inner result must both succeed; the status
                        // payload sits at Result.Result.
                        if (result.IsSuccess() && result.Result.IsSuccess())
                        {
                            //Se obtiene la informacion
                            if (result.Result.Result == null)
                            {
                                ShowTimelineAction = false;
                                return;
                            }
                            // The branches below use the server's id_estatus, so the status can
                            // differ from the idEstatus that OpenDetailFavor reads on the list
                            // item.
                            var info = result.Result.Result;
                            //Evaluar el estatus del favor
                            //Si es cancelado, abrir detalle
                            //Si es Concluido[9], abrir detalle de calificacion
                            //Sino seguir creando el timeline
                            if (info.id_estatus.Equals(2))
                            {
                                //Se abre el detalle de cancelacion
                                OpenDetailFavorCanceled(infoFavor);
                                // OpenDetailFavorCanceled is async void and not awaited, so this
                                // runs once its push has started rather than after the page
                                // closes.
                                ShowTimelineAction = false;
                            }
                            else if (info.id_estatus.Equals(9))
                            {
                                //Primero, obtenemos los tipos de calificaciones
                                List<TipoCalificacionServicio> listCalificaciones = new List<TipoCalificacionServicio>();
                                // If the rating-types call fails, listCalificaciones stays empty
                                // and RateFavor still opens with no options.
                                var ResultCalificaciones = await InformacionController.GetCalificacionesEnvio();
                                if (ResultCalificaciones.IsSuccess() && ResultCalificaciones.Result.IsSuccess())
                                {
                                    //Se obtiene la informacion
                                    listCalificaciones = ResultCalificaciones.Result.Result;
                                }
                               
                                //Enviar los datos al detalle de calificacion
                                var popupDialog = new RateFavor(listCalificaciones, infoFavor.ID,2);
                                // Subscribing before the push makes the list reload when the
                                // rating popup closes.
                                popupDialog.Disappearing += RateFavor_Disappearing;
                                await PopupNavigation.Instance.PushAsync(popupDialog, true);
                                // The flag is cleared right after the push, not on disappear,
                                // because RateFavor_Disappearing only reloads the list.
                                ShowTimelineAction = false;
                            }
                            else
                            {
                                //Mostrar timeline
                                var timeline = new TimeLineFavors((int)infoFavor.ID,2);
                                // In this branch the flag stays set while the timeline is open;
                                // Timeline_Disappearing clears it.
                                timeline.Animation = TimelinePageAnimation();
                                timeline.Disappearing += Timeline_Disappearing;
                                await PopupNavigation.Instance.PushAsync(timeline, true);
                            }
                        }
                        else
                            ShowTimelineAction = false;
                    }
                    else
                    {
                        //Se obtiene el estatus del favor
                        var result = await InformacionController.GetEstatusActualFavor((int)infoFavor.ID);
                        // Mirrors the shipment branch but uses the favor endpoints and passes 3
                        // instead of 2 to RateFavor and TimeLineFavors.
                        if (result.IsSuccess() && result.Result.IsSuccess())
                        {
                            //Se obtiene la informacion
                            if (result.Result.Result == null)
                            {
                                ShowTimelineAction = false;
                                return;
                            }
                            var info = result.Result.Result;
                            //Evaluar el estatus del favor
                            //Si es cancelado, abrir detalle
                            //Si es Concluido[9], abrir detalle de calificacion
                            //Sino seguir creando el timeline
                            if (info.id_estatus.Equals(2))
                            {
                                //Se abre el detalle de cancelacion
                                OpenDetailFavor(infoFavor); 
                                // OpenDetailFavor checks its own OpenDetailAction flag, so this
                                // tap may do nothing if a detail is already open.
                                ShowTimelineAction = false;
                            }
                            else if (info.id_estatus.Equals(9))
                            {
                                //Primero, obtenemos los tipos de calificaciones
                                List<TipoCalificacionServicio> listCalificaciones = new List<TipoCalificacionServicio>();
                                // As with shipments, a failed ratings fetch falls back to an empty
                                // list.
                                var result2 = await InformacionController.GetCalificacionesFavor();
                                if (result2.IsSuccess() && result2.Result.IsSuccess())
                                {
                                    //Se obtiene la informacion
                                    listCalificaciones = result2.Result.Result;
                                }
                              
                                //Enviar los datos al detalle de calificacion
                                var popupDialog = new RateFavor(listCalificaciones, infoFavor.ID, 3);
                                // Here the Disappearing handler is attached only after the push
                                // has completed.
                                await PopupNavigation.Instance.PushAsync(popupDialog,true);
                                popupDialog.Disappearing += RateFavor_Disappearing;
                                ShowTimelineAction = false;
                            }
                            else
                            {
                                //Mostrar timeline
                                var timeline = new TimeLineFavors((int)infoFavor.ID,3);
                                timeline.Animation = TimelinePageAnimation();
                                timeline.Disappearing += Timeline_Disappearing;
                                await PopupNavigation.Instance.PushAsync(timeline, true);
                            }
                        }
                        else
                            ShowTimelineAction = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and the flag is reset so the button responds to later taps.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "MyFavors", "ActionButton"));
                ShowTimelineAction = false;
            }
        }

        /// <summary>
        /// Pushes DetailFavorCancelled with the shared animation; the disappear handler is attached
        /// after the push completes.
        /// </summary>
        private async void OpenDetailFavorCanceled(MyFavorsViewModel.FavorUI infoFavor)
        {
            var openDetailCancelledPage = new DetailFavorCancelled(infoFavor);
            openDetailCancelledPage.Animation = TimelinePageAnimation();
            await PopupNavigation.Instance.PushAsync(openDetailCancelledPage, true);
            openDetailCancelledPage.Disappearing += OpenDetailCancelledPage_Disappearing;
        }

        /// <summary>
        /// Reloads the current filter and clears both tap guards, since either ActionButton or
        /// OpenDetailFavor may have opened this page.
        /// </summary>
        private void OpenDetailCancelledPage_Disappearing(object sender, EventArgs e)
        {
            _viewModel.LoadListFavors(EstatusSelected);
            OpenDetailAction = false;
            ShowTimelineAction = false;
        }

        /// <summary>
        /// Only reloads, because ActionButton clears ShowTimelineAction itself after pushing
        /// RateFavor.
        /// </summary>
        private void RateFavor_Disappearing(object sender, EventArgs e)
        {
            _viewModel.LoadListFavors(EstatusSelected);
        }

        /// <summary>
        /// Removing the page does not unsubscribe from NetworkService.
        /// </summary>
        private void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }
        /// <summary>
        /// A right swipe closes the page only on iOS; a down swipe closes it on every platform.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            switch (e.Direction)
            {
                case SwipeDirection.Right:
                    if (Device.RuntimePlatform == "iOS")
                        PopupNavigation.Instance.RemovePageAsync(this, true);
                    break;
                case SwipeDirection.Down:
                    PopupNavigation.Instance.RemovePageAsync(this, true);
                    break;
            }
        }
        /// <summary>
        /// Evento de cambio de opción del segmento
        /// </summary>
        private void segment_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // When offline, segment changes are ignored, so neither the list nor EstatusSelected
            // changes.
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
                return;
            // The cast expects a Models.TabOption; only the three exact names below load a list,
            // and any other name is ignored.
            var escogido = (e.SelectedItem as Models.TabOption).Name;
            switch (escogido)
            {
                case "En curso":
                    // LoadListFavors runs before EstatusSelected is updated; both take the same
                    // value, so later reloads repeat this filter.
                    _viewModel.LoadListFavors(MyFavorsViewModel.ESTATUS_FAVORES.EN_CURSO);
                    EstatusSelected = MyFavorsViewModel.ESTATUS_FAVORES.EN_CURSO;
                    break;
                case "Pasados":
                    _viewModel.LoadListFavors(MyFavorsViewModel.ESTATUS_FAVORES.PASADOS);
                    EstatusSelected = MyFavorsViewModel.ESTATUS_FAVORES.PASADOS;
                    break;
                case "Cancelados":
                    _viewModel.LoadListFavors(MyFavorsViewModel.ESTATUS_FAVORES.CANCELADOS);
                    EstatusSelected = MyFavorsViewModel.ESTATUS_FAVORES.CANCELADOS;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Evento del timeline
        /// </summary>
        private void Timeline_Disappearing(object sender, EventArgs e)
        {
            //Refrescar la lista de favores
            _viewModel.LoadListFavors(EstatusSelected);
            // Closing the timeline refreshes the list, since the favor's status may have changed,
            // and releases both tap guards.
            OpenDetailAction = false;
            ShowTimelineAction = false;
        }

        /// <summary>
        /// Animacion de la pagina del timeline
        /// </summary>
        private Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation TimelinePageAnimation()
        {
            //Crear la animación
            var AnimationModal = new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 400,
                DurationOut = 400,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };

            // Each call builds a new ScaleAnimation: the page enters and leaves from the bottom at
            // 1.2 scale over 400 ms, with no background animation.
            return AnimationModal;
        }

        /// <summary>
        /// Evento click del boton de reconectar
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            // Only the offline case is handled here; when the connection is back,
            // NetworkService_NetworkListenerEvent switches the panels.
            if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
                return;
            }
        }
        #endregion

    }
}
