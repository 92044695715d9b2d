/*
 * Draws a computed route on the popup's map. Calculate takes a route result holding time, distance
 * and a list of positions, and removes any lines and pins already on the map. It then traces the
 * route as one green line, marks its first and last points with origin and destination pins, and
 * points the camera at the start. Two bindable command properties are declared alongside it. Any
 * failure while drawing is sent to the error log and not rethrown.
 */
using Acr.UserDialogs;
using Lottie.Forms;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using LinearGradientBrush = Xamarin.Forms.LinearGradientBrush;
using Position = Xamarin.Forms.GoogleMaps.Position;
using System;
using System.Linq;
using System.Windows.Input;
using Velnobex.ViewModels;
using static Velnobex.ViewModels.GoogleApiViewModel;
using static Xamarin.Essentials.Permissions;

namespace Velnobex.Views.Taxi
{    
    public partial class ProgramDirectionsMapTaxi : PopupPage
    {
        /// <summary>
        /// CalculateCommand starts as null and binds two-way, so a command set on either side of
        /// the binding reaches the other.
        /// </summary>
        public static readonly BindableProperty CalculateCommandProperty = BindableProperty.Create(
            propertyName: "CalculateCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(MainPage),
            defaultValue: default(ICommand), defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// UpdateCommand also starts as null but uses the default binding mode.
        /// </summary>
        public static readonly BindableProperty UpdateCommandProperty = BindableProperty.Create(
            propertyName: "UpdateCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(MainPage),
            defaultValue: default(ICommand));

        private async void Calculate(GoogleApiViewModel.RouteHelper obj)
        {                                    
            try
            {
                // Trip time and distance are copied before any drawing, so they keep the new
                // values even if a later step throws.
                TripTime = obj.time;
                TripKm= obj.km;
                // Clearing first means each call leaves only the newest route, with no earlier
                // line or pins.
                map.Polylines.Clear();
                map.Pins.Clear();
                Polyline polyline = new Polyline
                {
                    StrokeColor = (Color)Application.Current.Resources["GreenVelnobex"],
                    StrokeWidth = 3                    
                };
                foreach (Position position in obj.Positions)
                {
                    polyline.Positions.Add(position);
                }
                map.Polylines.Add(polyline);
                // On Android the icon loads from bundled resources; on other platforms it is
                // rendered from a 50 by 50 image view.
                Pin origenPin = new Pin
                {
                    Type = PinType.Place,
                    Position = new Position(polyline.Positions.First().Latitude, polyline.Positions.First().Longitude),
                    Label = $"Origen",
                    Address = string.Empty,
                    Tag = string.Empty,
                    IsDraggable = true,
                    Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("PinVerdeTaxi.png") :
                        BitmapDescriptorFactory.FromView(new Image { Source = "PinVerdeTaxi.png", HeightRequest = 50, WidthRequest = 50 })
                };
                map.Pins.Add(origenPin);
                // The destination uses the last route point, so a route with a single position
                // puts both pins on the same spot.
                Pin destinoPin = new Pin
                {
                    Type = PinType.Place,
                    Position = new Position(polyline.Positions.Last().Latitude, polyline.Positions.Last().Longitude),
                    Label = $"Destino",
                    Address = string.Empty,
                    Tag = string.Empty,
                    IsDraggable = true,
                    Icon = Device.RuntimePlatform == Device.Android ? BitmapDescriptorFactory.FromBundle("PinAzulTaxi.png") :
                        BitmapDescriptorFactory.FromView(new Image { Source = "PinAzulTaxi.png", HeightRequest = 50, WidthRequest = 50 })
                };
                map.Pins.Add(destinoPin);
                // The camera centres on the start at zoom 18, tilted 30 degrees, with bearing 0.
                map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(polyline.Positions.First().Latitude, polyline.Positions.First().Longitude), 18, 30, 0));                                
            }
            catch (Exception ex)
            {
                // An empty position list makes First() throw after the empty line was added, so
                // the map ends with no pins and the error is only logged.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsMap.xaml.cs", "Calculate"));
            }
        }
    }
}
