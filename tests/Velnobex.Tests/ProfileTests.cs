/*
 * Drives the app's profile, password, legal, contact, account deletion, rewards, referral, photo
 * upload and inactive delivery screens from login onward, and checks both what each page shows and
 * what the in-process server store ends up holding. Each test first creates its own customer
 * through Cliente, then reaches a page through LogIn, Menu or Abrir, acts on named parts of that
 * page, and reads the outcome from alerts, opened URIs and the store's records. The store is
 * shared, so every read or write of its data is done under app.Store.Sync. Dialog answers and
 * picked files are queued before the tap that consumes them.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend;
using Velnobex.Backend.Models;
using Velnobex.Clases;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;
using MyProfilePage = Velnobex.Views.Redesign.MyProfilePage;

namespace Velnobex.Tests
{
    /// <summary>
    /// xUnit gives every test class in the "app" collection one shared AppFixture and does not run
    /// those tests in parallel, so state left in the store by one test is seen by the next.
    /// </summary>
    [Collection("app")]
    public class ProfileTests
    {
        /// <summary>
        /// Cliente gives every customer this password, and the login, change-password and deletion
        /// tests type it as the correct current password.
        /// </summary>
        const string Contraseña = "Secreta1";
        private readonly AppFixture app;

        public ProfileTests(AppFixture fixture) => app = fixture;

        // A manual customer of the seed's partner with a favourite address near the seed's businesses.
        Cuenta Cliente()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets an e-mail no
            // other account in the shared store has.
            var correo = $"perfil-{Guid.NewGuid():N}@velnobex.test";
            // The lookup of the seed account, the next address ID and the insertion all happen
            // under one lock, so no other holder of Sync can add an address between reading the
            // maximum and adding this one.
            lock (app.Store.Sync)
            {
                // Single throws unless exactly one account has id_usuario 1; the new customer
                // copies that account's id_socio so it belongs to the same partner.
                var seed = app.Store.Cuentas.Single(c => c.id_usuario == 1);
                // registroManual, activada, habilitada and status 1 describe an enabled customer;
                // the delete tests later expect status to move from 1 to 2 and back.
                var cuenta = new Cuenta
                {
                    id_socio = seed.id_socio, correo = correo, contraseña = Contraseña, nombre = "Luis", apellidos = "Pérez", celular = "5599999999",
                    registroManual = true, activada = true, habilitada = true, status = 1, fechaNacimiento = new DateTime(1985, 3, 2),
                    direcciones = { new Direccion { ID = app.Store.Cuentas.SelectMany(c => c.direcciones).Max(d => d.ID) + 1, nombre = "Casa", calle = "Av. Álvaro Obregón", numeroExterior = "120", colonia = "Roma Norte", ciudad = "CDMX", estado = "CDMX", latitud = 19.4194m, longitud = -99.1617m, favorita = true, id_zona_urbana = 1 } },
                };
                // The same Cuenta object is handed to the store and returned, and the tests later
                // assert on its fields, such as contraseña, status and foto, to see what the
                // server saved.
                app.Store.AgregarCuenta(cuenta);
                return cuenta;
            }
        }

        /// <summary>
        /// Each call starts the app again and expects the login page to be the one shown; the cast
        /// throws if any other page comes up first.
        /// </summary>
        void LogIn(string correo, string contraseña)
        {
            app.Start();
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                // The three parts are found by name and filled, then clicked, inside a single
                // app.On call.
                AppFixture.Part<Entry>(login, "entryUsuario").Text = correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
        }

        // From the start: log in, open the side menu and choose an item.
        Page Menu(Cuenta cuenta, string item)
        {
            // Always logs in with the shared password, so it cannot be used after a test has
            // changed it; that test logs in again directly through LogIn.
            LogIn(cuenta.correo, Contraseña);
            return Abrir(item);
        }

        // From Home: the photo opens the side menu; an item is chosen.
        Page Abrir(string item)
        {
            // Home must be the page shown; the user photo on it is what opens the side menu.
            var home = Assert.IsType<Home>(app.Shown());
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            app.On(() =>
            {
                // Picks the menu entry by setting SelectedItem on the menu's first ListView; First
                // throws if no MenuApp has that exact Item text.
                var lista = AppFixture.Descendants(menu).OfType<ListView>().First();
                lista.SelectedItem = lista.ItemsSource.Cast<Velnobex.Models.MenuApp>().First(i => i.Item == item);
            });
            return app.Shown();
        }

        /// <summary>
        /// Finds the first Label whose text matches exactly and taps it, so the text must be unique
        /// enough on that page.
        /// </summary>
        void Tap(Page page, string texto) => app.Tap(app.On(() => AppFixture.Descendants(page).OfType<Label>().First(l => l.Text == texto)));

        /// <summary>
        /// Taps the part named "No" of the most recently pushed ConfirmDialog; in every test here
        /// the action then goes on and its success alert follows.
        /// </summary>
        void Confirmar() => app.Tap(app.On(() => AppFixture.Part<Button>(PopupNavigation.Instance.PopupStack.OfType<ConfirmDialog>().Last(), "No")));

        /// <summary>
        /// Dismisses the newest AlertDialog; tests call it after reading app.Alert() so the next
        /// step does not find an older alert on the stack.
        /// </summary>
        void Aceptar() => app.Tap(app.On(() => AppFixture.Part<Button>(PopupNavigation.Instance.PopupStack.OfType<AlertDialog>().Last(), "btnAccept")));

        // "Mi perfil" shows the name, birth date and phone; a new birth date, confirmed, is kept by the server.
        [Fact]
        public void Profile_shows_the_user_and_saves_a_new_birth_date()
        {
            var cuenta = Cliente();
            var perfil = Assert.IsType<MyProfilePage>(Menu(cuenta, "Mi perfil"));
            Assert.Equal("Luis Pérez", AppFixture.Part<Entry>(perfil, "entryUsuario").Text);
            var fecha = AppFixture.Part<DatePicker>(perfil, "dateNacimiento");
            Assert.Equal(new DateTime(1985, 3, 2), fecha.Date);
            // MaximumDate is today minus 13 years, so no birth date later than that can be picked.
            Assert.Equal(DateTime.Now.AddYears(-13).Date, fecha.MaximumDate.Date);
            // The three password entries sit inside parents that are hidden on this page; changing
            // the password happens on EditPasswordPage instead.
            Assert.All(new[] { "entryActualContraseña", "entryNuevaContraseña", "entryConfirmContraseña" },
                n => Assert.False(((View)AppFixture.Part<Entry>(perfil, n).Parent).IsVisible));

            // The date is set inside app.On and then saved with Guardar, which must be the one
            // button with that text.
            app.On(() => { fecha.Date = new DateTime(1990, 5, 4); });
            app.Tap(app.On(() => AppFixture.Descendants(perfil).OfType<Button>().Single(b => b.Text == "Guardar")));
            Assert.Equal("Su información será actualizada. ¿Desea continuar?", app.On(() => AppFixture.Part<Label>(PopupNavigation.Instance.PopupStack.OfType<ConfirmDialog>().Last(), "lblMessage").Text));
            Confirmar();

            Assert.Equal("Datos actualizados correctamente", app.Alert());
            Assert.Equal(new DateTime(1990, 5, 4), cuenta.fechaNacimiento);
            // Saving the profile leaves the stored password untouched.
            Assert.Equal(Contraseña, cuenta.contraseña);
        }

        // "Cambiar contraseña" → EditPasswordPage; the new password is stored (on the phone, in its secure storage) and the
        // next login needs it; the profile opened again still shows and saves the birth date.
        [Fact]
        public void Change_password_then_log_in_with_the_new_one()
        {
            var cuenta = Cliente();
            var perfil = Assert.IsType<MyProfilePage>(Menu(cuenta, "Mi perfil"));
            // The "Cambiar contraseña" label opens EditPasswordPage, which is then expected to be
            // the page shown.
            Tap(perfil, "Cambiar contraseña");
            var editar = Assert.IsType<EditPasswordPage>(app.Shown());
            app.On(() =>
            {
                AppFixture.Part<Entry>(editar, "entryActualContraseña").Text = Contraseña;
                AppFixture.Part<Entry>(editar, "entryNuevaContraseña").Text = "Nueva123";
            });
            // The first button on EditPasswordPage is the one that submits.
            app.Tap(app.On(() => AppFixture.Descendants(editar).OfType<Button>().First()));
            Confirmar();

            Assert.Equal("Datos actualizados correctamente", app.Alert());
            // The tuple compares three places at once: the store's password, the value under
            // "pass" in SecureStorage and the value under "pass" in Preferences, which must stay
            // null.
            Assert.Equal(("Nueva123", "Nueva123", null), (cuenta.contraseña, Xamarin.Essentials.SecureStorage.GetAsync("pass").Result, Xamarin.Essentials.Preferences.Get("pass", null)));
            Aceptar();
            // "Regresar" leads back to Home, where Abrir opens the profile again from the menu.
            Tap(perfil, "Regresar");
            perfil = Assert.IsType<MyProfilePage>(Abrir("Mi perfil"));
            // The reopened profile still shows the birth date from Cliente, and saving it
            // unchanged still succeeds and keeps that date in the store.
            Assert.Equal(new DateTime(1985, 3, 2), AppFixture.Part<DatePicker>(perfil, "dateNacimiento").Date);
            app.Tap(app.On(() => AppFixture.Descendants(perfil).OfType<Button>().Single(b => b.Text == "Guardar")));
            Confirmar();
            Assert.Equal("Datos actualizados correctamente", app.Alert());
            Assert.Equal(new DateTime(1985, 3, 2), cuenta.fechaNacimiento);
            // LogIn starts the app again, and reaching Home with "Nueva123" shows the server now
            // takes the new password.
            LogIn(cuenta.correo, "Nueva123");
            Assert.IsType<Home>(app.Shown());
        }

        // The password rules: a wrong current password, then a new one shorter than 6, are refused; nothing is stored.
        [Fact]
        public void Change_password_refuses_a_wrong_current_or_a_short_new_one()
        {
            var cuenta = Cliente();
            var perfil = Assert.IsType<MyProfilePage>(Menu(cuenta, "Mi perfil"));
            Tap(perfil, "Cambiar contraseña");
            var editar = Assert.IsType<EditPasswordPage>(app.Shown());
            // The same button is kept and tapped twice, once for each refused input.
            var guardar = app.On(() => AppFixture.Descendants(editar).OfType<Button>().First());

            app.On(() =>
            {
                AppFixture.Part<Entry>(editar, "entryActualContraseña").Text = "Otra9999";
                AppFixture.Part<Entry>(editar, "entryNuevaContraseña").Text = "Nueva123";
            });
            app.Tap(guardar);
            // A current password that does not match gives this alert, which has to be dismissed
            // before the second try.
            Assert.Equal("Su contraseña actual es incorrecta.", app.Alert());
            Aceptar();

            app.On(() =>
            {
                AppFixture.Part<Entry>(editar, "entryActualContraseña").Text = Contraseña;
                // "abc" has 3 characters, fewer than the 6 the alert below asks for.
                AppFixture.Part<Entry>(editar, "entryNuevaContraseña").Text = "abc";
            });
            app.Tap(guardar);
            Assert.Equal("La nueva contraseña debe tener al menos 6 caracteres", app.Alert());
            // No ConfirmDialog was ever pushed, so both refusals happen before the confirmation
            // step; with the password unchanged in the store, nothing was saved.
            Assert.Empty(app.On(() => PopupNavigation.Instance.PopupStack.OfType<ConfirmDialog>().ToList()));
            Assert.Equal(Contraseña, cuenta.contraseña);
        }

        /// <summary>
        /// Matches by prefix, so a URI with extra parameters still counts, and the list is locked
        /// while it is read.
        /// </summary>
        bool Abierto(string uri) => app.On(() => { lock (Xamarin.Forms.StandIn.Opened.Uris) return Xamarin.Forms.StandIn.Opened.Uris.Any(u => u.StartsWith(uri)); });

        // "Legales" lists the partner's legal documents (the rewards rules and empty links left out); one opens in the browser.
        [Fact]
        public void Legal_documents_open_in_the_browser()
        {
            var legales = Assert.IsType<PrivacyPoliciesPage>(Menu(Cliente(), "Legales"));
            var vm = (ViewModels.PrivacyPolicyVM)legales.BindingContext;
            // The links are loaded after the page is shown, so the test waits up to 10 seconds for
            // Links to leave null before reading them.
            Assert.True(UiLoop.WaitUntil(() => vm.Links != null, TimeSpan.FromSeconds(10)));
            // Only these two descriptions, in this order, may appear; any other documents of the
            // partner must be filtered out.
            Assert.Equal(new[] { "Términos y condiciones", "Aviso de privacidad" }, app.On(() => vm.Links.Select(l => l.descripcion).ToArray()));

            // The link is opened through the view model's command rather than by a tap, and the
            // browser URI is then found with Abierto.
            app.On(() => vm.LinkCommand.Execute(vm.Links.Single(l => l.descripcion == "Aviso de privacidad")));
            Assert.True(Abierto("https://velnobex.example/legal/privacidad"));
        }

        // "Contacto" offers the partner's support e-mail, the WhatsApp of the customer's zone (with a greeting), the
        // partner's networks and its web site.
        [Fact]
        public void Contact_opens_whatsapp_networks_and_site()
        {
            var contacto = Assert.IsType<PopUpContacto>(Menu(Cliente(), "Contacto"));
            var vm = (ViewModels.ContactoVM)contacto.BindingContext;
            // ConocenosVisible becoming true is what the test waits for before it reads the
            // contact data.
            Assert.True(UiLoop.WaitUntil(() => vm.ConocenosVisible, TimeSpan.FromSeconds(10)));
            var correo = AppFixture.Part<Label>(contacto, "lblMail");
            Assert.Equal("soporte@velnobex.test", correo.Text);
            Assert.True(((View)correo.Parent).IsVisible);
            // The tap goes to the label's parent, which is also the view that must be visible, and
            // that tap opens a mailto URI.
            app.Tap((View)correo.Parent);
            Assert.True(Abierto("mailto:soporte@velnobex.test"));
            // Only one network is expected for the partner, so Links[0] further down is that one.
            Assert.Equal(new[] { "Facebook" }, app.On(() => vm.Links.Select(l => l.descripcion).ToArray()));

            app.On(() => vm.OpenWhatsAppCommand.Execute(null));
            // The WhatsApp URI carries a greeting built with the customer's first name from
            // Cliente.
            Assert.True(Abierto("whatsapp:+525512345678?text=Hola soy Luis, tengo problemas con mi cuenta"));
            app.On(() => vm.OpenLink.Execute(vm.Links[0]));
            Assert.True(Abierto("https://facebook.example/velnobex"));
            // The web site is opened by a command on the page itself, not on its view model.
            app.On(() => contacto.OpenSiteCommand.Execute(null));
            Assert.True(Abierto("https://velnobex.example"));
        }

        DeleteAccount Eliminar(MyProfilePage perfil)
        {
            // The same label opens DeleteAccount whether the account is active or already waiting
            // for deletion; the page fills lblMsg after it opens, hence the wait of up to 10
            // seconds.
            app.Tap(AppFixture.Part<Label>(perfil, "delAccount"));
            var eliminar = Assert.IsType<DeleteAccount>(app.Shown());
            Assert.True(UiLoop.WaitUntil(() => !string.IsNullOrEmpty(app.On(() => AppFixture.Part<Label>(eliminar, "lblMsg").Text)), TimeSpan.FromSeconds(10)));
            return eliminar;
        }

        // "Eliminar mi cuenta" with the password asks for deletion (status 2 on the server, with a date); the profile then
        // offers "Reactivar mi cuenta", which shows that date and takes the request back.
        [Fact]
        public void Delete_account_request_then_reactivate()
        {
            var cuenta = Cliente();
            var perfil = Assert.IsType<MyProfilePage>(Menu(cuenta, "Mi perfil"));
            var eliminar = Eliminar(perfil);
            Assert.StartsWith("Al eliminar tu cuenta", AppFixture.Part<Label>(eliminar, "lblMsg").Text);
            app.On(() => { AppFixture.Part<Entry>(eliminar, "entryContraseña").Text = Contraseña; });
            app.Tap(AppFixture.Part<Button>(eliminar, "btnDel"));

            Assert.Equal("Solicitud de eliminación enviada correctamente", app.Alert());
            // Status 2 marks the deletion request on the server; status 1 comes back after
            // reactivation below.
            Assert.Equal(2, cuenta.status);
            // After the request DeleteAccount is gone from the navigation stack and the profile is
            // on top again, with its label already switched to reactivation.
            Assert.Same(perfil, app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Last()));
            Assert.Equal("Reactivar mi cuenta", AppFixture.Part<Label>(perfil, "delAccount").Text);
            Aceptar();

            eliminar = Eliminar(perfil);
            Assert.Equal("Reactivar cuenta", AppFixture.Part<Button>(eliminar, "btnDel").Text);
            string fecha;
            // The request date is read from the store's Bajas under the lock and formatted
            // day/month/year, the form the page's message must contain.
            lock (app.Store.Sync) fecha = app.Store.Bajas[cuenta.id_usuario].ToString("dd/MM/yyyy");
            Assert.Contains(fecha, AppFixture.Part<Label>(eliminar, "lblMsg").Text);
            // Reactivation is asked for with the same button and no password typed.
            app.Tap(AppFixture.Part<Button>(eliminar, "btnDel"));

            Assert.Equal("Cuenta reactivada correctamente", app.Alert());
            Assert.Equal(1, cuenta.status);
            Assert.Equal("Eliminar mi cuenta", AppFixture.Part<Label>(perfil, "delAccount").Text);
        }

        // Deletion needs the account's password: a wrong one gets the server's message and the account stays active.
        [Fact]
        public void Delete_account_with_a_wrong_password_is_refused()
        {
            var cuenta = Cliente();
            var eliminar = Eliminar(Assert.IsType<MyProfilePage>(Menu(cuenta, "Mi perfil")));
            app.On(() => { AppFixture.Part<Entry>(eliminar, "entryContraseña").Text = "Otra9999"; });
            app.Tap(AppFixture.Part<Button>(eliminar, "btnDel"));

            Assert.Equal("La contraseña es incorrecta.", app.Alert());
            Assert.Equal(1, cuenta.status);
            // A refused request keeps the user on DeleteAccount, with the account still at status
            // 1.
            Assert.IsType<DeleteAccount>(app.On(() => Application.Current.MainPage.Navigation.NavigationStack.Last()));
        }

        // "Mis recompensas" with the customer's points loaded; a gift chosen opens PopUpCanjearRegalo.
        PopUpCanjearRegalo Regalo(VelnobexPoints puntos, string nombre)
        {
            var vm = (ViewModels.VelnobexPointsViewModel)puntos.BindingContext;
            // The ?. makes a null list compare as false, so the wait goes on until at least one
            // gift has loaded.
            Assert.True(UiLoop.WaitUntil(() => vm.RegalosList?.Count > 0, TimeSpan.FromSeconds(10)));
            app.On(() =>
            {
                var lista = AppFixture.Descendants(puntos).OfType<ListView>().First();
                // Selecting the gift by exact name in the page's first ListView is what opens the
                // redeem popup; Single throws if no gift, or more than one, has that name.
                lista.SelectedItem = vm.RegalosList.Single(r => r.nombre == nombre);
            });
            return Assert.IsType<PopUpCanjearRegalo>(app.Shown());
        }

        // The colour of the gift's label showing that text (the gift's points: green when the points cover it, else red).
        Color ColorDe(PopUpCanjearRegalo canjear, string texto) => app.On(() => AppFixture.Descendants(canjear).OfType<Label>().Single(l => l.Text == texto).TextColor);

        // "Mis recompensas" (the seed partner's points program, service 5) shows the points and their history; a gift the
        // points cover is redeemed: the server takes the points and one of the stock, and the page shows the new balance.
        [Fact]
        public void Rewards_show_the_points_and_redeem_a_gift()
        {
            var cuenta = Cliente();
            // The points are added before login, so the rewards page loads a balance of 120 and
            // one history entry for them.
            app.Store.MoverPuntos(cuenta, 120);
            int stock;
            // The stock of gift 1 is read before redeeming so the decrease can be checked
            // afterwards.
            lock (app.Store.Sync) stock = app.Store.Premios.Single(p => p.ID == 1).stock;
            var puntos = Assert.IsType<VelnobexPoints>(Menu(cuenta, "Mis recompensas"));
            var vm = (ViewModels.VelnobexPointsViewModel)puntos.BindingContext;
            var canjear = Regalo(puntos, "Café gratis");
            Assert.Equal("120", vm.TotalPoints);
            Assert.Equal("+120", Assert.Single(vm.InfoVelnobexPointsList).numero);
            // The popup shows what would be left: 120 points minus the gift's 50 gives 70.
            Assert.Equal("70", ((ViewModels.CanjearRegaloViewModel)canjear.BindingContext).VelnobexPuntosRestantes);
            Assert.Equal(Color.FromHex("#00A86B"), ColorDe(canjear, "50"));

            // The last button on the popup is the one that redeems.
            app.Tap(app.On(() => AppFixture.Descendants(canjear).OfType<Button>().Last()));

            Assert.Equal("Canjeaste Café gratis.", app.Alert());
            Assert.Equal(70, cuenta.totalVelnobexPuntos);
            lock (app.Store.Sync) Assert.Equal(stock - 1, app.Store.Premios.Single(p => p.ID == 1).stock);
            // The balance on the page updates after the alert, so the test waits for "70" rather
            // than reading it at once.
            Assert.True(UiLoop.WaitUntil(() => vm.TotalPoints == "70", TimeSpan.FromSeconds(10)));
            // After a redeem the popup must be gone from the popup stack.
            Assert.DoesNotContain(app.On(() => PopupNavigation.Instance.PopupStack.ToList()), p => p is PopUpCanjearRegalo);
        }

        // A gift worth more than the customer's points cannot be redeemed: its button does nothing and no points are taken.
        [Fact]
        public void Rewards_gift_needs_enough_points()
        {
            var cuenta = Cliente();
            app.Store.MoverPuntos(cuenta, 120);
            var canjear = Regalo(Assert.IsType<VelnobexPoints>(Menu(cuenta, "Mis recompensas")), "Envío gratis");
            // The gift's label shows 200 against a balance of 120, so IsCanjeable is false.
            Assert.False(((ViewModels.CanjearRegaloViewModel)canjear.BindingContext).IsCanjeable);
            Assert.Equal(Color.FromHex("#FC7065"), ColorDe(canjear, "200"));

            app.Tap(app.On(() => AppFixture.Descendants(canjear).OfType<Button>().Last()));

            // The popup stays shown, no alert is pushed and the customer keeps all 120 points.
            Assert.Same(canjear, app.Shown());
            Assert.Empty(app.On(() => PopupNavigation.Instance.PopupStack.OfType<AlertDialog>().ToList()));
            Assert.Equal(120, cuenta.totalVelnobexPuntos);
        }

        // "Ver código de invitado" shows the customer's code and its QR, shares an image whose QR reads that code, and
        // opens the program rules.
        [Fact]
        public void Referral_code_is_shown_shared_and_its_rules_opened()
        {
            var cuenta = Cliente();
            // The code is set before logging in, so the side menu shows its CodigoInvitado
            // section.
            lock (app.Store.Sync) cuenta.codigoVelnobex = "LUIS" + cuenta.id_usuario;
            LogIn(cuenta.correo, Contraseña);
            var home = Assert.IsType<Home>(app.Shown());
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            Assert.True(AppFixture.Part<StackLayout>(menu, "CodigoInvitado").IsVisible);
            app.On(() => menu.OpenCodeCommand.Execute(null));

            var codigo = Assert.IsType<ReferenceCode>(app.Shown());
            Assert.Equal(cuenta.codigoVelnobex, AppFixture.Part<Label>(codigo, "CodeReference").Text);
            Assert.NotNull(AppFixture.Part<ImageButton>(codigo, "qr").Source);

            app.On(() => codigo.ShareCommand.Execute(null));
            Assert.True(UiLoop.WaitUntil(() => Abierto("share:"), TimeSpan.FromSeconds(10)));
            // The share URI is "share:" followed by the image path; Substring(6) drops those six
            // characters.
            var imagen = app.On(() => { lock (Opened.Uris) return Opened.Uris.Single(u => u.StartsWith("share:")).Substring(6); });
            // The decoded bitmap is copied to Bgra8888 so its bytes match the BGRA32 layout that
            // RGBLuminanceSource is told to read.
            using (var bitmap = SkiaSharp.SKBitmap.Decode(imagen).Copy(SkiaSharp.SKColorType.Bgra8888))
            {
                var fuente = new ZXing.RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);
                // The shared image counts only if its QR decodes to exactly the customer's code.
                Assert.Equal(cuenta.codigoVelnobex, new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(fuente))).Text);
            }
            // No error may have been recorded on the UI loop while the image was built and shared.
            Assert.Empty(UiLoop.Errors);

            // The rules label is tapped only once BasesVisible is true.
            Assert.True(UiLoop.WaitUntil(() => codigo.BasesVisible, TimeSpan.FromSeconds(10)));
            Tap(codigo, "Consulta las bases");
            Assert.True(Abierto("https://velnobex.example/legal/recompensas"));
        }

        // The rewards page's "?" explains the points program; closing it goes back to the rewards.
        [Fact]
        public void Rewards_help_opens_and_closes()
        {
            var puntos = Assert.IsType<VelnobexPoints>(Menu(Cliente(), "Mis recompensas"));
            Tap(puntos, "?");
            var ayuda = Assert.IsType<PopUpHelpVelnobexPoints>(app.Shown());
            // The first view with a tap gesture inside the help popup is the one that closes it.
            app.Tap(app.On(() => AppFixture.Descendants(ayuda).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())));
            Assert.Same(puntos, app.Shown());
        }

        // A file the user picks on the stand-in phone.
        static string Archivo(byte[] bytes)
        {
            // Each picked file gets its own name in the temp folder, so runs and tests do not
            // overwrite each other's files.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"perfil-{Guid.NewGuid():N}.png");
            System.IO.File.WriteAllBytes(path, bytes);
            // The path is queued before the tap that starts the pick, and the next file request on
            // the phone takes it.
            Xamarin.Essentials.StandIn.Phone.PickedFiles.Enqueue(path);
            return path;
        }

        /// <summary>
        /// The upload content; the store must hold these same bytes for the uploaded photo.
        /// </summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        // Tapping the photo → "Cámara" → the shot is uploaded and becomes the customer's photo on the server and in the app.
        [Fact]
        public void Profile_photo_from_the_camera_is_uploaded_and_saved()
        {
            var cuenta = Cliente();
            var perfil = Assert.IsType<MyProfilePage>(Menu(cuenta, "Mi perfil"));
            Archivo(Png);
            // This answer is queued before the tap, so the photo-source choice that the tap shows
            // gets "Cámara".
            Dialogs.Answers.Enqueue("Cámara");
            app.Tap(AppFixture.Part<Image>(perfil, "imgUser"));

            // The upload ends on its own after the tap, so the test polls the store under the lock
            // for up to 10 seconds until foto is set.
            Assert.True(UiLoop.WaitUntil(() => { lock (app.Store.Sync) return cuenta.foto != null; }, TimeSpan.FromSeconds(10)));
            // The stored path starts with the customer's ID and ends with "_profilePhoto.png", and
            // the store's Fotos under that path must equal the uploaded bytes.
            Assert.StartsWith($"images/clientes/{cuenta.id_usuario}_", cuenta.foto);
            Assert.EndsWith("_profilePhoto.png", cuenta.foto);
            lock (app.Store.Sync) Assert.Equal(Png, app.Store.Fotos[cuenta.foto]);
            // The app's own copy of the user must end up with the same photo path.
            Assert.True(UiLoop.WaitUntil(() => AppEnvironment.MiUsuario.foto == cuenta.foto, TimeSpan.FromSeconds(10)));
        }

        // A file that is not an image is refused by the server with the app's message; the photo stays as it was.
        [Fact]
        public void Profile_photo_that_is_not_an_image_is_refused()
        {
            var cuenta = Cliente();
            var perfil = Assert.IsType<MyProfilePage>(Menu(cuenta, "Mi perfil"));
            // Plain UTF-8 text goes through the same camera path as the image in the test above.
            Archivo(System.Text.Encoding.UTF8.GetBytes("no soy una imagen"));
            Dialogs.Answers.Enqueue("Cámara");
            app.Tap(AppFixture.Part<Image>(perfil, "imgUser"));

            Assert.Equal("El formato de la imagen es incorrecto.", app.Alert());
            // A refused upload leaves the customer with no photo in the store.
            Assert.Null(cuenta.foto);
        }

        // While the partner's delivery is inactive, logging in shows PopUpDeliveryNotActive, whose button calls the
        // partner's operator (its phone contact).
        [Fact]
        public void Delivery_inactive_calls_the_operator()
        {
            var cuenta = Cliente();
            // Single assumes the store holds just one partner; switching its delivery off is what
            // makes login show the inactive-delivery popup.
            lock (app.Store.Sync) app.Store.Socios.Single().deliveryActiva = false;
            try
            {
                LogIn(cuenta.correo, Contraseña);
                var popup = Assert.IsType<PopUpDeliveryNotActive>(app.Shown());
                // The popup has exactly one button, and tapping it opens a tel URI with the
                // operator's phone.
                app.Tap(app.On(() => AppFixture.Descendants(popup).OfType<Button>().Single()));
                Assert.True(Abierto("tel:+525500001111"));
            }
            finally
            {
                // The fixture is shared, so delivery is turned back on even when an assertion
                // fails; otherwise later logins in other tests would get the popup instead of
                // Home.
                lock (app.Store.Sync) app.Store.Socios.Single().deliveryActiva = true;
            }
        }
    }
}
