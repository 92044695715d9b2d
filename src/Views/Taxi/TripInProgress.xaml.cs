/*
 * Shows a trip in progress as a popup map page. It draws a route to the trip's second address
 * (direccion[1]) and a pin at the device's own position, then refreshes both every 20 seconds.
 * Positions come from CoordinatesService.GetLocation as "latitude/longitude" strings that are
 * split on '/'. Each time the taxi pin is placed, the coordinates are also sent with status 6 for
 * IdTaxi. TimerGeneration is shared by OnAppearing, OnDisappearing and the timer callback, so a
 * disappearance or a new appearance stops the older timer. A status message of 7 closes this popup
 * and opens EndTaxi.
 */
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using static Velnobex.Models.PosicionesTaxi;
using Velnobex.Services;
using Velnobex.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using XamEffects;
using static Velnobex.Services.HubManager;

namespace Velnobex.Views.Taxi
{
	public partial class TripInProgress : PopupPage
	{
		#region Propiedades

		/// <summary>
		/// Bindable command that wraps Calculate, so whatever invokes it passes in a RouteHelper to
		/// draw.
		/// </summary>
		public static readonly BindableProperty CalculateCommandProperty = BindableProperty.Create("CalculateCommand", typeof(ICommand), typeof(MainPage), null, BindingMode.TwoWay, null, null, null, null, null);
		public ICommand CalculateCommand
		{
			get { return (ICommand)GetValue(CalculateCommandProperty); }
			set
			{
				// The setter returns early when the value is unchanged, so no change notification
				// is raised for the same command.
				if (Equals(CalculateCommand, value)) return;
				SetValue(CalculateCommandProperty, value);
				OnPropertyChanged("CalculateCommand");
			}
		}

		public static readonly BindableProperty UpdateCommandProperty = BindableProperty.Create("UpdateCommand", typeof(ICommand), typeof(MainPage), null, BindingMode.OneWay, null, null, null, null, null);
		public ICommand UpdateCommand
		{
			get { return (ICommand)GetValue(UpdateCommandProperty); }
			set
			{
				if (Equals(UpdateCommand, value)) return;
				SetValue(UpdateCommandProperty, value);
				OnPropertyChanged("UpdateCommand");
			}
		}

		/// <summary>
		/// Plain backing field with no bindable property behind it; only the public setter raises
		/// PropertyChanged.
		/// </summary>
		ICommand panicCommand { get; set; }
		public ICommand PanicCommand
		{
			get
			{
				return panicCommand;
			}

			set
			{
				if (Equals(panicCommand, value))
				{
					return;
				}

				panicCommand = value;
				OnPropertyChanged("PanicCommand");
			}
		}

		ICommand backCommand { get; set; }
		public ICommand BackCommand
		{
			get
			{
				return backCommand;
			}

			set
			{
				if (Equals(backCommand, value))
				{
					return;
				}

				backCommand = value;
				OnPropertyChanged("BackCommand");
			}
		}


		GoogleApiViewModel googleApiViewModel;
		Pin PinTaxi;
		int IdTaxi;
		/// <summary>
		/// Last route drawn or taken from AppEnvironment; PrintRouteClient reads it.
		/// </summary>
		GoogleApiViewModel.RouteHelper Route;
		InformacionTaxi InformacionTaxi;
		/// <summary>
		/// Set on the first Back call and never cleared, so the popup is removed at most once.
		/// </summary>
		bool BackAction;
		/// <summary>
		/// Counter that identifies the current appearance; each timer keeps the value it started
		/// with and stops once this moves on.
		/// </summary>
		int TimerGeneration;
		#endregion

		#region Constructor
		public TripInProgress(int idTaxi, InformacionTaxi informacionTaxi)
		{
			InitializeComponent();
			IdTaxi = idTaxi;
			InformacionTaxi = informacionTaxi;
			CalculateCommand = new Command<GoogleApiViewModel.RouteHelper>(Calculate);
			PanicCommand = new Command(PanicTapped);
			BackCommand = new Command(Back);
			// Depends on the BindingContext set up by InitializeComponent; if it is not a
			// GoogleApiViewModel this is null.
			googleApiViewModel = BindingContext as GoogleApiViewModel;
			MessagingCenter.Subscribe<InfoEstatus>(this, $"TaxistaCambioEstatusMAp", (InfoEstatus info) =>
			{
				try
				{
					// Status 7 removes this popup and pushes EndTaxi for the service id carried in
					// the message.
					if (info.id_status.Equals(7))
					{
						PopupNavigation.Instance.RemovePageAsync(this, true);
						PopupNavigation.Instance.PushAsync(new EndTaxi(info.id_servicio), true);
					}
				}
				catch(Exception ex)
				{
					CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "TripInProggress", "Evento Socket"));
				}
			});

			// Runs off the UI thread and only sets the initial camera at zoom 13 on the own
			// position; on failure the map keeps its default camera.
			Task.Run(async () =>
			{
				//Obtiene y asigna mi posición
				(bool success, string position, string error) = await CoordinatesService.GetLocation();
				if(success)
                {
					map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Xamarin.Forms.GoogleMaps.Position(Convert.ToDouble(position.Split('/')[0]), Convert.ToDouble(position.Split('/')[1])), 13, 30, 0));
				}
			});
		}

		/// <summary>
		/// Timer callback path: reloads the route from the current position to the destination,
		/// then moves the taxi pin.
		/// </summary>
		private async void ReloadRoute()
        {
			//Obtiene y asigna mi posición
			(bool success, string position, string error) = await CoordinatesService.GetLocation();
			if (success)
			{
				await googleApiViewModel.LoadRoute(position.Split('/')[0], position.Split('/')[1], InformacionTaxi.direccion[1].latitud.ToString(), InformacionTaxi.direccion[1].longitud.ToString());
				PrintPinTaxi();
			}
		}

		/// <summary>
		/// The flag stops repeated taps from queuing several removals of the same popup.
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
		/// Replaces everything on the map: clears all lines and pins, draws the route in the
		/// GreenVelnobex colour and puts a destination pin on its last point. An empty Positions
		/// list makes Last() throw, and that is logged.
		/// </summary>
		private void Calculate(GoogleApiViewModel.RouteHelper obj)
		{
			try
			{
				Route = obj;
				// Clearing pins also removes the taxi pin, so PrintPinTaxi has to run afterwards
				// to show it again.
				map.Polylines.Clear();
				map.Pins.Clear();
				Polyline line = new Polyline
				{
					StrokeColor = (Color)Application.Current.Resources["GreenVelnobex"],
					StrokeWidth = 3,
				};


				foreach (var position in Route.Positions)
					line.Positions.Add(position);
				map.Polylines.Add(line);

				var lastPin = new Pin
				{
					Type = PinType.Place,
					Position = new Xamarin.Forms.GoogleMaps.Position(line.Positions.Last().Latitude, line.Positions.Last().Longitude),
					Label = "Destino",
					Address = string.Empty,
					Tag = string.Empty,
					IsDraggable = true,
					Icon = Device.RuntimePlatform == "Android" ? BitmapDescriptorFactory.FromBundle("PinAzulTaxi.png") : 
					BitmapDescriptorFactory.FromView(new Image() { Source = "PinAzulTaxi.png", WidthRequest = 50, HeightRequest = 50 }),
				};
				map.Pins.Add(lastPin);
			}
			catch (Exception exception)
			{
				CoreController.SendLogError(Methods.GetInfoDevice(exception.Message, "TripInProgress", "PrintRouteClient"));
			}
		}

		/// <summary>
		/// Places or moves the taxi pin at the own position, then sends those coordinates. If the
		/// location lookup fails, nothing is drawn or sent.
		/// </summary>
		private async void PrintPinTaxi()
		{
			//Obtiene y asigna mi posición
			(bool success, string position, string error) = await CoordinatesService.GetLocation();
			if (!success)
			{
				return;
			}
			
				if (PinTaxi == null)
				{
					PinTaxi = new Pin
					{
						Type = PinType.Place,
						Position = new Position(Convert.ToDouble(position.Split('/')[0]), Convert.ToDouble(position.Split('/')[1])),
						Label = "Destino",
						Address = string.Empty,
						Tag = string.Empty,
						IsDraggable = true,
						Icon = Device.RuntimePlatform == "Android" ? BitmapDescriptorFactory.FromBundle("taxi.png") : 
						BitmapDescriptorFactory.FromView(new Image() { Source = "taxi.png", WidthRequest = 50, HeightRequest = 50 }),
					};
					map.Pins.Add(PinTaxi);
				}
				else
				{
					// Removing and re-adding the same Pin instance puts it back on the map even
					// after the pins were cleared.
					map.Pins.Remove(PinTaxi);
					PinTaxi.Position = new Position(Convert.ToDouble(position.Split('/')[0]), Convert.ToDouble(position.Split('/')[1]));
					map.Pins.Add(PinTaxi);
				}

				Transaction<Transaction<bool>> sendCoordinatesTransaction;
				PosicionSend parametersCoordinates = new PosicionSend();
				// Status 6 is sent with IdTaxi as the service id on every pin update.
				parametersCoordinates.id_estatus = 6;
				parametersCoordinates.id_servicio = IdTaxi;
				parametersCoordinates.latitud = Convert.ToDouble(position.Split('/')[0]);
				parametersCoordinates.longitud = Convert.ToDouble(position.Split('/')[1]);
				sendCoordinatesTransaction = await Controller.CoreController.SendCoordinates(parametersCoordinates);
				
				if (sendCoordinatesTransaction.IsSuccess() && sendCoordinatesTransaction.IsSuccess() && sendCoordinatesTransaction.Result.Result)
				{
					Console.WriteLine("Coordenadas enviadas");
				}
		}

		/// <summary>
		/// Same drawing as Calculate, but it uses the Route field, which ValidateRoute takes from
		/// AppEnvironment.routeHelper.
		/// </summary>
		private async void PrintRouteClient()
		{
			try
			{
				map.Polylines.Clear();
				map.Pins.Clear();
				Polyline line = new Polyline
				{
					StrokeColor = (Color)Application.Current.Resources["GreenVelnobex"],
					StrokeWidth = 3,
				};


				foreach (var position in Route.Positions)
					line.Positions.Add(position);
				map.Polylines.Add(line);

				var lastPin = new Pin
				{
					Type = PinType.Place,
					Position = new Xamarin.Forms.GoogleMaps.Position(line.Positions.Last().Latitude, line.Positions.Last().Longitude),
					Label = "Destino",
					Address = string.Empty,
					Tag = string.Empty,
					IsDraggable = true,
					Icon = Device.RuntimePlatform == "Android" ? BitmapDescriptorFactory.FromBundle("PinAzulTaxi.png") : 
					BitmapDescriptorFactory.FromView(new Image() { Source = "PinAzulTaxi.png", WidthRequest = 50, HeightRequest = 50 }),
				};
				map.Pins.Add(lastPin);
			}
			catch (Exception exception)
			{
				CoreController.SendLogError(Methods.GetInfoDevice(exception.Message, "TripInProgress", "PrintRouteClient"));
			}
		}

		private void PanicTapped(object obj)
		{
		}

		private void btnContinuar_Clicked(object sender, EventArgs e)
		{
			
		}
		#endregion

        protected override void OnAppearing()
        {
			App.Vista = "TripInProgress";
			// Starting a new generation before ValidateRoute makes any timer from an earlier
			// appearance stop on its next tick.
			TimerGeneration++;
			ValidateRoute();


			base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
			// Ends the status subscription made in the constructor; appearing again does not renew
			// it.
			MessagingCenter.Unsubscribe<InfoEstatus>(this, $"TaxistaCambioEstatusMAp");
			TimerGeneration++;
			base.OnDisappearing();
        }

		/// <summary>
		/// Draws the route once, then starts the 20-second refresh timer.
		/// </summary>
		private async void ValidateRoute()
		{
			// Captured before the await. If the page disappears during the location lookup, the
			// timer still starts but stops on its first tick.
			int generation = TimerGeneration;
			//Obtiene y asigna mi posición
			(bool success, string position, string error) = await CoordinatesService.GetLocation();
			if (!success)
			{
				return;
			}
			// A stored route is drawn directly; without one, LoadRoute is asked for a route from
			// the current position to direccion[1].
			Route = AppEnvironment.routeHelper;
			if (Route == null)
			{
				await googleApiViewModel.LoadRoute(position.Split('/')[0], position.Split('/')[1], InformacionTaxi.direccion[1].latitud.ToString(), InformacionTaxi.direccion[1].longitud.ToString());
				PrintPinTaxi();
			}
            else
            {
				PrintRouteClient();
				PrintPinTaxi();
			}
			// Example: appear (generation 1), disappear (2), appear again (3). The first timer
			// sees 1 ≠ 3, returns false and stops, while the new one keeps returning true.
			Device.StartTimer(TimeSpan.FromSeconds(20), () =>
            {
				if (generation != TimerGeneration)
				{
					return false;
				}
				ReloadRoute();
				return true;
			});
		}
	}
}
