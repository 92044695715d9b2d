/*
 * Static helpers used across the app: input checks, dialogs and popups, local storage of the
 * client, schedule text for a branch, error logs, permission requests, address lookup, a coverage
 * test and navigation to the home page. AnalizarPunto, isPointInPolygon and rayCastIntersect form
 * one chain that uses ray casting to decide whether a coordinate falls inside any coverage
 * polygon. GetInfoDevice reads AppEnvironment.MiUsuario, and GetMyAdress falls back to its
 * Direcciones, so both depend on the session state set at login.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Enums;
using Velnobex.Interfaces;
using Velnobex.Models;
using static Velnobex.Models.ModelDeviceInfo;
using Velnobex.ViewModels;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Velnobex.Clases
{
    public class Methods
    {

        /// <summary>
        /// Case-insensitive match anchored at both ends by \A and \Z, so any extra text before or
        /// after the address makes it fail.
        /// </summary>
        public static bool IsEmail(string email) => Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);

        /// <summary>
        /// True only for non-blank text that still contains a space after trimming: "Usuario no
        /// encontrado" passes, "ERR42" does not.
        /// </summary>
        public static bool VerifyMessageError(string message) => !string.IsNullOrWhiteSpace(message) && message.Trim().Contains(" ");


        public static void Toast(string message)
        {
            // Shown for six seconds.
            UserDialogs.Instance.Toast(message, TimeSpan.FromSeconds(6));
        }

        public static PopupPage Loader()
        {
            // The loader cannot be dismissed by tapping outside it.
            return new Loader()
            {
                CloseWhenBackgroundIsClicked = false,
            };
        }

        public static ConfirmDialog ConfirmDialog(string msg)
        {
            return new ConfirmDialog(msg);
        }


        public static async void SaveClient(Cliente cliente)
        {
            try
            {
                // Records are matched by id_usuario.
                var item = ClienteDAO.Instance.Collection.FindOne(x => x.id_usuario == cliente.id_usuario);

                if (item == null)
                {
                    ClienteDAO.Instance.Collection.Insert(cliente);
                }
                else
                {
                    // When a record for this user already exists, the Delete call runs before the
                    // insert, so the new cliente takes the stored data's place instead of sitting
                    // beside it.
                    ClienteDAO.Instance.Collection.Delete(LiteDB.Query.All(1));
                    ClienteDAO.Instance.Collection.Insert(cliente);
                }
            }
            catch (Exception ex)
            {
                // Because the method is async void, callers cannot await it or catch its errors;
                // failures are only logged.
                await CoreController.SendLogError(GetInfoDevice(ex.Message, "Methods.cs", "SaveClient"));
            }
        }

        /// <summary>
        /// Muestra el estado del horario de la sucursa.
        /// </summary>
        /// <param name="sucursalInfo"></param>
        /// <returns></returns>
        public static (string, string, Color) ConvertHorario(SucursalInfo sucursalInfo)
        {
            try
            {
                // A missing schedule returns a fixed message in red.
                if (sucursalInfo.Horario == null)
                    return ("Sin datos disponibles por el momento.", "", Color.Red);

                var dia = sucursalInfo.Horario.dia;

                var abierto = sucursalInfo.Horario.abierto ? "Abierto": "Cerrado";

                var timeSpain = TimeZoneInfo.Local;

                // Times are formatted as hh:mm tt in local time. Dots and spaces are then
                // stripped, and one space is put back after the five-character hh:mm. If the
                // culture writes the designator as "a. m.", then "09:30 a. m." becomes "09:30am"
                // and then "09:30 am".
                var fecha_hora = Convert.ToDateTime(sucursalInfo.Horario.horaInicio.ToString()).ToLocalTime().ToString("hh:mm tt");
                var fecha_hora2 = Convert.ToDateTime(sucursalInfo.Horario.horaFin.ToString()).ToLocalTime().ToString("hh:mm tt");

                if (fecha_hora.Contains("."))
                {
                    fecha_hora = fecha_hora.Replace(".", "");
                }
                if(fecha_hora.Contains(" "))
                {
                    fecha_hora = fecha_hora.Replace(" ", "");
                }

                if (fecha_hora2.Contains("."))
                {
                    fecha_hora2 = fecha_hora2.Replace(".", "");
                }
                if (fecha_hora2.Contains(" "))
                {
                    fecha_hora2 = fecha_hora2.Replace(" ", "");
                }

                fecha_hora = fecha_hora.Insert(5, " ");
                fecha_hora2 = fecha_hora2.Insert(5, " ");

                // A closed schedule and an unavailable branch both give "Cerrado." in red, even
                // though the hours above were already computed.
                if (!sucursalInfo.Horario.abierto || !sucursalInfo.disponible)
                {
                    return ($"Cerrado.", string.Empty, Color.Red);
                }

                if (sucursalInfo.Horario.abierto)
                {

                    // When open, it returns ("Abierto, ", "start - end", Black), so the caller
                    // shows the label and the hours as separate parts.
                    return ($"{abierto}, ", $"{fecha_hora} - {fecha_hora2}", Color.Black);
                }
                else if (!sucursalInfo.Horario.abierto)
                {
                    return ($"{abierto}", $"", Color.Red);
                }               

            }
            catch (Exception)
            {

            }
            // Reached when parsing or formatting throws.
            return (string.Empty, string.Empty, Color.Red);
        }

        public static Models.ModelDeviceInfo.Log GetInfoDevice(string error, string nombreClase, string nombreMetodo)
        {
            // id_usuario is 0 when no user is logged in; the other fields describe the device, the
            // OS and the app build at the time of the call.
            return new Models.ModelDeviceInfo.Log
            {
                id_usuario = AppEnvironment.MiUsuario?.id_usuario ?? 0,
                error = error,
                nombreClase = nombreClase,
                nombreMetodo = nombreMetodo,
                fechaHoraLogin = DateTime.Now,

                os_name = DeviceInfo.Platform.ToString() + " " + DeviceInfo.VersionString,
                os_version_number = DeviceInfo.Version.ToString(),

                //App
                app_name = AppInfo.Name,
                app_package = AppInfo.PackageName,
                app_version_name = AppInfo.VersionString,
                app_version_code = AppInfo.Version.ToString(),

                //Device
                device_name = DeviceInfo.Name,
                device_model = DeviceInfo.Model
            };
        }

        public static async Task<(bool HaveAllPermissons, string msg)> CheckPermissions()
        {
            // Returns a fixed success tuple without checking any permission.
            return (true, "Permisos otorgados");
        }

        public static async Task<PermissionStatus> RequestAsync_Fixed<TPermission>() where TPermission : Permissions.BasePermission, new()
        {



            // On iOS 14 or later, the request is started without awaiting and the status is polled
            // every 50 ms until it leaves Unknown. Other platforms return the normal RequestAsync
            // result.
            if (Device.RuntimePlatform == "iOS" && DeviceInfo.Version.Major >= 14)
            {
                Permissions.RequestAsync<TPermission>();

                PermissionStatus status;

                while ((status = await Permissions.CheckStatusAsync<TPermission>()) == PermissionStatus.Unknown)
                {
                    await Task.Delay(50);
                }

                return status;
            }
            return await Permissions.RequestAsync<TPermission>();


        }

        /// <summary>
        /// Retorna la ubicacion principal del cliente.
        /// </summary>
        /// <param name="id_cliente"></param>
        /// <returns></returns>
        public static DireccionCliente GetMyAdress(int id_cliente)
        {
            DireccionCliente direccionCliente = null;

            // The local database is searched first for a favorite address of this client id.
            direccionCliente = DireccionClienteDAO.Instance.Collection.FindOne(x => x.favorita == true && x.id_cliente == id_cliente);

            if(direccionCliente == null)
            {
                // The fallback reads the in-memory session addresses and takes the first favorite
                // there, without checking id_cliente. MiUsuario must be set whenever the local
                // lookup misses. The result is null if neither source has a favorite.
                if(AppEnvironment.MiUsuario.Direcciones != null && AppEnvironment.MiUsuario.Direcciones.Count > 0)
                {
                    direccionCliente = AppEnvironment.MiUsuario.Direcciones.Find(x => x.favorita == true);
                }
            }

            return direccionCliente;
        }

        /// <summary>
        /// Analiza la ubicacion del cliente.
        /// </summary>
        /// <param name="areasCoberturas"></param>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        public static bool AnalizarPunto(List<AreasCobertura> areasCoberturas, double lat, double lng)
        {
            var point = new Position(lat, lng);

            // Returns true at the first area that contains the point; an empty list, or no match
            // at all, gives false. Positions are built as (latitude, longitude).
            foreach (var area in areasCoberturas)
            {
                List<Position> positions = new List<Position>();

                foreach (var item in area.Poligonos)
                {
                    var position = new Position(item.Latitude, item.Longitude);
                    positions.Add(position);
                }
                var isInside = isPointInPolygon(point, positions);

                if (isInside)
                    return isInside;
            }
            return false;
        }

        private static bool isPointInPolygon(Position tap, List<Position> vertices)
        {
            //Returns the number of intersections if a ray is cast from the tap the the right.
            //If that number is even, the point if outside, if odd, it is inside.
            //http://en.wikipedia.org/wiki/Point_in_polygon, #Ray casting algorithm

            int intersectCount = 0;
            // Edges join consecutive entries, so n positions give n-1 edges. The closing edge is
            // counted only when the list repeats its first position at the end.
            for (int j = 0; j < vertices.Count - 1; j++)
            {
                if (rayCastIntersect(tap, vertices[j], vertices[j + 1]))
                {
                    intersectCount++;
                }
            }
            return ((intersectCount % 2) == 1); // odd = inside, even = outside;
        }

        private static bool rayCastIntersect(Position tap, Position vertA, Position vertB)
        {

            double vertAy = vertA.Latitude;
            double vertBy = vertB.Latitude;
            double vertAx = vertA.Longitude;
            double vertBx = vertB.Longitude;
            double tapy = tap.Latitude;
            double tapx = tap.Longitude;

            // Latitude plays y and longitude x. An edge counts only if it spans the tap's latitude
            // and is not wholly west of the tap.
            if ((vertAy > tapy && vertBy > tapy) || (vertAy < tapy && vertBy < tapy)
                || (vertAx < tapx && vertBx < tapx)) {

                return false; // This is because the intersect point must be at crossing y
            }

            // deltaY cannot be 0 because we have handled both above (below and above cases where no
            // intersect can occur).  That means overlap case is handled by section above.
            // x = my + b
            // b = x - my

            double m = (vertAy - vertBy) / (vertAx - vertBx);
            // Example: tap at (lat 0, lng 0), edge from (lat -1, lng 1) to (lat 1, lng 3). Then m
            // = -2 / -2 = 1, bee = -1 - 1 = -2, and x = (0 + 2) / 1 = 2. Since 2 is greater than
            // 0, the ray crosses this edge.
            double bee = (-vertAx) * m + vertAy;
            double x = (tapy - bee) / m;

            return x > tapx;
        }

        public static void GotoHome()
        {
            // The page is created before the main-thread hop, so the loop below compares against
            // this same instance.
            var homePage = new Views.Redesign.Home();

            Device.BeginInvokeOnMainThread(async () => {

                await Application.Current.MainPage.Navigation.PushAsync(homePage);


                // Copied to a list first, because removing pages changes the navigation stack that
                // would otherwise be enumerated.
                var elements = Application.Current.MainPage.Navigation.NavigationStack.ToList();



                foreach (var page in elements)
                {
                    if (page != homePage)
                    {
                        try
                        {
                            // A failure on one page is ignored so the loop keeps clearing the
                            // rest, aiming to leave the new home page as the only one.
                            Application.Current.MainPage.Navigation.RemovePage(page);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Open popups are closed last, after the stack has been reset.
                await PopupNavigation.Instance.TryPopAllAsync();

            });
        }

        public static ScaleAnimation AnimatioSearchEntry()
        {
            // The popup enters and leaves from the top, scaled 1.2, over 400 ms each way, with no
            // background animation.
            return new Rg.Plugins.Popup.Animations.ScaleAnimation
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Top,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 400,
                DurationOut = 400,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };
        }
    }
}
