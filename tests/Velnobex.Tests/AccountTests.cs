using System;
using System.Linq;
using Velnobex.Backend.Models;
using Velnobex.Clases;
using Velnobex.Views;
using Velnobex.Views.Password;
using Velnobex.Views.Redesign;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;

namespace Velnobex.Tests
{
    /// <summary>
    /// Shares the one AppFixture with the other classes of the "app" collection, and xUnit runs
    /// tests of one collection one at a time, which the process-wide app state requires.
    /// </summary>
    [Collection("app")]
    public class AccountTests
    {
        /// <summary>
        /// A seeded account. The tests use its e-mail as an already-registered address, its
        /// referral code as the referrer, and its phone as a taken number.
        /// </summary>
        const string CorreoSemilla = "cliente@velnobex.test";

        private readonly AppFixture app;

        public AccountTests(AppFixture fixture) => app = fixture;

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each call yields an address no
        /// earlier test has stored.
        /// </summary>
        static string NuevoCorreo() => $"alta-{Guid.NewGuid():N}@velnobex.test";

        /// <summary>
        /// "55" plus a number in [10000000, 99999999] always makes 10 digits. For example, 12345678
        /// gives "5512345678", which passes the app's 10-digit phone check.
        /// </summary>
        static string NuevoCelular() => "55" + new Random().Next(10000000, 100000000);

        Cuenta Cuenta(string correo) => app.Store.CuentaPorCorreo(correo, Guid.Empty);

        // An account of the seed's partner, made on the server as a test set-up.
        Cuenta AgregarCuenta(string correo, string contraseña, bool activada)
        {
            // Socios.Single() throws unless the seed holds exactly one partner. The account is
            // stored directly, without going through the app.
            lock (app.Store.Sync)
                return app.Store.AgregarCuenta(new Cuenta
                {
                    id_socio = app.Store.Socios.Single().id_socio, correo = correo, contraseña = contraseña, nombre = "Carla", apellidos = "",
                    celular = "", activada = activada, codigoVelnobex = app.Store.NuevoCodigoReferencia(),
                });
        }

        /// <summary>
        /// Reads the code the server recorded instead of an SMS or e-mail. Single() throws if the
        /// address has no code or several, which is another reason each flow uses a fresh e-mail.
        /// </summary>
        string CodigoEnviado(string correo)
        {
            lock (app.Store.Sync)
                return app.Store.Codigos.Single(c => c.correo == correo).codigo;
        }

        /// <summary>
        /// First() throws when no label has exactly this text, so a change of wording fails at this
        /// point.
        /// </summary>
        Label Etiqueta(Element page, string text) => app.On(() => AppFixture.Descendants(page).OfType<Label>().First(l => l.Text == text));

        /// <summary>
        /// Puts one character per entry. For example, "12345" fills entryDigit1 = "1" through
        /// entryDigit5 = "5".
        /// </summary>
        void Digitos(Page page, string codigo) => app.On(() =>
        {
            for (int i = 0; i < codigo.Length; i++)
                AppFixture.Part<Entry>(page, "entryDigit" + (i + 1)).Text = codigo[i].ToString();
        });

        // Logged in as `correo`: Home, which asks a new account (no address yet) for its first address.
        void AssertHome(string correo)
        {
            // Reads the navigation stack rather than Shown(), because the address popup covers
            // Home.
            Assert.IsType<Home>(app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Last()));
            Assert.IsType<Velnobex.Views.Popups.AddAdressPage>(app.Shown());
            Assert.Equal(correo, AppEnvironment.MiUsuario.Usuario.correo);
        }

        // LoginPage "Créala ahora" → CreateAccountV2.
        CreateAccountV2 AbrirAlta()
        {
            // Expects LoginPage on top, so call this right after Start.
            var login = Assert.IsType<LoginPage>(app.Shown());
            var crear = Etiqueta(login, "Créala ahora");
            app.On(() => XamEffects.StandIn.Touch.Tap(crear.Parent));
            return Assert.IsType<CreateAccountV2>(app.Shown());
        }

        void LlenarAlta(CreateAccountV2 alta, string correo, string nombre, string contraseña, string referencia, bool terminos) => app.On(() =>
        {
            AppFixture.Part<Entry>(alta, "entryCorreo").Text = correo;
            AppFixture.Part<Entry>(alta, "entryNombre").Text = nombre;
            AppFixture.Part<Entry>(alta, "entrycontraseña").Text = contraseña;
            // With a null referral the code field is never revealed, so the sign-up goes out
            // without one.
            if (referencia != null)
            {
                AppFixture.Part<Button>(alta, "buttonCodeReference").SendClicked();
                AppFixture.Part<Entry>(alta, "entryReferenceCode").Text = referencia;
            }
            // Passing false leaves the terms unchecked, which is the case for the terms message.
            AppFixture.Part<RadioButton>(alta, "rbAvisos").IsChecked = terminos;
        });

        // Create an account with a friend's referral code → the server keeps it (active, referred) and the app logs in → Home.
        [Fact]
        public void Create_account_with_referral_code_logs_in_to_home()
        {
            var correo = NuevoCorreo();
            var referente = Cuenta(CorreoSemilla);
            app.Start();
            // Offline, "Créala ahora" says so; back online, it opens the sign-up.
            app.On(() => Xamarin.Essentials.StandIn.Network.Access = NetworkAccess.None);
            var login = Assert.IsType<LoginPage>(app.Shown());
            var crear = Etiqueta(login, "Créala ahora");
            app.On(() => XamEffects.StandIn.Touch.Tap(crear.Parent));
            Assert.Equal("No tienes conexión a internet, verifica tu conexión", app.Alert());
            app.On(() =>
            {
                // Drops the alert so that AbrirAlta sees LoginPage on top; otherwise its
                // IsType<LoginPage> would find the AlertDialog.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last());
                Xamarin.Essentials.StandIn.Network.Access = NetworkAccess.Internet;
            });
            var alta = AbrirAlta();

            LlenarAlta(alta, correo, "Beatriz Ramírez", "Secreta1", referente.codigoVelnobex, true);
            app.Tap(AppFixture.Part<Button>(alta, "btnCreateAccount"));

            AssertHome(correo);
            var cuenta = Cuenta(correo);
            Assert.Equal(("Beatriz Ramírez", "Secreta1", true), (cuenta.nombre, cuenta.contraseña, cuenta.activada));
            // Proves the server linked the new account to the referrer's id.
            lock (app.Store.Sync)
                Assert.Contains(app.Store.Referidos, r => r.id_usuario == cuenta.id_usuario && r.id_usuario_referente == referente.id_usuario);
        }

        // Sign-up checks: each shows the app's message, creates no account and stays on CreateAccountV2.
        [Theory]
        [InlineData(CorreoSemilla, "Ana López", null, true, "El correo ingresado ya esta registrado. Intenta con uno diferente")]
        [InlineData("", "Beatriz", "0000001", true, "Lo sentimos, el código de referencia es incorrecto.")]
        [InlineData("", "Beatriz 2", null, true, "Tu nombre no puede llevar números ni caracteres especiales")]
        [InlineData("", "Beatriz", null, false, "Primero debe aceptar los términos y condiciones.")]
        public void Create_account_rejects_with_the_apps_message(string correo, string nombre, string referencia, bool terminos, string mensaje)
        {
            // "" stands for a fresh address, so only the intended check fails. The seed row
            // triggers the duplicate-e-mail message.
            correo = correo == "" ? NuevoCorreo() : correo;
            int cuentas;
            // The count taken before the tap is compared afterwards to show that no account was
            // added.
            lock (app.Store.Sync) cuentas = app.Store.Cuentas.Count;
            app.Start();
            var alta = AbrirAlta();

            LlenarAlta(alta, correo, nombre, "Secreta1", referencia, terminos);
            app.Tap(AppFixture.Part<Button>(alta, "btnCreateAccount"));

            Assert.Equal(mensaje, app.Alert());
            lock (app.Store.Sync) Assert.Equal(cuentas, app.Store.Cuentas.Count);
            // A null MiUsuario means no login happened.
            Assert.Null(AppEnvironment.MiUsuario);
            Assert.IsType<CreateAccountV2>(app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Last()));
        }

        // A phone (iOS) that kept the e-mail and password of an account not yet activated: "Volver a intentar" → the server
        // answers 23 → CodeSecurityV2.
        CodeSecurityV2 AbrirActivacion(string correo, string contraseña)
        {
            // The action runs inside Start after its resets and before new App(), so the iOS
            // platform and saved credentials are in place at launch.
            app.Start(() =>
            {
                Device.RuntimePlatform = Device.iOS;
                Preferences.Set("email", correo);
                SecureStorage.SetAsync("pass", contraseña);
            });
            // The saved credentials lead first to NoConnectionPage. Its retry button makes the
            // server return 23 for the inactive account.
            var page = Assert.IsType<NoConnectionPage>(app.Shown());
            app.Tap(page.FindByName<Button>("btnTryConnection"));
            return Assert.IsType<CodeSecurityV2>(app.Shown());
        }

        // Activate the account with the code sent by SMS → the account is active with that phone, and Home opens.
        [Fact]
        public void Activate_account_with_the_sms_code_opens_home()
        {
            var correo = NuevoCorreo();
            var celular = NuevoCelular();
            AgregarCuenta(correo, "Activa123", false);
            var page = AbrirActivacion(correo, "Activa123");

            app.On(() => { page.FindByName<Entry>("entryTelefono").Text = celular; });
            app.Tap(page.FindByName<Button>("btnGetCode"));
            // The code area becomes visible only after the server accepts the phone.
            Assert.True(app.On(() => page.FindByName<StackLayout>("stlCode").IsVisible));
            Digitos(page, CodigoEnviado(correo));

            // Nothing is tapped after the digits, so filling the last digit is what submits the
            // code.
            AssertHome(correo);
            Assert.Equal((true, celular), (Cuenta(correo).activada, Cuenta(correo).celular));
        }

        // Activation checks: a short phone, a phone of another account and a code other than the one sent keep the account inactive.
        [Fact]
        public void Activation_rejects_bad_phone_and_wrong_code()
        {
            var correo = NuevoCorreo();
            AgregarCuenta(correo, "Activa123", false);
            var page = AbrirActivacion(correo, "Activa123");
            var telefono = page.FindByName<Entry>("entryTelefono");

            app.On(() => { telefono.Text = "55123"; });
            app.Tap(page.FindByName<Button>("btnGetCode"));
            // Read from Dialogs.History, because this message is not an AlertDialog popup.
            Assert.Equal("El teléfono debe tener 10 digitos.", Dialogs.History.Last().Message);

            // Uses the seed's phone, which is already registered to another account.
            app.On(() => { telefono.Text = Cuenta(CorreoSemilla).celular; });
            app.Tap(page.FindByName<Button>("btnGetCode"));
            Assert.Equal("El número ingresado ya esta registrado. Ingresa uno nuevo", app.Alert());

            app.On(() => { telefono.Text = NuevoCelular(); });
            app.Tap(page.FindByName<Button>("btnGetCode"));
            var enviado = CodigoEnviado(correo);
            // Types a code that surely differs from the sent one: "54321" if the sent code is
            // "12345", otherwise "12345".
            Digitos(page, enviado == "12345" ? "54321" : "12345");

            Assert.Equal("Tu código es incorrecto, escríbelo de nuevo", Dialogs.History.Last().Message);
            // The same page stays on top, so activation did not move on.
            Assert.Same(page, app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Last()));
            Assert.False(Cuenta(correo).activada);
        }

        // LoginPage "Recuperar" → EmailPage → CodeSecurityPage (code sent for the e-mail).
        CodeSecurityPage PedirCodigo(string correo)
        {
            app.Start();
            app.Tap(Etiqueta(app.Shown(), "Recuperar"));
            var email = Assert.IsType<EmailPage>(app.Shown());
            app.On(() => { email.FindByName<Entry>("entryCorreo").Text = correo; });
            app.Tap(email.FindByName<Button>("btnContinue"));
            return Assert.IsType<CodeSecurityPage>(app.Shown());
        }

        void LogIn(string correo, string contraseña)
        {
            app.Start();
            // The cast expects the fresh launch to show LoginPage. Two LogIn calls in a row are
            // two separate launches.
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = contraseña;
            });
            app.Tap(AppFixture.Part<Button>(login, "btnlogin"));
        }

        // Recover a forgotten password with the code sent → the new password logs in, the old one no longer does.
        [Fact]
        public void Recover_password_with_the_code_sets_the_new_password()
        {
            var correo = NuevoCorreo();
            AgregarCuenta(correo, "Vieja123", true);
            var codigo = PedirCodigo(correo);

            Digitos(codigo, CodigoEnviado(correo));
            // Unlike activation, recovery needs btnContinue after the digits.
            app.Tap(codigo.FindByName<Button>("btnContinue"));
            var nueva = Assert.IsType<RestorePasswordPage>(app.Shown());
            app.On(() =>
            {
                nueva.FindByName<Entry>("entryContraseña").Text = "Nueva456";
                nueva.FindByName<Entry>("entryConfirmContraseña").Text = "Nueva456";
            });
            app.Tap(nueva.FindByName<Button>("btnSave"));

            Assert.Equal("Contraseña actualizada correctamente", app.Alert());
            Assert.IsType<LoginPage>(app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Last()));
            Assert.Equal("Nueva456", Cuenta(correo).contraseña);

            // The old password must now fail, proving it was replaced rather than added.
            LogIn(correo, "Vieja123");
            Assert.Equal("La contraseña es incorrecta.", app.Alert());
            LogIn(correo, "Nueva456");
            AssertHome(correo);
        }

        // Recovery checks: an unregistered e-mail gets the server's message; a code other than the one sent is refused and the
        // password stays.
        [Fact]
        public void Recovery_rejects_unknown_email_and_wrong_code()
        {
            app.Start();
            app.Tap(Etiqueta(app.Shown(), "Recuperar"));
            var email = Assert.IsType<EmailPage>(app.Shown());
            // A fresh address that was never added, so the server reports it as unregistered.
            app.On(() => { email.FindByName<Entry>("entryCorreo").Text = NuevoCorreo(); });
            app.Tap(email.FindByName<Button>("btnContinue"));
            Assert.Equal("El correo ingresado no esta registrado.", app.Alert());

            var correo = NuevoCorreo();
            AgregarCuenta(correo, "Vieja123", true);
            var codigo = PedirCodigo(correo);
            // Uses the same choice as activation: any code other than the sent one.
            Digitos(codigo, CodigoEnviado(correo) == "12345" ? "54321" : "12345");
            app.Tap(codigo.FindByName<Button>("btnContinue"));

            Assert.Equal("El código ingresado es incorrecto", app.Alert());
            Assert.Same(codigo, app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Last()));
            // The stored password is unchanged after the refused code.
            Assert.Equal("Vieja123", Cuenta(correo).contraseña);
        }
    }
}
