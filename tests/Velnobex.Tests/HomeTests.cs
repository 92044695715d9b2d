/*
 * Drives the customer Home screen end to end through the shared app fixture: each test starts the
 * app, logs in a seeded or freshly added customer, and checks what Home and the pages it opens
 * show. Tests read and change the fixture's in-memory store (accounts, businesses, banners, carts,
 * zones, sessions) only while holding app.Store.Sync. Those that change seed data put it back in a
 * finally block, so later tests in the collection find the seed as before. UI work runs through
 * app.On, and app.Shown() is read after each step to check which page or popup the app is on.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend;
using Velnobex.Backend.Models;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Velnobex.Views.Redesign.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Velnobex.Tests
{
    /// <summary>
    /// The xUnit collection name groups these tests with every other class that uses it, so they
    /// run one after another instead of in parallel. This matters because they all change the one
    /// store and static state such as AppEnvironment.
    /// </summary>
    [Collection("app")]
    public class HomeTests
    {
        /// <summary>
        /// Login of the seeded customer whose greeting and favourite address the first test expects
        /// ("Ana", Roma Norte).
        /// </summary>
        const string Correo = "cliente@velnobex.test";
        /// <summary>
        /// Cliente gives this same password to every account it adds, so HomeOf can log any of them
        /// in.
        /// </summary>
        const string Contraseña = "Velnobex123";
        /// <summary>
        /// Seeded businesses the tests pick by ID: this one has products and opens NegocioPage,
        /// while Farmacia has only a digital menu and opens BusinessMenu.
        /// </summary>
        static readonly Guid TacosElGuero = Guid.Parse("a0000000-0000-4000-8000-000000000001");
        static readonly Guid Farmacia = Guid.Parse("a0000000-0000-4000-8000-000000000009");

        /// <summary>
        /// Shared by every test in the collection, so store and app state left behind by one test
        /// are visible to the next.
        /// </summary>
        private readonly AppFixture app;

        public HomeTests(AppFixture fixture) => app = fixture;

        /// <summary>
        /// Casts the page on top to LoginPage, so it must follow app.Start (or a logout) while the
        /// login page is showing. The part names must match the page's named elements.
        /// </summary>
        void LogIn(string correo, string contraseña)
        {
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = contraseña;
                // The fields are filled and the button clicked in one app.On call, so login starts
                // with both texts already set.
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
        }

        // A customer of the seed's partner whose favourite address is at (lat, lng).
        string Cliente(decimal lat, decimal lng)
        {
            // The N format gives 32 hex digits without hyphens, so each call makes a new address
            // and repeated runs never collide with accounts added earlier.
            var correo = $"home-{Guid.NewGuid():N}@velnobex.test";
            lock (app.Store.Sync)
            {
                // Single throws unless exactly one account has id_usuario 1. The new account
                // copies its partner id, so that partner's businesses, banners and Favor/Taxi
                // configuration apply to it.
                var seed = app.Store.Cuentas.Single(c => c.id_usuario == 1);
                // The address ID is computed before AgregarCuenta adds the account: with 3
                // accounts it is 903, and the next call's is 904. Marking it favorita is what lets
                // Home open on it.
                app.Store.AgregarCuenta(new Cuenta
                {
                    id_socio = seed.id_socio, correo = correo, contraseña = Contraseña, nombre = "Luis", apellidos = "Pérez", celular = "5599999999",
                    registroManual = true, activada = true, habilitada = true, status = 1,
                    direcciones = { new Direccion { ID = 900 + app.Store.Cuentas.Count, nombre = "Casa", calle = "Calle Lejana", numeroExterior = "1", colonia = "Centro", ciudad = "Mérida", estado = "Yucatán", latitud = lat, longitud = lng, favorita = true, id_zona_urbana = 3 } },
                });
            }
            return correo;
        }

        /// <summary>
        /// Used for every customer with a favourite address. Without one, login lands on
        /// AddAdressPage and the IsType check fails (see the test for that case).
        /// </summary>
        Home HomeOf(string correo)
        {
            app.Start();
            LogIn(correo, Contraseña);
            // Assert.IsType both checks the type and returns the page cast to Home, so tests can
            // reach its vm and commands.
            return Assert.IsType<Home>(app.Shown());
        }

        // Home greets the user, shows the favourite address, the banners and the activities with the businesses that
        // deliver there (nearest first, 7 at most with "Ver todos"), the Favor/Taxi tiles of the partner's configuration.
        [Fact]
        public void Home_shows_greeting_address_banners_and_nearby_businesses()
        {
            var home = HomeOf(Correo);

            Assert.Equal("Hola, Ana", AppFixture.Part<Label>(home, "lblSaludo").Text);
            Assert.StartsWith("Av. Álvaro Obregón 120, Roma Norte", AppFixture.Part<Label>(home, "lblDireccion").Text);
            var vm = home.vm;
            // The IDs are sorted before comparing, so only the set of banners is checked, not
            // their display order.
            Assert.Equal(new long[] { 1, 2, 5, 6 }, vm.Publicidad.Select(p => p.ID).OrderBy(x => x).ToArray());
            Assert.Equal(new[] { "Restaurantes", "Salud" }, vm.ActividadesComerciales.Select(a => a.Actividad).ToArray());
            var restaurantes = vm.ActividadesComerciales[0];
            Assert.Equal(7, restaurantes.Sucursales.Count);
            Assert.True(restaurantes.AvailableViewAll);
            // The list is sorted by distance, so the nearest business to the favourite address
            // comes first.
            Assert.Equal("Tacos El Güero", restaurantes.Sucursales[0].sucursal);
            // This seeded business is left out because it does not deliver to this address.
            Assert.DoesNotContain(vm.ActividadesComerciales.SelectMany(a => a.Sucursales), s => s.sucursal == "Tacos Monterrey");
            Assert.True(vm.VisibleFavor);
            Assert.True(vm.VisibleTaxi);
        }

        // Coverage: a customer far from every business sees no activities and no business banners, only the informative one.
        [Fact]
        public void Home_far_from_every_business_shows_no_business()
        {
            // The coordinates lie far from the seeded businesses, so none of them delivers there.
            var home = HomeOf(Cliente(20.9674m, -89.5926m));

            Assert.Empty(home.vm.ActividadesComerciales);
            // Only banner 3 remains, the informative one that does not depend on a nearby
            // business.
            Assert.Equal(new long[] { 3 }, home.vm.Publicidad.Select(p => p.ID).ToArray());
        }

        // Offline: the content is hidden and the "Sin conexión" view is shown (its retry button only shakes while offline);
        // back online, Home comes back.
        [Fact]
        public void Home_offline_shows_the_no_connection_view()
        {
            var home = HomeOf(Correo);

            app.On(() => { Xamarin.Essentials.StandIn.Network.Access = NetworkAccess.None; });
            Assert.False(AppFixture.Part<StackLayout>(home, "ContentHome").IsVisible);
            Assert.True(AppFixture.Part<StackLayout>(home, "NoInternet").IsVisible);
            // Taps the one button inside the offline view. With no network the view must stay up,
            // and the loop must record no errors.
            app.Tap(app.On(() => AppFixture.Descendants(AppFixture.Part<StackLayout>(home, "NoInternet")).OfType<Button>().Single()));
            Assert.True(AppFixture.Part<StackLayout>(home, "NoInternet").IsVisible);
            Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);

            app.On(() => { Xamarin.Essentials.StandIn.Network.Access = NetworkAccess.Internet; });
            Assert.True(AppFixture.Part<StackLayout>(home, "ContentHome").IsVisible);
        }

        // The side menu shows the user and logs out: LoginPage alone, Preferences and the saved password cleared, session
        // ended on the server.
        [Fact]
        public void Log_out_from_the_menu_leaves_login_page_alone()
        {
            var home = HomeOf(Correo);
            // The token is read while the session is live, so the server-side session record can
            // still be found after logout.
            var token = AppEnvironment.LogInCliente.MiSesion.Token;

            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            Assert.Equal("Ana López", AppFixture.Part<Label>(menu, "lblUserName").Text);
            // The "Ayuda" entry is the one the tutorial test later selects.
            Assert.Contains(((ViewModels.MenuVM)menu.BindingContext).LstMenu, m => m.Item == "Ayuda");

            app.On(() => menu.CloseSesionCommand.Execute(null));

            Assert.IsType<LoginPage>(app.Shown());
            // The navigation stack holds one page, so nothing from the logged-in session is left
            // under LoginPage.
            Assert.Single(app.On(() => Application.Current.MainPage.Navigation.NavigationStack.ToList()));
            Assert.Empty(app.On(() => PopupNavigation.Instance.PopupStack.ToList()));
            // Comparing a tuple checks both values at once. .Result blocks until SecureStorage
            // answers.
            Assert.Equal((null, null), (Preferences.Get("email", null), SecureStorage.GetAsync("pass").Result));
            Assert.Null(AppEnvironment.MiUsuario);
            lock (app.Store.Sync)
                Assert.False(app.Store.Sesiones.Single(s => s.Token == token).Activa);
        }

        // No favourite address: Home asks for one (AddAdressPage opens by itself).
        [Fact]
        public void Home_without_a_favourite_address_opens_add_address()
        {
            // The coordinates only satisfy Cliente; the address is removed right after.
            var correo = Cliente(19.42m, -99.16m);
            // Emptying the list leaves the account with no favourite address before it logs in.
            lock (app.Store.Sync)
                app.Store.Cuentas.Single(c => c.correo == correo).direcciones.Clear();

            app.Start();
            LogIn(correo, Contraseña);

            // AddAdressPage is pushed on top of Home. Home stays below it with the placeholder
            // text in its address label.
            Assert.IsType<AddAdressPage>(app.Shown());
            // Takes the last Home in the stack, the one shown just under AddAdressPage.
            Assert.Equal("Pulsa para obtener tu ubicación", app.On(() => AppFixture.Part<Label>(Application.Current.MainPage.Navigation.NavigationStack.OfType<Home>().Last(), "lblDireccion").Text));
        }

        // A business with products opens NegocioPage; one with only a digital menu opens BusinessMenu, whose exit closes it.
        [Fact]
        public void Business_from_the_home_list_opens_its_page_or_its_menu()
        {
            var home = HomeOf(Correo);
            var sucursales = home.vm.ActividadesComerciales.SelectMany(a => a.Sucursales).ToList();

            // The command gets the SucursalInfo item exactly as the Home list holds it.
            app.On(() => home.SucursalCommand.Execute(sucursales.Single(s => s.ID == TacosElGuero)));
            Assert.IsType<NegocioPage>(app.Shown());

            // Pops NegocioPage so the second business opens from Home again.
            app.On(() => { Application.Current.MainPage.Navigation.PopAsync(); });
            app.On(() => home.SucursalCommand.Execute(sucursales.Single(s => s.ID == Farmacia)));
            var menu = Assert.IsType<BusinessMenu>(app.Shown());

            // The first image with a gesture recognizer is the menu's exit control. Tapping it
            // must bring back the same Home instance.
            app.Tap(app.On(() => AppFixture.Descendants(menu).OfType<Image>().First(i => i.GestureRecognizers.Any())));
            Assert.Same(home, app.Shown());
            Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);
        }

        // "Ver todos" opens BusinessTurnsPage with the activity's nearby businesses, 10 a page, each with its address;
        // an open business shows "Abierto", and its hours open the weekly schedule; a business closed now still lists each day's hours; scrolling to the end (the list asks once on its first load, which the page
        // ignores) brings the next page.
        [Fact]
        public void View_all_lists_the_activitys_businesses_page_by_page()
        {
            // A customer placed exactly where the new businesses start, far from the seeded ones.
            var correo = Cliente(20.6597m, -103.3496m);
            // Business 2 gets a one-hour window that never holds the current hour. At 10:xx it
            // opens 13:00–14:00, and at 15:xx it opens 01:00–02:00, so it is closed whenever the
            // test runs.
            var cierre = new TimeSpan(DateTime.Now.Hour < 12 ? 13 : 1, 0, 0);
            lock (app.Store.Sync)
            {
                var socio = app.Store.Socios.Single().id_socio;
                // Twelve businesses of activity 1, each 0.002 degrees further north than the last.
                // Distance order therefore matches name order Birria 01 … 12. All except number 2
                // are open 00:00–23:59:59.
                for (int i = 1; i <= 12; i++)
                    app.Store.Negocios.Add(new Negocio { ID = Guid.NewGuid(), id_socio = socio, sucursal = $"Birria {i:00}", id_actividad_comercial = 1, id_giroComercial = 1, latitud = 20.6597m + i * 0.002m, longitud = -103.3496m, radioEntrega = 5, menuDigital = false,
                        calle = "Av. Juárez", noExt = $"{i}", colonia = "Centro", municipio = "Guadalajara", estado = "Jalisco",
                        horaInicio = i == 2 ? cierre : TimeSpan.Zero, horaFin = i == 2 ? cierre.Add(TimeSpan.FromHours(1)) : new TimeSpan(23, 59, 59) });
            }
            var home = HomeOf(correo);
            var restaurantes = Assert.Single(home.vm.ActividadesComerciales);
            Assert.True(restaurantes.AvailableViewAll);

            app.On(() => home.ViewAllCommand.Execute(restaurantes));
            var page = Assert.IsType<BusinessTurnsPage>(app.Shown());
            var vm = (ViewModels.Redesign.BussinesTurnsVM)page.BindingContext;
            Assert.Equal("Restaurantes", AppFixture.Part<Label>(page, "lblCategoria").Text);
            // The first page holds 10 businesses, in distance order.
            Assert.Equal(Enumerable.Range(1, 10).Select(i => $"Birria {i:00}"), vm.Sucursales.Select(s => s.sucursal));
            var textos = app.On(() =>
            {
                // Builds a row the way the list would, from its item template, bound to the first
                // business, and collects its labels.
                var lista = AppFixture.Part<CollectionView>(page, "lstSuc");
                var fila = (View)lista.ItemTemplate.CreateContent();
                fila.Parent = lista;
                fila.BindingContext = vm.Sucursales[0];
                return AppFixture.Descendants(fila).OfType<Label>().ToList();
            });
            // The address row joins street, number, colonia, municipio and estado with spaces.
            Assert.Contains("Av. Juárez 1 Centro Guadalajara Jalisco", textos.Select(l => l.Text));
            // Tapping the "Abierto" label of an open business opens its weekly schedule popup.
            app.Tap(textos.Single(l => l.Text == "Abierto"));
            var horario = Assert.IsType<HorarioSucursal>(app.Shown());
            // One schedule entry for each day of the week.
            Assert.Equal(7, ((ViewModels.HorarioScursalVM)horario.BindingContext).Horarios.Count);
            app.On(() => { PopupNavigation.Instance.PopAsync(); });
            // Birria 02 is closed now because of the window set above, yet each of its day entries
            // still has an "HH:mm - HH:mm" text.
            Assert.False(vm.Sucursales[1].negAbierto);
            Assert.All(vm.Sucursales[1].HorariosHelper, h => Assert.Matches(@"^\d\d:\d\d - \d\d:\d\d$", h.Texto));

            // The first call is the list's own first-load request, which the page ignores. The
            // second brings businesses 11 and 12, for 10 + 2 = 12.
            app.On(() => vm.PaginationCommand.Execute(null));
            app.On(() => vm.PaginationCommand.Execute(null));
            Assert.Equal(12, vm.Sucursales.Count);
        }

        // Typing suggests nearby businesses and products; searching lists them, each row showing its item; choosing a
        // business opens it (one with only a digital menu, its menu); a refused search shows the server's reason.
        [Fact]
        public void Search_suggests_lists_and_opens_a_business()
        {
            var home = HomeOf(Correo);
            app.On(() => home.SearchCommand.Execute(null));
            var page = Assert.IsType<ResultSearchPage>(app.Shown());
            var vm = (ViewModels.Redesign.ResultSearchVM)page.BindingContext;
            var entry = app.On(() => page.FindByName<Entry>("entrySearch"));

            app.On(() => { entry.Text = "pastor"; });
            // Typing alone fills the suggestions, without sending the search.
            Assert.Equal(new[] { "Taco al pastor", "Gringa de pastor" }, vm.Coincidencias.Select(c => c.DescInfo));

            // The entry's return command sends the search. Product rows show the name and then a
            // second text taken from the product.
            app.On(() => entry.ReturnCommand.Execute(null));
            Assert.Equal(new[] { "Taco al pastor", "Gringa de pastor" }, vm.Productos.Select(p => p.nombre));
            Assert.Equal(new[] { "Taco al pastor", "Con piña" }, Fila(page, "lstPro", vm.Productos[0]));

            app.On(() => { entry.Text = "farmacia"; });
            app.On(() => entry.ReturnCommand.Execute(null));
            // Selecting a row in the business list is what opens the business. A digital-menu-only
            // business opens BusinessMenu.
            app.On(() => { page.FindByName<CollectionView>("lstSuc").SelectedItem = Assert.Single(vm.Sucursales); });
            var menu = Assert.IsType<BusinessMenu>(app.Shown());
            Assert.Equal("Farmacia Obregón", ((ViewModels.MenuViewModel)menu.BindingContext).NombreSucursal);
            app.Tap(app.On(() => AppFixture.Descendants(menu).OfType<Image>().First(i => i.GestureRecognizers.Any())));
            Assert.Same(page, app.Shown());

            // Deactivating the session makes the next search be refused. The alert must show the
            // server's own message, and the session is then made active again.
            var sesion = app.Store.SesionActiva(AppEnvironment.LogInCliente.MiSesion.Token);
            lock (app.Store.Sync) sesion.Activa = false;
            app.On(() => entry.ReturnCommand.Execute(null));
            Assert.Equal("Tu sesión no es válida o ya terminó, inicia sesión de nuevo.", app.Alert());
            lock (app.Store.Sync) sesion.Activa = true;
            // Removes the alert, which is the last popup on the stack, before searching again.
            app.On(() => { PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.Last()); });

            app.On(() => { entry.Text = "tacos"; });
            app.On(() => entry.ReturnCommand.Execute(null));
            var sucursal = Assert.Single(vm.Sucursales);
            Assert.Equal("Tacos El Güero", sucursal.sucursal);
            // Unbound labels yield null and are filtered out. The address shows shortened, ending
            // in "..".
            Assert.Equal(new[] { "Tacos El Güero", "Orizaba 10 Roma Norte Cuauhtémoc .." }, Fila(page, "lstSuc", sucursal).Where(t => t != null));

            app.On(() => { page.FindByName<CollectionView>("lstSuc").SelectedItem = sucursal; });
            Assert.IsType<NegocioPage>(app.Shown());
            Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);
        }

        // The texts of a result row, as the list's template shows the item.
        string[] Fila(ResultSearchPage page, string lista, object item) => app.On(() =>
        {
            var row = (View)page.FindByName<CollectionView>(lista).ItemTemplate.CreateContent();
            row.BindingContext = item;
            return AppFixture.Descendants(row).OfType<Label>().Select(l => l.Text).ToArray();
        });

        // Search input check: empty text or text with # % / ( ) is not sent.
        [Theory]
        [InlineData("")]
        [InlineData("tacos#")]
        [InlineData("tacos%")]
        [InlineData("tacos/")]
        [InlineData("(tacos")]
        [InlineData("tacos)")]
        public void Search_is_not_sent_for_empty_text_or_reserved_characters(string texto)
        {
            var home = HomeOf(Correo);
            app.On(() => home.SearchCommand.Execute(null));
            var page = Assert.IsType<ResultSearchPage>(app.Shown());
            var vm = (ViewModels.Redesign.ResultSearchVM)page.BindingContext;
            var entry = app.On(() => page.FindByName<Entry>("entrySearch"));

            int antes;
            // The store's count of received searches, read before so any search that reaches the
            // server shows up as a change.
            lock (app.Store.Sync) antes = app.Store.Busquedas.Count;

            app.On(() => { entry.Text = texto; entry.ReturnCommand.Execute(null); });

            // Nothing was listed, and the unchanged count proves no search reached the server.
            Assert.False(vm.ExistData);
            lock (app.Store.Sync) Assert.Equal(antes, app.Store.Busquedas.Count);
        }

        // The tutorial from Home ("?") pages through its slides and closes; the menu's "Ayuda" opens it too.
        [Fact]
        public void Tutorial_opens_from_home_and_from_the_menu_help()
        {
            var home = HomeOf(Correo);
            app.On(() => home.ActiveTutoCommand.Execute(null));
            var tutorial = Assert.IsType<TutorialV4>(app.Shown());
            var boton = AppFixture.Part<Button>(tutorial, "btnAction");
            // Three taps page through the slides, which turns the button text to "Cerrar". The
            // fourth tap closes the tutorial and returns to Home.
            for (int i = 0; i < 3; i++)
                app.Tap(boton);
            Assert.Equal("Cerrar", boton.Text);
            app.Tap(boton);
            Assert.Same(home, app.Shown());

            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            var lista = app.On(() => AppFixture.Descendants(menu).OfType<ListView>().Single());
            // Setting the list's SelectedItem acts like tapping "Ayuda" in the menu.
            app.On(() => { lista.SelectedItem = ((ViewModels.MenuVM)menu.BindingContext).LstMenu.Single(m => m.Item == "Ayuda"); });
            Assert.IsType<TutorialV4>(app.Shown());
        }

        // Business banner: the banner of a business opens its page.
        [Fact]
        public void Business_banner_opens_the_business()
        {
            var home = HomeOf(Correo);

            // Type 2 is the business banner. The seed has exactly one, and it points at
            // TacosElGuero.
            app.On(() => home.OpenBannerCommamd.Execute(home.vm.Publicidad.Single(p => p.id_tipo_publicidad == 2)));

            var negocio = Assert.IsType<NegocioPage>(app.Shown());
            // The page's "sucursal" part holds the business it was opened for.
            Assert.Equal(TacosElGuero, AppFixture.Part<Models.SucursalInfo>(negocio, "sucursal").ID);
        }

        // Coupon banner: the coupon of a banner needs products in the cart, and is refused while the cart holds a
        // combo; with products only, it is applied.
        [Fact]
        public void Coupon_banner_checks_the_cart()
        {
            var socio = app.Store.Socios.Single().id_socio;
            lock (app.Store.Sync)
            {
                // Type 5 is the coupon banner. ID 92 is reserved here and removed in finally.
                app.Store.Banners.Add(new Banner { ID = 92, id_socio = socio, id_tipo_publicidad = 5, id_sucursal = TacosElGuero, codigoCupon = "DESC10" });
                // Starts the cart of user 1, the seeded customer, empty.
                app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
            }
            try
            {
                var home = HomeOf(Correo);
                var banner = home.vm.Publicidad.Single(p => p.ID == 92);

                app.On(() => home.OpenBannerCommamd.Execute(banner));
                Assert.Equal("Lo sentimos, para poder usar un descuento primero debes agregar productos a tu carrito", app.Alert());
                app.On(() => { PopupNavigation.Instance.PopAsync(); });

                // AgregarComboAlCarrito returns null on success, so the cart now holds one combo.
                lock (app.Store.Sync) Assert.Null(app.Store.AgregarComboAlCarrito(1, 1, 1, "", DateTime.Now));
                app.On(() => home.OpenBannerCommamd.Execute(banner));
                Assert.Equal("No fue posible aplicar tu cupón. Tienes un combo agregado en tu carrito.", app.Alert());
                app.On(() => { PopupNavigation.Instance.PopAsync(); });

                lock (app.Store.Sync)
                {
                    app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
                    // Swaps the combo for one plain product, so the only remaining condition for
                    // the coupon is met.
                    Assert.Null(app.Store.AgregarAlCarrito(1, 101, 1, "", new System.Collections.Generic.List<long>(), DateTime.Now));
                }
                app.On(() => home.OpenBannerCommamd.Execute(banner));
                Assert.Equal("Descuento aplicado correctamente", app.Alert());
            }
            finally
            {
                lock (app.Store.Sync)
                {
                    app.Store.Banners.RemoveAll(b => b.ID == 92);
                    app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
                }
            }
        }

        // Combo and discount banners: the seed's combo banner (COMBO1), redeemed on the server, puts its combo in the
        // server cart of its business, which the cart shows; the same banner again adds one more. A discount banner's code
        // goes to the phone's list of discounts (no live cart reads a discount), up to its stock.
        [Fact]
        public void Combo_banner_goes_to_the_cart_and_discount_banner_to_the_phones_list()
        {
            var socio = app.Store.Socios.Single().id_socio;
            // DESC20's stock is saved and then set to 2, so the third request runs out. finally
            // restores it.
            var desc20 = app.Store.Descuentos.Single(d => d.codigo_corto == "DESC20");
            var stock = desc20.stock;
            lock (app.Store.Sync)
            {
                app.Store.Banners.Add(new Banner { ID = 94, id_socio = socio, id_tipo_publicidad = 4, id_sucursal = TacosElGuero, codigoCortoCombo = "DESC20" });
                app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
                desc20.stock = 2;
            }
            // Empties the phone's local discount list, so the single entry checked below comes
            // from this test.
            DescuentoShoppingCarDAO.Instance.Collection.DeleteAll();
            try
            {
                var home = HomeOf(Correo);
                // Opens a banner, returns the alert text and dismisses the alert, so the next call
                // starts from Home.
                string Abrir(long id)
                {
                    app.On(() => home.OpenBannerCommamd.Execute(home.vm.Publicidad.Single(p => p.ID == id)));
                    var texto = app.Alert();
                    app.On(() => { PopupNavigation.Instance.PopAsync(); });
                    return texto;
                }

                Assert.Equal("Descuento agregado correctamente", Abrir(94));
                Assert.Equal("Descuento agregado correctamente", Abrir(94));
                // With stock 2, two adds succeed and the third is refused. The two successes merge
                // into one entry with Cantidad 2.
                Assert.Equal("Por el momento ya no hay más existencias de este producto en la tienda.", Abrir(94));
                var descuento = DescuentoShoppingCarDAO.Instance.Collection.FindAll().Single();
                Assert.Equal((1, "Gringa al 20%", 2), (descuento.ID, descuento.nombre, descuento.Cantidad));

                // Banner 6 is the seed's combo banner. Opening it twice gives one cart line of
                // combo 1 with quantity 2, not two lines.
                Assert.Equal(new[] { "Combo agregado correctamente", "Combo agregado correctamente" }, new[] { Abrir(6), Abrir(6) });
                lock (app.Store.Sync)
                    Assert.Equal((1, 2), app.Store.Carritos.Single(c => c.id_usuario == 1 && c.id_sucursal == TacosElGuero).Lineas.Select(l => (l.id_combo, l.cantidad)).Single());
                // The cart tile is the stack layout with a gesture recognizer that holds the
                // "Carrito" label.
                app.Tap(app.On(() => AppFixture.Descendants(home).OfType<StackLayout>().First(s => s.GestureRecognizers.Count > 0 && s.Children.OfType<Label>().Any(l => l.Text == "Carrito"))));
                var car = app.Shows<ShoppingCarV2>();
                var linea = Assert.Single(car.VM.Sucursals.Single().CarritoDetalles);
                Assert.Equal(("Combo Pastor", 2), (linea.nombre, linea.cantidad));
                Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);
            }
            finally
            {
                lock (app.Store.Sync)
                {
                    app.Store.Banners.RemoveAll(b => b.ID == 94);
                    app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
                    // Restores DESC20's stock to its saved value, together with the banner and
                    // cart cleanup.
                    desc20.stock = stock;
                }
                DescuentoShoppingCarDAO.Instance.Collection.DeleteAll();
            }
        }

        // A guest's Home is centred on the partner's first business: it lists the businesses that deliver there. Logging out
        // from the menu ends the guest's session on the server.
        [Fact]
        public void Guest_home_lists_nearby_businesses_and_log_out_ends_the_guest_session()
        {
            // The guest path runs with the runtime platform set to iOS before the app starts.
            app.Start(() => Device.RuntimePlatform = Device.iOS);
            var login = (LoginPage)app.Shown();
            app.Tap(app.On(() => AppFixture.Descendants(login).OfType<Button>().First(b => b.Text == "Ingresar como invitado")));

            var home = Assert.IsType<Home>(app.Shown());
            // A guest's Home is centred on the partner's first business, so that business is
            // listed.
            Assert.Contains(home.vm.ActividadesComerciales.SelectMany(a => a.Sucursales), s => s.ID == TacosElGuero);
            var token = AppEnvironment.LogInCliente.MiSesion.Token;

            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            Assert.Equal("Invitado", AppFixture.Part<Label>(menu, "lblUserName").Text);
            app.On(() => menu.CloseSesionCommand.Execute(null));

            Assert.IsType<LoginPage>(app.Shown());
            // Logging out clears the guest flag, as well as ending the guest session on the
            // server.
            Assert.False(AppEnvironment.UserInvitado);
            lock (app.Store.Sync)
                Assert.False(app.Store.Sesiones.Single(s => s.Token == token).Activa);
        }

        // The product banner out of delivery hours: the zone takes no orders now → PopUpNoServiceDelivery.
        [Fact]
        public void Product_banner_out_of_delivery_hours_says_there_is_no_service()
        {
            var home = HomeOf(Correo);
            Zona zona;
            lock (app.Store.Sync)
            {
                // Zone 1's hours are moved to start one hour from now. At 10:00, for example, the
                // window is 11:00–12:00, so the zone takes no orders at the moment of the tap.
                zona = app.Store.Zonas.Single(z => z.idZona == 1);
                (zona.horaInicio, zona.horaFin) = (DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(1)), DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(2)));
            }
            try
            {
                // Type 3 is the product banner.
                app.On(() => home.OpenBannerCommamd.Execute(home.vm.Publicidad.Single(p => p.id_tipo_publicidad == 3)));

                var noService = Assert.IsType<PopUpNoServiceDelivery>(app.Shown());

                // Closed, the next banner tap is served again.
                app.On(() => PopupNavigation.Instance.RemovePageAsync(noService));
                app.On(() => home.OpenBannerCommamd.Execute(home.vm.Publicidad.Single(p => p.id_tipo_publicidad == 3)));
                // NotSame proves that a new popup was shown, not that the old one stayed up.
                Assert.NotSame(noService, Assert.IsType<PopUpNoServiceDelivery>(app.Shown()));
            }
            finally
            {
                // Puts back the zone's all-day hours, 00:00–23:59:59.
                lock (app.Store.Sync)
                    (zona.horaInicio, zona.horaFin) = (TimeSpan.Zero, new TimeSpan(23, 59, 59));
            }
        }
    }
}
