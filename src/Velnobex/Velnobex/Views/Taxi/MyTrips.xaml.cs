/*
 * Shows the user's taxi trips in a popup page, one tab per trip state, and reloads the list
 * through MyTripsViewModel.LoadListTaxis with a status chosen from the selected tab's name.
 * Commands on the page open a trip's details or timeline, cancel a scheduled trip, or close the
 * page. Each of these four actions sets a bool guard that stops repeat taps and is cleared when
 * the popup it pushed disappears or when an error is logged. A network listener switches between
 * the main content and a no-internet panel. Tab names are compared as literal strings in several
 * methods, so renaming a tab means updating every one of those switches.
 */
using LiteDB;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels.Taxi;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.ViewModels.Taxi.MyTripsViewModel;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTrips : PopupPage
    {
        /// <summary>
        /// Each command property raises PropertyChanged only when the new value differs by
        /// object.Equals, so assigning the same command twice does not notify bindings.
        /// </summary>
        private ICommand backCommand;
        public ICommand BackCommand
        {
            get { return backCommand; }
            set
            {
                if (object.Equals(backCommand, value))
                    return;
                backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        private ICommand buttonCommand;
        public ICommand ButtonCommand
        {
            get { return buttonCommand; }
            set
            {
                if (object.Equals(buttonCommand, value))
                    return;
                buttonCommand = value;
                OnPropertyChanged(nameof(ButtonCommand));
            }
        }

        private ICommand cancelTripCommand;
        public ICommand CancelTripCommand
        {
            get { return cancelTripCommand; }
            set
            {
                if (object.Equals(cancelTripCommand, value))
                    return;
                cancelTripCommand = value;
                OnPropertyChanged(nameof(CancelTripCommand));
            }
        }

        private ICommand openDetailsCommand;
        public ICommand OpenDetailsCommand
        {
            get { return openDetailsCommand; }
            set
            {
                if (object.Equals(openDetailsCommand, value))
                    return;
                openDetailsCommand = value;
                OnPropertyChanged(nameof(OpenDetailsCommand));
            }
        }

        private ICommand shakeCommand;
        public ICommand ShakeCommand
        {
            get { return shakeCommand; }
            set
            {
                if (object.Equals(shakeCommand, value))
                    return;
                shakeCommand = value;
                OnPropertyChanged(nameof(ShakeCommand));
            }
        }

        /// <summary>
        /// Holds NetworkService.Instance, the shared instance whose NetworkListenerEvent drives the
        /// connectivity panels.
        /// </summary>
        NetworkService NetworkService;
        MyTripsViewModel _ViewModel;

        /// <summary>
        /// Re-entrancy guards: each is set when its action starts so a second tap does nothing
        /// until it is cleared. BackAction is never cleared here because the page is removed after
        /// it is set.
        /// </summary>
        private bool BackAction;
        private bool ButtonAction;
        private bool CancelTripAction;
        private bool OpenDetailsAction;

        public MyTrips()
        {
            InitializeComponent();

            this.BackCommand = new Command(Back);
            this.ButtonCommand = new Command(ActionButton);
            this.CancelTripCommand = new Command(CancelTrip);
            this.OpenDetailsCommand = new Command(OpenDetails);

            // The view model, not the page, is the BindingContext, while the commands live on the
            // page itself.
            this.BindingContext = _ViewModel = new MyTripsViewModel();

            // Starts on the "En curso" tab. If no option has that name, Find yields nothing and no
            // tab is preselected.
            this.segment.ItemSelected = _ViewModel.TabOptions.Find(x => x.Name == "En curso");

            NetworkService = NetworkService.Instance;
            // Subscribes once at construction so the status is tracked even before OnAppearing
            // runs.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing and then re-adding the handler keeps exactly one subscription. The
            // constructor has already subscribed, and removing a handler that is not attached does
            // nothing.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches so a hidden page does not toggle its panels.
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        private void NetworkService_NetworkListenerEvent()
        {
            // Any NetworkAccess value other than Internet, including ConstrainedInternet or Local,
            // is treated as offline.
            if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
            {
                this.ContentMain.IsVisible = false;
                this.NoInternet.IsVisible = true;
                return;
            }

            this.ContentMain.IsVisible = true;
            this.NoInternet.IsVisible = false;
        }

        /// <summary>
        /// Maps the selected tab to an ESTATUS_TAXI_HISTORICO value, passes it as an int to
        /// DetailsTrip, and reloads that same tab when the details popup closes.
        /// </summary>
        private async void OpenDetails(object obj)
        {
            try
            {
                if (!OpenDetailsAction)
                {
                    OpenDetailsAction = true;
                    TaxiInterfaz info = obj as TaxiInterfaz;

                    if (info == null)
                    {
                        OpenDetailsAction = false;
                        return;
                    }

                    TabOption option = segment.ItemSelected as TabOption;
                    // If the tab name matches no case, estatus stays at the enum's zero value, and
                    // that value goes to DetailsTrip and to the reload.
                    ESTATUS_TAXI_HISTORICO estatus = 0;

                    switch (option.Name)
                    {
                        case "En curso":
                            estatus = ESTATUS_TAXI_HISTORICO.ACTIVO;
                            break;

                        case "Pasados":
                            estatus = ESTATUS_TAXI_HISTORICO.HISTORICO;
                            break;

                        case "Programados":
                            estatus = ESTATUS_TAXI_HISTORICO.PROGRAMADO;
                            break;

                        case "Cancelados":
                            estatus = ESTATUS_TAXI_HISTORICO.CANCELADO;
                            break;
                    }

                    var page = new DetailsTrip(info, (int)estatus) { Animation = TimelinePageAnimation() };
                    await PopupNavigation.Instance.PushAsync(page, true);
                    // The handler is attached after PushAsync returns. It clears ButtonAction as
                    // well as OpenDetailsAction because ActionButton sends "Pasados" trips here
                    // without clearing its own guard.
                    page.Disappearing += (sender, e) =>
                    {
                        _ViewModel.LoadListTaxis(estatus);
                        OpenDetailsAction = false;
                        ButtonAction = false;
                    };
                }
            }
            catch (Exception ex)
            {
                OpenDetailsAction = false;
                CoreController.SendLogError(Velnobex.Clases.Methods.GetInfoDevice(ex.Message, "MyTrips", "OpenDetails"));
            }
        }

        /// <summary>
        /// Builds the scale animation for the details popup: it enters and leaves from the bottom
        /// at scale 1.2 over 400 ms with spring easing, and the background is not animated.
        /// </summary>
        IPopupAnimation TimelinePageAnimation()
        {
            var animation = new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Bottom,
                PositionOut = MoveAnimationOptions.Bottom,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 400,
                DurationOut = 400,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };

            return animation;
        }

        /// <summary>
        /// Routes a tapped trip by tab. Trips on "Pasados" open the details popup, and every other
        /// tab opens TimeLineTaxi for the trip's ID.
        /// </summary>
        async void ActionButton(object obj)
        {
            try
            {
                if (!ButtonAction)
                {
                    ButtonAction = true;
                    TaxiInterfaz info = obj as TaxiInterfaz;

                    if (info == null)
                    {
                        ButtonAction = false;
                        return;
                    }

                    if ((segment.ItemSelected as TabOption).Name.Equals("Pasados"))
                    {
                        // OpenDetails is async void and is not awaited, so ButtonAction stays true
                        // until the details popup's Disappearing handler resets it.
                        OpenDetails(info);
                    }
                    else
                    {
                        var page = new TimeLineTaxi(info.ID);
                        await PopupNavigation.Instance.PushAsync(page, true);
                        // TimeLine_Disappearing clears ButtonAction and refreshes the current tab
                        // once the timeline closes.
                        page.Disappearing += TimeLine_Disappearing;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Velnobex.Clases.Methods.GetInfoDevice(ex.Message, "MyTrips", "ActionButton"));
                ButtonAction = false;
            }
        }

        /// <summary>
        /// Uses the same tab-to-status mapping as segment_SelectedItemChanged. A null or unknown
        /// tab name falls through to ACTIVO, for example "En curso" or no selection both reload
        /// ACTIVO.
        /// </summary>
        private void TimeLine_Disappearing(object sender, EventArgs e)
        {
            try
            {
                ButtonAction = false;
                string name = (segment.ItemSelected as TabOption)?.Name;
                _ViewModel.LoadListTaxis(name == "Programados" ? ESTATUS_TAXI_HISTORICO.PROGRAMADO
                    : name == "Cancelados" ? ESTATUS_TAXI_HISTORICO.CANCELADO
                    : name == "Pasados" ? ESTATUS_TAXI_HISTORICO.HISTORICO
                    : ESTATUS_TAXI_HISTORICO.ACTIVO);
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Velnobex.Clases.Methods.GetInfoDevice(ex.Message, "MyTrips", "TimeLine_Dissapearing"));
                ButtonAction = false;
            }
        }

        /// <summary>
        /// Guards against a double tap that would try to remove the page twice.
        /// </summary>
        private async void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        /// <summary>
        /// Cancels a trip in steps: a confirmation popup, then a cancellation-reason dialog, then
        /// CoreController.CancelTaxi. Only the confirm choice continues the flow.
        /// </summary>
        private async void CancelTrip(object obj)
        {
            try
            {
                if (!CancelTripAction)
                {
                    CancelTripAction = true;
                    TaxiInterfaz infoTaxi = obj as TaxiInterfaz;

                    if (infoTaxi == null)
                    {
                        CancelTripAction = false;
                        return;
                    }

                    var pageConfirm = new PopUpConfirmCancelTripProgrammed("Esta acción no genera ningún tipo de penalización");
                    await PopupNavigation.Instance.PushAsync(pageConfirm, true);
                    // Closing the confirmation popup clears CancelTripAction even when the user
                    // declines, so the trip can be cancelled again later.
                    pageConfirm.Disappearing += PageConfirm_Disappearing;

                    pageConfirm.Confirm += async (PopUpConfirmCancelTripProgrammed.Evento action) =>
                    {
                        if (action == PopUpConfirmCancelTripProgrammed.Evento.Cofirmar)
                        {

                            // A null reason means the dialog was dismissed, so the cancellation is
                            // abandoned and the guard is released.
                            var reason = await new CancellationReasonTaxi().ShowDialog();

                            if (reason == null)
                            {
                                CancelTripAction = false;
                                return;
                            }

                            Transaction<Transaction<bool>> res = await CoreController.CancelTaxi(infoTaxi.ID, reason);

                            // The outer transaction reports whether the call succeeded and the
                            // inner one reports the server result. The success alert needs both to
                            // succeed and the inner bool to be true. If both succeed with false,
                            // no alert is shown.
                            if (res.IsSuccess() && res.Result.IsSuccess())
                            {
                                if (res.Result.Result)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Servicio cancelado correctamente", Velnobex.Views.Popups.Type.Success, false), true);
                                    // Reloads the PROGRAMADO list after a successful cancellation,
                                    // whichever tab is selected.
                                    _ViewModel.LoadListTaxis(ESTATUS_TAXI_HISTORICO.PROGRAMADO);
                                }
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cancelar el servicio", Velnobex.Views.Popups.Type.Error, false), true);
                            }

                            // Reached after either outcome of the call, including the
                            // both-succeeded-but-false case. The guard is also cleared by
                            // PageConfirm_Disappearing, so it may already be false here.
                            CancelTripAction = false;
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                CancelTripAction = false;
                CoreController.SendLogError(Velnobex.Clases.Methods.GetInfoDevice(ex.Message, "MyTrips", "CancelTrip"));
            }
        }

        /// <summary>
        /// Acts only while still offline, by executing ShakeCommand with no parameter. When the
        /// connection is back, NetworkService_NetworkListenerEvent has already swapped the panels.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
                return;
            }
        }

        private void DetailsTrip_Disappearing(object sender, EventArgs e)
        {
            this.OpenDetailsAction = false;
        }

        /// <summary>
        /// Attached in CancelTrip to the confirmation popup.
        /// </summary>
        private void PageConfirm_Disappearing(object sender, EventArgs e)
        {
            this.CancelTripAction = false;
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
        }

        /// <summary>
        /// Reloads the list for the newly selected tab. A name matching none of the four cases
        /// loads nothing.
        /// </summary>
        private void segment_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            switch ((e.SelectedItem as TabOption).Name)
            {
                case "En curso":
                    _ViewModel.LoadListTaxis(ESTATUS_TAXI_HISTORICO.ACTIVO);
                    break;

                case "Pasados":
                    _ViewModel.LoadListTaxis(ESTATUS_TAXI_HISTORICO.HISTORICO);
                    break;

                case "Programados":
                    _ViewModel.LoadListTaxis(ESTATUS_TAXI_HISTORICO.PROGRAMADO);
                    break;

                case "Cancelados":
                    _ViewModel.LoadListTaxis(ESTATUS_TAXI_HISTORICO.CANCELADO);
                    break;
            }
        }
    }
}
