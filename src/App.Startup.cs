/*
 * Decides which page the app opens with and refreshes the configuration used across the app.
 * StartApp looks for a saved email in Preferences and a password in SecureStorage. When both exist
 * and the device is online, it applies the two brand colors from the locally stored configuration,
 * loads the first stored client into AppEnvironment.MiUsuario and pushes Home. Only after that
 * does it await LoadConfiguracion and the version check. LoadConfiguracion downloads the
 * configuration again, rewrites the same two color resources, upserts the stored record and fills
 * AppEnvironment.SocioInfo the first time. Any page that reads GreenVelnobex or NavyBlueVelnobex
 * by value keeps the color that was set when the page was built.
 */
namespace Velnobex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Velnobex.Clases;
    using Velnobex.Controller;
    using Velnobex.DAO;
    using Velnobex.Models;
    using Velnobex.Views;
    using Velnobex.Views.Redesign;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public partial class App : Application
    {
        public static string Vista = string.Empty;

        public static bool NotificationAction { get; set; } = false;

        public static int IdTipoServicio { get; set; } = 1;

        /// <summary>
        /// One scanner is created when the type initializes and is shared through this static
        /// property by every caller until something replaces it.
        /// </summary>
        public static CardInfoScanner CardInfoScanner { get; set; } = new CardInfoScanner();

        public static bool ShowTutorialHome { get; set; } = false;

        public static bool ShowTutorialSucursal { get; set; } = false;

        public static bool ShowTutorialCarrito { get; set; } = false;

        public static bool haveNotch { get; set; } = false;

        /// <summary>
        /// This is async void, so callers cannot await it or see its exceptions. Its own catch
        /// handles any failure by pushing a LoginPage.
        /// </summary>
        public async void StartApp()
        {

            try
            {
                //Pregunta si existe los datos de usuario  para entrar sin login
                if (Preferences.ContainsKey("email") && await SecureStorage.GetAsync("pass") != null)
                {
                    email = Preferences.Get("email", string.Empty);
                    pass = await SecureStorage.GetAsync("pass");

                    if (Connectivity.NetworkAccess == NetworkAccess.None)
                    {
                        // When offline, the error page is stacked on top of LoginPage, so going
                        // back from it lands on the login screen.
                        await MainPage.Navigation.PushAsync(new LoginPage());
                        await MainPage.Navigation.PushAsync(new NoConnectionPage(ERROR_CONNECTION.INTERNET));
                    }
                    else
                    {
                        // This reads the cached configuration before any network call, so First()
                        // depends on a record stored by an earlier LoadConfiguracion. Color type 1
                        // is written to GreenVelnobex and type 2 to NavyBlueVelnobex.
                        var colores = ConfiguracionesAppDAO.Instance.Collection.FindAll().First().listaColores;
                        string colorSecundario = colores.Find(c => c.id_tipo_color_app == 1).color;
                        string colorPrimario = colores.Find(c => c.id_tipo_color_app == 2).color;
                        Application.Current.Resources["GreenVelnobex"] = Color.FromHex(colorSecundario);
                        Application.Current.Resources["NavyBlueVelnobex"] = Color.FromHex(colorPrimario);

                        AppEnvironment.MiUsuario = ClienteDAO.Instance.Collection.FindAll().ToList().FirstOrDefault();
                        var home = new Home();
                        // This avoids repeating the surname. If nombre is "X Y" and apellidos is
                        // "Y", nombre already contains apellidos and the greeting is "Hola, X Y".
                        // If apellidos is "Z", the greeting becomes "Hola, X Y Z".
                        if (AppEnvironment.MiUsuario.Usuario.apellidos == null || AppEnvironment.MiUsuario.Usuario.nombre.Contains(AppEnvironment.MiUsuario.Usuario.apellidos))
                        {
                            home.vm.NombreUsuario = "Hola, " + AppEnvironment.MiUsuario.Usuario.nombre;
                        }
                        else
                        {
                            home.vm.NombreUsuario = "Hola, " + AppEnvironment.MiUsuario.Usuario.nombre + " " + AppEnvironment.MiUsuario.Usuario.apellidos;
                        }

                        // Home is shown before the configuration reload and the version check
                        // finish, so the user sees it while those two awaits run.
                        await MainPage.Navigation.PushAsync(home);

                        await LoadConfiguracion();

                        // If the version is rejected, LoginPage is pushed and home is taken out of
                        // the stack beneath it. Going back then does not return to Home.
                        if (!await IsValidVersionApp())
                        {
                            await MainPage.Navigation.PushAsync(new LoginPage());
                            MainPage.Navigation.RemovePage(home);
                        }
                        else
                        {
                            home = null;
                        }
                    }
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                    await MainPage.Navigation.PushAsync(new LoginPage());
                }
            }
            catch (Exception ex)
            {
                await MainPage.Navigation.PushAsync(new LoginPage());
            }
        }

        /// <summary>
        /// The colors are applied only when both the outer transaction and its inner result report
        /// success. Any exception ends the method without a result.
        /// </summary>
        public async Task LoadConfiguracion()
        {
            try
            {
                #region sincronizacion--Configuraciones para la app
                Transaction<Transaction<List<ConfiguracionesApp>>> configuraciones = await InformacionController.GetConfiguracionesApp();

                if (configuraciones.IsSuccess() && configuraciones.Result.IsSuccess())
                {
                    // Only the first configuration in the returned list provides the colors. They
                    // go to the same two resource keys that StartApp sets from the cache.
                    var colores = configuraciones.Result.Result[0].listaColores;
                    string colorSecundario = colores.Find(c => c.id_tipo_color_app == 1).color;
                    string colorPrimario = colores.Find(c => c.id_tipo_color_app == 2).color;
                    Application.Current.Resources["GreenVelnobex"] = Color.FromHex(colorSecundario);
                    Application.Current.Resources["NavyBlueVelnobex"] = Color.FromHex(colorPrimario);

                    // The record is looked up by AppEnvironment.IdSocio and then inserted or
                    // updated. Either way the whole returned list is passed to the collection.
                    if (ConfiguracionesAppDAO.Instance.Collection.FindOne(x => x.ID == AppEnvironment.IdSocio) == null)
                    {
                        ConfiguracionesAppDAO.Instance.Collection.Insert(configuraciones.Result.Result);
                    }
                    else
                    {
                        ConfiguracionesAppDAO.Instance.Collection.Update(configuraciones.Result.Result);
                    }
                    ConfiguracionesAppDAO.Instance.Collection.FindAll().ToList();
                }
                #endregion
                // The socio information is requested only while it is still null, so later calls
                // skip the request. Only the first element of the result is kept.
                if (AppEnvironment.SocioInfo == null)
                {
                    var socioInfo = await InformacionController.GetSocio();
                    if (socioInfo.IsSuccess() && socioInfo.Result.IsSuccess())
                        AppEnvironment.SocioInfo = socioInfo.Result.Result[0];
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
