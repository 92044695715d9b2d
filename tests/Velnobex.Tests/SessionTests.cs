using System;
using System.Linq;
using Velnobex.Backend.Models;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Views;
using Velnobex.Views.Password;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;

namespace Velnobex.Tests
{
    /// <summary>
    /// xUnit runs the classes of the "app" collection one at a time, and they share one AppFixture
    /// instance, which is why tests here restore any global state they change.
    /// </summary>
    [Collection("app")]
    public class SessionTests
    {
        /// <summary>
        /// The seed account: the first test finds its sessions under `id_usuario` 1.
        /// </summary>
        const string Correo = "cliente@velnobex.test";
        const string Contraseña = "Velnobex123";

        private readonly AppFixture app;

        public SessionTests(AppFixture fixture) => app = fixture;

        /// <summary>
        /// Waits for LoginPage, then fills both entries and clicks in one UI-thread step. It does
        /// not wait for the outcome, so callers follow it with `Shows` or `Alert`.
        /// </summary>
        void LogIn(string correo, string contraseña)
        {
            var login = app.Shows<LoginPage>();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
        }

        /// <summary>
        /// Counts the Store's sessions for a user under the Store's lock, so a retry can be shown
        /// to have created none.
        /// </summary>
        int Sesiones(int idUsuario)
        {
            lock (app.Store.Sync)
                return app.Store.Sesiones.Count(s => s.id_usuario == idUsuario);
        }

        // Log in with e-mail and password → Home; the session is saved on the phone and on the server. Earlier in the same
        // run another account was activated with its phone: that phone is not written into this user's record.
        [Fact]
        public void Log_in_with_email_and_password_shows_home()
        {
            // A fresh GUID makes the address unique, so repeated runs never find an earlier
            // account with it.
            var correo = $"alta-{Guid.NewGuid():N}@velnobex.test";
            // `Next`'s upper bound is exclusive, so this is "55" plus eight digits, for example
            // 5512345678.
            var celular = "55" + new Random().Next(10000000, 100000000);
            Cuenta cuenta;
            // The new account is not yet activated and has an empty phone, so logging in with it
            // leads to the activation page.
            lock (app.Store.Sync)
                cuenta = app.Store.AgregarCuenta(new Cuenta
                {
                    id_socio = app.Store.Socios.Single().id_socio, correo = correo, contraseña = "Activa123", nombre = "Carla", apellidos = "",
                    celular = "", activada = false, codigoVelnobex = app.Store.NuevoCodigoReferencia(),
                });
            // On iOS with a saved e-mail and password the app opens NoConnectionPage, and its
            // retry logs this account in, which lands on CodeSecurityV2.
            app.Start(() =>
            {
                Device.RuntimePlatform = Device.iOS;
                Preferences.Set("email", correo);
                SecureStorage.SetAsync("pass", "Activa123");
            });
            app.Tap(app.Shows<NoConnectionPage>().FindByName<Button>("btnTryConnection"));
            var activacion = app.Shows<CodeSecurityV2>();
            app.On(() => { activacion.FindByName<Entry>("entryTelefono").Text = celular; });
            app.Tap(activacion.FindByName<Button>("btnGetCode"));
            string codigo;
            lock (app.Store.Sync) codigo = app.Store.Codigos.Single(c => c.correo == correo).codigo;
            app.On(() =>
            {
                // Each digit goes into its own entry, `entryDigit1` onward, matching the code's
                // length.
                for (int i = 0; i < codigo.Length; i++)
                    AppFixture.Part<Entry>(activacion, "entryDigit" + (i + 1)).Text = codigo[i].ToString();
            });
            // `cuenta` is the object the Store holds, so the activation's changes show up on it
            // directly.
            Assert.Equal((true, celular), (cuenta.activada, cuenta.celular));
            // The seed user's phone is captured now, to prove below that the other account's phone
            // did not leak into it.
            string suyo = app.Store.CuentaPorCorreo(Correo, Guid.Empty).celular;

            // A restart with no setup opens LoginPage for the seed account.
            app.Start();
            LogIn(Correo, Contraseña);

            app.Shows<Home>();
            Assert.Equal(suyo, app.Store.CuentaPorCorreo(Correo, Guid.Empty).celular);
            Assert.Equal(suyo, AppEnvironment.MiUsuario.Usuario.celular);
            Assert.Equal(Correo, AppEnvironment.MiUsuario.Usuario.correo);
            // The password must sit in SecureStorage only, and never in plain Preferences.
            Assert.Equal((Contraseña, null), (SecureStorage.GetAsync("pass").Result, Preferences.Get("pass", null)));
            // The client's record must also be stored locally through ClienteDAO.
            Assert.NotNull(app.On(() => ClienteDAO.Instance.Collection.FindOne(c => c.id_usuario == AppEnvironment.MiUsuario.id_usuario)));
            lock (app.Store.Sync)
                Assert.Contains(app.Store.Sesiones, s => s.Token == AppEnvironment.LogInCliente.MiSesion.Token && s.id_usuario == 1);
        }

        // The login's checks: each shows the app's message and keeps the user on LoginPage.
        [Theory]
        [InlineData("", Contraseña, "Ingrese un correo electrónico")]
        [InlineData("cliente@", Contraseña, "El formato del correo electrónico no es valido")]
        [InlineData("nadie@velnobex.test", Contraseña, "El correo ingresado no esta registrado.")]
        [InlineData(Correo, "otra", "La contraseña es incorrecta.")]
        public void Log_in_rejects_bad_input_with_the_apps_message(string correo, string contraseña, string mensaje)
        {
            // No saved session, so the app starts on LoginPage.
            app.Start();
            LogIn(correo, contraseña);

            // Each case must fail with its own alert, and no user may be set.
            Assert.Equal(mensaje, app.Alert());
            Assert.Null(AppEnvironment.MiUsuario);
            Assert.IsType<LoginPage>(app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Last()));
        }

        // On iOS with a saved session the app opens NoConnectionPage; "Volver a intentar" logs in again → Home.
        [Fact]
        public void Retry_on_no_connection_page_logs_in_with_the_saved_session()
        {
            app.Start(() =>
            {
                Device.RuntimePlatform = Device.iOS;
                Preferences.Set("email", Correo);
                SecureStorage.SetAsync("pass", Contraseña);
            });
            var page = app.Shows<NoConnectionPage>();

            app.Tap(page.FindByName<Button>("btnTryConnection"));

            app.Shows<Home>();
            Assert.Equal(Correo, AppEnvironment.MiUsuario.Usuario.correo);
            Assert.Empty(UiLoop.Errors);
        }

        // Still offline, the retry button sends nothing and the page stays.
        [Fact]
        public void Retry_while_offline_sends_nothing()
        {
            app.Start(() =>
            {
                Device.RuntimePlatform = Device.iOS;
                Preferences.Set("email", Correo);
                SecureStorage.SetAsync("pass", Contraseña);
            });
            var page = app.Shows<NoConnectionPage>();
            // Sessions are counted before the tap so the test can show the retry created none.
            int before = Sesiones(1);

            // Network access goes off only after NoConnectionPage is up, so only the retry sees
            // the phone as offline.
            app.On(() => { Xamarin.Essentials.StandIn.Network.Access = NetworkAccess.None; });
            app.Tap(page.FindByName<Button>("btnTryConnection"));

            Assert.Same(page, app.Shown());
            Assert.Equal(before, Sesiones(1));
            Assert.Null(AppEnvironment.MiUsuario);
        }

        // The server says the version is outdated → logging in shows PopUpActualizacion, whose button opens the store.
        [Fact]
        public void Outdated_version_asks_to_update_from_the_store()
        {
            // Raising the minimum version for os 1 to "9.0.0" makes the server report the app as
            // outdated; the finally block resets it to "1.0.0" for the other tests.
            lock (app.Store.Sync)
                app.Store.Socios.Single().versiones.Single(v => v.os == 1).minima = "9.0.0";
            try
            {
                app.Start();
                LogIn(Correo, Contraseña);

                var popup = app.Shows<PopUpActualizacion>();
                app.Tap(app.On(() => AppFixture.Descendants(popup.FindByName<StackLayout>("stackVersion")).OfType<Button>().First()));

                // The update button must open the Play Store page for this package.
                Assert.Contains("https://play.google.com/store/apps/details?id=" + AppInfo.PackageName, Opened.Uris);
                Assert.Null(AppEnvironment.MiUsuario);
            }
            finally
            {
                lock (app.Store.Sync)
                    app.Store.Socios.Single().versiones.Single(v => v.os == 1).minima = "1.0.0";
            }
        }

        // Retry: offline at the start, LoginPage shows the popup's no-internet view; "retry" keeps it open while
        // offline and closes it once back online. The server does not answer then: the lost-connection view, whose
        // "REINTENTAR" closes it once the server answers again, after which the login works.
        [Fact]
        public void No_internet_popup_retries_once_back_online()
        {
            app.Start();
            var servidor = Velnobex.Services.APIService.API_URL;
            Environment.SetEnvironmentVariable("VELNOBEX_API_URL", "http://127.0.0.1:1");
            try { app.Start(() => Xamarin.Essentials.StandIn.Network.Access = NetworkAccess.None); }
            finally { Environment.SetEnvironmentVariable("VELNOBEX_API_URL", servidor); }
            // Offline at start, LoginPage shows PopUpActualizacion with its `stackInternet` view.
            var popup = app.Shows<PopUpActualizacion>();
            Assert.True(app.On(() => popup.FindByName<StackLayout>("stackInternet").IsVisible));

            app.Tap(popup.FindByName<Button>("btnInternet"));
            // While still offline, the retry must leave the same popup showing.
            Assert.Same(popup, app.Shown());

            app.On(() => { Xamarin.Essentials.StandIn.Network.Access = NetworkAccess.Internet; });
            app.Tap(popup.FindByName<Button>("btnInternet"));
            // Back online but without a reachable server, the popup reappears with
            // `stackProblemaV` visible.
            var conexion = app.Shows<PopUpActualizacion>();
            Assert.True(app.On(() => conexion.FindByName<StackLayout>("stackProblemaV").IsVisible));

            // Restoring `APIService.URL` lets the next "REINTENTAR" reach the server, so the popup
            // closes.
            app.On(() => { Velnobex.Services.APIService.URL = servidor; });
            app.Tap(conexion.FindByName<Button>("btnConexion"));
            Assert.IsType<LoginPage>(app.Shown());
            LogIn(Correo, Contraseña);

            app.Shows<Home>();
        }

        // Enter as guest (iOS) → Home as a guest; the cart asks for an account (PopUpInvitado)
        // → "Crear Cuenta" leaves guest mode: CreateAccountV2 over LoginPage.
        [Fact]
        public void Guest_enters_home_and_is_asked_to_log_in_for_the_cart()
        {
            app.Start(() => Device.RuntimePlatform = Device.iOS);
            var login = app.Shows<LoginPage>();
            // The guest button is found by its text among the page's descendants.
            app.Tap(app.On(() => AppFixture.Descendants(login).OfType<Button>().First(b => b.Text == "Ingresar como invitado")));

            var home = app.Shows<Home>();
            Assert.True(AppEnvironment.UserInvitado);
            lock (app.Store.Sync)
                Assert.Contains(app.Store.Sesiones, s => s.Invitado && s.Token == AppEnvironment.LogInCliente.MiSesion.Token);

            // The cart tap goes to the parent of the `indicartoCar` frame.
            app.Tap(app.On(() => (View)home.FindByName<Frame>("indicartoCar").Parent));
            var invitado = app.Shows<PopUpInvitado>();
            app.Tap(invitado.FindByName<Button>("btnLogin"));

            app.Shows<CreateAccountV2>();
            // Reversing the stack and skipping one gives the page under CreateAccountV2, which
            // must be LoginPage.
            Assert.IsType<LoginPage>(app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Reverse().Skip(1).First()));
            Assert.False(AppEnvironment.UserInvitado);
        }
    }
}
