/*
 * Drives the app end to end through its address screens, plus the referral QR scanner, against the
 * shared server store of AppFixture. Each test makes a fresh customer with Cliente, relaunches the
 * app with app.Start (which clears sessions, popups and preferences), logs in through LoginPage,
 * and then acts only through the UI loop with app.On and app.Tap. Afterwards it checks both what
 * the page shows and what the store holds, reading the store only under lock on Store.Sync. Tests
 * that add a placemark to Phone.Places, set Phone.Location or switch off the GPS undo it in
 * finally, because that phone state lives for the whole run, as the store does.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend.Models;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Essentials;
using Xamarin.Essentials.StandIn;
using Xamarin.Forms;
using Xunit;

namespace Velnobex.Tests
{
    /// <summary>
    /// Every class in the "app" collection shares one AppFixture, and xUnit runs the tests of one
    /// collection one at a time. These tests need that, since they share the UI loop, the popup
    /// stack and the store.
    /// </summary>
    [Collection("app")]
    public class AddressTests
    {
        /// <summary>
        /// Cliente gives every new customer this password, so LogIn is always called with it.
        /// </summary>
        const string Contraseña = "Velnobex123";

        // What the phone's geocoder knows around Bellas Artes (the seed's Google places has it too).
        static readonly Placemark BellasArtes = new Placemark { Location = new Location(19.4352, -99.1412), Thoroughfare = "Av. Juárez", SubThoroughfare = "1", SubLocality = "Centro", Locality = "Ciudad de México", AdminArea = "CDMX", PostalCode = "06050", CountryName = "México", CountryCode = "MX" };

        /// <summary>
        /// The same instance for every test class in the collection. xUnit injects it through the
        /// constructor, while each test gets a new AddressTests.
        /// </summary>
        private readonly AppFixture app;

        public AddressTests(AppFixture fixture) => app = fixture;

        /// <summary>
        /// Must follow app.Start: the cast throws unless LoginPage is the page on top.
        /// </summary>
        void LogIn(string correo, string contraseña)
        {
            var login = (LoginPage)app.Shown();
            // The fields and the click run in one UI-loop step. app.On then waits for idle, so
            // whatever page the login leads to is already shown when LogIn returns.
            app.On(() =>
            {
                // Part reads the page's field of that name by reflection and returns null when
                // there is none. A renamed field therefore shows up here as a
                // NullReferenceException.
                AppFixture.Part<Entry>(login, "entryUsuario").Text = correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
        }

        // A customer of the seed's partner with the given addresses (the first one favourite).
        Cuenta Cliente(params Direccion[] direcciones)
        {
            // The lock is held across reading the largest address ID and AgregarCuenta, so no
            // other store change can slip in between and reuse an ID.
            lock (app.Store.Sync)
            {
                // Single throws unless exactly one account has id_usuario 1. The new customer
                // takes its id_socio, so it belongs to the same partner, whose zones the map
                // draws.
                var seed = app.Store.Cuentas.Single(c => c.id_usuario == 1);
                // A Guid in the email keeps each test's customer distinct from those of earlier
                // tests, and tests later find this account by that email.
                var cuenta = new Cuenta
                {
                    id_socio = seed.id_socio, correo = $"addr-{Guid.NewGuid():N}@velnobex.test", contraseña = Contraseña, nombre = "Marta", apellidos = "Ruiz", celular = "5588888888",
                    registroManual = true, activada = true, habilitada = true, status = 1,
                };
                // New IDs continue after the largest address ID of all accounts. DefaultIfEmpty(0)
                // starts them at 1 on an empty store. For example, if the largest is 7 and two
                // addresses are passed, they get 8 and 9.
                var id = app.Store.Cuentas.SelectMany(c => c.direcciones).Select(x => x.ID).DefaultIfEmpty(0).Max();
                foreach (var d in direcciones)
                {
                    d.ID = ++id;
                    // This is a reference comparison with the first argument. With no arguments
                    // the loop never runs, and the account has no address, which is what
                    // SinDireccion needs.
                    d.favorita = d == direcciones[0];
                    cuenta.direcciones.Add(d);
                }
                return app.Store.AgregarCuenta(cuenta);
            }
        }

        /// <summary>
        /// Every address built here has the same street and zone 1. Only the name and, when given,
        /// the coordinates differ, so tests tell these addresses apart by nombre.
        /// </summary>
        static Direccion Casa(string nombre, decimal lat = 19.4270m, decimal lng = -99.1677m) =>
            new Direccion { nombre = nombre, calle = "Av. Álvaro Obregón", numeroExterior = "120", colonia = "Roma Norte", ciudad = "Ciudad de México", estado = "CDMX", latitud = lat, longitud = lng, id_zona_urbana = 1 };

        // Logs in with no address: Home opens AddAdressPage by itself.
        AddAdressPage SinDireccion(Cuenta cuenta)
        {
            app.Start();
            LogIn(cuenta.correo, Contraseña);
            // This fails unless the customer's lack of addresses sent the app straight from login
            // to AddAdressPage.
            return Assert.IsType<AddAdressPage>(app.Shown());
        }

        // On the map (the partner's two zones drawn), the user searches a place, picks the suggestion and presses Continuar.
        PopUpMap BuscaYContinua(AddAdressPage page, string texto)
        {
            app.On(() => page.AddAdresCommand.Execute(null));
            var map = Assert.IsType<PopUpMap>(app.Shown());
            // The map must already draw the partner's two zones before anything is searched.
            Assert.Equal(2, AppFixture.Part<Xamarin.Forms.GoogleMaps.Map>(map, "map").Polygons.Count);
            // The search text goes into the field named entryCorreo. app.On waits for idle, so the
            // suggestions are in place before the list is checked.
            app.On(() => { AppFixture.Part<Entry>(map, "entryCorreo").Text = texto; });
            var lista = AppFixture.Part<ListView>(map, "listDirecciones");
            Assert.True(lista.IsVisible);
            // First throws if the search produced no suggestion.
            app.On(() => { lista.SelectedItem = lista.ItemsSource.Cast<object>().First(); });
            // The button is found on the UI loop by its text. Single fails if there is none or
            // more than one.
            app.Tap(app.On(() => AppFixture.Descendants(map).OfType<Button>().Single(b => b.Text == "Continuar")));
            return map;
        }

        // Add an address: AddAdressPage "+" → PopUpMap, search a place (Google Places stand-in), pick it, Continuar →
        // PopUpConfirmAddress, name it, save → the server stores it as the favourite and Home shows it.
        [Fact]
        public void New_address_from_the_map_becomes_the_favourite()
        {
            var cuenta = Cliente();
            // Makes the place known to the phone for the search. It is removed in finally so later
            // tests never see it.
            Phone.Places.Add(BellasArtes);
            try
            {
                var page = SinDireccion(cuenta);
                var map = BuscaYContinua(page, "bellas artes");
                Assert.Equal("Av. Juárez", AppFixture.Part<Label>(map, "lblCalle").Text);

                // After Continuar the confirm popup sits on top, with its street already filled
                // from the picked place.
                var confirm = Assert.IsType<PopUpConfirmAddress>(app.Shown());
                Assert.Equal("Av. Juárez", AppFixture.Part<Entry>(confirm, "entryCalle").Text);
                app.On(() =>
                {
                    AppFixture.Part<Entry>(confirm, "entryNombre").Text = "Oficina";
                    AppFixture.Part<Entry>(confirm, "entryReferencias").Text = "Frente al palacio";
                });
                app.Tap(AppFixture.Part<Button>(confirm, "btnSave"));
                // Waits until the save and the return to Home have finished before anything is
                // read.
                app.Idle();

                var home = Assert.IsType<Home>(app.Shown());
                Assert.StartsWith("Av. Juárez", AppFixture.Part<Label>(home, "lblDireccion").Text);
                // UiLoop records exceptions thrown on the UI loop. An empty list means the flow
                // raised none.
                Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);
                lock (app.Store.Sync)
                {
                    var d = Assert.Single(cuenta.direcciones);
                    // One tuple checks all the stored fields at once. The new address is favourite
                    // and lies in zone 1.
                    Assert.Equal(("Oficina", "Av. Juárez", "1", "Frente al palacio", true, (int?)1), (d.nombre, d.calle, d.numeroExterior, d.referencia, d.favorita, d.id_zona_urbana));
                    // Rounding to four places compares the stored decimal with the place's
                    // latitude, whatever extra digits the conversion from double left.
                    Assert.Equal(19.4352m, Math.Round(d.latitud, 4));
                }
            }
            finally { Phone.Places.Remove(BellasArtes); }
        }

        // Rule: a point outside every zone of the partner is refused with the app's message, and nothing is stored.
        [Fact]
        public void Address_outside_the_coverage_is_refused()
        {
            var cuenta = Cliente();
            var page = SinDireccion(cuenta);
            // No placemark is added here. The suggestion picked for this text has to lie outside
            // both of the partner's zones.
            BuscaYContinua(page, "chichén itzá");

            Assert.Equal("Lo sentimos, por el momento no contamos con cobertura en tu zona.", app.Alert());
            // The refusal alert, not the confirm popup, is what the user sees.
            Assert.IsNotType<PopUpConfirmAddress>(app.Shown());
            lock (app.Store.Sync) Assert.Empty(cuenta.direcciones);
        }

        // Choose the active address: Home address bar → AddAdressPage, the user picks another saved address → the server
        // marks it favourite (the other not), Home shows it and the businesses near it.
        [Fact]
        public void Picking_a_saved_address_makes_it_the_active_one()
        {
            // An address in zone 2. It is passed second, so Casa stays the favourite at login.
            var mty = new Direccion { nombre = "Oficina", calle = "Av. Constitución", numeroExterior = "400", colonia = "Centro", ciudad = "Monterrey", estado = "N.L.", latitud = 25.6714m, longitud = -100.3094m, id_zona_urbana = 2 };
            var cuenta = Cliente(Casa("Casa"), mty);
            app.Start();
            LogIn(cuenta.correo, Contraseña);
            var home = Assert.IsType<Home>(app.Shown());
            // While Casa is active, no branch named Tacos Monterrey is listed.
            Assert.DoesNotContain(home.vm.ActividadesComerciales.SelectMany(a => a.Sucursales), n => n.sucursal == "Tacos Monterrey");

            app.On(() => home.AddressCommand.Execute(null));
            var page = Assert.IsType<AddAdressPage>(app.Shown());
            var lista = AppFixture.Part<ListView>(page, "lstAdress");
            // The list shows the saved addresses in the order they were added.
            Assert.Equal(new[] { "Casa", "Oficina" }, lista.ItemsSource.Cast<Velnobex.Models.DireccionCliente>().Select(d => d.nombre));
            app.On(() => { lista.SelectedItem = lista.ItemsSource.Cast<Velnobex.Models.DireccionCliente>().Single(d => d.nombre == "Oficina"); });
            app.Idle();

            // Picking closes AddAdressPage back to the same Home instance; no new Home is created.
            Assert.Same(home, app.Shown());
            Assert.StartsWith("Av. Constitución 400", AppFixture.Part<Label>(home, "lblDireccion").Text);
            Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);
            // The listed branches follow the new active address, so Tacos Monterrey now appears.
            Assert.Contains(home.vm.ActividadesComerciales.SelectMany(a => a.Sucursales), n => n.sucursal == "Tacos Monterrey");
            lock (app.Store.Sync)
                Assert.Equal(new[] { ("Casa", false), ("Oficina", true) }, cuenta.direcciones.Select(d => (d.nombre, d.favorita)).OrderBy(x => x.nombre));
        }

        // The delete item of an address row in AddAdressPage, as the list draws it.
        static SwipeItemView Eliminar(AddAdressPage page, string nombre)
        {
            // The row is built from the list's item template and bound to the named address,
            // instead of searching the rendered cells. Its swipe item then acts on that address.
            var lista = AppFixture.Part<ListView>(page, "lstAdress");
            var fila = (ViewCell)lista.ItemTemplate.CreateContent();
            fila.BindingContext = lista.ItemsSource.Cast<Velnobex.Models.DireccionCliente>().Single(d => d.nombre == nombre);
            // Single fails unless the row has exactly one SwipeItemView on its right side.
            return AppFixture.Descendants(fila).OfType<SwipeView>().SelectMany(v => v.RightItems).OfType<SwipeItemView>().Single();
        }

        // Delete an address: swipe "Eliminar" on a saved address, confirm → the server drops it and the list no longer has
        // it; the favourite one can't be deleted (the app's message) and stays.
        [Fact]
        public void A_saved_address_is_deleted_but_not_the_favourite()
        {
            var cuenta = Cliente(Casa("Casa"), Casa("Gimnasio", 19.4200m, -99.1700m));
            app.Start();
            LogIn(cuenta.correo, Contraseña);
            var home = Assert.IsType<Home>(app.Shown());
            app.On(() => home.AddressCommand.Execute(null));
            var page = Assert.IsType<AddAdressPage>(app.Shown());

            // Casa is the favourite, so invoking delete on it only raises the refusal alert.
            app.On(() => { Eliminar(page, "Casa").OnInvoked(); });
            Assert.Equal("La dirección es favorita cambia de dirección para poder eliminarla.", app.Alert());
            // Popping the alert leaves ConfirmDialog as the top page after the next delete.
            app.On(() => { PopupNavigation.Instance.PopAsync(); });

            app.On(() => { Eliminar(page, "Gimnasio").OnInvoked(); });
            var confirm = Assert.IsType<ConfirmDialog>(app.Shown());
            Assert.Equal("Se eliminara esta dirección. ¿Deseas continuar?", AppFixture.Part<Label>(confirm, "lblMessage").Text);
            app.Tap(AppFixture.Descendants(confirm).OfType<Button>().Single(b => b.Text == "Si"));
            app.Idle();

            // The page's list and the store both keep only the favourite.
            Assert.Equal(new[] { "Casa" }, AppFixture.Part<ListView>(page, "lstAdress").ItemsSource.Cast<Velnobex.Models.DireccionCliente>().Select(d => d.nombre));
            lock (app.Store.Sync)
                Assert.Equal(new[] { "Casa" }, cuenta.direcciones.Select(d => d.nombre));
        }

        // "Ubicación actual": the app waits on PopUpConfirmAddress for the user's answer (not idle until then).
        PopUpConfirmAddress UbicacionActual(AddAdressPage page)
        {
            // RunAsync plus Wait is used instead of app.On. On waits for idle, which never comes
            // while the popup waits for the user's answer, so its assert would fail after 30
            // seconds.
            Xamarin.Forms.StandIn.UiLoop.RunAsync(() => ((Velnobex.ViewModels.AddressVM)page.BindingContext).LocationCommand.Execute(null)).Wait();
            // The command opens the popup asynchronously, so this polls the popup stack for up to
            // 10 seconds.
            Xamarin.Forms.StandIn.UiLoop.WaitUntil(() => PopupNavigation.Instance.PopupStack.OfType<PopUpConfirmAddress>().Any(), TimeSpan.FromSeconds(10));
            // The app.On overload that returns a value does not wait for idle, so it is safe while
            // the popup is open.
            return Assert.IsType<PopUpConfirmAddress>(app.On(() => PopupNavigation.Instance.PopupStack.Last()));
        }

        // Current GPS location as the address: AddAdressPage "Ubicación actual" → PopUpConfirmAddress filled from the phone's
        // geocoder, the user names it and saves → the server stores it as the favourite, Home shows it.
        [Fact]
        public void Current_location_becomes_the_favourite_address()
        {
            var cuenta = Cliente(Casa("Casa"));
            Phone.Places.Add(BellasArtes);
            // The GPS position is the same point as the placemark, so the geocoder can fill the
            // form from it.
            Phone.Location = BellasArtes.Location;
            try
            {
                app.Start();
                LogIn(cuenta.correo, Contraseña);
                var home = Assert.IsType<Home>(app.Shown());
                app.On(() => home.AddressCommand.Execute(null));
                var page = Assert.IsType<AddAdressPage>(app.Shown());

                var confirm = UbicacionActual(page);
                Assert.Equal(("Av. Juárez", "1"), (AppFixture.Part<Entry>(confirm, "entryCalle").Text, AppFixture.Part<Entry>(confirm, "entryNumero").Text));
                // This is still not app.On, because the app stays busy until the popup is saved.
                Xamarin.Forms.StandIn.UiLoop.RunAsync(() => { AppFixture.Part<Entry>(confirm, "entryNombre").Text = "Aquí"; }).Wait();
                app.Tap(AppFixture.Part<Button>(confirm, "btnSave"));
                app.Idle();

                Assert.Same(home, app.Shown());
                // The label joins street, number and colonia from the placemark.
                Assert.StartsWith("Av. Juárez 1 Centro", AppFixture.Part<Label>(home, "lblDireccion").Text);
                Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);
                lock (app.Store.Sync)
                    Assert.Equal(new[] { ("Aquí", true, (int?)1), ("Casa", false, (int?)1) }, cuenta.direcciones.Select(d => (d.nombre, d.favorita, d.id_zona_urbana)).OrderBy(x => x.nombre));
            }
            finally { Phone.Places.Remove(BellasArtes); Phone.Location = null; }
        }

        // Rule: with the GPS off, "Ubicación actual" only asks to switch it on.
        [Fact]
        public void Location_features_need_the_gps()
        {
            var cuenta = Cliente(Casa("Casa"));
            app.Start();
            LogIn(cuenta.correo, Contraseña);
            var home = Assert.IsType<Home>(app.Shown());
            app.On(() => home.AddressCommand.Execute(null));
            var page = Assert.IsType<AddAdressPage>(app.Shown());
            // The GPS goes off only after Home and AddAdressPage are reached, so login is
            // unaffected. finally switches it back on for later tests.
            Phone.LocationAvailable = false;
            try
            {
                // The queued text becomes the answer of the next dialog, so the GPS prompt
                // completes without a user.
                Xamarin.Forms.StandIn.Dialogs.Answers.Enqueue("Ahora no");
                app.On(() => ((Velnobex.ViewModels.AddressVM)page.BindingContext).LocationCommand.Execute(null));
                // The history records each dialog shown, with the answer it got.
                var shown = Xamarin.Forms.StandIn.Dialogs.History.Last();
                Assert.Equal(("Esta función requiere que el GPS este activado.", "Ahora no"), (shown.Title, shown.Answer));
                // Declining leaves the user on AddAdressPage.
                Assert.Same(page, app.Shown());
            }
            finally { Phone.LocationAvailable = true; }
            // The store is checked after finally, and the customer still has only Casa.
            lock (app.Store.Sync) Assert.Equal(new[] { "Casa" }, cuenta.direcciones.Select(d => d.nombre));
        }

        // Rules of PopUpConfirmAddress: a name is needed, and not one the customer already uses.
        [Fact]
        public void Confirm_address_needs_a_new_name()
        {
            var cuenta = Cliente(Casa("Casa"));
            Phone.Places.Add(BellasArtes);
            Phone.Location = BellasArtes.Location;
            try
            {
                app.Start();
                LogIn(cuenta.correo, Contraseña);
                var home = Assert.IsType<Home>(app.Shown());
                app.On(() => home.AddressCommand.Execute(null));
                var page = Assert.IsType<AddAdressPage>(app.Shown());
                var confirm = UbicacionActual(page);
                // Removes any alert left from the previous attempt, so app.Alert reads the new
                // one. It runs through RunAsync because the app is not idle while the confirm
                // popup waits.
                void Guardar(string nombre) => Xamarin.Forms.StandIn.UiLoop.RunAsync(() =>
                {
                    foreach (var alerta in PopupNavigation.Instance.PopupStack.OfType<AlertDialog>().ToList()) PopupNavigation.Instance.RemovePageAsync(alerta);
                    AppFixture.Part<Entry>(confirm, "entryNombre").Text = nombre;
                    AppFixture.Part<Button>(confirm, "btnSave").SendClicked();
                }).Wait();

                // An empty name is refused first.
                Guardar("");
                Assert.Equal("Ingrese un nombre para la dirección", app.Alert());
                // A name the customer already uses is refused too.
                Guardar("Casa");
                Assert.Equal("Ya tienes una dirección guardada con el mismo nombre", app.Alert());
                Xamarin.Forms.StandIn.UiLoop.RunAsync(() => { foreach (var alerta in PopupNavigation.Instance.PopupStack.OfType<AlertDialog>().ToList()) PopupNavigation.Instance.RemovePageAsync(alerta); }).Wait();
                // Taps the last tappable view in the popup. Afterwards AddAdressPage is back on
                // top, and nothing was stored.
                app.Tap(AppFixture.Descendants(confirm).OfType<View>().Last(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));
                Assert.Same(page, app.Shown());
                lock (app.Store.Sync) Assert.Equal(new[] { "Casa" }, cuenta.direcciones.Select(d => d.nombre));
            }
            finally { Phone.Places.Remove(BellasArtes); Phone.Location = null; }
        }

        // The menu's "Direcciones de envío" lists the user's addresses; "Agregar una dirección" opens the full form;
        // each field is checked in turn ("Ingrese calle"…); once complete, the address is located by the phone's geocoder,
        // saved on the server and listed; editing it updates it; deleting another address leaves the rest listed; "Establecer como favorita" makes
        // it the favourite.
        [Fact]
        public void Shipping_addresses_form_checks_and_saves_a_new_address()
        {
            var cuenta = Cliente(Casa("Casa"), Casa("Gimnasio", 19.4200m, -99.1700m));
            // This placemark has only a FeatureName and a location. The form finds it by the
            // phone's geocoder and takes the latitude from it.
            var lugar = new Placemark { Location = new Location(19.4352, -99.1412), FeatureName = "Av. Juárez 1, Centro, 06050, Ciudad de México, CDMX" };
            app.Start();
            LogIn(cuenta.correo, Contraseña);
            var home = Assert.IsType<Home>(app.Shown());
            Phone.Places.Add(lugar);
            try
            {
                app.Tap(AppFixture.Part<View>(home, "imgUser"));
                var menu = Assert.IsType<MenuPage>(app.Shown());
                var lista = app.On(() => AppFixture.Descendants(menu).OfType<ListView>().Single());
                app.On(() => { lista.SelectedItem = ((ViewModels.MenuVM)menu.BindingContext).LstMenu.Single(m => m.Item == "Direcciones de envío"); });
                // Shows waits up to 10 seconds for the page, then for idle.
                var page = app.Shows<ShippingAddressesPage>();
                var vm = (ViewModels.AddressVM)page.BindingContext;
                Assert.Equal(new[] { "Casa", "Gimnasio" }, vm.Direcciones.Select(d => d.nombre));

                app.Tap(app.On(() => AppFixture.Descendants(page).OfType<Button>().Single(b => b.Text == "Agregar una dirección")));
                var form = app.Shows<AdressSendPage>();
                var guardar = AppFixture.Part<Button>(form, "btnSave");
                // Sets one entry of the form by its field name and waits for idle.
                void Campo(string nombre, string texto) => app.On(() => { AppFixture.Part<Entry>(form, nombre).Text = texto; });

                Campo("entryNombreDireccion", "Oficina");
                app.Tap(guardar);
                // With only the name filled, calle is the first missing field reported.
                Assert.Equal("Ingrese calle", app.Alert());
                // Each alert is popped before the next save, so app.Alert reads a fresh one.
                app.On(() => { PopupNavigation.Instance.PopAsync(); });
                Campo("entryCalle", "Av. Juárez");
                Campo("entryNumero", "1");
                Campo("entryColonia", "Centro");
                Campo("entryCiudad", "Ciudad de México");
                Campo("entryEstado", "CDMX");
                app.Tap(guardar);
                // With everything but the postal code filled, only that code is reported missing.
                Assert.Equal("Ingrese código postal", app.Alert());
                app.On(() => { PopupNavigation.Instance.PopAsync(); });
                Campo("entryCodigoPostal", "06050");
                app.Tap(guardar);

                Assert.Equal("Dirección registrada correctamente", app.Alert());
                lock (app.Store.Sync)
                {
                    var nueva = app.Store.Cuentas.Single(c => c.correo == cuenta.correo).direcciones.Single(d => d.nombre == "Oficina");
                    // The latitude comes from the geocoded placemark. The new address is not
                    // favourite, because Casa keeps that.
                    Assert.Equal(("Av. Juárez", "1", "06050", 19.4352m, false), (nueva.calle, nueva.numeroExterior, nueva.CP, nueva.latitud, nueva.favorita));
                }
                // The page's list gains the new address after the two already saved.
                Assert.Equal(new[] { "Casa", "Gimnasio", "Oficina" }, vm.Direcciones.Select(d => d.nombre));

                app.On(() => { PopupNavigation.Instance.PopAsync(); });
                app.On(() => page.EditAddressCommand.Execute(vm.Direcciones.Single(d => d.nombre == "Oficina")));
                var edicion = app.Shows<AdressSendPage>();
                // In edit mode the save button text changes, and the postal code is filled from
                // the saved address.
                Assert.Equal(("Actualizar dirección", "06050"), (AppFixture.Part<Button>(edicion, "btnSave").Text, AppFixture.Part<Entry>(edicion, "entryCodigoPostal").Text));
                app.On(() => { AppFixture.Part<Entry>(edicion, "entryNumero").Text = "3"; });
                app.Tap(AppFixture.Part<Button>(edicion, "btnSave"));
                Assert.Equal("Dirección actualizada correctamente", app.Alert());
                lock (app.Store.Sync)
                    Assert.Equal("3", app.Store.Cuentas.Single(c => c.correo == cuenta.correo).direcciones.Single(d => d.nombre == "Oficina").numeroExterior);

                // Swipe "Eliminar" on Gimnasio and confirm; then "Establecer como favorita" on Oficina's row.
                app.On(() => { foreach (var popup in PopupNavigation.Instance.PopupStack.Where(p => p is AlertDialog || p is AdressSendPage).ToList()) PopupNavigation.Instance.RemovePageAsync(popup); });
                // Once the alert and the form are removed, the addresses page is on top again.
                Assert.Same(page, app.Shown());
                var filas = AppFixture.Descendants(page).OfType<CollectionView>().Single();
                // Builds a fresh row from the CollectionView's template, bound to the named
                // address. It runs on the UI loop without waiting for idle.
                SwipeView Fila(string nombre) => app.On(() =>
                {
                    var fila = (SwipeView)filas.ItemTemplate.CreateContent();
                    fila.BindingContext = filas.ItemsSource.Cast<Velnobex.Models.DireccionCliente>().Single(d => d.nombre == nombre);
                    return fila;
                });
                // On this page the first right swipe item is the delete action.
                app.On(() => Fila("Gimnasio").RightItems.OfType<SwipeItemView>().First().OnInvoked());
                var confirm = Assert.IsType<ConfirmDialog>(app.Shown());
                // This page's delete confirmation has its own wording, different from
                // AddAdressPage's.
                Assert.Equal("¿Está seguro de eliminar esta dirección?", AppFixture.Part<Label>(confirm, "lblMessage").Text);
                app.Tap(AppFixture.Descendants(confirm).OfType<Button>().Single(b => b.Text == "Si"));
                Assert.Same(page, app.Shown());
                Assert.Equal(new[] { "Casa", "Oficina" }, filas.ItemsSource.Cast<Velnobex.Models.DireccionCliente>().Select(d => d.nombre));

                // Reads the radio button of a newly built row, so it reflects the bound address's
                // current favourite state.
                bool Favorita(string nombre) => app.On(() => AppFixture.Descendants(Fila(nombre)).OfType<RadioButton>().Single().IsChecked);
                app.Tap(app.On(() => AppFixture.Descendants(Fila("Oficina")).OfType<RadioButton>().Single()));
                Assert.Equal((true, false), (Favorita("Oficina"), Favorita("Casa")));
                lock (app.Store.Sync)
                    Assert.Equal(new[] { ("Casa", false), ("Oficina", true) }, cuenta.direcciones.Select(d => (d.nombre, d.favorita)));
                Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);
            }
            finally { Phone.Places.Remove(lugar); }
        }

        // Scan a QR code: sign-up's referral code → QR icon → "Cámara" → ScannerPage; the user shows the code of a
        // customer (seed: Ana, ANA150) → the scanner closes, the code is in the field and the server accepts it.
        [Fact]
        public void Scanning_a_qr_code_fills_the_referral_code()
        {
            app.Start();
            var login = Assert.IsType<LoginPage>(app.Shown());
            var crear = app.On(() => AppFixture.Descendants(login).OfType<Label>().First(l => l.Text == "Créala ahora"));
            // The label's parent receives the tap through XamEffects' touch handler.
            app.On(() => XamEffects.StandIn.Touch.Tap(crear.Parent));
            var alta = Assert.IsType<CreateAccountV2>(app.Shown());

            // Answers the option dialog that the QR icon opens, choosing the camera.
            Xamarin.Forms.StandIn.Dialogs.Answers.Enqueue("Cámara");
            // The QR icon is the first tappable view inside the referral-code stack.
            app.Tap(app.On(() => AppFixture.Descendants(AppFixture.Part<StackLayout>(alta, "stackCodeReference")).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())));
            var scanner = Assert.IsType<ScannerPage>(app.Shown());
            // Simulates the camera detecting the code. The call returns a bool, and the test
            // requires true.
            Assert.True(app.On(() => AppFixture.Descendants(scanner).OfType<GoogleVisionBarCodeScanner.CameraView>().Single().SendDetected("ANA150")));
            // Waits until the scanner has closed and the code has been checked with the server.
            app.Idle();

            Assert.Same(alta, app.Shown());
            Assert.Equal("ANA150", AppFixture.Part<Entry>(alta, "entryReferenceCode").Text);
            // The server's acceptance shows only as a toast, which the dialog history records.
            Assert.Contains(Xamarin.Forms.StandIn.Dialogs.History, d => d.Kind == "toast" && d.Message == "Código de referencia válido.");
        }
    }
}
