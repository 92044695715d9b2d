/*
 * Drives the app end to end through the shared `AppFixture` to check what opens after login: the
 * account's announcement, and the page a push notification opens. `Entrar` starts the app,
 * optionally running a callback before launch, then fills and submits the login form on the UI
 * thread. `Abrir` uses that callback to hand `Phone.Push` a semicolon-separated `Key=Value`
 * string, then waits for the expected page. Across these tests, `CodePage` picks the target: 0
 * timeline, 1 chat, 2 order detail, 3 informative popup, 4 coupon popup. Data the tests add to
 * `app.Store` outlives each test, so anything a test changes on the account is restored in a
 * `finally`.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend;
using Velnobex.Models;
using Velnobex.ViewModels;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;

namespace Velnobex.Tests
{
    // The login's announcement, and a push the platform hands in through App's notification fields before the
    // app starts (as when the user taps it), opened once Home appears.
    [Collection("app")]
    public class NotificationTests
    {
        /// <summary>
        /// Login credentials and user id used by every test here; the store must hold a matching
        /// account, or login never reaches Home.
        /// </summary>
        const string Correo = "cliente@velnobex.test";
        const string Contraseña = "Velnobex123";
        const int Usuario = 1;
        /// <summary>
        /// Branch id written into the order, the chat and the pushes, so the pushed `IdSucursal`
        /// matches the stored order.
        /// </summary>
        static readonly Guid TacosElGuero = Guid.Parse("a0000000-0000-4000-8000-000000000001");

        /// <summary>
        /// Fixture shared by the "app" collection; its store and app instance carry over between
        /// tests.
        /// </summary>
        private readonly AppFixture app;

        public NotificationTests(AppFixture fixture) => app = fixture;

        /// <summary>
        /// `antes` goes to `app.Start`, so whatever it sets is already in place when the app boots
        /// and shows `LoginPage`. The form is filled and clicked inside `app.On` because these are
        /// UI elements.
        /// </summary>
        void Entrar(Action antes = null)
        {
            app.Start(antes);
            // The cast fails the test if the first page shown is not the login page.
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = Correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = Contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
        }

        // Launch from a push (the platform sets App's fields), log in, and wait for what Home opens.
        T Abrir<T>(string push) where T : Page
        {
            Entrar(() => Velnobex.Platform.Phone.Push(push));
            var page = app.Shows<T>();
            // After the page appears, `NotificationAction` must be false, showing the pending push
            // was consumed and a later Home appearance won't reopen it.
            Assert.False(App.NotificationAction);
            return page;
        }

        [Fact]
        public void Announcement_of_the_login_shows_once_on_home()
        {
            // The account object is changed in place and reset in the `finally`, so other tests
            // log in without an announcement.
            var cuenta = app.Store.CuentaPorCorreo(Correo, Guid.Empty);
            cuenta.anuncio = JObject.FromObject(new
            {
                TituloAnuncio = "Nuevo: Taxi", SubtituloAnuncio = "Pide tu viaje desde la app", DescripcionAnuncio = "Viajes seguros en tu ciudad.",
                VigenciaAnuncio = "Hasta el 31/12/2026", Banners = new[] { new { imagenAnuncio = $"{app.Url}/images/sucursales/1.png" } },
            });
            try
            {
                Entrar();
                var anuncio = app.Shows<AnuncioPage>();
                var vm = (AnunciosVM)anuncio.BindingContext;
                // One tuple assertion checks title, validity, banner count (one banner was given)
                // and the validity flag together.
                Assert.Equal(("Nuevo: Taxi", "Hasta el 31/12/2026", 1, true), (vm.Anuncio.TituloAnuncio, vm.Anuncio.VigenciaAnuncio, vm.Anuncio.Banners.Count, vm.HasVigenciaAnuncio));

                app.Tap(AppFixture.Part<Button>(anuncio, "btnAccept"));
                var home = app.Shows<Home>();
                // Raising `Appearing` on Home again must not push a second `AnuncioPage`, which is
                // how "shows once" is checked.
                app.On(() => home.SendAppearing());
                Assert.Empty(app.On(() => PopupNavigation.Instance.PopupStack.OfType<AnuncioPage>().ToList()));
            }
            finally { cuenta.anuncio = null; }
        }

        [Fact]
        public void Coupon_and_informative_pushes_open_their_popups()
        {
            // Coupon 2 resolves to the "DESC10" coupon; no branches are attached, so
            // `SucursalesExists` is false.
            var cupon = Abrir<PopUpDescCupon>("CodePage=4;IdCupon=2");
            var vm = (PopUpDescCuponViewModel)cupon.BindingContext;
            Assert.Equal(("10% en tu pedido", "DESC10", "Su descuento es del 10%", "100 cupones en existencia"), (vm.Name, vm.Code, vm.Type, vm.Exists));
            Assert.Equal("10% de descuento en el subtotal de tu compra, hasta $20.00", vm.Benefits);
            Assert.False(vm.SucursalesExists);
            // "Copiar código" puts the code on the clipboard and records a toast in
            // `Dialogs.History`, both checked next.
            app.Tap(AppFixture.Descendants(cupon).OfType<Button>().Single(b => b.Text == "Copiar código"));
            Assert.Equal("DESC10", Clipboard.GetTextAsync().Result);
            Assert.Contains(Dialogs.History, d => d.Kind == "toast" && d.Message == "Código copiado al portapapeles");

            // Each `Abrir` restarts the app and logs in again, so this second push is an
            // independent launch. Coupon 6 is a fixed $20 one tied to one branch.
            var pizza = (PopUpDescCuponViewModel)Abrir<PopUpDescCupon>("CodePage=4;IdCupon=6").BindingContext;
            Assert.Equal(("Su descuento es de $20", "Pizzería Roma"), (pizza.Type, pizza.Sucursales));

            // The informative push carries its image, title and subtitle in the string itself; the
            // labels must show them as given.
            var informativa = Abrir<PopUpNotification>($"CodePage=3;Image={app.Url}/images/sucursales/1.png;TitleNotif=Martes de tacos;SubtituloAnuncio=2x1 en Tacos El Güero");
            Assert.Equal(("Martes de tacos", "2x1 en Tacos El Güero"), (AppFixture.Part<Label>(informativa, "TituloAnuncio").Text, AppFixture.Part<Label>(informativa, "SubTituloAnuncio").Text));
            // The popup's only button closes it and returns to Home.
            app.Tap(AppFixture.Descendants(informativa).OfType<Button>().Single());
            app.Shows<Home>();
        }

        [Fact]
        public void Order_pushes_open_its_timeline_detail_and_chat()
        {
            // Added straight to the store with the same shape the cart sends. The id is cast to
            // int because the chat and `ViewCellChat` use int order ids.
            var idPedido = (int)app.Store.AgregarPedido(Usuario, JObject.FromObject(new
            {
                id_cliente = Usuario, id_socio = 0, id_sucursal = TacosElGuero, entregaDomicilio = false, direccion = "N/A", referencia = "",
                clienteLatitud = 0m, clienteLongitud = 0m, id_tipo_vehiculo = (int?)null,
                Productos = new[] { new { id_producto = 101, cantidad = 2, comentario = "", Complementos = new long[0], precio = 1m, costo_final = 1.0 } },
                Combos = new object[0], Descuentos = new object[0], Cupones = new int[0],
                PedidoPago = new { tipoPago = 1, costoEnvio = 0m, pagaCon = "500", propina = 0m },
            }));
            // The chat is added under `Store.Sync`, like the other direct store changes in these
            // tests, and names the branch as a member so the chat page has a participant.
            lock (app.Store.Sync)
                app.Store.NuevoChat(new ChatServidor
                {
                    id_cliente = Usuario, id_pedido = idPedido, id_sucursal = TacosElGuero, id_tipo_servicio = 1, nombreNegocio = "Tacos El Güero",
                    integrantes = { new ChatIntegrante { ID = 100000, tipoUsuario = "Administrador Negocio", nombre = "Tacos El Güero", foto = "images/sucursales/1.png" } },
                });
            // The same order/branch pair feeds the three pushes; only `CodePage` differs between
            // them.
            var pedido = $"IdPedido={idPedido};IdSucursal={TacosElGuero}";

            Assert.Equal(idPedido, ((PedidoResumenCliente)Abrir<TimelinePage>("CodePage=0;" + pedido).BindingContext).ID);
            Assert.Equal(idPedido, AppFixture.Part<PedidoResumenCliente>(Abrir<DetailPedidoPage>("CodePage=2;" + pedido), "pedido").ID);
            Assert.Equal(idPedido, AppFixture.Part<ViewCellChat>(Abrir<Views.Chat.Chat>("CodePage=1;" + pedido), "chat").id_pedido);
        }
    }
}
