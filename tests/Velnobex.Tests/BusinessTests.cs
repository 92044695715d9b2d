/*
 * Drives the business screens end to end through one shared AppFixture. Each fact logs in, reaches
 * Tacos El Güero or Farmacia Obregón from Home's list or by a scanned QR, and acts through app.On
 * and app.Tap. It then checks the page controls, the bound view models and the fixture's in-memory
 * server Store. Facts that change the Store's carts, favourites, stock or hours do so under
 * Store.Sync. They clear the current user's rows first and remove or restore them at the end,
 * because facts in the "app" collection share this fixture.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.ViewModels.Redesign;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Forms;
using Xunit;

namespace Velnobex.Tests
{
    /// <summary>
    /// xUnit runs the classes of the "app" collection one at a time against the same fixture, so
    /// any Store change left here is seen by later facts.
    /// </summary>
    [Collection("app")]
    public class BusinessTests
    {
        /// <summary>
        /// Seeded customer credentials; Entrar types them into the login page.
        /// </summary>
        const string Correo = "cliente@velnobex.test";
        const string Contraseña = "Velnobex123";
        /// <summary>
        /// Id of the seeded branch most facts open; it must match an entry in Home's list and is
        /// the branch key of the Store's carts and favourites.
        /// </summary>
        static readonly Guid TacosElGuero = Guid.Parse("a0000000-0000-4000-8000-000000000001");
        /// <summary>
        /// Branch that has only a digital menu, so opening it leads to BusinessMenu instead of the
        /// product list.
        /// </summary>
        static readonly Guid Farmacia = Guid.Parse("a0000000-0000-4000-8000-000000000009");

        /// <summary>
        /// Supplied by xUnit through the constructor; holds the running app and its Store.
        /// </summary>
        private readonly AppFixture app;

        public BusinessTests(AppFixture fixture) => app = fixture;

        // Logs in as in HomeTests: Home.
        Home Entrar()
        {
            // Start relaunches the app, so each login begins from LoginPage whatever the last fact
            // left shown.
            app.Start();
            // The cast throws if anything other than LoginPage is the first page.
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = Correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = Contraseña;
                // SendClicked raises the button's Clicked event as a tap would.
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
            // IsType fails the fact unless login moved the app to Home, and returns the page typed
            // for the callers.
            return Assert.IsType<Home>(app.Shown());
        }

        // Tacos El Güero opened from Home's list.
        NegocioPage AbrirTacos()
        {
            var home = Entrar();
            // Branches are nested under commercial activities; SelectMany flattens them, and
            // Single fails if the id is missing or listed twice.
            var sucursal = home.vm.ActividadesComerciales.SelectMany(a => a.Sucursales).Single(s => s.ID == TacosElGuero);
            app.On(() => home.SucursalCommand.Execute(sucursal));
            return Assert.IsType<NegocioPage>(app.Shown());
        }

        // The business page shows its header, its category strip and its products grouped by category (the list's rows);
        // a product without stock is shown as sold out; a row's "Agregar" opens PopUpAddProduct.
        [Fact]
        public void Business_page_lists_products_by_category()
        {
            var page = AbrirTacos();
            // The page's BindingContext is the ProductsVM whose GroupCategorias the list shows.
            var vm = (ProductsVM)page.BindingContext;

            Assert.Equal("Tacos El Güero", AppFixture.Part<Label>(page, "lblSucursal").Text);
            // The seeded branch is open all day; the label shows hours and minutes only.
            Assert.Equal("00:00 - 23:59", AppFixture.Part<Label>(page, "lblHorario").Text);
            // The category strip's Children compare as strings here, in the same order as the
            // groups below.
            Assert.Equal(new[] { "Tacos", "Bebidas" }, AppFixture.Part<Controls.SelectedControl>(page, "Categorias").Children);
            Assert.Equal(new[] { "Tacos", "Bebidas" }, vm.GroupCategorias.Select(g => g.Categoria));
            Assert.Equal(new[] { "Taco al pastor", "Gringa de pastor", "Quesadilla" }, vm.GroupCategorias[0].Select(p => p.nombre));
            var horchata = Assert.Single(vm.GroupCategorias[1]);
            // The drink group's only product is the seed's sold-out one; sinExistencias drives the
            // sold-out label text.
            Assert.True(horchata.sinExistencias);
            Assert.Equal("Producto agotado", horchata.textLabel);
            Assert.False(vm.GroupCategorias[0][0].sinExistencias);

            var lista = AppFixture.Part<ListView>(page, "ListProducts");
            // ItemsSource is read through app.On; IsAssignableFrom fails unless the list is bound
            // to groups of products.
            var grupos = Assert.IsAssignableFrom<System.Collections.Generic.IEnumerable<LstProductsGroups>>(app.On(() => lista.ItemsSource)).ToList();
            // Three tacos in the first group and one drink in the second, as in GroupCategorias.
            Assert.Equal(new[] { 3, 1 }, grupos.Select(g => g.Count));
            // Agregar taps the cell's btnAdd; the popup title names the product passed in.
            Assert.Equal("Estás agregando Taco al pastor a tu carrito", AppFixture.Part<Label>(Agregar(page, grupos[0][0]), "lblTitle").Text);
        }

        // Tapping the hours opens HorarioSucursal with the week's schedule; "Cerrar" closes it.
        [Fact]
        public void Hours_open_the_weekly_schedule()
        {
            var page = AbrirTacos();

            // The hours label carries the tap that opens the schedule popup.
            app.Tap(AppFixture.Part<Label>(page, "lblHorario"));
            var horario = Assert.IsType<HorarioSucursal>(app.Shown());
            Assert.Equal("Horario de Tacos El Güero", AppFixture.Part<Label>(horario, "lblNombreSucursal").Text);
            var vm = (ViewModels.HorarioScursalVM)horario.BindingContext;
            // The week is listed starting on Sunday.
            Assert.Equal(new[] { "Domingo", "Lunes", "Martes", "Miércoles", "Jueves", "Viernes", "Sábado" }, vm.Horarios.Select(h => h.Dia));
            // Every day starts at 00:00 because the seeded branch is open all day.
            Assert.All(vm.Horarios, h => Assert.StartsWith("00:00", h.Texto));

            // The close label has no name in the popup, so it is found by its text.
            app.Tap(app.On(() => AppFixture.Descendants(horario).OfType<Label>().Single(l => l.Text == "Cerrar")));
            // Same instance: closing the popup leaves the business page on top rather than a new
            // page.
            Assert.Same(page, app.Shown());
        }

        // "Cómo llegar" asks the phone's maps app for the business's location.
        [Fact]
        public void Location_opens_the_maps_app()
        {
            var page = AbrirTacos();
            // Opened URIs accumulate across facts; counting them first lets Skip keep only the one
            // this tap opens.
            int antes = Xamarin.Forms.StandIn.Opened.Uris.Count;

            app.Tap(AppFixture.Part<Label>(page, "lblUbicacion"));

            // The maps URI carries the branch's latitude and longitude as "map:lat,long".
            Assert.Equal("map:19.4234,-99.1617", Assert.Single(Xamarin.Forms.StandIn.Opened.Uris.Skip(antes)));
        }

        // "Agregar" on a product opens PopUpAddProduct; with quantity 2 and instructions the server cart holds them and
        // the app says so.
        [Fact]
        public void Add_a_product_with_quantity_and_instructions_to_the_cart()
        {
            var page = AbrirTacos();
            var gringa = ((ProductsVM)page.BindingContext).GroupCategorias[0].Single(p => p.nombre == "Gringa de pastor");
            int usuario = AppEnvironment.MiUsuario.id_usuario;
            // Clearing this user's carts lets the assertions below expect a single cart line.
            lock (app.Store.Sync) app.Store.Carritos.RemoveAll(c => c.id_usuario == usuario);

            var add = Agregar(page, gringa);
            // The "+" control has no name; it is the first view whose tap recognizer is bound to
            // SumCommand. One tap moves the quantity from 1 to 2.
            app.Tap(app.On(() => AppFixture.Descendants(add).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == add.SumCommand))));
            Assert.Equal("2", AppFixture.Part<Label>(add, "lblNumOrder").Text);
            // Instructions are typed straight into the entry before adding.
            app.On(() => { AppFixture.Part<Entry>(add, "indicacionesEntry").Text = "Sin cebolla"; });
            app.Tap(app.On(() => AppFixture.Descendants(add).OfType<Button>().Single(b => b.Text == "Agregar al carrito")));

            // app.Alert returns the text of the alert the add showed.
            Assert.Equal("Producto agregado correctamente", app.Alert());
            lock (app.Store.Sync)
            {
                // Carts are kept per user and branch; the line list must hold exactly one line.
                var linea = Assert.Single(app.Store.Carritos.Single(c => c.id_usuario == usuario && c.id_sucursal == TacosElGuero).Lineas);
                // Product 102 is the Gringa de pastor; quantity and comment are the values chosen
                // in the popup.
                Assert.Equal((102L, 2, "Sin cebolla"), (linea.id_producto, linea.cantidad, linea.comentario));
                app.Store.Carritos.RemoveAll(c => c.id_usuario == usuario);
            }
        }

        // Stock: a sold-out product opens nothing; "+" stops at the stock; once the server cart holds the whole stock, the
        // product shows as sold out and opens nothing.
        [Fact]
        public void Stock_limits_what_can_be_added()
        {
            // taco is kept outside the try so finally can restore the same JSON object.
            JObject taco;
            lock (app.Store.Sync)
            {
                taco = app.Store.Producto(101).Producto;
                // Stock 1 means one unit in the cart already uses the whole stock.
                taco["stock"] = 1;
            }
            try
            {
                var page = AbrirTacos();
                var grupos = ((ProductsVM)page.BindingContext).GroupCategorias;
                int usuario = AppEnvironment.MiUsuario.id_usuario;
                lock (app.Store.Sync) app.Store.Carritos.RemoveAll(c => c.id_usuario == usuario);

                // The only drink is sold out; tapping its add button must leave the business page
                // on top with no popup.
                app.Tap(AppFixture.Part<Button>(Celda(page, grupos[1].Single()), "btnAdd"));
                Assert.Same(page, app.Shown());

                var add = Agregar(page, grupos[0].Single(p => p.ID == 101));
                app.Tap(app.On(() => AppFixture.Descendants(add).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == add.SumCommand))));
                // With stock 1 and quantity 1, "+" is refused with this alert.
                Assert.Equal("Por el momento ya no hay más existencias de este producto en la tienda.", app.Alert());
                // The quantity label stays at 1 after the refusal.
                Assert.Equal("1", AppFixture.Part<Label>(add, "lblNumOrder").Text);
                // PopAsync closes the alert on top of the stack, leaving PopUpAddProduct open for
                // the next tap.
                app.On(() => { PopupNavigation.Instance.PopAsync(); });
                app.Tap(app.On(() => AppFixture.Descendants(add).OfType<Button>().Single(b => b.Text == "Agregar al carrito")));
                Assert.Equal("Producto agregado correctamente", app.Alert());
                // Closes every popup so the page is back on top.
                app.On(() => { PopupNavigation.Instance.PopAllAsync(); });

                // Read again from the same groups after the add, since sinExistencias now reflects
                // the cart.
                var taco101 = grupos[0].Single(p => p.ID == 101);
                Assert.True(taco101.sinExistencias);
                // A product whose whole stock is in the cart opens nothing, like a sold-out one.
                app.Tap(AppFixture.Part<Button>(Celda(page, taco101), "btnAdd"));
                Assert.Same(page, app.Shown());
                lock (app.Store.Sync)
                {
                    // The refused "+" left a single line with quantity 1.
                    Assert.Equal(1, app.Store.Carritos.Single(c => c.id_usuario == usuario).Lineas.Single().cantidad);
                    app.Store.Carritos.RemoveAll(c => c.id_usuario == usuario);
                }
            }
            finally
            {
                // Puts the seed's stock back even when an assertion above failed, so later facts
                // see 50 again.
                lock (app.Store.Sync) taco["stock"] = 50;
            }
        }

        // The heart in PopUpAddProduct marks the product as the user's favourite on the server; tapped again, unmarks it.
        [Fact]
        public void Heart_marks_the_product_as_favourite()
        {
            var page = AbrirTacos();
            int usuario = AppEnvironment.MiUsuario.id_usuario;
            // Clearing this user's favourites lets the heart start empty.
            lock (app.Store.Sync) app.Store.ProductosFavoritos.RemoveAll(f => f.id_cliente == usuario);
            var add = Agregar(page, ((ProductsVM)page.BindingContext).GroupCategorias[0].Single(p => p.ID == 101));
            var corazon = AppFixture.Part<Button>(add, "IconFav");
            // The heart's glyphs come from the application resources, so the fact compares against
            // the same keys.
            Assert.Equal((string)Application.Current.Resources["MB_HEART_EMPTY"], corazon.Text);

            app.Tap(corazon);

            Assert.Equal((string)Application.Current.Resources["MB_HEART_FILL"], corazon.Text);
            lock (app.Store.Sync)
            {
                // Single with a predicate fails unless the tap stored exactly one favourite for
                // this user.
                var favorito = Assert.Single(app.Store.ProductosFavoritos, f => f.id_cliente == usuario);
                // The favourite records both the product and the branch it was marked in.
                Assert.Equal((101L, TacosElGuero), (favorito.id_producto, favorito.id_sucursal));
            }

            app.Tap(corazon);

            // The second tap flips the glyph back and removes the server record.
            Assert.Equal((string)Application.Current.Resources["MB_HEART_EMPTY"], corazon.Text);
            lock (app.Store.Sync)
                Assert.DoesNotContain(app.Store.ProductosFavoritos, f => f.id_cliente == usuario);
        }

        // The search icon opens the business's product search; typed letter by letter, the list shows the products whose
        // name holds the text typed.
        [Fact]
        public void Search_inside_the_business_filters_its_products()
        {
            var page = AbrirTacos();

            // The search icon is looked up as a plain View because any tappable view will do.
            app.Tap(AppFixture.Part<View>(page, "SearchButton"));
            var search = Assert.IsType<Views.Redesign.Popups.SearchPage>(app.Shown());
            var entry = AppFixture.Part<Entry>(search, "entryProduct");
            var lista = AppFixture.Part<CollectionView>(search, "lstPro");
            // A hidden list counts as no rows, so Filas returns an empty array instead of whatever
            // the source still holds.
            string[] Filas() => app.On(() => lista.IsVisible ? ((System.Collections.IEnumerable)lista.ItemsSource).Cast<SucursalProducto>().Select(p => p.nombre).ToArray() : new string[0]);
            // Each prefix is set separately, as if typed one letter at a time.
            foreach (var texto in new[] { "P", "PA", "PAS", "PAST", "PASTO", "PASTOR" })
                app.On(() => { entry.Text = texto; });
            // Upper-case "PASTOR" still matches the lower-case names, and the drink is left out.
            Assert.Equal(new[] { "Taco al pastor", "Gringa de pastor" }, Filas());

            app.On(() => { entry.Text = "horchata"; });
            Assert.Equal(new[] { "Agua de horchata" }, Filas());
            app.On(() => { entry.Text = "horchatax"; });
            // One extra letter leaves no product whose name contains the text, so the list shows
            // nothing.
            Assert.Empty(Filas());
        }

        // A business with only a digital menu opens BusinessMenu as a photo gallery, in page order; "next" turns the page.
        [Fact]
        public void Digital_menu_shows_its_gallery_page_by_page()
        {
            var home = Entrar();
            // Farmacia Obregón is opened the same way as the taco branch but leads to
            // BusinessMenu.
            app.On(() => home.SucursalCommand.Execute(home.vm.ActividadesComerciales.SelectMany(a => a.Sucursales).Single(s => s.ID == Farmacia)));
            var menu = Assert.IsType<BusinessMenu>(app.Shown());
            var vm = (ViewModels.MenuViewModel)menu.BindingContext;

            // With a gallery only, the product view is off.
            Assert.True(vm.IsMenuGaleria);
            Assert.False(vm.IsMenuProductos);
            Assert.Equal("Farmacia Obregón", vm.NombreSucursal);
            // PhotoProduct is a full URL, so only its path end is checked; Indicador counts pages
            // as "current de total".
            Assert.Equal(("1 de 2", true), (vm.Indicador, vm.PhotoProduct.EndsWith("/images/menus/9-1.png")));
            // NextImage moves to page 2 of 2 and updates both the indicator and the photo.
            app.On(() => vm.NextImage.Execute(null));
            Assert.Equal(("2 de 2", true), (vm.Indicador, vm.PhotoProduct.EndsWith("/images/menus/9-2.png")));
        }

        // A product with complements opens ProductDetailPage; without the required one it says so, the extras stop at
        // their maximum, and the chosen options go to the server cart with their cost.
        [Fact]
        public void Product_with_complements_checks_required_and_maximum_options()
        {
            var page = AbrirTacos();
            int usuario = AppEnvironment.MiUsuario.id_usuario;
            lock (app.Store.Sync) app.Store.Carritos.RemoveAll(c => c.id_usuario == usuario);
            var quesadilla = ((ProductsVM)page.BindingContext).GroupCategorias[0].Single(p => p.nombre == "Quesadilla");

            app.Tap(AppFixture.Part<Button>(Celda(page, quesadilla), "btnAdd"));
            var detalle = Assert.IsType<ProductDetailPage>(app.Shown());
            // For each complement group (an Expander) this gathers the first child of every option
            // row. That child is a RadioButton in the first, required group and a CheckBox in the
            // second.
            var opciones = app.On(() => AppFixture.Part<StackLayout>(detalle, "stlComplementos").Children.OfType<Expander>()
                .Select(e => ((StackLayout)e.Content).Children.OfType<StackLayout>().Select(fila => fila.Children[0]).ToList()).ToList());
            var agregar = app.On(() => AppFixture.Descendants(detalle).OfType<Button>().Single(b => b.Text == "Agregar"));

            // Adding with nothing chosen must be refused because the first group is required.
            app.Tap(agregar);
            Assert.Equal("Debes seleccionar todos los complementos obligatorios (*).", app.Alert());
            // Closes the alert so the detail page is on top again.
            app.On(() => { PopupNavigation.Instance.PopAsync(); });

            // Picks the second option of the required group.
            app.On(() => { ((RadioButton)opciones[0][1]).IsChecked = true; });
            app.On(() => { ((CheckBox)opciones[1][0]).IsChecked = true; ((CheckBox)opciones[1][1]).IsChecked = true; });
            // A third extra goes past the group's maximum of two, which raises the alert and
            // unchecks it.
            app.On(() => { ((CheckBox)opciones[1][2]).IsChecked = true; });
            Assert.Equal("Has llegado al número máximo permitido para este complemento", app.Alert());
            Assert.False(((CheckBox)opciones[1][2]).IsChecked);
            app.On(() => { PopupNavigation.Instance.PopAsync(); });

            app.Tap(agregar);
            Assert.Equal("Producto agregado correctamente", app.Alert());
            lock (app.Store.Sync)
            {
                var linea = Assert.Single(app.Store.Carritos.Single(c => c.id_usuario == usuario).Lineas);
                // Sorted because the cart line's complement order is not fixed; the three ids are
                // the radio choice and the two extras.
                Assert.Equal(new long[] { 5002, 5003, 5004 }, linea.complementos.OrderBy(x => x).ToArray());
                // PrecioLinea adds the chosen complements' cost to the product price for the line
                // total.
                Assert.Equal(60m, app.Store.PrecioLinea(linea));
                app.Store.Carritos.RemoveAll(c => c.id_usuario == usuario);
            }
        }

        // Out of hours: the products of a closed business are shown unavailable and "Agregar" opens nothing.
        [Fact]
        public void Closed_business_products_cannot_be_added()
        {
            // negocio is the Store's branch record, changed in place under the lock.
            var negocio = app.Store.Negocio(TacosElGuero);
            lock (app.Store.Sync)
                (negocio.horaInicio, negocio.horaFin) = (DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(1)), DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(2)));
            try
            {
                var page = AbrirTacos();
                var taco = ((ProductsVM)page.BindingContext).GroupCategorias[0][0];
                // IsAvailable is false for every product of a closed branch; the first taco stands
                // for them.
                Assert.False(taco.IsAvailable);

                app.Tap(AppFixture.Part<Button>(Celda(page, taco), "btnAdd"));

                // The tap opens nothing, so the business page is still on top.
                Assert.Same(page, app.Shown());
            }
            finally
            {
                // Restores the all-day hours in finally, so later facts see the branch open.
                lock (app.Store.Sync)
                    (negocio.horaInicio, negocio.horaFin) = (TimeSpan.Zero, new TimeSpan(23, 59, 59));
            }
        }

        // The side menu's "Ver menú del negocio" → "Escanear QR con cámara" → ScannerPage; the user shows a code to the camera.
        void Escanear(Home home, string codigo)
        {
            // The user icon opens the side menu.
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            var lista = app.On(() => AppFixture.Descendants(menu).OfType<ListView>().Single());
            // The answer is queued before the selection because choosing the item shows an action
            // sheet that takes the next queued answer.
            Xamarin.Forms.StandIn.Dialogs.Answers.Enqueue("Escanear QR con cámara");
            app.On(() => { lista.SelectedItem = ((ViewModels.MenuVM)menu.BindingContext).LstMenu.Single(m => m.Item == "Ver menú del negocio"); });
            var scanner = Assert.IsType<ScannerPage>(app.Shown());
            // SendDetected hands the code to the camera view as if read by the camera; the fact
            // needs it to report true.
            Assert.True(app.On(() => AppFixture.Descendants(scanner).OfType<GoogleVisionBarCodeScanner.CameraView>().Single().SendDetected(codigo)));
            // Waits for the work the scan started before the caller checks the result.
            app.Idle();
        }

        // Scanning a business's QR (Farmacia Obregón, which has a digital menu) opens its menu; the server records
        // the consultation. An unknown code says so.
        [Fact]
        public void Scanning_a_business_qr_opens_its_menu()
        {
            var home = Entrar();
            int antes;
            // Counting first lets Skip below look only at the consultation this scan adds.
            lock (app.Store.Sync) antes = app.Store.ConsultasMenu.Count;

            // The code the test expects to resolve to Farmacia Obregón.
            Escanear(home, "NEG09");

            var menu = app.Shows<BusinessMenu>();
            // Once the menu opens, the scanner is no longer on the popup stack.
            Assert.DoesNotContain(app.On(() => PopupNavigation.Instance.PopupStack.ToList()), p => p is ScannerPage);
            lock (app.Store.Sync)
            {
                var consulta = Assert.Single(app.Store.ConsultasMenu.Skip(antes));
                // The consultation stores the branch id and the logged-in seeded customer, whose
                // id is 1.
                Assert.Equal((Farmacia, 1), ((Guid)consulta["id_sucursal_negocio"], (int)consulta["id_cliente"]));
            }

            // Clears the popups so the second scan starts from Home.
            app.On(() => { PopupNavigation.Instance.PopAllAsync(); });
            Escanear(home, "NOEXISTE");
            // A code matching no branch gives this alert.
            Assert.Equal("Código de sucursal inválido", app.Alert());
        }

        // A business without a digital menu scanned by its QR opens the legacy BusinessDetailPage with its name, its
        // category chips and its product rows (grouped by category, templated by ListTypeTemplateSucursal); "Agregar" opens
        // PopUpAddProduct and the product goes into the server cart; once the cart holds the whole stock the page says so.
        [Fact]
        public void Scanned_business_without_menu_opens_the_legacy_page_and_adds_to_the_cart()
        {
            var home = Entrar();
            // Clears the seeded customer's (id 1) carts so the add below is the only line.
            lock (app.Store.Sync) app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);

            Escanear(home, "NEG01");

            var page = app.Shows<BusinessDetailPage>();
            Assert.Equal("Tacos El Güero", AppFixture.Part<Label>(page, "lblSucursal").Text);
            // The segmented control's labels list the categories in group order.
            Assert.Equal(new[] { "Tacos", "Bebidas" }, app.On(() => AppFixture.Descendants(AppFixture.Part<Controls.SegmentedControl>(page, "segment")).OfType<Label>().Select(l => l.Text).ToArray()));
            var lista = AppFixture.Part<ListView>(page, "listMain");
            // The legacy page groups products the same way: three tacos, one drink.
            var grupos = app.On(() => ((System.Collections.IEnumerable)lista.ItemsSource).Cast<ViewModels.LstProductsGroups>().ToList());
            Assert.Equal(new[] { 3, 1 }, grupos.Select(g => g.Count));
            var fila = app.On(() =>
            {
                var gringa = grupos[0].Single(p => p.nombre == "Gringa de pastor");
                // The list uses a DataTemplateSelector, so the template is picked per item and its
                // cell is built by hand. Setting BindingContext then fills the row.
                var cell = (ViewCell)((DataTemplateSelector)lista.ItemTemplate).SelectTemplate(gringa, lista).CreateContent();
                cell.BindingContext = gringa;
                return cell.View;
            });
            Assert.Contains("Gringa de pastor", app.On(() => AppFixture.Descendants(fila).OfType<Label>().Select(l => l.Text).ToList()));
            // The row's only StackLayout with a gesture recognizer is its add control.
            var agregar = app.On(() => AppFixture.Descendants(fila).OfType<StackLayout>().Single(s => s.GestureRecognizers.Any()));

            app.Tap(agregar);
            var add = Assert.IsType<PopUpAddProduct>(app.Shown());
            app.Tap(app.On(() => AppFixture.Descendants(add).OfType<Button>().Single(b => b.Text == "Agregar al carrito")));
            Assert.Equal("Producto agregado correctamente", app.Alert());
            lock (app.Store.Sync)
                Assert.Equal((102L, 1), app.Store.Carritos.Single(c => c.id_usuario == 1).Lineas.Select(l => (l.id_producto, l.cantidad)).Single());

            app.On(() => { PopupNavigation.Instance.PopAsync(); });
            // Puts 29 more units in the cart straight through the Store, 30 in all, which the fact
            // treats as the product's whole stock.
            lock (app.Store.Sync) app.Store.AgregarAlCarrito(1, 102, 29, "", new System.Collections.Generic.List<long>(), DateTime.Now);
            app.Tap(agregar);
            // With the stock used up, tapping the row gives this alert instead of the popup.
            Assert.Equal("Sin más productos en existencia", app.Alert());
            // Removes the customer's cart so later facts start empty.
            lock (app.Store.Sync) app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
        }

        // The product's cell (as the list's template makes it) pressed "Agregar": PopUpAddProduct opens.
        PopUpAddProduct Agregar(NegocioPage page, SucursalProducto producto)
        {
            // The cell is built from the list's template, so tapping its btnAdd runs the same
            // binding a real row has.
            app.Tap(AppFixture.Part<Button>(Celda(page, producto), "btnAdd"));
            return Assert.IsType<PopUpAddProduct>(app.Shown());
        }

        /// <summary>
        /// Builds the cell the list's ItemTemplate makes and binds it to the given product, without
        /// touching the list's own rows.
        /// </summary>
        Views.Cells.Productos Celda(NegocioPage page, SucursalProducto producto)
        {
            // CreateContent runs through app.On like every other UI access here.
            var cell = app.On(() => (Views.Cells.Productos)AppFixture.Part<ListView>(page, "ListProducts").ItemTemplate.CreateContent());
            app.On(() => { cell.BindingContext = producto; });
            return cell;
        }
    }
}
