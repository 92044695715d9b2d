using System;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Plugin.GoogleClient.Shared;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend.Models;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Platform;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Popups.Phone;
using Velnobex.Views.Popups.Tasks;
using Velnobex.Views.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;

namespace Velnobex.Tests
{
    [Collection("app")]
    public class SocialPhoneTests
    {
        const string CorreoSemilla = "cliente@velnobex.test";

        private readonly AppFixture app;

        public SocialPhoneTests(AppFixture fixture) => app = fixture;

        static string NuevoCorreo(string red) => $"{red}-{Guid.NewGuid():N}@velnobex.test";

        /// <summary>
        /// A random 15-digit id per test, used as the provider's user id and therefore as the
        /// account's password.
        /// </summary>
        static string NuevoId() => new Random().NextInt64(100000000000000, 999999999999999).ToString();

        Cuenta Cuenta(string correo) => app.Store.CuentaPorCorreo(correo, Guid.Empty);

        // An account of the seed's partner, made on the server as a test set-up (social accounts keep the provider's id as password).
        Cuenta AgregarCuenta(string correo, string contraseña, int tipo)
        {
            lock (app.Store.Sync)
                return app.Store.AgregarCuenta(new Cuenta
                {
                    id_socio = app.Store.Socios.Single().id_socio, correo = correo, contraseña = contraseña, nombre = "Diego", apellidos = "",
                    celular = "", id_tipo_registro = tipo, registroManual = tipo == 0, codigoVelnobex = app.Store.NuevoCodigoReferencia(),
                });
        }

        // A user action after which the app waits for the user's answer in popup T: the handler awaiting it keeps the app busy
        // (not idle) until then, so this waits for T to be shown instead.
        T Pide<T>(Action accion) where T : Page
        {
            // RunAsync returns without waiting for the app to go idle; app.On would wait for idle
            // and hang until the popup is answered.
            UiLoop.RunAsync(accion).GetAwaiter().GetResult();
            T popup = null;
            // Checks the top of the popup stack for up to 30 seconds; the failure message names
            // the popup.
            Assert.True(UiLoop.WaitUntil(() => (popup = PopupNavigation.Instance.PopupStack.LastOrDefault() as T) != null, TimeSpan.FromSeconds(30)), typeof(T).Name + " was not shown");
            return popup;
        }

        // A user action on a popup that awaits the answer (the app is busy until the answer is given).
        static void EnPopup(Action accion) => UiLoop.RunAsync(accion).GetAwaiter().GetResult();

        static void Tocar(View view)
        {
            // Buttons take a click; other views take their first tap recognizer.
            if (view is Button button) button.SendClicked();
            else view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        }

        /// <summary>
        /// Logging in with a social account's e-mail ends in a DialogTask that waits for the user's
        /// choice.
        /// </summary>
        DialogTask LogIn(LoginPage login, string correo, string contraseña) => Pide<DialogTask>(() =>
        {
            AppFixture.Part<Entry>(login, "entryUsuario").Text = correo;
            AppFixture.Part<Entry>(login, "entrycontraseña").Text = contraseña;
            AppFixture.Part<Button>(login, "btnlogin").SendClicked();
        });

        // The user taps a (hidden) social frame of LoginPage: the command its tap runs.
        static void TocarRed(LoginPage login, Func<LoginPage, ICommand> comando) =>
            XamEffects.StandIn.Touch.Tap(AppFixture.Descendants(login).OfType<Frame>().First(f => XamEffects.Commands.GetTap(f) == comando(login)));

        static void TocarApple(LoginPage login) => XamEffects.StandIn.Touch.Tap(AppFixture.Part<Frame>(login, "frmApple"));

        static string PerfilFacebook(string id, string correo, string nombre) =>
            new JObject { ["id"] = id, ["email"] = correo, ["name"] = nombre, ["picture"] = $"https://graph.facebook.com/{id}/picture" }.ToString();

        // The page under the popups: a new account without addresses is asked for one (AddAdressPage) over Home.
        Page Pagina() => app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Last());

        // PopUpCodeReference: "Sí", the code, "Siguiente".
        void DarCodigoReferencia(PopUpCodeReference popup, string codigo)
        {
            EnPopup(() =>
            {
                // "Sí" and the code are given without waiting for idle, because the popup still
                // waits for an answer. "Siguiente" completes it, so app.On can wait.
                Tocar(AppFixture.Part<Button>(popup, "btnSi"));
                AppFixture.Part<Entry>(popup, "entryReferenceCode").Text = codigo;
            });
            app.On(() => Tocar(AppFixture.Descendants(popup).OfType<Label>().First(l => l.Text == "Siguiente")));
        }

        // Facebook with an e-mail that has no account → no referral code → account created (Facebook type) → Home.
        [Fact]
        public void Facebook_sign_up_creates_the_account_and_shows_home()
        {
            var correo = NuevoCorreo("fb");
            var id = NuevoId();
            app.Start();
            var login = Assert.IsType<LoginPage>(app.Shown());
            Plugin.FacebookClient.StandIn.Account.Next = PerfilFacebook(id, correo, "Diego Fernández");

            var codigo = Pide<PopUpCodeReference>(() => TocarRed(login, l => l.FacebookLoginCommand));
            // "No" skips the referral code.
            app.Tap(AppFixture.Part<Button>(codigo, "btnNo"));

            Assert.IsType<Home>(Pagina());
            Assert.Equal(correo, AppEnvironment.MiUsuario.Usuario.correo);
            var cuenta = Cuenta(correo);
            // Facebook is type 3; the account's password is the Facebook id, and its name comes
            // from the profile.
            Assert.Equal((3, false, id, "Diego Fernández"), (cuenta.id_tipo_registro, cuenta.registroManual, cuenta.contraseña, cuenta.nombre));
        }

        // The e-mail typed on LoginPage is a Google account → "registrado con Google" → "Iniciar Sesión" → Google → Home.
        [Fact]
        public void Google_account_email_typed_on_login_signs_in_with_google()
        {
            var correo = NuevoCorreo("google");
            var id = NuevoId();
            var cuenta = AgregarCuenta(correo, id, 2);
            app.Start();
            var login = Assert.IsType<LoginPage>(app.Shown());

            // The password is never checked: the e-mail's account type decides first.
            var dialogo = LogIn(login, correo, "no-la-sé");
            Assert.Equal("Tu correo ya fue registrado con Google.", AppFixture.Part<Label>(dialogo, "lblMessage").Text);
            // The Google id matches the one stored as the account's password.
            Plugin.GoogleClient.StandIn.Account.Next = new GoogleUser { Id = id, Email = correo, Name = "Elena Ruiz", GivenName = "Elena", FamilyName = "Ruiz" };
            app.Tap(AppFixture.Part<Button>(dialogo, "FinishTask"));

            Assert.IsType<Home>(Pagina());
            Assert.Equal(cuenta.id_usuario, AppEnvironment.MiUsuario.id_usuario);
            lock (app.Store.Sync)
                Assert.Contains(app.Store.Sesiones, s => s.Token == AppEnvironment.LogInCliente.MiSesion.Token && s.AccountType == "2");
        }

        // Apple with a new e-mail → a friend's referral code → account created (Apple type, referred) → Home; signing
        // in again (Apple gives no e-mail the second time) finds the account by its Apple id and ends the earlier session. Once the
        // account has an address, Home is shown with no loader over it; Apple handing back the e-mail again signs in too.
        [Fact]
        public void Apple_sign_up_with_referral_code_then_sign_in_again()
        {
            var correo = NuevoCorreo("apple");
            var appleId = "001234." + Guid.NewGuid().ToString("N");
            var referente = Cuenta(CorreoSemilla);
            app.Start();
            var login = Assert.IsType<LoginPage>(app.Shown());
            AppleSignIn.Next = new AppleAccount { UserId = appleId, Email = correo, IsAvailable = true };

            // The seed account's own code serves as a friend's referral code.
            DarCodigoReferencia(Pide<PopUpCodeReference>(() => TocarApple(login)), referente.codigoVelnobex);

            Assert.IsType<Home>(Pagina());
            var cuenta = Cuenta(correo);
            Assert.Equal((1, appleId), (cuenta.id_tipo_registro, cuenta.contraseña));
            var primera = AppEnvironment.LogInCliente.MiSesion.Token;
            lock (app.Store.Sync)
                Assert.Contains(app.Store.Referidos, r => r.id_usuario == cuenta.id_usuario && r.id_usuario_referente == referente.id_usuario);
            // With an address, the next sign-in stays on Home, where app.Shown can be checked,
            // instead of going to AddAdressPage.
            DarDireccion(cuenta);

            app.Start();
            login = Assert.IsType<LoginPage>(app.Shown());
            // No e-mail this time, so only the Apple id can find the account.
            AppleSignIn.Next = new AppleAccount { UserId = appleId, IsAvailable = true };
            app.On(() => TocarApple(login));

            Assert.IsType<Home>(app.Shown());
            Assert.Equal(cuenta.id_usuario, AppEnvironment.MiUsuario.id_usuario);
            lock (app.Store.Sync)
                Assert.Equal(AppEnvironment.LogInCliente.MiSesion.Token, app.Store.Sesiones.Single(s => s.Activa && s.id_usuario == cuenta.id_usuario).Token);
            Assert.NotEqual(primera, AppEnvironment.LogInCliente.MiSesion.Token);

            app.Start();
            login = Assert.IsType<LoginPage>(app.Shown());
            AppleSignIn.Next = new AppleAccount { UserId = appleId, Email = correo, IsAvailable = true };
            app.On(() => TocarApple(login));

            Assert.IsType<Home>(app.Shown());
            Assert.Equal(cuenta.id_usuario, AppEnvironment.MiUsuario.id_usuario);
            Assert.Empty(UiLoop.Errors);
        }

        // The server rejects a referral code no account has: the app shows its message and no account is made.
        [Fact]
        public void Social_sign_up_with_a_wrong_referral_code_is_rejected()
        {
            var correo = NuevoCorreo("apple");
            app.Start();
            var login = Assert.IsType<LoginPage>(app.Shown());
            AppleSignIn.Next = new AppleAccount { UserId = "001234." + Guid.NewGuid().ToString("N"), Email = correo, IsAvailable = true };

            // A code that no account has.
            DarCodigoReferencia(Pide<PopUpCodeReference>(() => TocarApple(login)), "0000000");

            Assert.Equal("Lo sentimos, el código de referencia es incorrecto.", app.Alert());
            Assert.Null(Cuenta(correo));
            Assert.Null(AppEnvironment.MiUsuario);
        }

        // The typed e-mail's account type picks the sign-in the app offers; closing the offer leaves the user on LoginPage, whose
        // "Iniciar Sesión" takes a login again.
        [Theory]
        [InlineData(1, "Tu correo ya fue registrado con Apple ID.")]
        [InlineData(2, "Tu correo ya fue registrado con Google.")]
        [InlineData(3, "Tu correo ya fue registrado con Facebook.")]
        public void Email_of_a_social_account_typed_on_login_offers_that_sign_in(int tipo, string mensaje)
        {
            var correo = NuevoCorreo("red");
            AgregarCuenta(correo, NuevoId(), tipo);
            app.Start();
            var login = Assert.IsType<LoginPage>(app.Shown());

            var dialogo = LogIn(login, correo, "no-la-sé");
            Assert.Equal(mensaje, AppFixture.Part<Label>(dialogo, "lblMessage").Text);
            // "Cancelar" is a label, tapped through its gesture.
            app.Tap(AppFixture.Part<Label>(dialogo, "Cancelar"));

            Assert.Same(login, app.Shown());
            Assert.Null(AppEnvironment.MiUsuario);
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = CorreoSemilla;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = "Velnobex123";
            });
            app.Tap(AppFixture.Part<Button>(login, "btnlogin"));
            Assert.IsType<Home>(Pagina());
            Assert.Equal(CorreoSemilla, AppEnvironment.MiUsuario.Usuario.correo);
        }

        // A Facebook profile whose e-mail has a password account: the app asks for the password and puts the e-mail on LoginPage.
        [Fact]
        public void Facebook_with_an_email_registered_with_a_password_asks_for_the_password()
        {
            int cuentas;
            // The account count before the attempt, to show that the Facebook sign-in makes no new
            // account.
            lock (app.Store.Sync) cuentas = app.Store.Cuentas.Count;
            app.Start();
            var login = Assert.IsType<LoginPage>(app.Shown());
            Plugin.FacebookClient.StandIn.Account.Next = PerfilFacebook(NuevoId(), CorreoSemilla, "Ana López");

            var dialogo = Pide<DialogTask>(() => TocarRed(login, l => l.FacebookLoginCommand));
            Assert.Equal("Tu correo ya está registrado. Ingresa la contraseña para acceder a tu cuenta", AppFixture.Part<Label>(dialogo, "lblMessage").Text);
            app.Tap(AppFixture.Part<Button>(dialogo, "FinishTask"));

            Assert.Same(login, app.Shown());
            Assert.Equal(CorreoSemilla, AppFixture.Part<Entry>(login, "entryUsuario").Text);
            Assert.Null(AppEnvironment.MiUsuario);
            lock (app.Store.Sync) Assert.Equal(cuentas, app.Store.Cuentas.Count);
        }

        // The seed account's first address, given to an account on the server as a test set-up.
        void DarDireccion(Cuenta cuenta)
        {
            lock (app.Store.Sync)
            {
                // Copied through JSON so the new account gets its own Direccion object rather than
                // the seed's.
                var casa = Newtonsoft.Json.JsonConvert.DeserializeObject<Velnobex.Backend.Models.Direccion>(Newtonsoft.Json.JsonConvert.SerializeObject(Cuenta(CorreoSemilla).direcciones.First()));
                // Keeps ids apart from the seed's: user 57 gets address 1057.
                casa.ID = 1000 + cuenta.id_usuario;
                casa.id_cliente = cuenta.id_usuario;
                cuenta.direcciones.Add(casa);
            }
        }

        // A password account with an address and no phone, made on the server as a test set-up; the user logs in → Home.
        Cuenta EntrarSinTelefono()
        {
            var correo = NuevoCorreo("tel");
            var cuenta = AgregarCuenta(correo, "Secreta1", 0);
            DarDireccion(cuenta);
            app.Start();
            var login = Assert.IsType<LoginPage>(app.Shown());
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = "Secreta1";
            });
            app.Tap(AppFixture.Part<Button>(login, "btnlogin"));
            Assert.IsType<Home>(Pagina());
            return cuenta;
        }

        // Home → menu → "Mi perfil" → "Editar teléfono" → RequestPhoneV2 with the number typed.
        RequestPhoneV2 PedirTelefono(string numero)
        {
            var home = Assert.IsType<Home>(Pagina());
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            app.On(() =>
            {
                var lista = AppFixture.Descendants(menu).OfType<ListView>().First();
                lista.SelectedItem = lista.ItemsSource.Cast<MenuApp>().First(i => i.Item == "Mi perfil");
            });
            var perfil = Assert.IsType<Velnobex.Views.Redesign.MyProfilePage>(app.Shown());
            app.Tap(app.On(() => AppFixture.Descendants(perfil).OfType<Label>().First(l => l.Text == "Editar teléfono")));
            var pedir = Assert.IsType<RequestPhoneV2>(app.Shown());
            app.On(() => { AppFixture.Part<Entry>(AppFixture.Part<View>(pedir, "phone"), "entry").Text = numero; });
            return pedir;
        }

        // The user types the code (first erasing the last digit of an earlier one: the sixth digit sends it).
        static void Digitos(Page page, string codigo)
        {
            // Setting Text to the value it already holds raises no change. Clearing the sixth box
            // first makes sure the last digit typed always sends the code.
            AppFixture.Part<Entry>(page, "entryDigit6").Text = "";
            for (int i = 0; i < codigo.Length; i++)
                AppFixture.Part<Entry>(page, "entryDigit" + (i + 1)).Text = codigo[i].ToString();
        }

        // The profile's "Editar teléfono" → number → SMS code (Firebase) typed → the server keeps the phone.
        [Fact]
        public void Change_phone_with_the_sms_code_saves_it()
        {
            var cuenta = EntrarSinTelefono();
            var numero = "55" + new Random().Next(10000000, 100000000);
            var pedir = PedirTelefono(numero);

            app.Tap(AppFixture.Part<Button>(pedir, "getCode"));
            var codigo = Assert.IsType<CodeSendV2>(app.Shown());
            // Firebase gets the number with the +52 prefix; the page shows it without.
            Assert.Equal(("+52" + numero, numero), (SendMsjFireBase.LastPhone, AppFixture.Part<Label>(codigo, "noTel").Text));
            app.On(() => Digitos(codigo, SendMsjFireBase.LastCode));

            Assert.Equal("Teléfono actualizado correctamente", app.Alert());
            Assert.Equal(numero, cuenta.celular);
            Assert.Equal(numero, AppEnvironment.MiUsuario.Usuario.celular);
            Assert.IsType<Velnobex.Views.Redesign.MyProfilePage>(Pagina());
        }
    
        // Codes that do not match are refused: Firebase's SMS code (checked on the phone), then, once the wait is over, the code the
        // server sent by WhatsApp (checked by the server); the phone is not saved.
        [Fact]
        public void Phone_code_mismatch_is_refused()
        {
            var cuenta = EntrarSinTelefono();
            var numero = "55" + new Random().Next(10000000, 100000000);
            var pedir = PedirTelefono(numero);
            int espera;
            // The wait before the WhatsApp resend is cut to 1 second. It is restored in finally so
            // other tests keep the store's own wait.
            lock (app.Store.Sync) { espera = app.Store.SegundosEsperaCodigo; app.Store.SegundosEsperaCodigo = 1; }
            try
            {
                app.Tap(AppFixture.Part<Button>(pedir, "getCode"));
                var codigo = Assert.IsType<CodeSendV2>(app.Shown());
                // Picks a code that is sure to differ from the one Firebase sent.
                app.On(() => Digitos(codigo, SendMsjFireBase.LastCode == "111111" ? "222222" : "111111"));
                Assert.Equal("El código ingresado es incorrecto.", app.Alert());

                // The resend button can be used once the timer runs out.
                Assert.True(UiLoop.WaitUntil(() => App.TimerHelper.IsAvialable, TimeSpan.FromSeconds(10)));
                app.Tap(AppFixture.Part<Button>(codigo, "sendWA"));
                Assert.True(AppFixture.Part<StackLayout>(codigo, "stackMsjWA").IsVisible);
                string enviado;
                // The code the server issued for this account and number.
                lock (app.Store.Sync) enviado = app.Store.Codigos.Single(c => c.correo == cuenta.correo && c.celular == numero).codigo;
                // Again, a code that is sure to differ from the one sent.
                app.On(() => Digitos(codigo, enviado == "333333" ? "444444" : "333333"));
                Assert.Equal("El código ingresado es incorrecto o ha expirado.", app.Alert());
                // The phone stays empty after both refusals.
                Assert.Equal("", cuenta.celular);
                // The code popup stays open for another try.
                Assert.Contains(app.On(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList()), p => p == codigo);
            }
            finally
            {
                lock (app.Store.Sync) app.Store.SegundosEsperaCodigo = espera;
            }
        }

        // RequestPhoneV2's checks: each shows the app's message and sends no code.
        [Theory]
        [InlineData("55abc12345", "Por favor ingrese solo números.")]
        [InlineData("55123", "El número teléfonico debe tener 10 dígitos.")]
        [InlineData("5512345678", "El número de teléfono ingresado ya se encuentra registrado en la plataforma, intenta con otro.")]
        public void Phone_number_is_checked_before_a_code_is_sent(string numero, string mensaje)
        {
            EntrarSinTelefono();
            var pedir = PedirTelefono(numero);

            app.Tap(AppFixture.Part<Button>(pedir, "getCode"));

            Assert.Equal(mensaje, app.Alert());
            Assert.DoesNotContain(app.On(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList()), p => p is CodeSendV2);
        }
    }
}
