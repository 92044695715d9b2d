/*
 * Shows, inside a popup, the assigned taxi driver approaching the rider's origin on a Google map,
 * and lets the rider scan the driver's QR code or cancel the ride. Each time the page appears it
 * fetches the driver's position, then asks the GoogleApiViewModel taken from the binding context
 * to load a route from the driver to the origin. When CalculateCommand is invoked with a
 * RouteHelper, the map is redrawn with the route line, a taxi pin and a destination pin. Later
 * "TaxistaPosicion" messages refetch the driver's position and move the existing taxi pin. Boolean
 * flags keep repeated taps from opening duplicate popups or running the same action twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Windows.Input;
using Velnobex.ViewModels;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaxiDriverOnTheWay : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region commands
        /// <summary>
        /// Both commands are stored as bindable properties with two-way binding mode, while
        /// BackCommand below uses a plain field.
        /// </summary>
        public static readonly BindableProperty CalculateCommandProperty = BindableProperty.Create(nameof(CalculateCommand), typeof(ICommand), typeof(MainPage), null, BindingMode.TwoWay);
        public static readonly BindableProperty UpdateCommandProperty = BindableProperty.Create(nameof(UpdateCommand), typeof(ICommand), typeof(MainPage), null, BindingMode.TwoWay);

        public ICommand CalculateCommand
        {
            get => (ICommand)GetValue(CalculateCommandProperty);

            set
            {
                // Assigning the same command again returns early, so neither SetValue nor the
                // change notification runs.
                if (Equals(CalculateCommand, value))
                {
                    return;
                }
                SetValue(CalculateCommandProperty, value);
                OnPropertyChanged(nameof(CalculateCommand));
            }
        }

        public ICommand UpdateCommand
        {
            get => (ICommand)GetValue(UpdateCommandProperty);

            set
            {
                if (Equals(UpdateCommand, value))
                {
                    return;
                }
                SetValue(UpdateCommandProperty, value);
                OnPropertyChanged(nameof(UpdateCommand));
            }
        }

        private ICommand _backCommand;

        public ICommand BackCommand
        {
            get => _backCommand;

            set
            {
                if (Equals(_backCommand, value))
                {
                    return;
                }
                _backCommand = value;
                // Raises the change notification by hand because this value is not held in a
                // bindable property.
                OnPropertyChanged(nameof(BackCommand));
            }
        }
        #endregion

        /// <summary>
        /// Copied from the last RouteHelper passed to Calculate.
        /// </summary>
        private int TripTime;
        private int TripKm;

        /// <summary>
        /// The rider's origin as given to the constructor; it is used as the end point of the route
        /// request.
        /// </summary>
        private double LatOrigin = 0;
        private double LongOrigin = 0;

        /// <summary>
        /// The driver's last fetched position, 0 until a fetch succeeds; Calculate places the new
        /// taxi pin here and LoadDriverRoute starts the route here.
        /// </summary>
        private double LatOriginTax = 0;
        private double LongOriginTax = 0;

        private GoogleApiViewModel googleApiViewModel;

        /// <summary>
        /// Created by Calculate; until then UpdateDriverPin ignores position updates, which are
        /// only kept in LatOriginTax and LongOriginTax.
        /// </summary>
        Pin TaxiPin;

        private int IdTaxi;

        /// <summary>
        /// Each flag is set when its action starts, so a second tap is ignored until the flag is
        /// cleared again.
        /// </summary>
        private bool IssueAction;

        private bool OpenScanAction;
        private bool IsScanning;

        private bool BackAction;

        private string CodeQR;

        private List<Position> CoordinatesSimulation;

        public TaxiDriverOnTheWay(double latOrigin, double longOrigin, int id, string qr = "")
        {
            InitializeComponent();

            IdTaxi = id;

            // InitializeComponent must run first, because the view model is read from the binding
            // context that the XAML sets; if it is not a GoogleApiViewModel the field is null and
            // LoadDriverRoute logs the resulting exception.
            this.googleApiViewModel = this.BindingContext as GoogleApiViewModel;

            this.LatOrigin = latOrigin;

            this.LongOrigin = longOrigin;

            this.CodeQR = qr;

            this.CalculateCommand = new Command<GoogleApiViewModel.RouteHelper>(this.Calculate);

            this.UpdateCommand = new Command<List<Position>>(this.Update);

            this.BackCommand = new Command(this.Back);

            App.Vista = "TaxiPosicion";

            // Opens the map centred on the rider's origin at zoom level 14.
            map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(latOrigin, longOrigin), 14.0, 30.0, 0.0));

            // The message payload is ignored and each message triggers a new fetch; OnDisappearing
            // removes this subscription.
            MessagingCenter.Subscribe<object>(this, "TaxistaPosicion", info =>
            {
                GetPositionDriver();
            });
        }

        /// <summary>
        /// BackAction is never cleared, so only the first call closes the popup; the removal is
        /// started but not awaited.
        /// </summary>
        private void Back(object obj)
        {
            if (this.BackAction == false)
            {
                this.BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        /// <summary>
        /// An async void wrapper lets the MessagingCenter callback start the fetch without waiting;
        /// the awaited method catches and logs its own exceptions.
        /// </summary>
        private async void GetPositionDriver()
        {
            await GetPositionDriverAsync();
        }

        /// <summary>
        /// The result has two levels: the outer one for the call itself and the inner one for the
        /// server's answer. Both must succeed and carry a non-null position; a null position shows
        /// the same error alert as a failure. Exceptions are only logged, without any alert.
        /// </summary>
        private async Task GetPositionDriverAsync()
        {
            try
            {
                var resultado = await InformacionController.GetPositionTaxista(this.IdTaxi);

                if (resultado.IsSuccess() && resultado.Result.IsSuccess())
                {
                    if (resultado.Result.Result == null)
                    {
                        await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error al obtener la ubicación de tu taxista", Popups.Type.Error, false), true);
                        return;
                    }

                    LatOriginTax = resultado.Result.Result.latitud;
                    LongOriginTax = resultado.Result.Result.longitud;

                    this.UpdateDriverPin(resultado.Result.Result.latitud, resultado.Result.Result.longitud);
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error al obtener la ubicación de tu taxista", Popups.Type.Error, false), true);
                }
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message, nameof(TaxiDriverOnTheWay), nameof(GetPositionDriver)));
            }
        }

        #region Coordenadas Simulacion
        /// <summary>
        /// Every 7 seconds the timer moves the pin to the next simulated point, for indices 0 to 9,
        /// so the list needs at least ten entries. After that the callback still returns true, and
        /// the timer keeps firing without moving the pin.
        /// </summary>
        private void SimulateRoute()
        {
            int indice = 0;
            Device.StartTimer(TimeSpan.FromSeconds(7), () =>
            {
                if (indice <= 9)
                {
                    this.UpdateDriverPin(CoordinatesSimulation[indice].Latitude, CoordinatesSimulation[indice].Longitude);
                    indice++;
                }
                return true;
            });
        }
        #endregion
        
        /// <summary>
        /// The pin is taken off the map, moved, and added again instead of being moved in place;
        /// any exception is logged.
        /// </summary>
        private void UpdateDriverPin(double latitude, double longitude)
        {
            try
            {
                if (TaxiPin == null) return;

                map.Pins.Remove(TaxiPin);
                TaxiPin.Position = new Position(latitude, longitude);
                map.Pins.Add(TaxiPin);
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message, nameof(TaxiDriverOnTheWay), nameof(UpdateDriverPin)));
            }
        }

        private void Update(List<Position> obj)
        {
        }

        /// <summary>
        /// Each call replaces the whole drawing: all polylines and pins are cleared and a new
        /// TaxiPin is created, which the position updates then move.
        /// </summary>
        private async void Calculate(GoogleApiViewModel.RouteHelper obj)
        {
            try
            {
                TripTime = obj.time;
                TripKm = obj.km;

                // Integer division truncates, so for example a time of 150 gives "2 minuto(s)".
                lblTime.Text = $"{(obj.time/60)} minuto(s)";

                map.Polylines.Clear();
                map.Pins.Clear();

                var polyline = new Polyline
                {
                    StrokeColor = (Color)Application.Current.Resources["GreenVelnobex"],
                    StrokeWidth = 3
                };

                foreach (var position in obj.Positions)
                {
                    polyline.Positions.Add(position);
                }

                map.Polylines.Add(polyline);

                // The pin starts at the last fetched driver position, which is 0,0 if no fetch has
                // succeeded yet.
                TaxiPin = new Pin
                {
                    Type = PinType.Place,
                    Position = new Position(LatOriginTax, LongOriginTax),
                    Label = "Taxista",
                    Address = string.Empty,
                    Tag = string.Empty,
                    IsDraggable = true,
                    Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("taxi.png") : BitmapDescriptorFactory.FromView(new Image { Source = "taxi.png", WidthRequest = 50, HeightRequest = 50 })
                };

                map.Pins.Add(TaxiPin);

                var destinyPin = new Pin()
                {
                    Type = PinType.Place,
                    Position = new Position(polyline.Positions.Last().Latitude, polyline.Positions.Last().Longitude),
                    Label = "Destino",
                    Address = string.Empty,
                    Tag = string.Empty,
                    IsDraggable = true,
                    Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("PinAzulTaxi.png") : BitmapDescriptorFactory.FromView(new Image { Source = "PinAzulTaxi.png", WidthRequest = 50, HeightRequest = 50 })
                };

                this.map.Pins.Add(destinyPin);
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message, nameof(TaxiDriverOnTheWay)+".xaml.cs", nameof(Calculate)));
            }
        }
        
        /// <summary>
        /// The order matters: the driver position is fetched first so that the route starts from
        /// the current driver coordinates. If the fetch fails, the previous values, or 0, are sent.
        /// </summary>
        private async void LoadDriverRoute()
        {
            try
            {   
                await GetPositionDriverAsync();
                await this.googleApiViewModel.LoadRoute(LatOriginTax.ToString(), LongOriginTax.ToString(), LatOrigin.ToString(), LongOrigin.ToString());
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message, nameof(TaxiDriverOnTheWay) + ".xaml.cs", "LoadRoute"));
            }
        }

        /// <summary>
        /// The loader is created before the try block so the catch block and the scan handler can
        /// both remove it.
        /// </summary>
        private async void btnScan_Clicked(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Loader();

            try
            {
                var transEstatus = await InformacionController.GetListEstatusFavor(IdTaxi);
                // When the status call fails or returns no statuses, the check is skipped and
                // scanning goes ahead; only a last status other than 4 blocks it.
                if (transEstatus.IsSuccess() && transEstatus.Result.IsSuccess() && transEstatus.Result.Result != null)
                {
                    var estatus = transEstatus.Result.Result.LastOrDefault();
                    if (estatus != null && !estatus.id_estatus.Equals(4))
                    {
                        await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Aún no puedes realizar esta acción, espera que el taxista llegue a tu dirección", Popups.Type.Error, false), true);
                        return;
                    }
                }
                
                // OpenScanAction is cleared again when permission is denied, when the scanner
                // disappears, or when an exception is caught.
                if (this.OpenScanAction == false)
                {
                    this.OpenScanAction = true;

                    // Without camera permission, the rider may open the app settings; the scanner
                    // is not shown either way.
                    var request = await Methods.RequestAsync_Fixed<Permissions.Camera>();
                    if (request != Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        string device = "Android";
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            device = "iPhone";
                        }

                        var accepted = await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", @"En la configuración de " + device + ", selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no");
                        if (accepted)
                        {
                            DependencyService.Get<IAppSettings>().OpenAppSettings();
                        }

                        this.OpenScanAction = false;
                    }
                    else
                    {
                        var page = new ScannerPage();
                        await PopupNavigation.Instance.PushAsync(page, true);
                        // Closing the scanner by any path runs ScannerPage_Disappearing, which
                        // allows a new scan.
                        page.Disappearing += ScannerPage_Disappearing;

                        // IsScanning drops scan results that arrive while a validation is still
                        // running. The scanner is closed without waiting and the code is checked
                        // for this taxi. On a successful call this popup closes and a confirmation
                        // or rejection page opens according to the boolean result; on a failed
                        // call an alert shows and this popup stays open.
                        page.scanResult += async (string resultText) =>
                        {
                            if (IsScanning == false)
                            {
                                this.IsScanning = true;
                                await PopupNavigation.Instance.PushAsync(loader, true);
                                PopupNavigation.Instance.RemovePageAsync(page, true);

                                var transCodeIsValid = await InformacionController.ValidateCodeQRTaxi(resultText, IdTaxi);

                                if (transCodeIsValid.IsSuccess() && transCodeIsValid.Result.IsSuccess())
                                {
                                    await PopupNavigation.Instance.RemovePageAsync(this, true);
                                    if (transCodeIsValid.Result.Result == true)
                                    {                                   
                                        await PopupNavigation.Instance.PushAsync(new QRConfirmation(IdTaxi), true);
                                    }
                                    else
                                    {                                   
                                        await PopupNavigation.Instance.PushAsync(new QrRejected(IdTaxi), true);
                                    }
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error al validar el código QR, intentalo de nuevo", Popups.Type.Error, false), true);
                                }

                                this.IsScanning = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            }

                        };
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, nameof(TaxiDriverOnTheWay), nameof(btnScan_Clicked)));
                OpenScanAction = false;
                IsScanning = false;

                // The exception may come before the loader was pushed, so it is only removed if it
                // is on the popup stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }

        private void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            OpenScanAction = false;
        }
        /// <summary>
        /// IssueAction blocks a second cancellation flow while the reason dialog is open.
        /// </summary>
        private async void Problema_Tapped(object sender, EventArgs e)
        {
            if (this.IssueAction == false)
            {
                this.IssueAction = true;

                var comentarioRechazo = await new CancellationReasonTaxi().ShowDialog();

                // A null reason means the dialog was dismissed, so the flow ends and taps are
                // accepted again.
                if (comentarioRechazo == null)
                {
                    this.IssueAction = false;
                    return;
                }
                
                var pageConfirm = new ConfirmCancelTaxi();
                await PopupNavigation.Instance.PushAsync(pageConfirm, true);
                pageConfirm.Disappearing += PageConfirm_Disappearing;
                // The confirmation popup is closed for any answer, but only Confirm sends the
                // cancellation with the chosen reason.
                pageConfirm.Confirm += async (ConfirmCancelTaxi.Evento obj) =>
                {
                    await PopupNavigation.Instance.RemovePageAsync(pageConfirm, true);
                    if (obj == ConfirmCancelTaxi.Evento.Confirm)
                    {
                        //Cancelar taxi
                        var transCancel = await CoreController.CancelTaxi(IdTaxi, comentarioRechazo);
                        if (transCancel.IsSuccess() && transCancel.Result.IsSuccess())
                        {
                            if (transCancel.Result.Result)
                            {
                                // After a confirmed cancellation, Home is pushed, every other page
                                // is removed from the navigation stack, and all popups, this one
                                // included, are closed. Errors while removing a single page are
                                // swallowed so the other pages are still removed.
                                var homePage = new Redesign.Home();

                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(homePage);

                                    foreach (var p in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                                    {
                                        if (p != homePage)
                                        {
                                            try { Application.Current.MainPage.Navigation.RemovePage(p); } catch (Exception) { }
                                        }
                                    }

                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.TryPopAllAsync();

                                });
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error al cancelar el taxi, intentalo de nuevo", Popups.Type.Error, false), true);
                            }
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ocurrió un error al cancelar el taxi, intentalo de nuevo", Popups.Type.Error, false), true);
                        }
                    }
                };
                // The flag is cleared once the confirmation popup is shown, without waiting for
                // the rider's answer.
                this.IssueAction = false;
            }
        }

        private void PageConfirm_Disappearing(object sender, EventArgs e)
        {
            this.IssueAction = false;
        }

        protected override void OnAppearing()
        {
            App.Vista = "TaxiPosicion";
            // The route load is started but not awaited, so it runs again on every appearance
            // without delaying base.OnAppearing.
            LoadDriverRoute();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // The subscription is made only in the constructor, so after this runs, later position
            // messages are ignored even if the popup appears again.
            MessagingCenter.Unsubscribe<object>(this, "TaxistaPosicion");
            base.OnDisappearing();
        }
    }
}
