/*
 * Checks the client's order and favourite screens against a fixture store and server. Helpers
 * first seed the store directly: `SinPedidos` and `Favoritos` clear user 1's data, and `Pedido`
 * adds orders. `Estatus` advances an order by posting to the server's stub endpoint, which answers
 * with `statusCode` or a `log` message instead of throwing. Only then does `Entrar` log in, so the
 * lists load the seeded state. Tests follow this seed → login → navigate order and assert on the
 * view models and the store, taking `Store.Sync` for every direct store access. Stock changes are
 * put back in a `finally` because the store outlives each test.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.ViewModels;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;

namespace Velnobex.Tests
{
    [Collection("app")]
    public class OrderTests
    {
        /// <summary>
        /// Same seeded account, user id and branch as the other app tests; `Pedido` and `Favoritos`
        /// write them into store rows.
        /// </summary>
        const string Correo = "cliente@velnobex.test";
        const string Contraseña = "Velnobex123";
        const int Usuario = 1;
        static readonly Guid TacosElGuero = Guid.Parse("a0000000-0000-4000-8000-000000000001");
        /// <summary>
        /// One static client is reused for every stub status post.
        /// </summary>
        static readonly HttpClient http = new();

        private readonly AppFixture app;

        public OrderTests(AppFixture fixture) => app = fixture;

        /// <summary>
        /// Restarts the app and logs in; `Assert.IsType` fails if login lands anywhere but Home.
        /// </summary>
        Home Entrar()
        {
            app.Start();
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = Correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = Contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
            return Assert.IsType<Home>(app.Shown());
        }

        // An order of Tacos El Güero as the cart sends it (PedidoNuevo): products (id, quantity, chosen options), cash.
        long Pedido(bool domicilio, params (long Producto, int Cantidad, long[] Opciones)[] productos) => app.Store.AgregarPedido(Usuario, JObject.FromObject(new
        {
            id_cliente = Usuario, id_socio = 0, id_sucursal = TacosElGuero, entregaDomicilio = domicilio,
            direccion = domicilio ? "Colima 120 Roma Norte Ciudad de México, CDMX 06700" : "N/A", referencia = "Portón negro",
            clienteLatitud = domicilio ? 19.4190m : 0m, clienteLongitud = domicilio ? -99.1600m : 0m, id_tipo_vehiculo = domicilio ? 1 : (int?)null,
            Productos = productos.Select(p => new { id_producto = p.Producto, cantidad = p.Cantidad, comentario = "", Complementos = p.Opciones, precio = 1m, costo_final = 1.0 }),
            Combos = new object[0], Descuentos = new object[0], Cupones = new int[0],
            PedidoPago = new { tipoPago = 1, costoEnvio = domicilio ? 30m : 0m, pagaCon = "500", propina = 0m },
        }));

        // The business/courier moves the order (through the server stand-in, which pushes `Pedidos`).
        JObject Estatus(long idPedido, int idEstatus, string horaRecoleccion = null, string comentario = null)
        {
            // Null `horaRecoleccion` or `comentario` are serialized as nulls; only some statuses
            // use them.
            var body = new StringContent(JsonConvert.SerializeObject(new { id_estatus = idEstatus, horaRecoleccion, comentario }), Encoding.UTF8, "application/json");
            // Blocks on the response and parses it. A refused change still returns JSON, with a
            // `log` text, which the status-rule tests read.
            return JObject.Parse(http.PostAsync($"{app.Url}/stub/pedidos/{idPedido}/estatus", body).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Walks an order to its end one step at a time, because statuses can only move forward.
        /// Home delivery and pick-up use different sequences, both ending at 11; after it the order
        /// counts as past and can be rated.
        /// </summary>
        void Entregado(long idPedido, bool domicilio)
        {
            foreach (var e in domicilio ? new[] { 3, 5, 8, 9, 10, 11 } : new[] { 3, 5, 6, 11 })
                Assert.Equal(200, (int)Estatus(idPedido, e)["statusCode"]);
        }

        void SinPedidos()
        {
            // Removes only user 1's orders and carts, so `Assert.Single` in the tests counts just
            // what that test created.
            lock (app.Store.Sync)
            {
                app.Store.Pedidos.RemoveAll(p => p.id_usuario == Usuario);
                app.Store.Carritos.RemoveAll(c => c.id_usuario == Usuario);
            }
        }

        MyOrdersPage MisPedidos(Home home)
        {
            // The Home menu entry is found by `ClassId`, not by text.
            app.Tap(app.On(() => AppFixture.Descendants(AppFixture.Part<View>(home, "menu")).OfType<StackLayout>().First(s => s.ClassId == "Pedidos")));
            return app.Shows<MyOrdersPage>();
        }

        static MyOrdersVM Vm(MyOrdersPage page) => (MyOrdersVM)page.BindingContext;

        void Pestaña(MyOrdersPage page, string nombre)
        {
            // Setting `ItemSelected` to the named tab makes the view model reload `Pedidos`;
            // `app.Idle` waits for that before the caller reads it.
            app.On(() => { var s = AppFixture.Part<Controls.SegmentedControl>(page, "segment"); s.ItemSelected = Vm(page).TabOptions.Single(t => t.Name == nombre); });
            app.Idle();
        }

        // Home tab "Pedidos" lists the user's orders in progress, past and cancelled, each in its tab; the menu's
        // "Mis pedidos" opens the list too.
        [Fact]
        public void My_orders_lists_orders_by_state()
        {
            SinPedidos();
            var curso = Pedido(false, (101, 2, new long[0]));
            var pasado = Pedido(true, (102, 1, new long[0]));
            Entregado(pasado, true);
            var cancelado = Pedido(false, (101, 1, new long[0]));
            // Status 2 with a comment rejects the order; the comment later shows as
            // `comentarioRechazo`.
            Estatus(cancelado, 2, comentario: "Sin gas");

            var page = MisPedidos(Entrar());
            var enCurso = Assert.Single(Vm(page).Pedidos);
            // The description is quantity plus name. Total 50 is 2 × 25 from the store's taco
            // price, not the `precio` of 1 sent in the order.
            Assert.Equal((curso, "Tacos El Güero", "2 Taco al pastor", 50m, "SEGUIR"), ((long)enCurso.ID, enCurso.sucursal, enCurso.descripcion, enCurso.total, enCurso.Text));

            Pestaña(page, "Pasados");
            var p = Assert.Single(Vm(page).Pedidos);
            // 75 = one gringa at 45 + 30 delivery cost; past orders offer "Reordenar".
            Assert.Equal((pasado, 75m, "Reordenar", true), ((long)p.ID, p.total, p.Text, p.IsPast));

            Pestaña(page, "Cancelados");
            var c = Assert.Single(Vm(page).Pedidos);
            Assert.Equal((cancelado, "Detalle", "Sin gas"), ((long)c.ID, c.Text, c.comentarioRechazo));
            // The tab switches must not have raised exceptions on the UI loop.
            Assert.Empty(UiLoop.Errors);

            // A fresh login opens the same list through the side menu, which must show only the
            // in-progress order.
            var home = Entrar();
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            var lista = app.On(() => AppFixture.Descendants(menu).OfType<ListView>().Single());
            app.On(() => { lista.SelectedItem = ((MenuVM)menu.BindingContext).LstMenu.Single(m => m.Item == "Mis pedidos"); });
            Assert.Equal(curso, Assert.Single(Vm(app.Shows<MyOrdersPage>()).Pedidos).ID);
        }

        // "SEGUIR" opens the order's timeline; when the business accepts it (hub `Pedidos`) the open timeline shows
        // the acceptance and the pick-up time.
        [Fact]
        public void Timeline_follows_the_order_in_progress()
        {
            SinPedidos();
            var id = Pedido(false, (101, 1, new long[0]));
            var page = MisPedidos(Entrar());
            // On the in-progress tab `TimelineCommand` opens the timeline. The same command shows
            // details on "Cancelados" and a reorder dialog on "Pasados".
            app.On(() => page.TimelineCommand.Execute(Vm(page).Pedidos.Single()));
            var timeline = app.Shows<TimelinePage>();
            // Before acceptance only the waiting time is filled; a null accepted label counts as
            // empty.
            Assert.NotEqual("", AppFixture.Part<Label>(timeline, "lblHourEnEspera").Text);
            Assert.Equal("", AppFixture.Part<Label>(timeline, "lblHourAcepatdo").Text ?? "");

            // Waits for the user's session to have a socket, so the `Pedidos` push sent by the
            // status change has somewhere to arrive.
            UiLoop.WaitUntil(() => { lock (app.Store.Sync) return app.Store.SesionesActivas(Usuario).Any(s => s.SocketConnection != null); }, TimeSpan.FromSeconds(10));
            Assert.Equal(200, (int)Estatus(id, 3, "18:30:00")["statusCode"]);
            // The accepted time appears only once the push is handled, hence the polling.
            UiLoop.WaitUntil(() => app.On(() => AppFixture.Part<Label>(timeline, "lblHourAcepatdo").Text ?? "") != "", TimeSpan.FromSeconds(10));
            // The sent "18:30:00" is taken as today's UTC time and shown in local time, e.g. 12:30
            // at UTC−6.
            var hora = DateTime.SpecifyKind(DateTime.Now.Date.Add(new TimeSpan(18, 30, 0)), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm");
            Assert.Equal($" Hora de recolección: {hora}", AppFixture.Part<Label>(timeline, "lblhoraRecoleccion").Text);
            // Acceptance updates the open timeline in place without navigating away.
            Assert.Same(timeline, app.Shown());
        }

        // The status only moves forward and out of a final state never; a rejected order, seen on its open timeline, shows the
        // app's message, the timeline closes and the order is listed as cancelled.
        [Fact]
        public void Status_rules_and_a_rejected_order_closes_its_timeline()
        {
            SinPedidos();
            var id = Pedido(false, (101, 1, new long[0]));
            // Unknown order ids are refused with a log message, not an HTTP error.
            Assert.Equal("El pedido no existe.", (string)Estatus(999999, 3)["log"]);
            var page = MisPedidos(Entrar());
            app.On(() => page.TimelineCommand.Execute(Vm(page).Pedidos.Single()));
            app.Shows<TimelinePage>();

            UiLoop.WaitUntil(() => { lock (app.Store.Sync) return app.Store.SesionesActivas(Usuario).Any(s => s.SocketConnection != null); }, TimeSpan.FromSeconds(10));
            Assert.Equal(200, (int)Estatus(id, 2, comentario: "Sin gas")["statusCode"]);
            // Rejection while the timeline is open raises this alert and removes the timeline from
            // the popup stack.
            Assert.Equal("Lo sentimos, el negocio ha rechazado tu pedido, puedes ver los detalles en la pestaña Cancelados", app.Alert());
            Assert.DoesNotContain(PopupNavigation.Instance.PopupStack, p => p is TimelinePage);
            // Rejected is final: accepting afterwards is refused.
            Assert.Equal("El pedido ya terminó.", (string)Estatus(id, 3)["log"]);

            var otro = Pedido(false, (101, 1, new long[0]));
            // Status 5 may be reached directly from waiting. After that, going back to 3 or
            // rejecting are both refused.
            Assert.Equal(200, (int)Estatus(otro, 5)["statusCode"]);
            Assert.Equal("El pedido ya pasó por ese estatus.", (string)Estatus(otro, 3)["log"]);
            Assert.Equal("Solo se puede rechazar un pedido en espera.", (string)Estatus(otro, 2)["log"]);
            lock (app.Store.Sync)
                Assert.Equal(new[] { 1, 5 }, app.Store.Pedido(otro).Estatus.Select(e => e.id_estatus));
        }

        // Tapping an order opens what it contained: its products with their options, delivery, payment and totals.
        [Fact]
        public void Order_details_show_what_it_contained()
        {
            SinPedidos();
            // Two quesadillas with options 5002 and 5003, plus one taco, delivered at home.
            Pedido(true, (104, 2, new long[] { 5002, 5003 }), (101, 1, new long[0]));
            var page = MisPedidos(Entrar());
            var lista = AppFixture.Part<ListView>(page, "listPedidos");
            app.On(() => { lista.SelectedItem = Vm(page).Pedidos.Single(); });
            var detalle = app.Shows<DetallePedidoPage>();
            var vm = (DetailPedidoVM)detalle.BindingContext;

            Assert.Equal(("A domicilio", "Colima 120 Roma Norte Ciudad de México, CDMX 06700", "Efectivo"), (vm.MetodoEntrega, vm.Direccion, vm.MetodoPago));
            // Lines keep order and quantity; each `costo` is per line (2 × 45 = 90 shown as 45 per
            // unit here).
            Assert.Equal(new[] { ("Quesadilla", 2, 45m), ("Taco al pastor", 1, 25m) }, vm.Productos.Select(p => (p.nombre, p.cantidad, p.costo)));
            // The chosen options appear by name, joined with ", ".
            Assert.Equal("Harina, Queso extra", vm.Productos[0].DetalleComplementos.Single().ComplementosString);
            // 115 = 2 × 45 + 25; adding the 30 delivery gives the 145 total.
            Assert.Equal("$115.00", vm.CostoPedido);
            Assert.Equal("$30.00", vm.CostoEnvio);
            Assert.Equal("$145.00", vm.Total);
        }

        // In "Cancelados", "Detalle" opens the cancelled order's details with the business's reason.
        [Fact]
        public void Cancelled_order_details_show_the_reason()
        {
            SinPedidos();
            var id = Pedido(false, (102, 1, new long[0]));
            // Rejected before login, so the list loads it already in "Cancelados".
            Estatus(id, 2, comentario: "Se acabó la carne");
            var page = MisPedidos(Entrar());
            Pestaña(page, "Cancelados");
            app.On(() => page.TimelineCommand.Execute(Vm(page).Pedidos.Single()));
            var detalle = app.Shows<DetailPedidoPage>();

            Assert.Equal(($"Pedido {id}", "Tacos El Güero", "1 Gringa de pastor", "$45.00", "Se acabó la carne"),
                (AppFixture.Part<Label>(detalle, "lblOrden").Text, AppFixture.Part<Label>(detalle, "lblNombreSucursal").Text, AppFixture.Part<Label>(detalle, "lblDescripcion").Text,
                 AppFixture.Part<Label>(detalle, "lblPrecio").Text, AppFixture.Part<Label>(detalle, "lblComentario").Text));
        }

        // "Reordenar" on a past order, confirmed, puts its products (with their options) back in the server cart.
        [Fact]
        public void Reorder_a_past_order_refills_the_cart()
        {
            SinPedidos();
            var id = Pedido(false, (104, 1, new long[] { 5001, 5004 }), (102, 2, new long[0]));
            Entregado(id, false);
            var page = MisPedidos(Entrar());
            Pestaña(page, "Pasados");

            app.On(() => page.TimelineCommand.Execute(Vm(page).Pedidos.Single()));
            var confirm = app.Shows<ConfirmDialog>();
            // The confirm button's label is matched with or without the accent.
            app.Tap(app.On(() => AppFixture.Descendants(confirm).OfType<Button>().First(b => b.Text == "Sí" || b.Text == "Si")));
            Assert.Equal("Pedido agregado al carrito correctamente", app.Alert());
            lock (app.Store.Sync)
            {
                var lineas = app.Store.Carritos.Single(c => c.id_usuario == Usuario && c.id_sucursal == TacosElGuero).Lineas;
                // Lines and their options are sorted before comparing, so cart order and option
                // order don't matter.
                Assert.Equal(new[] { (102L, 2, ""), (104L, 1, "5001,5004") },
                    lineas.Select(l => (l.id_producto, l.cantidad, string.Join(",", l.complementos.OrderBy(x => x)))).OrderBy(x => x.Item1));
            }
        }

        // Reorder checks the stock: a product that has run out since leaves the cart untouched and the app says so.
        [Fact]
        public void Reorder_without_stock_says_so()
        {
            SinPedidos();
            var id = Pedido(false, (102, 3, new long[0]));
            Entregado(id, false);
            JObject gringa;
            // Stock is set to 2, below the 3 ordered, so the reorder must fail.
            lock (app.Store.Sync) { gringa = app.Store.Producto(102).Producto; gringa["stock"] = 2; }
            try
            {
                var page = MisPedidos(Entrar());
                Pestaña(page, "Pasados");
                app.On(() => page.TimelineCommand.Execute(Vm(page).Pedidos.Single()));
                var confirm = app.Shows<ConfirmDialog>();
                app.Tap(app.On(() => AppFixture.Descendants(confirm).OfType<Button>().First(b => b.Text == "Sí" || b.Text == "Si")));
                Assert.Equal("Hay uno o más productos agotados", app.Alert());
                // No cart line is created for the user at all: the reorder adds all products or
                // none.
                lock (app.Store.Sync) Assert.DoesNotContain(app.Store.Carritos, c => c.id_usuario == Usuario);
            }
            finally { lock (app.Store.Sync) gringa["stock"] = 30; }
        }
        // "Calificar" on a delivered home order: product, courier and service stars with a comment; the server keeps
        // the rating and the past order shows as rated.
        [Fact]
        public void Rate_a_delivered_order()
        {
            SinPedidos();
            var id = Pedido(true, (101, 1, new long[0]));
            Entregado(id, true);
            var page = MisPedidos(Entrar());
            Pestaña(page, "Pasados");
            // `IsPast` true marks a delivered order still open to rating; it turns false once
            // rated.
            Assert.True(Vm(page).Pedidos.Single().IsPast);

            app.On(() => page.QualifyCommand.Execute(Vm(page).Pedidos.Single()));
            var califica = app.Shows<QualifyPage>();
            // Four product stars, five courier stars, three service stars. They are stored as 8,
            // 10, 6, two points per star.
            app.Tap(AppFixture.Part<Label>(califica, "Star4"));
            app.Tap(AppFixture.Part<Label>(califica, "Star5R"));
            app.Tap(AppFixture.Part<Label>(califica, "Star3S"));
            app.On(() => { AppFixture.Part<Editor>(califica, "comentarioComida").Text = "Muy ricos"; });
            app.Tap(app.On(() => AppFixture.Descendants(califica).OfType<Button>().Single(b => b.Text == "Calificar")));

            Assert.Equal("Calificación exitosa", app.Alert());
            lock (app.Store.Sync)
            {
                var c = app.Store.Pedido(id).Calificacion;
                Assert.Equal((8, 10, 6, "Muy ricos"), ((int)c["productoCalificacion"], (int)c["repartidorCalificacion"], (int)c["servicioCalificacion"], (string)c["productoComentario"]));
            }
            // Closes the alert, then waits for the rating popup to be gone and the list to reload
            // with the order no longer rateable.
            app.On(() => { PopupNavigation.Instance.PopAsync(); });
            UiLoop.WaitUntil(() => app.On(() => !PopupNavigation.Instance.PopupStack.OfType<QualifyPage>().Any() && Vm(page).Pedidos?.Single().IsPast == false), TimeSpan.FromSeconds(10));
            Assert.False(Vm(page).Pedidos.Single().IsPast);
        }

        // Rating rules: the product's stars are required; a pick-up order has no courier to rate; an order not yet delivered,
        // or already rated, is not rated again.
        [Fact]
        public void Rating_rules()
        {
            SinPedidos();
            var recoger = Pedido(false, (101, 1, new long[0]));
            Entregado(recoger, false);
            var page = MisPedidos(Entrar());
            Pestaña(page, "Pasados");
            app.On(() => page.QualifyCommand.Execute(Vm(page).Pedidos.Single()));
            var califica = app.Shows<QualifyPage>();
            // A pick-up order hides the courier section.
            Assert.False(AppFixture.Part<StackLayout>(califica, "InfoRepartidor").IsVisible);
            var calificar = app.On(() => AppFixture.Descendants(califica).OfType<Button>().Single(b => b.Text == "Calificar"));
            // Tapping without product stars is refused with an alert, which is then closed.
            app.Tap(calificar);
            Assert.Equal("Asigne una calificación al producto", app.Alert());
            app.On(() => { PopupNavigation.Instance.PopAsync(); });
            app.Tap(AppFixture.Part<Label>(califica, "Star5"));
            app.Tap(AppFixture.Part<Label>(califica, "Star5S"));
            app.Tap(calificar);
            Assert.Equal("Calificación exitosa", app.Alert());
            app.On(() => { PopupNavigation.Instance.PopAsync(); });
            Assert.DoesNotContain(PopupNavigation.Instance.PopupStack, p => p is QualifyPage);
            lock (app.Store.Sync)
                Assert.Equal((10, 0, 10), ((int)app.Store.Pedido(recoger).Calificacion["productoCalificacion"], (int)app.Store.Pedido(recoger).Calificacion["repartidorCalificacion"], (int)app.Store.Pedido(recoger).Calificacion["servicioCalificacion"]));

            var enCurso = Pedido(true, (101, 1, new long[0]));
            // Calls the controller directly, skipping the UI, to hit rules the screen doesn't let
            // you reach. `.Result.Log` reads the inner transaction's message.
            Transaction<Transaction<bool>> Califica(long id, int repartidor) => app.On(() => Controller.CoreController.QualifyProducto(new CalificacionEntregaProducto
            { id_pedido = (int)id, id_sucursal = TacosElGuero, productoCalificacion = 8, repartidorCalificacion = repartidor, servicioCalificacion = 8 })).Result;
            // Rating is refused before delivery and after a first rating.
            Assert.Equal("Solo puedes calificar un pedido entregado.", Califica(enCurso, 8).Result.Log);
            Assert.Equal("Este pedido ya fue calificado.", Califica(recoger, 0).Result.Log);
            Entregado(enCurso, true);
            // On a delivered home order, a courier score of 0 is refused and nothing is stored.
            Assert.Equal("Asigne una calificación al repartidor", Califica(enCurso, 0).Result.Log);
            lock (app.Store.Sync) Assert.Null(app.Store.Pedido(enCurso).Calificacion);
        }

        /// <summary>
        /// Resets user 1's favourites and carts. Saved options are stored per (user, product) only
        /// when a favourite has any.
        /// </summary>
        void Favoritos(params (long Producto, long[] Opciones)[] productos)
        {
            lock (app.Store.Sync)
            {
                app.Store.ProductosFavoritos.RemoveAll(f => f.id_cliente == Usuario);
                app.Store.Carritos.RemoveAll(c => c.id_usuario == Usuario);
                foreach (var (producto, opciones) in productos)
                {
                    app.Store.ProductosFavoritos.Add(new ProductoFavoritoCliente { id_cliente = Usuario, id_producto = producto, id_sucursal = TacosElGuero });
                    if (opciones.Length > 0) app.Store.ComplementosFavoritos[(Usuario, producto)] = opciones.ToList();
                }
            }
        }

        MyFavoritesPage MisFavoritos(Home home)
        {
            app.Tap(app.On(() => AppFixture.Descendants(AppFixture.Part<View>(home, "menu")).OfType<StackLayout>().First(s => s.ClassId == "Favoritos")));
            return app.Shows<MyFavoritesPage>();
        }

        static MyFavoritesVM Vm(MyFavoritesPage page) => (MyFavoritesVM)page.BindingContext;

        // Home tab "Favoritos" lists the favourites (one sold out); one is added to the cart through PopUpAddProduct, one
        // with its saved options through ProductDetailPage; once the cart holds a product's whole stock the app says so.
        [Fact]
        public void Favorites_are_listed_and_added_to_the_cart()
        {
            // Favourites come back in insertion order; 103 is flagged sold out.
            Favoritos((101, new long[0]), (104, new long[] { 5002, 5005 }), (103, new long[0]));
            var page = MisFavoritos(Entrar());
            var vm = Vm(page);
            Assert.Equal(new[] { "Taco al pastor", "Quesadilla", "Agua de horchata" }, vm.Favoritos.Select(f => f.nombre));
            Assert.Equal(new[] { false, false, true }, vm.Favoritos.Select(f => f.sinExistencias));

            // Here the taco, with no saved options, opens `PopUpAddProduct`, while the quesadilla
            // opens `ProductDetailPage`.
            app.On(() => page.AddProductCommand.Execute(vm.Favoritos[0]));
            var add = app.Shows<PopUpAddProduct>();
            app.Tap(app.On(() => AppFixture.Descendants(add).OfType<Button>().Single(b => b.Text == "Agregar al carrito")));
            Assert.Equal("Producto agregado correctamente", app.Alert());
            app.On(() => { PopupNavigation.Instance.PopAsync(); });

            app.On(() => page.AddProductCommand.Execute(vm.Favoritos[1]));
            var detalle = app.Shows<ProductDetailPage>();
            app.Tap(app.On(() => AppFixture.Descendants(detalle).OfType<Button>().Single(b => b.Text == "Agregar")));
            Assert.Equal("Producto agregado correctamente", app.Alert());
            lock (app.Store.Sync)
            {
                var lineas = app.Store.Carritos.Single(c => c.id_usuario == Usuario).Lineas;
                // The quesadilla line carries its saved options 5002 and 5005, each product once.
                Assert.Equal(new[] { (101L, 1, ""), (104L, 1, "5002,5005") }, lineas.Select(l => (l.id_producto, l.cantidad, string.Join(",", l.complementos.OrderBy(x => x)))));
            }
        }

        // Out of stock: when the cart already holds all the favourite's stock, adding it says so and adds nothing; the next
        // favourite is still added.
        [Fact]
        public void Favorite_out_of_stock_says_so()
        {
            Favoritos((102, new long[0]), (101, new long[0]));
            JObject gringa;
            // With stock 1, the single unit added straight to the cart next leaves nothing more to
            // add.
            lock (app.Store.Sync) { gringa = app.Store.Producto(102).Producto; gringa["stock"] = 1; }
            try
            {
                // The direct add returns null here, and the cart then holds a quantity of 1.
                Assert.Null(app.Store.AgregarAlCarrito(Usuario, 102, 1, "", new(), DateTime.Now));
                var page = MisFavoritos(Entrar());
                app.On(() => page.AddProductCommand.Execute(Vm(page).Favoritos.Single(f => f.id_producto == 102)));
                Assert.Equal("Sin más productos en existencia", app.Alert());
                // The refused add leaves that quantity at 1.
                lock (app.Store.Sync) Assert.Equal(1, app.Store.Carritos.Single(c => c.id_usuario == Usuario).Lineas.Single().cantidad);

                app.On(() => { PopupNavigation.Instance.PopAsync(); });
                app.On(() => page.AddProductCommand.Execute(Vm(page).Favoritos.Single(f => f.id_producto == 101)));
                // The failure doesn't block the next favourite, which opens its add popup
                // normally.
                Assert.IsType<PopUpAddProduct>(app.Shown());
            }
            finally { lock (app.Store.Sync) gringa["stock"] = 30; }
        }

        // Swiping a favourite asks first; "No" keeps it, "Si" removes it on the server and from the list.
        [Fact]
        public void Remove_a_favorite_after_confirming()
        {
            Favoritos((101, new long[0]), (102, new long[0]));
            var page = MisFavoritos(Entrar());
            // Builds a cell from the list's template, binds it to the favourite and returns its
            // swipe item, so invoking it acts like a swipe without rendering.
            SwipeItemView Eliminar(VProductoFavorito f) => app.On(() =>
            {
                var celda = (SwipeView)AppFixture.Part<CollectionView>(page, "cvFavoritos").ItemTemplate.CreateContent();
                celda.BindingContext = f;
                return celda.RightItems.OfType<SwipeItemView>().Single();
            });
            var taco = Vm(page).Favoritos[0];

            app.On(() => Eliminar(taco).OnInvoked());
            var confirm = app.Shows<ConfirmDialog>();
            Assert.Equal("¿Está seguro de eliminar este producto de favoritos?", AppFixture.Part<Label>(confirm, "lblMessage").Text);
            app.Tap(app.On(() => AppFixture.Descendants(confirm).OfType<Button>().Single(b => b.Text == "No")));
            // "No" leaves the page in place and both favourites on the server.
            Assert.Same(page, app.Shown());
            lock (app.Store.Sync) Assert.Equal(2, app.Store.ProductosFavoritos.Count(f => f.id_cliente == Usuario));

            app.On(() => Eliminar(taco).OnInvoked());
            confirm = app.Shows<ConfirmDialog>();
            app.Tap(app.On(() => AppFixture.Descendants(confirm).OfType<Button>().Single(b => b.Text == "Si")));
            Assert.Equal("Producto eliminado de favoritos correctamente", app.Alert());
            // "Si" removes the taco from both the list and the store; the gringa remains.
            Assert.Equal(new[] { "Gringa de pastor" }, Vm(page).Favoritos.Select(f => f.nombre));
            lock (app.Store.Sync) Assert.Equal(new[] { 102L }, app.Store.ProductosFavoritos.Where(f => f.id_cliente == Usuario).Select(f => f.id_producto));
        }
    }
}
