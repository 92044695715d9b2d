/*
 * Drives the Velnobex app end to end through a shared AppFixture to check envíos and favors in the
 * app and the rules of the server behind it. Helpers add a fresh customer with three addresses to
 * the fixture's Store, teach the phone's geocoder those places, log in, and walk Home → Favores →
 * address pickers → products → summary → payment by tapping controls found by name or text, with
 * UI access routed through app.On. The tests then read the Store under its Sync lock to check what
 * was saved, or call the server's HTTP API directly with the customer's session token. Each test
 * makes its own customer, so its checks filter the shared Store by that customer's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend;
using Velnobex.Backend.Models;
using Velnobex.ViewModels;
using Velnobex.Views;
using Velnobex.Views.Favors;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Essentials;
using Xamarin.Essentials.StandIn;
using Xamarin.Forms;
using Xunit;

namespace Velnobex.Tests
{
    /// <summary>
    /// The xUnit collection "app" makes these tests share one AppFixture and keeps them from
    /// running in parallel with each other, which the shared Store, the Phone places and the popup
    /// stack need.
    /// </summary>
    [Collection("app")]
    public class FavorTests : IDisposable
    {
        /// <summary>
        /// Every account made by Cliente gets this password, and Entrar types it on the login page,
        /// so the two must agree.
        /// </summary>
        const string Contraseña = "Velnobex123";
        /// <summary>
        /// One client is reused by every test for the server's API and its status endpoint; calls
        /// block on .Result rather than awaiting.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// The running app and its Store, shared across the collection, so every read or write of
        /// Store collections here takes app.Store.Sync.
        /// </summary>
        private readonly AppFixture app;

        /// <summary>
        /// xUnit injects the collection fixture; a new instance of this class is made for each test
        /// and disposed after it.
        /// </summary>
        public FavorTests(AppFixture fixture) => app = fixture;

        // The phone's geocoder forgets the places these tests taught it.
        public void Dispose() => Phone.Places.Clear();

        // A customer of the seed's partner with three addresses: Casa and Oficina in the CDMX zone, one in Monterrey.
        Cuenta Cliente()
        {
            // The lock covers both finding the next free address ID and adding the account, so a
            // concurrent writer cannot take the same IDs in between.
            lock (app.Store.Sync)
            {
                // Single throws unless exactly one account has id_usuario 1; its partner id is
                // copied so the new customer belongs to that partner.
                var seed = app.Store.Cuentas.Single(c => c.id_usuario == 1);
                // The random correo keeps each test's customer distinct in the shared Store, so
                // lookups by id_usuario or email never hit another test's account.
                var cuenta = new Cuenta
                {
                    id_socio = seed.id_socio, correo = $"favor-{Guid.NewGuid():N}@velnobex.test", contraseña = Contraseña, nombre = "Marta", apellidos = "Ruiz", celular = "5588888888",
                    registroManual = true, activada = true, habilitada = true, status = 1,
                };
                // New address IDs continue from the highest ID across all accounts;
                // DefaultIfEmpty(0) makes the first address 1 when no account has any. For
                // example, if the highest is 12, Casa, Oficina and Monterrey become 13, 14 and 15.
                var id = app.Store.Cuentas.SelectMany(c => c.direcciones).Select(x => x.ID).DefaultIfEmpty(0).Max();
                // Casa is the only address with a numeroInterior ("3"); Envio_DesdeHome and
                // Favor_DesdeFavorsMain check that it reaches the stored origin unchanged.
                cuenta.direcciones.Add(new Direccion { ID = ++id, nombre = "Casa", calle = "Av. Álvaro Obregón", numeroExterior = "120", numeroInterior = "3", colonia = "Roma Norte", ciudad = "Ciudad de México", estado = "CDMX", latitud = 19.4194m, longitud = -99.1617m, id_zona_urbana = 1, favorita = true });
                cuenta.direcciones.Add(new Direccion { ID = ++id, nombre = "Oficina", calle = "Av. Juárez", numeroExterior = "1", colonia = "Centro", ciudad = "Ciudad de México", estado = "CDMX", latitud = 19.4352m, longitud = -99.1412m, id_zona_urbana = 1 });
                // Monterrey is in zone 2 while the other two are in zone 1, which is what makes
                // the mixed-zone checks in Envio_Validaciones and Servidor_ZonasCostosYRegistro
                // fail.
                cuenta.direcciones.Add(new Direccion { ID = ++id, nombre = "Monterrey", calle = "Zaragoza", numeroExterior = "1000", colonia = "Centro", ciudad = "Monterrey", estado = "N.L.", latitud = 25.6694m, longitud = -100.3098m, id_zona_urbana = 2 });
                // The account returned by AgregarCuenta is the one used afterwards, so id_usuario
                // comes from the Store rather than from the object built above.
                return app.Store.AgregarCuenta(cuenta);
            }
        }

        // Logs in (the phone's geocoder knows the three places) and shows Home.
        Home Entrar(Cuenta cuenta)
        {
            // Clearing first keeps places taught by an earlier login from answering lookups for
            // this account.
            Phone.Places.Clear();
            // Each address becomes a Placemark at the same coordinates with its street, number,
            // colonia, city and state, so reverse geocoding an address's point gives back its own
            // fields; every place shares postal code 06000 and Mexico as country.
            foreach (var d in cuenta.direcciones)
                Phone.Places.Add(new Placemark { Location = new Location((double)d.latitud, (double)d.longitud), Thoroughfare = d.calle, SubThoroughfare = d.numeroExterior, SubLocality = d.colonia, Locality = d.ciudad, AdminArea = d.estado, PostalCode = "06000", CountryName = "México", CountryCode = "MX" });
            // Start shows the login page first; the cast fails if any other page is shown.
            app.Start();
            var login = (LoginPage)app.Shown();
            // Typing and clicking go through app.On so the controls are touched on the UI loop;
            // SendClicked runs the button's handler as a real tap would.
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = cuenta.correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = Contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
            // Shows waits for Home to be the shown page and returns it, so callers know the login
            // went through.
            return app.Shows<Home>();
        }

        // A view showing the text (a label or a button) on the page.
        View Texto(Element page, string texto) => app.On(() =>
            AppFixture.Descendants(page).OfType<View>().First(v => v is Label l && l.Text == texto || v is Button b && b.Text == texto));

        /// <summary>
        /// Accepts the topmost AlertDialog on the popup stack; Last picks the newest when several
        /// are open.
        /// </summary>
        void Aceptar() => app.Tap(app.On(() => AppFixture.Part<Button>(PopupNavigation.Instance.PopupStack.OfType<AlertDialog>().Last(), "btnAccept")));

        // The alert shown, closed.
        string Alerta()
        {
            // The alert text is read before it is accepted, because accepting closes the dialog.
            var texto = app.Alert();
            Aceptar();
            return texto;
        }

        // In the address picker that the frame opens, the user taps one of their addresses and "Aceptar".
        void Direccion(View abre, string nombre)
        {
            // The tapped view opens the PopUpDirections picker; Shows waits for it.
            app.Tap(abre);
            var picker = app.Shows<PopUpDirections>();
            // The picker loads the customer's addresses asynchronously; waiting up to 10 seconds
            // for a non-empty list, then Idle, lets the rows render before one is looked up.
            Xamarin.Forms.StandIn.UiLoop.WaitUntil(() => ((ListDirectionsViewModel)picker.BindingContext).Direccions.Count > 0, TimeSpan.FromSeconds(10));
            app.Idle();
            // A row is taken to be the grandparent of the label showing the address name; First
            // throws if no label has that name.
            var fila = app.On(() => (View)AppFixture.Descendants(picker).OfType<Label>().First(l => l.Text == nombre).Parent.Parent);
            app.Tap(fila);
            // The choice only takes effect after btnAceptar, which closes the picker.
            app.Tap(AppFixture.Part<Button>(picker, "btnAceptar"));
        }

        /// <summary>
        /// Finds Home's "Favores" label and taps its parent, which holds the tap handler, then
        /// waits for FavorsMain.
        /// </summary>
        FavorsMain Favores(Home home)
        {
            app.Tap(app.On(() => (View)AppFixture.Descendants(home).OfType<Label>().First(l => l.Text == "Favores").Parent));
            return app.Shows<FavorsMain>();
        }

        // Home → Favores → Envío: pick-up at `origen` handed over by the user, drop-off at `destino` received by Luis (brother).
        DirectionsShipping Direcciones(Home home, string origen, string destino)
        {
            // One DirectionsShipping page handles both stops: the first Continuar switches it from
            // origin to destination, and a second Continuar leaves it.
            app.Tap(AppFixture.Part<Frame>(Favores(home), "frameEnvio"));
            var dir = app.Shows<DirectionsShipping>();
            Direccion((View)AppFixture.Part<Label>(dir, "lblDireccion").Parent.Parent, origen);
            // checkYo marks the customer as the one handing over the package; it becomes
            // ClienteProporciona with id_tipo_persona 1.
            app.On(() => AppFixture.Part<CheckBox>(dir, "checkYo").IsChecked = true);
            app.Tap(Texto(dir, "Continuar"));
            // The page's heading changes to this question once the origin is accepted, which
            // confirms the flow moved to the destination step rather than showing an alert.
            Assert.Equal("¿Dónde debemos entregarlo?", AppFixture.Part<Label>(dir, "direction").Text);
            // The same lblDireccion opens the picker again, now for the destination.
            Direccion((View)AppFixture.Part<Label>(dir, "lblDireccion").Parent.Parent, destino);
            app.On(() =>
            {
                // checkAlguien with a name and relationship makes someone else the receiver; the
                // test expects this to be stored as id_tipo_persona 2 with parentesco.
                AppFixture.Part<CheckBox>(dir, "checkAlguien").IsChecked = true;
                AppFixture.Part<Velnobex.Controls.CustomEditor>(dir, "entryNamePerson").Text = "Luis Pérez";
                AppFixture.Part<Velnobex.Controls.CustomEditor>(dir, "entryTipoPerson").Text = "Hermano";
            });
            app.Tap(Texto(dir, "Continuar"));
            // The page is returned even though the flow has already moved on to ProductsShipping;
            // callers wait for that page themselves.
            return dir;
        }

        // An envío from Casa to Oficina (one object, paid in cash) is stored with its cost and commission; AcceptedPageFavor → Home.
        [Fact]
        public void Envio_DesdeHome()
        {
            var cuenta = Cliente();
            var home = Entrar(cuenta);
            Direcciones(home, "Casa", "Oficina");
            // An object only joins the list when addProduct is tapped, so the name is typed first
            // and comments are set afterwards.
            var productos = app.Shows<ProductsShipping>();
            app.On(() => AppFixture.Part<Velnobex.Controls.CustomEditor>(productos, "entryNameObject").Text = "Llaves de la casa");
            app.Tap(AppFixture.Part<Label>(productos, "addProduct"));
            app.On(() => AppFixture.Part<Velnobex.Controls.CustomEditor>(productos, "entryComentarios").Text = "Tocar el timbre");
            app.Tap(Texto(productos, "Continuar"));

            var resumen = app.Shows<ResumeFavor>();
            // The summary's view model shows the hand-over person as name/Yo when the customer
            // chose checkYo.
            Assert.Equal("Marta/Yo", ((Velnobex.ViewModels.Favors.ResumeFavorViewModel)resumen.BindingContext).InfoQuienProporciona);
            app.Tap(AppFixture.Part<Button>(resumen, "btnConfirm"));

            var pago = app.Shows<PayFavor>();
            var vm = (PayFavorViewModel)pago.BindingContext;
            // Choosing the cash frame is what fills the costs in the view model; without a method
            // Confirmar only shows an alert (see Envio_Validaciones).
            app.Tap(AppFixture.Part<Frame>(pago, "frameEfectivo"));
            var km = Store.DistanciaKm(19.4194, -99.1617, 19.4352, -99.1412);
            // Envío cost is 35 plus 8 per km, rounded up. For example, if DistanciaKm gave 2.7,
            // that is 35 + 21.6 = 56.6, which becomes 57, and the estimated total, with the 10
            // commission, becomes 67.
            var costo = Math.Ceiling(35 + 8 * (decimal)km);
            Assert.Equal(costo, vm.ComisionFavor);
            Assert.Equal(costo + 10, vm.TotalEstimado);
            app.Tap(Texto(pago, "Confirmar"));
            // Confirming opens PopUpTimerPedido; its button leads to AcceptedPageFavor.
            var timer = app.Shows<PopUpTimerPedido>();
            app.Tap(AppFixture.Part<Button>(timer, "btnAccept"));

            var aceptado = app.Shows<AcceptedPageFavor>();
            ServicioCliente s;
            // Single checks that exactly one service was stored for this customer, so the flow did
            // not submit twice.
            lock (app.Store.Sync) s = app.Store.Servicios.Single(x => x.id_cliente == cuenta.id_usuario);
            // The stored envío has the envío type, the requested status and zone 1, the zone of
            // both addresses.
            Assert.Equal((Store.TipoEnvio, Store.EstatusSolicitado, 1), (s.id_tipo_servicio, s.id_estatus, s.id_zona_urbana));
            Assert.Equal(new[] { "Llaves de la casa" }, s.Articulos.Select(a => a.nombre));
            Assert.Equal("Tocar el timbre", s.comentario);
            // The stored origin and destination keep the IDs of Casa and Oficina; the ids are cast
            // to int for comparison with Direccion.ID.
            Assert.Equal((cuenta.direcciones[0].ID, cuenta.direcciones[1].ID), ((int)s.DireccionOrigen.id_direccion, (int)s.DireccionDestino.id_direccion));
            Assert.Equal(("120", "3"), (s.DireccionOrigen.numeroExterior, s.DireccionOrigen.numeroInterior));
            Assert.Equal((1, "Marta"), (s.ClienteProporciona.id_tipo_persona, s.ClienteProporciona.nombre));
            Assert.Equal((2, "Luis Pérez", "Hermano"), (s.ClienteRecibe.id_tipo_persona, s.ClienteRecibe.nombre, s.ClienteRecibe.parentesco));
            // In the stored payment, cash is method 0, costoEnvio holds the distance cost, the
            // commission is 10 and costoTotalFavor is their sum.
            Assert.Equal((0, costo, 10m, costo + 10), (s.Pago.id_metodo_pago, s.Pago.costoEnvio, s.Pago.comisionVelnobex.Value, s.Pago.costoTotalFavor));

            app.Tap(Texto(aceptado, "Volver al inicio"));
            app.Shows<Home>();
            // Returning to Home must leave no popup open from the order flow.
            Assert.Empty(app.On(() => PopupNavigation.Instance.PopupStack.ToList()));
        }

        // Home's "Favores" (the partner offers envíos and favores) → FavorsMain → purchase favor: two litres of milk with a photo,
        // estimated at $150, from Casa to Oficina, paid in cash; the photo is uploaded first and the favor is stored.
        [Fact]
        public void Favor_DesdeFavorsMain()
        {
            var cuenta = Cliente();
            var home = Entrar(cuenta);
            // frameFavor starts a purchase favor, whose address page has separate origin and
            // destination labels instead of one two-step label.
            app.Tap(AppFixture.Part<Frame>(Favores(home), "frameFavor"));
            var dir = app.Shows<DirectionsFavor>();
            Direccion((View)AppFixture.Part<Label>(dir, "lblDirectionOrigin").Parent.Parent, "Casa");
            Direccion((View)AppFixture.Part<Label>(dir, "lblDirectionDestiny").Parent.Parent, "Oficina");
            app.Tap(AppFixture.Part<Button>(dir, "btnContinuar"));

            var productos = app.Shows<ProductsFavor>();
            var vm = (ProductsFavorViewModel)productos.BindingContext;
            // Typing part of a name asks for matching articles; the list fills asynchronously,
            // hence the wait and Idle before reading it.
            app.On(() => AppFixture.Part<Entry>(productos, "entryNameProduct").Text = "lech");
            Xamarin.Forms.StandIn.UiLoop.WaitUntil(() => vm.ArticulosCoincidencia.Count > 0, TimeSpan.FromSeconds(10));
            app.Idle();
            // The suggestions for "lech" are exactly these two, in this order.
            Assert.Equal(new[] { "Leche", "Leche deslactosada" }, vm.ArticulosCoincidencia.Select(c => c.nombre));
            // The suggestion label sits inside a tappable row; Tocable climbs to that row, since
            // tapping the label alone would not select it.
            app.Tap(Tocable(app.On(() => AppFixture.Descendants(productos).OfType<Label>().First(l => l.Text == "Leche"))));
            // btnSum raises the chosen article's quantity from 1 to 2, which shows up as "Leche
            // (2)".
            app.Tap(AppFixture.Part<Button>(productos, "btnSum"));
            // A uniquely named file in the temp folder holds a short fixed byte array; queuing it
            // in Phone.PickedFiles makes it the file returned when PhotoCommand asks the phone for
            // a picture.
            var foto = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"leche-{Guid.NewGuid():N}.png");
            System.IO.File.WriteAllBytes(foto, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0 });
            Phone.PickedFiles.Enqueue(foto);
            app.On(() => productos.PhotoCommand.Execute(null));
            // The photo is loaded asynchronously; imageSelected becoming visible shows it was
            // attached before the product is added.
            Xamarin.Forms.StandIn.UiLoop.WaitUntil(() => AppFixture.Part<Image>(productos, "imageSelected").IsVisible, TimeSpan.FromSeconds(10));
            app.Tap(AppFixture.Part<Label>(productos, "addProduct"));
            Assert.Equal("Leche (2)", vm.Productos.Single().NombreUI);
            // A cost typed and erased leaves "$": the app says the format is wrong.
            app.On(() => { AppFixture.Part<Entry>(productos, "entryCostoEstimado").Text = "1"; AppFixture.Part<Entry>(productos, "entryCostoEstimado").Text = "$"; });
            app.Tap(AppFixture.Part<Button>(productos, "btnContinuar"));
            Assert.Equal("Formato incorrecto en el costo estimado.", app.Alert());
            Aceptar();
            // No errors on the UI loop means the bad cost text is reported only through the alert,
            // without an exception being raised.
            Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);
            app.On(() => AppFixture.Part<Entry>(productos, "entryCostoEstimado").Text = "150");
            app.Tap(AppFixture.Part<Button>(productos, "btnContinuar"));

            var resumen = app.Shows<ResumeFavor>();
            app.Tap(AppFixture.Part<Button>(resumen, "btnConfirm"));
            var pago = app.Shows<PayFavor>();
            var pvm = (PayFavorViewModel)pago.BindingContext;
            app.Tap(AppFixture.Part<Frame>(pago, "frameEfectivo"));
            // Favor cost is 45 plus 9 per km, rounded up. For example, at 2.7 km that is 45 + 24.3
            // = 69.3, which becomes 70; the total adds the 150 estimate and the 12 commission, so
            // 162 + 70 = 232.
            var costo = Math.Ceiling(45 + 9 * (decimal)Store.DistanciaKm(19.4194, -99.1617, 19.4352, -99.1412));
            Assert.Equal((150m, costo, 12m, 162 + costo), (pvm.TotalEstimadoPrductos, pvm.ComisionFavor, pvm.ComisionVelnobex, pvm.TotalEstimado));
            app.Tap(Texto(pago, "Confirmar"));
            app.Tap(AppFixture.Part<Button>(app.Shows<PopUpTimerPedido>(), "btnAccept"));
            app.Shows<AcceptedPageFavor>();

            ServicioCliente s;
            lock (app.Store.Sync) s = app.Store.Servicios.Single(x => x.id_cliente == cuenta.id_usuario);
            Assert.Equal(Store.TipoFavor, s.id_tipo_servicio);
            Assert.Equal(("120", "3"), (s.DireccionOrigen.numeroExterior, s.DireccionOrigen.numeroInterior));
            var articulo = s.Articulos.Single();
            Assert.Equal(("Leche", 2), (articulo.nombre, articulo.cantidad));
            // The stored article's foto must be a key in FotosArticulos, which shows the photo was
            // uploaded before the favor was saved.
            lock (app.Store.Sync) Assert.True(app.Store.FotosArticulos.ContainsKey(articulo.foto));
            // For a favor the payment keeps the product estimate and costoEstimadoTotal as well as
            // costoEnvio and the commission.
            Assert.Equal((0, 150m, costo, 12m, 162 + costo), (s.Pago.id_metodo_pago, s.Pago.costoEstimadoProductos, s.Pago.costoEnvio, s.Pago.comisionVelnobex.Value, s.Pago.costoEstimadoTotal));
        }

        // An envío or favor of the customer kept by the server, moved through the given statuses (as the courier would).
        ServicioCliente Servicio(Cuenta cuenta, int tipo, params int[] estatus)
        {
            // Adds the service straight to the Store without going through the app or the API; the
            // payment figures are fixed and no distance cost is computed.
            var s = app.Store.AgregarServicio(new ServicioCliente
            {
                id_cliente = cuenta.id_usuario, id_socio = cuenta.id_socio, id_zona_urbana = 1, id_tipo_servicio = tipo, comentario = "",
                Articulos = { new ServicioArticulo { nombre = tipo == Store.TipoEnvio ? "Paquete" : "Pan de caja", cantidad = 1 } },
                DireccionOrigen = new ServicioDireccion { calle = "Av. Álvaro Obregón", numeroExterior = "120", colonia = "Roma Norte", latitud = 19.4194m, longitud = -99.1617m },
                DireccionDestino = new ServicioDireccion { calle = "Av. Juárez", numeroExterior = "1", colonia = "Centro", latitud = 19.4352m, longitud = -99.1412m },
                ClienteProporciona = new ServicioPersona { id_tipo_persona = 1, nombre = cuenta.nombre },
                ClienteRecibe = new ServicioPersona { id_tipo_persona = 2, nombre = "Luis", parentesco = "Hermano" },
                Pago = new ServicioPagoInfo { costoEnvio = 60, comisionVelnobex = 10, costoTotalFavor = 70, costoEstimadoProductos = 40, costoEstimadoTotal = 112 },
            });
            // Each status change must return null, the Store's way of reporting no error; any
            // refused step fails the helper at that point.
            foreach (var e in estatus) Assert.Null(app.Store.CambiarEstatus(s, e));
            return s;
        }

        // The nearest element holding a tap recognizer (the row or tile the label is in).
        static View Tocable(Element e)
        {
            while (e is not View v || !v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) e = e.Parent;
            return (View)e;
        }

        /// <summary>
        /// Tapping imgUser opens the MenuPage; setting its list's SelectedItem to the "Mis favores"
        /// entry navigates the way a user's selection would.
        /// </summary>
        MyFavors MisFavores(Home home)
        {
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            app.On(() =>
            {
                var lista = AppFixture.Descendants(menu).OfType<ListView>().First();
                // Cast fails if the menu's ItemsSource holds anything other than MenuApp items;
                // First throws if there is no "Mis favores" entry.
                lista.SelectedItem = lista.ItemsSource.Cast<Velnobex.Models.MenuApp>().First(i => i.Item == "Mis favores");
            });
            return app.Shows<MyFavors>();
        }

        /// <summary>
        /// With a tab name, the tab's label is tapped through its tappable parent before reading;
        /// without one, the list currently shown is read.
        /// </summary>
        List<MyFavorsViewModel.FavorUI> Lista(MyFavors page, string pestaña = null)
        {
            if (pestaña != null) app.Tap(Tocable(app.On(() => AppFixture.Descendants(page).OfType<Label>().First(l => l.Text == pestaña))));
            app.Idle();
            // ToList copies the view model's Favors, so later changes to the collection do not
            // alter the returned list.
            return ((MyFavorsViewModel)page.BindingContext).Favors.ToList();
        }

        // Menu "Mis favores" lists the customer's envíos/favores by status; an item opens its details, a cancelled one its reason.
        [Fact]
        public void MisFavores_PorEstatus()
        {
            var cuenta = Cliente();
            // Status 3 is one step after the requested status, and the service shows in the
            // default tab of the list with a "Seguir" button.
            var curso = Servicio(cuenta, Store.TipoEnvio, 3);
            // A second article is added straight to the stored service under the lock, so the
            // detail page later shows 2 objects.
            lock (app.Store.Sync) curso.Articulos.Add(new ServicioArticulo { nombre = "Sobre", cantidad = 1 });
            // This chain of statuses puts the favor in the "Pasados" tab with a "Calificar"
            // button.
            var pasado = Servicio(cuenta, Store.TipoFavor, 3, 4, 5, 6, 9);
            var cancelado = Servicio(cuenta, Store.TipoEnvio);
            Assert.Null(app.Store.CambiarEstatus(cancelado, Store.EstatusCancelado));
            // The reason is set after cancelling but before the page is opened, so the list loads
            // it with the cancelled service.
            cancelado.comentarioRechazo = "No hay repartidores disponibles";
            var page = MisFavores(Entrar(cuenta));

            var enCurso = Assert.Single(Lista(page));
            // An envío's title is "Necesito recoger algo", and the origin line joins street,
            // exterior number and colonia.
            Assert.Equal(($"Favor {curso.id_servicio}", "Necesito recoger algo", "Seguir", "Av. Álvaro Obregón 120 Roma Norte"), (enCurso.TitleID, enCurso.TitleFavor, enCurso.BotonText, enCurso.Origen));
            app.On(() => page.DetailCommand.Execute(enCurso));
            var detalle = app.Shows<DetailsFavor>();
            var dvm = (Velnobex.ViewModels.Favors.DetailsFavorViewModel)detalle.BindingContext;
            // Because the customer hands it over, the detail shows "Yo"; the receiver shows as
            // name/relationship, and CostoFavor is the stored costoEnvio of 60.
            Assert.Equal(("Recolección:", "Av. Juárez 1 Centro", "Yo", "Luis/Hermano", 60m), (dvm.TituloOrigen, dvm.Destino, dvm.ClienteProporciona, dvm.ClienteRecibe, dvm.CostoFavor));
            Assert.True(AppFixture.Part<StackLayout>(detalle, "stackEnvio").IsVisible);
            // An element counts as visible only if it and every ancestor up to the Page are
            // visible; a label can be hidden through a parent.
            static bool Visible(Element e) => e is Page || ((VisualElement)e).IsVisible && Visible(e.Parent);
            // Labels in the fontelloFavores font are left out so icons do not mix with the texts
            // being compared.
            var textos = app.On(() => AppFixture.Descendants(detalle).OfType<Label>().Where(l => Visible(l) && l.FontFamily != "fontelloFavores").Select(l => l.Text).ToList());
            // From "Entrega:" onward the six texts are the destination, the object heading, the
            // count 2 and both article names.
            Assert.Equal(new[] { "Entrega:", "Av. Juárez 1 Centro", "Objetos transportados:", "2", "Paquete", "Sobre" }, textos.SkipWhile(t => t != "Entrega:").Take(6));
            // An envío's detail shows no line starting with "Costo estimado";
            // Favor_DesdeFavorsMain shows that favors keep such an estimate.
            Assert.DoesNotContain(textos, t => t != null && t.StartsWith("Costo estimado"));
            // BackCommand returns to MyFavors; the same page object is then reused with other
            // tabs.
            app.On(() => detalle.BackCommand.Execute(null));
            app.Shows<MyFavors>();

            var pasados = Assert.Single(Lista(page, "Pasados"));
            Assert.Equal((pasado.id_servicio, "Calificar", "Productos comprados:"), (pasados.ID, pasados.BotonText, pasados.TitleNumeroObjetos));

            var cancelados = Assert.Single(Lista(page, "Cancelados"));
            app.On(() => page.DetailCommand.Execute(cancelados));
            var motivo = app.Shows<DetailFavorCancelled>();
            // A cancelled service opens DetailFavorCancelled instead of DetailsFavor, showing the
            // reason, the title with its id and the first article.
            Assert.Equal(("No hay repartidores disponibles", $"Favor {cancelado.id_servicio}", "Paquete"), (AppFixture.Part<Label>(motivo, "lblComentario").Text, AppFixture.Part<Label>(motivo, "lblTitle").Text, AppFixture.Part<Label>(motivo, "lblDescripcion").Text));
        }

        // "Seguir" opens the envío's timeline; the courier moves it (stand-in route, hub ServicioEstatus) and the timeline shows it;
        // the chat with the courier opens from the timeline.
        [Fact]
        public void Timeline_SigueAlRepartidor()
        {
            var cuenta = Cliente();
            var envio = Servicio(cuenta, Store.TipoEnvio);
            var page = MisFavores(Entrar(cuenta));
            var item = Assert.Single(Lista(page));
            // For a service in progress, ButtonCommand ("Seguir") opens the timeline.
            app.On(() => page.ButtonCommand.Execute(item));
            var timeline = app.Shows<TimeLineFavors>();
            var vm = (Velnobex.ViewModels.Favors.TimeLineFavorsViewModel)timeline.BindingContext;
            // The timeline loads asynchronously; the wait is for six steps with the first one's
            // time filled in, since only the requested status has happened yet.
            Xamarin.Forms.StandIn.UiLoop.WaitUntil(() => vm.Estatus.Count == 6 && vm.Estatus[0].Hora != "", TimeSpan.FromSeconds(10));
            Assert.Equal($"Envío {envio.id_servicio}", vm.Title);
            Assert.Equal(new[] { "Envío solicitado", "Repartidor asignado", "En camino a recoger", "Objeto recogido", "En camino a entregar", "Entregado" }, vm.Estatus.Select(e => e.nombreEstatus));
            Assert.Equal("", vm.Estatus[1].Hora);

            // Posting to the server's stub endpoint moves the service to status 3 and, per
            // Servidor_EstatusYCalificaciones, pushes ServicioEstatus to the customer, which the
            // open timeline handles.
            var res = http.PostAsync($"{app.Url}/stub/favores/{envio.id_servicio}/estatus/3", null).Result;
            Assert.True(res.IsSuccessStatusCode);
            // The second step ("Repartidor asignado") gets a time once the push arrives.
            Xamarin.Forms.StandIn.UiLoop.WaitUntil(() => vm.Estatus.Count == 6 && vm.Estatus[1].Hora != "", TimeSpan.FromSeconds(10));
            app.Idle();
            // The shown time is the newest status's fechaRegistro in local time as HH:mm; the
            // third step stays empty.
            Assert.Equal(envio.Estatus.Last().fechaRegistro.ToLocalTime().ToString("HH:mm"), vm.Estatus[1].Hora);
            Assert.Equal("", vm.Estatus[2].Hora);

            // The first frame with a tap recognizer on the timeline opens the chat with the
            // courier.
            app.Tap(app.On(() => AppFixture.Descendants(timeline).OfType<Frame>().First(f => f.GestureRecognizers.OfType<TapGestureRecognizer>().Any())));
            app.Shows<Velnobex.Views.Chat.Chat>();
        }

        // "Calificar" on a concluded favor opens RateFavor; every category needs stars; the ratings are stored and the button goes.
        [Fact]
        public void Calificar_FavorConcluido()
        {
            var cuenta = Cliente();
            var favor = Servicio(cuenta, Store.TipoFavor, 3, 4, 5, 6, 9);
            var page = MisFavores(Entrar(cuenta));
            var item = Assert.Single(Lista(page, "Pasados"));
            app.On(() => page.ButtonCommand.Execute(item));
            var rate = app.Shows<RateFavor>();
            // A favor is rated in three categories; per Servidor_EstatusYCalificaciones, an envío
            // uses different category ids.
            Assert.Equal(new[] { "Puntualidad", "Productos correctos", "Amabilidad" }, ((Velnobex.ViewModels.Favors.RateFavorViewModel)rate.BindingContext).Calificaciones.Select(c => c.Titulo));
            // The star labels are collected once; each category has its own star1 to star5, so
            // labels with the same AutomationId repeat once per category in page order.
            var estrellas = app.On(() => AppFixture.Descendants(rate).OfType<Label>().Where(l => l.AutomationId != null && l.AutomationId.StartsWith("star")).ToList());
            // Only the first category gets stars here, which the next Continuar must reject.
            app.Tap(estrellas.First(l => l.AutomationId == "star5"));
            app.Tap(AppFixture.Part<Button>(rate, "btnContinuar"));
            Assert.Equal("Selecciona todas las calificaciones.", Alerta());
            // The refused attempt stores nothing.
            lock (app.Store.Sync) Assert.Empty(favor.Calificaciones);

            // ElementAt(1) is the second category's star3 and ElementAt(2) the third category's
            // star4.
            app.Tap(estrellas.Where(l => l.AutomationId == "star3").ElementAt(1));
            app.Tap(estrellas.Where(l => l.AutomationId == "star4").ElementAt(2));
            app.On(() => AppFixture.Part<Editor>(rate, "comentariGeneral").Text = "Todo bien");
            app.Tap(AppFixture.Part<Button>(rate, "btnContinuar"));
            Assert.Equal("Calificación enviada correctamente.", Alerta());
            lock (app.Store.Sync)
            {
                // Stars are stored doubled: 5 stars → 10, 3 → 6, 4 → 8, saved with the favor's
                // category ids 4, 5 and 6.
                Assert.Equal(new[] { (4, 10), (5, 6), (6, 8) }, favor.Calificaciones.Select(c => (c.id_tipo_calificacion, c.calificacion)));
                Assert.Equal("Todo bien", favor.comentarioSugerencia);
            }
            // After rating, the only item left in the list no longer shows its button.
            Assert.False(Assert.Single(Lista(page)).VisibleButton);
        }
    
        // The checks of the envío pages: origin, same addresses, zones, people, name, items and payment, each with its alert.
        [Fact]
        public void Envio_Validaciones()
        {
            var cuenta = Cliente();
            var home = Entrar(cuenta);
            app.Tap(AppFixture.Part<Frame>(Favores(home), "frameEnvio"));
            var dir = app.Shows<DirectionsShipping>();
            // The label is looked up again on each call, so it is read from the page as it stands
            // at that step.
            View Abre() => (View)AppFixture.Part<Label>(dir, "lblDireccion").Parent.Parent;
            void Persona(string check, string nombre = null) => app.On(() =>
            {
                AppFixture.Part<CheckBox>(dir, check).IsChecked = true;
                if (nombre != null)
                {
                    AppFixture.Part<Velnobex.Controls.CustomEditor>(dir, "entryNamePerson").Text = nombre;
                    AppFixture.Part<Velnobex.Controls.CustomEditor>(dir, "entryTipoPerson").Text = "Hermano";
                }
            });
            // Each call taps Continuar and expects an alert, returning its text after closing it.
            string Continuar() { app.Tap(Texto(dir, "Continuar")); return Alerta(); }

            // Continuing with no origin chosen is refused before anything else is checked.
            Assert.Equal("Selecciona una dirección de origen.", Continuar());
            Direccion(Abre(), "Casa");
            Persona("checkYo");
            // With the origin set and checkYo, this Continuar moves the page to the destination
            // step without an alert.
            app.Tap(Texto(dir, "Continuar"));
            Direccion(Abre(), "Casa");
            Persona("checkAlguien", "Luis");
            // Picking Casa again as destination is refused as the same address.
            Assert.Equal("La dirección de origen y destino no pueden ser las mismas.", Continuar());
            Direccion(Abre(), "Monterrey");
            Persona("checkAlguien", "Luis");
            // Monterrey is in zone 2 while Casa is in zone 1, so the pair is refused.
            Assert.Equal("La dirección de origen y destino deben estar dentro de la misma zona.", Continuar());
            Direccion(Abre(), "Oficina");
            Persona("checkYo");
            // checkYo at both ends means the customer would hand over and receive, which is
            // refused.
            Assert.Equal("No puede recibir el envío la misma persona, intenta con un nuevo destinatario.", Continuar());
            Persona("checkAlguien", "Luis 2");
            // A receiver name with a digit is refused; only letters are accepted.
            Assert.Equal("Solo puedes ingresar letras en el campo nombre.", Continuar());
            Persona("checkAlguien", "Luis");
            app.Tap(Texto(dir, "Continuar"));

            var productos = app.Shows<ProductsShipping>();
            // Continuing with an empty product list gives the "at least one article" alert.
            app.Tap(Texto(productos, "Continuar"));
            Assert.Equal("Agrega por lo menos un articulo.", Alerta());
            app.On(() => AppFixture.Part<Velnobex.Controls.CustomEditor>(productos, "entryNameObject").Text = "Sobre");
            app.Tap(AppFixture.Part<Label>(productos, "addProduct"));
            app.Tap(Texto(productos, "Continuar"));
            app.Tap(AppFixture.Part<Button>(app.Shows<ResumeFavor>(), "btnConfirm"));
            var pago = app.Shows<PayFavor>();
            app.Tap(Texto(pago, "Confirmar"));
            Assert.Equal("Selecciona un método de pago.", Alerta());
            // A payment refused for lack of a method must leave nothing stored for this customer.
            lock (app.Store.Sync) Assert.DoesNotContain(app.Store.Servicios, x => x.id_cliente == cuenta.id_usuario);

            app.Tap(Texto(pago, "Cancelar"));
            // Cancelling asks for confirmation, then returns to FavorsMain with every popup
            // closed.
            app.Tap(AppFixture.Part<Button>(app.Shows<ConfirmCancelFavor>(), "btnConfirm"));
            app.Shows<FavorsMain>();
            Assert.Empty(app.On(() => PopupNavigation.Instance.PopupStack.ToList()));
        }

        /// <summary>
        /// Sends the session token in the "token" header and, when a body is given, JSON from
        /// Newtonsoft's serializer; the response body is parsed as a JSON object whatever the HTTP
        /// status, since the server's answers carry result, log and statusCode fields.
        /// </summary>
        static Newtonsoft.Json.Linq.JObject Api(HttpMethod metodo, string url, Guid token, object body = null)
        {
            var req = new HttpRequestMessage(metodo, url);
            req.Headers.Add("token", token.ToString());
            if (body != null) req.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Newtonsoft.Json.Linq.JObject.Parse(http.SendAsync(req).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The newest active session of the customer, created by the login in Entrar.
        /// </summary>
        Guid Token(Cuenta cuenta) { lock (app.Store.Sync) return app.Store.SesionesActivas(cuenta.id_usuario).Last().Token; }

        // The server's rules: zones, commission by zone, cost by distance (its limit), and what it checks before storing an envío.
        [Fact]
        public void Servidor_ZonasCostosYRegistro()
        {
            var cuenta = Cliente();
            Entrar(cuenta);
            var token = Token(cuenta);
            var socio = cuenta.id_socio;
            string U(string ruta) => app.Url + ruta;
            // The zone check returns true for Casa → Oficina and false for Casa → Monterrey.
            Assert.True((bool)Api(HttpMethod.Get, U($"/api/Informacion/Cliente/Servicio/Direcciones/ValidarZona/19.4194/-99.1617/19.4352/-99.1412/{socio}"), token)["result"]);
            Assert.False((bool)Api(HttpMethod.Get, U($"/api/Informacion/Cliente/Servicio/Direcciones/ValidarZona/19.4194/-99.1617/25.6694/-100.3098/{socio}"), token)["result"]);
            // A point with no coverage answers with statusCode 404 and a message inside the JSON
            // body.
            var fuera = Api(HttpMethod.Get, U($"/api/Informacion/{socio}/Cliente/Comisiones/20.6843/-88.5678/2"), token);
            Assert.Equal((404, "Lo sentimos, por el momento no contamos con cobertura en tu zona."), ((int)fuera["statusCode"], (string)fuera["log"]));
            Assert.Equal(new[] { 9m }, Api(HttpMethod.Get, U($"/api/Informacion/{socio}/Cliente/Comisiones/25.67/-100.31/2"), token)["result"].Select(c => (decimal)c["valor"]));
            // These two points lie on one meridian 0.16 degrees of latitude apart, roughly 17.8
            // km, which is over the 15 km limit the favor cost reports but accepted for an envío.
            var lejos = new { latitudOrigen = 19.36m, longitudOrigen = -99.1332m, latitudDestino = 19.52m, longitudDestino = -99.1332m, codigoPaisOrigen = "MX", codigoPaisDestino = "MX" };
            var costo = Api(HttpMethod.Put, U($"/api/Informacion/Cliente/Favor/CostoServicio/{socio}"), token, lejos)["result"].Single();
            Assert.Equal((false, "La distancia máxima del servicio es de 15 km."), ((bool)costo["valido"], (string)costo["log"]));
            Assert.True((bool)Api(HttpMethod.Put, U($"/api/Informacion/Cliente/Envio/CostoServicio/{socio}"), token, lejos)["result"].Single()["valido"]);

            var envio = Math.Ceiling(35 + 8 * (decimal)Store.DistanciaKm(19.4194, -99.1617, 19.4352, -99.1412));
            // Builds an envío registration with valid defaults; each call changes one field so
            // only one rule can fail. Payment costoTotal is the envío cost plus 15.
            object Registro(decimal latD = 19.4352m, decimal lngD = -99.1412m, int recibe = 2, int articulos = 1, int metodo = 1, decimal? costoEnvio = null) => new
            {
                DireccionOrigen = new { id_direccion = cuenta.direcciones[0].ID, latitud = 19.4194m, longitud = -99.1617m },
                DireccionDestino = new { latitud = latD, longitud = lngD },
                ClienteProporciona = new { id_tipo_persona = 1, nombre = "Marta" },
                ClienteRecibe = new { id_tipo_persona = recibe, nombre = "Luis", parentesco = "Hermano" },
                Pago = new { id_metodo_pago = metodo, costoEnvio = costoEnvio ?? envio, costoTotal = (costoEnvio ?? envio) + 15 },
                Articulos = Enumerable.Range(1, articulos).Select(i => new { nombre = $"Caja {i}", cantidad = 1 }),
            };
            // Only the response's log text is returned; the checks below compare it with the
            // expected message.
            string Envia(object r) => (string)Api(HttpMethod.Post, U("/api/Core/Cliente/Envio"), token, r)["log"];
            Assert.Equal("La dirección de origen y destino deben estar dentro de la misma zona.", Envia(Registro(25.6694m, -100.3098m)));
            Assert.Equal("No puede recibir el envío la misma persona, intenta con un nuevo destinatario.", Envia(Registro(recibe: 1)));
            Assert.Equal("Agrega por lo menos un articulo.", Envia(Registro(articulos: 0)));
            // Eleven articles are over the limit, while ten are accepted by the call below.
            Assert.Equal("Haz alcanzado el limite de productos.", Envia(Registro(articulos: 11)));
            Assert.Equal("Selecciona un método de pago.", Envia(Registro(metodo: 4)));
            // A cost one below what the server computes is refused, so the client must send the
            // current cost.
            Assert.Equal("El costo del servicio cambió, vuelve a intentarlo.", Envia(Registro(costoEnvio: envio - 1)));
            lock (app.Store.Sync) Assert.DoesNotContain(app.Store.Servicios, x => x.id_cliente == cuenta.id_usuario);
            // The valid registration with ten articles is stored with method 1, a 15 commission,
            // the cost plus 15 as total, and all ten articles.
            Assert.StartsWith("Se registró tu envío", Envia(Registro(articulos: 10)));
            lock (app.Store.Sync) Assert.Equal((1, 15m, envio + 15, 10), app.Store.Servicios.Where(x => x.id_cliente == cuenta.id_usuario).Select(x => (x.Pago.id_metodo_pago, x.Pago.comisionVelnobex.Value, x.Pago.costoTotalFavor, x.Articulos.Count)).Single());
        }

        // The courier moves a service only to the next status (cancelling only before pick-up); only a concluded service is rated, once,
        // with every category.
        [Fact]
        public void Servidor_EstatusYCalificaciones()
        {
            var cuenta = Cliente();
            Entrar(cuenta);
            var token = Token(cuenta);
            var s = Servicio(cuenta, Store.TipoEnvio);
            // Returns null when the stub accepts the status, otherwise the response body text,
            // which holds the refusal message.
            string Mueve(int estatus) { var r = http.PostAsync($"{app.Url}/stub/favores/{s.id_servicio}/estatus/{estatus}", null).Result; return r.IsSuccessStatusCode ? null : r.Content.ReadAsStringAsync().Result; }
            string Califica(params (int tipo, int estrellas)[] c) => (string)Api(HttpMethod.Post, app.Url + "/api/Core/Cliente/Envio/Calificar", token,
                new { id_servicio = s.id_servicio, Calificaciones = c.Select(x => new { id_tipo_calificacion = x.tipo, calificacion = x.estrellas }) })["log"];

            // Status 4 cannot follow the requested status directly; 3 has to come first.
            Assert.Equal("El estatus no sigue al actual.", Mueve(4));
            Assert.Null(Mueve(3));
            Assert.Null(Mueve(4));
            // Once status 4 is reached, cancelling (status 2) is refused.
            Assert.Equal("El servicio ya no se puede cancelar.", Mueve(2));
            Assert.Equal("Solo puedes calificar un servicio concluido.", Califica((1, 10), (2, 10), (3, 10)));
            Assert.Null(Mueve(5));
            Assert.Null(Mueve(6));
            Assert.Null(Mueve(9));
            Assert.Equal("El servicio ya terminó.", Mueve(2));
            // The history keeps the requested status 1 and then each accepted step in order;
            // refused moves add nothing.
            Assert.Equal(new[] { 1, 3, 4, 5, 6, 9 }, s.Estatus.Select(e => e.id_estatus));
            // Each of the five accepted moves sent one ServicioEstatus push to the customer.
            lock (app.Store.Sync) Assert.Equal(5, app.Store.Pushes.Count(p => p.id_usuario == cuenta.id_usuario && p.Metodo == "ServicioEstatus"));

            // Ratings must cover all three envío categories; a missing category and a repeated one
            // are both refused.
            Assert.Equal("Selecciona todas las calificaciones.", Califica((1, 10), (2, 10)));
            Assert.Equal("Selecciona todas las calificaciones.", Califica((1, 10), (1, 10), (3, 10)));
            Assert.Equal("Calificación registrada.", Califica((1, 10), (2, 8), (3, 6)));
            // A second rating of the same service is refused.
            Assert.Equal("Este servicio ya fue calificado.", Califica((1, 10), (2, 8), (3, 6)));
        }
}
}
