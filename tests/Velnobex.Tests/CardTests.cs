/*
 * Tests saved payment cards for two gateways: Conekta through the side menu's "Mis métodos de
 * pago", and OpenPay through the cart's card payment. Each fact creates its own customer with a
 * unique email, so no earlier fact's cards show. It logs in after a restart that clears in-memory
 * state, then walks the menu, cart, card pages and dialogs. It checks both the view models and the
 * Store's Conekta sources or OpenPay cards. The helpers act on whatever popup is on top (answering
 * dialogs, closing alerts, typing fields, tapping template-built rows), so the order of calls in
 * each fact matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend;
using Velnobex.Backend.Models;
using Velnobex.ViewModels.Conekta;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Forms;
using Xunit;
using ConektaAddNewCard = Velnobex.Views.Popups.Conekta.AddNewCard;
using ConektaPaymentMethods = Velnobex.Views.Popups.Conekta.PaymentMethods;
using InfoCard = Velnobex.Models.CreditCard.InfoCard;
using OpenPayAddNewCard = Velnobex.Views.Popups.AddNewCard;
using OpenPayPaymentMethods = Velnobex.Views.Popups.PaymentMethods;

namespace Velnobex.Tests
{
    /// <summary>
    /// Shares the "app" fixture with the other classes of the collection and runs one at a time
    /// with them.
    /// </summary>
    [Collection("app")]
    public class CardTests
    {
        /// <summary>
        /// Password given to every account Cliente creates, and typed by Entrar.
        /// </summary>
        const string Contraseña = "Tarjetas123";
        private readonly AppFixture app;

        public CardTests(AppFixture fixture) => app = fixture;

        // A customer of the seed's partner with a favourite address (OpenPay asks for one before saving a card).
        Cuenta Cliente()
        {
            // AgregarCuenta stores the account under the lock and returns it; the favourite
            // address lets OpenPay save a card.
            lock (app.Store.Sync)
                return app.Store.AgregarCuenta(new Cuenta
                {
                    id_socio = app.Store.Socios.Single().id_socio, correo = $"tarjetas{Guid.NewGuid():N}@velnobex.test", contraseña = Contraseña,
                    nombre = "Tere", apellidos = "Juárez", celular = "5587654321",
                    direcciones = new List<Direccion> { new() { ID = 9101, nombre = "Casa", calle = "Av. Álvaro Obregón", numeroExterior = "120", colonia = "Roma Norte", ciudad = "Ciudad de México", estado = "CDMX", CP = "06700", latitud = 19.4194m, longitud = -99.1617m, favorita = true, id_zona_urbana = 1, pais = "MX" } },
                });
        }

        // A fresh launch (the OpenPay id and the open-page flag the app keeps in memory go with the process), log in, Home.
        Home Entrar(Cuenta c)
        {
            // The action passed to Start clears the singleton's saved state and the open-page
            // flag, so nothing from the last account survives the relaunch.
            app.Start(() => { Velnobex.Singleton.SingletonClass.getInstance.Clean(); App.isPageOpen = false; });
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = c.correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = Contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
            // Shows fails unless Home is the page shown after login.
            return app.Shows<Home>();
        }

        /// <summary>
        /// Opens the side menu, selects the entry whose Item equals the text, and returns the page
        /// that selection shows.
        /// </summary>
        Page Menu(Home home, string item)
        {
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            app.On(() =>
            {
                var lista = AppFixture.Descendants(menu).OfType<ListView>().First();
                lista.SelectedItem = lista.ItemsSource.Cast<Velnobex.Models.MenuApp>().First(i => i.Item == item);
            });
            return app.Shown();
        }

        /// <summary>
        /// Taps the first button with the given text in the topmost popup, which is the dialog the
        /// last step opened.
        /// </summary>
        void Responder(string texto) => app.Tap(app.On(() => AppFixture.Descendants(PopupNavigation.Instance.PopupStack.Last()).OfType<Button>().First(b => b.Text == texto)));

        /// <summary>
        /// Removes the most recent AlertDialog from the popup stack even if it is not the top
        /// popup.
        /// </summary>
        void CerrarAlerta() => app.On(() => { PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.OfType<AlertDialog>().Last()); });

        // Conekta's AddNewCard: the user types the card and taps "Agregar tarjeta".
        void Escribir(ConektaAddNewCard page, string nombre, string numero, string vence, string cvv) => app.On(() =>
        {
            AppFixture.Part<Entry>(page, "entryName").Text = nombre;
            AppFixture.Part<Entry>(page, "entryCard").Text = numero;
            AppFixture.Part<Entry>(page, "entryDate").Text = vence;
            AppFixture.Part<Entry>(page, "entryCvv").Text = cvv;
            // SendClicked is raised after all four fields are set, so the page validates the whole
            // set at once.
            AppFixture.Part<Button>(page, "btnSave").SendClicked();
        });

        /// <summary>
        /// The Conekta view model's cards, as the list binds them.
        /// </summary>
        static IEnumerable<UsuarioTarjetas> Lista(ConektaPaymentMethods page) => ((PaymentMethodsViewModel)page.BindingContext).Tarjetas;

        // Home creates the customer's Conekta account; "Mis métodos de pago" lists no card; two cards are added, one typed and one
        // scanned (the first is the default), the second is made the default, and the first is deleted after the user first refuses and then confirms.
        [Fact]
        public void Saved_cards_through_Conekta_are_added_made_default_and_deleted()
        {
            var cuenta = Cliente();
            var home = Entrar(cuenta);
            // Reaching Home is enough for the Store to hold a Conekta customer for this user,
            // named after the account.
            var cliente = app.Store.ClienteConektaDe(cuenta.id_usuario);
            Assert.NotNull(cliente);
            Assert.Equal("Tere", cliente.name);

            var page = Assert.IsType<ConektaPaymentMethods>(Menu(home, "Mis métodos de pago"));
            // Lets the card load finish before checking the empty state.
            app.Idle();
            Assert.True(AppFixture.Part<StackLayout>(page, "stackEmptyCards").IsVisible);
            Assert.Empty(Lista(page));

            // The button has no name in the page, so it is found by its text.
            app.On(() => AppFixture.Descendants(page).OfType<Button>().First(b => b.Text == "Agregar tarjeta").SendClicked());
            Escribir(app.Shows<ConektaAddNewCard>(), "Tere Juárez", "4242424242424242", "12/30", "123");
            // A successful save closes the add page and returns to the list.
            Assert.Same(page, app.Shown());
            app.Tap(AppFixture.Part<Label>(page, "lblAddNewCard"));
            var escaneada = app.Shows<ConektaAddNewCard>();
            // The next scan result is set before ScanCardCommand runs, which fills the entries
            // from it.
            Velnobex.Platform.CardService.Next = new Velnobex.Models.CardInfoScanner { CardholderName = "TERE JUAREZ", CardNumber = "5555555555554444", Cvv = "456", ExpiryMonth = 8, ExpiryYear = 2031 };
            app.On(() => escaneada.ScanCardCommand.Execute(null));
            // The scan fills the number in groups of four and the expiry as two-digit month and
            // year, e.g. month 8 and year 2031 give "08/31".
            Assert.Equal(("5555 5555 5555 4444", "08/31"), app.On(() => (AppFixture.Part<Entry>(escaneada, "entryCard").Text, AppFixture.Part<Entry>(escaneada, "entryDate").Text)));
            app.On(() => AppFixture.Part<Button>(escaneada, "btnSave").SendClicked());
            Assert.Same(page, app.Shown());

            // The first card saved becomes the default; the list shows brand and last four digits.
            Assert.Equal(new[] { ("Visa", "4242", true), ("Mastercard", "4444", false) }, Lista(page).Select(t => (t.brand, t.last4, t.IsFavorite)));
            Assert.False(AppFixture.Part<StackLayout>(page, "stackEmptyCards").IsVisible);
            // The Store keeps lower-case brands, two-digit months and four-digit years.
            Assert.Equal(new[] { ("visa", "4242", "12", "2030"), ("mastercard", "4444", "08", "2031") }, cliente.fuentes.Select(f => (f.brand, f.last4, f.exp_month, f.exp_year)));

            var mastercard = Lista(page).Single(t => t.last4 == "4444");
            // Selecting a row in the list is what makes it the default.
            app.On(() => { AppFixture.Part<CollectionView>(page, "listCards").SelectedItem = mastercard; });
            Assert.Equal(new[] { false, true }, Lista(page).Select(t => t.IsFavorite));
            // The Conekta customer's default source follows the selection.
            Assert.Equal(cliente.fuentes[1].id, cliente.default_payment_source_id);

            // Builds a row from the list's template bound to the card and returns its swipe delete
            // item.
            SwipeItemView Eliminar(string last4) => app.On(() =>
            {
                var fila = (SwipeView)AppFixture.Part<CollectionView>(page, "listCards").ItemTemplate.CreateContent();
                fila.BindingContext = Lista(page).Single(t => t.last4 == last4);
                return fila.RightItems.OfType<SwipeItemView>().Single();
            });
            // OnInvoked fires the swipe item as if swiped and tapped.
            app.On(() => Eliminar("4242").OnInvoked());
            Assert.Equal("¿Está seguro de eliminar la tarjeta *****4242?", AppFixture.Part<Label>(Assert.IsType<ConfirmDialog>(app.Shown()), "lblMessage").Text);
            Responder("No");
            // Answering "No" keeps both sources.
            Assert.Equal(2, cliente.fuentes.Count);
            app.On(() => Eliminar("4242").OnInvoked());
            // Answering "Si" deletes the card and closes the dialog.
            Responder("Si");
            Assert.Same(page, app.Shown());
            Assert.Equal(new[] { "4444" }, Lista(page).Select(t => t.last4));
            Assert.Equal(new[] { "4444" }, cliente.fuentes.Select(f => f.last4));
        }

        // The checks of Conekta's AddNewCard: each empty field has its message; the card itself is checked by tokenisation
        // (Conekta's message to the purchaser) and nothing is saved; a card already saved is not saved twice.
        [Fact]
        public void Conekta_new_card_checks_fields_and_card()
        {
            var cuenta = Cliente();
            var page = Assert.IsType<ConektaPaymentMethods>(Menu(Entrar(cuenta), "Mis métodos de pago"));
            app.On(() => AppFixture.Descendants(page).OfType<Button>().First(b => b.Text == "Agregar tarjeta").SendClicked());
            var nueva = app.Shows<ConektaAddNewCard>();
            // One case per check, each with the single field that makes it fail and the message
            // expected. The last four come from tokenisation rather than the form.
            var casos = new (string nombre, string numero, string vence, string cvv, string mensaje)[]
            {
                ("", "4242424242424242", "12/30", "123", "Ingresa un nombre"),
                ("Tere", "", "12/30", "123", "Ingresa número de tarjeta"),
                ("Tere", "4242424242424242", "", "123", "Ingresa fecha de vencimiento de la tarjeta"),
                ("Tere", "4242424242424242", "12/30", "", "Ingresa el CVV de la tarjeta"),
                ("Tere", "4242 4242", "12/30", "123", "El número de la tarjeta es inválido."),
                ("Tere", "4242424242424242", "01/20", "123", "La tarjeta ha expirado."),
                ("Tere", "4242424242424242", "13/30", "123", "La fecha de expiración es inválida."),
                ("Tere", "4242424242424242", "12/30", "12", "El código de seguridad (CVC) es inválido."),
            };
            // The same add page is reused; after each alert is closed it stays open for the next
            // case.
            foreach (var (nombre, numero, vence, cvv, mensaje) in casos)
            {
                Escribir(nueva, nombre, numero, vence, cvv);
                Assert.Equal(mensaje, app.Alert());
                CerrarAlerta();
            }
            Assert.Same(nueva, app.Shown());
            // No case reached the server, so the customer still has no sources.
            Assert.Empty(app.Store.ClienteConektaDe(cuenta.id_usuario).fuentes);

            // A valid card saves and closes the page, so the button is pressed again to reopen it.
            Escribir(nueva, "Tere", "4242424242424242", "12/30", "123");
            app.On(() => AppFixture.Descendants(page).OfType<Button>().First(b => b.Text == "Agregar tarjeta").SendClicked());
            nueva = app.Shows<ConektaAddNewCard>();
            // The same number with another CVV is a card already saved: the page stays open and no
            // second source appears.
            Escribir(nueva, "Tere", "4242424242424242", "12/30", "321");
            Assert.Same(nueva, app.Shown());
            Assert.Single(app.Store.ClienteConektaDe(cuenta.id_usuario).fuentes);
        }

        // ---- OpenPay: the card list of the cart's card payment ----

        // Opens the cart from Home's "Carrito" and taps its business's "Tarjeta": with no saved default card the app opens the card list.
        OpenPayPaymentMethods Tarjetas(Home home)
        {
            // The "Carrito" control is the tappable StackLayout holding a label with that text.
            app.Tap(app.On(() => AppFixture.Descendants(home).OfType<StackLayout>().First(s => s.GestureRecognizers.Count > 0 && s.Children.OfType<Label>().Any(l => l.Text == "Carrito"))));
            var car = app.Shows<ShoppingCarV2>();
            var boton = app.On(() =>
            {
                var lista = AppFixture.Part<CollectionView>(car, "carouselMain");
                // The carousel's row is built from its template, given the list as parent, and
                // bound to the cart's only business.
                var vista = (View)lista.ItemTemplate.CreateContent();
                vista.Parent = lista;
                // Single holds because CarritoCon put one product of one business in the cart.
                vista.BindingContext = car.VM.Sucursals.Single();
                return AppFixture.Descendants(vista).OfType<Button>().Single(b => b.Text == "Tarjeta");
            });
            // The card button shows only when the cart has something to pay.
            Assert.True(boton.IsVisible);
            app.Tap(boton);
            return app.Shows<OpenPayPaymentMethods>();
        }

        // Back to the cart (the phone's back button) and "Tarjeta" again.
        OpenPayPaymentMethods Reabrir()
        {
            // The back press closes the card list and returns to the cart.
            app.On(() => Rg.Plugins.Popup.Popup.SendBackPressed());
            var car = app.Shows<ShoppingCarV2>();
            // Runs the cart's CardCommand for its business, the same action as the "Tarjeta"
            // button.
            app.On(() => car.CardCommand.Execute(car.VM.Sucursals.Single()));
            return app.Shows<OpenPayPaymentMethods>();
        }

        /// <summary>
        /// The OpenPay list's cards, which carry the masked number, holder and selection.
        /// </summary>
        static List<InfoCard> Lista(OpenPayPaymentMethods page) => ((Velnobex.ViewModels.PaymentMethodsViewModel)page.BindingContext).CreditCards;

        // A row of the card list as its template draws it; the user taps its label (or the row for the card's own tap).
        void TocarFila(OpenPayPaymentMethods page, string ultimos, string texto) => app.Tap(app.On(() =>
        {
            // Builds a row from the list's template for the card ending in the given digits. A
            // null text taps the whole row, otherwise the label with that text.
            var lista = AppFixture.Descendants(page).OfType<ListView>().Single();
            var fila = (ViewCell)lista.ItemTemplate.CreateContent();
            fila.Parent = lista;
            fila.BindingContext = Lista(page).Single(c => c.NumberCard.EndsWith(ultimos));
            return texto == null ? fila.View : AppFixture.Descendants(fila).OfType<Label>().Single(l => l.Text == texto);
        }));

        // OpenPay's AddNewCard: the user types in each field in turn (focusing it) and taps save.
        void EscribirOpenPay(OpenPayAddNewCard page, string nombre, string numero, string vence, string cvv) => app.On(() =>
        {
            // Each field is focused before it gets its text, in the order the form shows them.
            foreach (var (campo, texto) in new[] { ("entryName", nombre), ("entryCard", numero), ("entryDate", vence), ("entryCvv", cvv) })
            {
                AppFixture.Part<Entry>(page, campo).Focus();
                AppFixture.Part<Entry>(page, campo).Text = texto;
            }
            AppFixture.Part<Button>(page, "btnSave").SendClicked();
        });

        void AgregarOpenPay(OpenPayPaymentMethods page, string numero, string vence, string cvv)
        {
            app.Tap(AppFixture.Part<Label>(page, "lblAddNewCard"));
            EscribirOpenPay(app.Shows<OpenPayAddNewCard>(), "Tere Juárez", numero, vence, cvv);
            // Substring(12) takes what follows the twelfth digit: the last four of a 16-digit
            // card, or "005" of a 15-digit one.
            Assert.Equal("¿Estás seguro de guardar la tarjeta \n****** " + numero.Substring(12) + "?", AppFixture.Part<Label>(Assert.IsType<ConfirmDialog>(app.Shown()), "lblMessage").Text);
            Responder("Si");
            Assert.Equal("Tarjeta agregada correctamente", app.Alert());
            CerrarAlerta();
            // After the alert closes, the card list is on top again.
            Assert.Same(page, app.Shown());
        }

        void CarritoCon(Cuenta c)
        {
            lock (app.Store.Sync)
                Assert.Null(app.Store.AgregarAlCarrito(c.id_usuario, 101, 1, "", new List<long>(), DateTime.Now));
        }

        // From the cart's card payment, the card list is empty; two cards are added (the first becomes the favourite); back in
        // the list both show; the first is edited (new expiry), after which "Agregar" still opens; tapping the other asks "¿Desea
        // habilitar esta tarjeta?" and "Si" makes it the favourite; the other is deleted after the user first refuses, then confirms
        // (the dialog closes each time).
        [Fact]
        public void OpenPay_cards_while_paying_are_added_edited_picked_and_deleted()
        {
            var cuenta = Cliente();
            // A cart with one product is needed for the cart to offer card payment.
            CarritoCon(cuenta);
            var page = Tarjetas(Entrar(cuenta));
            Assert.Empty(Lista(page));

            AgregarOpenPay(page, "4242424242424242", "12/30", "123");
            AgregarOpenPay(page, "5555555555554444", "08/31", "456");
            // Reads the Store's OpenPay cards for this user under the lock on each call.
            List<TarjetaOpenPay> Guardadas() { lock (app.Store.Sync) return app.Store.TarjetasDe(cuenta.id_usuario).OpenPay; }
            // Saving the first card also gave the account an OpenPay id.
            Assert.NotNull(cuenta.openpayId);
            // Numbers are stored masked as first six, X's and last four; the first card saved is
            // the favourite.
            Assert.Equal(new[] { ("visa", "424242XXXXXX4242", true), ("mastercard", "555555XXXXXX4444", false) }, Guardadas().Select(t => (t.Brand, t.CardNumber, t.favorita)));

            // Reopening reloads the list from the server.
            page = Reabrir();
            Assert.Equal(new[] { ("424242XXXXXX4242", "Tere Juárez", true), ("555555XXXXXX4444", "Tere Juárez", false) }, Lista(page).Select(c => (c.NumberCard, c.Name, c.Selected)));

            TocarFila(page, "4242", "Editar");
            var editar = app.Shows<OpenPayAddNewCard>();
            Assert.Equal("Editar tarjeta", AppFixture.Part<Label>(editar, "lblTitle").Text);
            // In edit mode the card number cannot be changed; only expiry and CVV are typed.
            Assert.False(AppFixture.Part<Entry>(editar, "entryCard").IsEnabled);
            app.On(() =>
            {
                AppFixture.Part<Entry>(editar, "entryDate").Text = "11/32";
                AppFixture.Part<Entry>(editar, "entryCvv").Focus();
                AppFixture.Part<Entry>(editar, "entryCvv").Text = "999";
                AppFixture.Part<Button>(editar, "btnSave").SendClicked();
            });
            // The edit confirmation's exact text, including its " + ?" ending.
            Assert.Equal("¿Estás seguro de editar la tarjeta \n424242XXXXXX4242 + ?", AppFixture.Part<Label>(Assert.IsType<ConfirmDialog>(app.Shown()), "lblMessage").Text);
            Responder("Si");
            Assert.Same(page, app.Shown());
            // "11/32" is stored as month "11" and year "32".
            Assert.Equal(("11", "32"), (Guardadas()[0].ExpirationMonth, Guardadas()[0].ExpirationYear));
            // After an edit the add page still opens; the back press closes it again.
            app.Tap(AppFixture.Part<Label>(page, "lblAddNewCard"));
            app.Shows<OpenPayAddNewCard>();
            app.On(() => Rg.Plugins.Popup.Popup.SendBackPressed());

            // A null text taps the row itself, which asks to enable that card.
            TocarFila(page, "4444", null);
            Assert.Equal("¿Desea habilitar esta tarjeta?", AppFixture.Part<Label>(Assert.IsType<ConfirmDialog>(app.Shown()), "lblMessage").Text);
            Responder("Si");
            Assert.Same(page, app.Shown());
            Assert.Equal(new[] { ("424242XXXXXX4242", false), ("555555XXXXXX4444", true) }, Lista(page).Select(c => (c.NumberCard, c.Selected)));
            // Enabling a card moves the favourite flag on the server too.
            Assert.Equal(new[] { false, true }, Guardadas().Select(t => t.favorita));

            page = Reabrir();
            TocarFila(page, "4444", "Eliminar");
            // Deleting opens ConfirmDeleteCard, showing the card type and masked number.
            var borrar = Assert.IsType<ConfirmDeleteCard>(app.Shown());
            Assert.Equal(("Tarjeta de crédito", "555555XXXXXX4444"), app.On(() => (((Velnobex.ViewModels.DeleteCardViewModel)borrar.BindingContext).TypeCard, ((Velnobex.ViewModels.DeleteCardViewModel)borrar.BindingContext).NumberCard)));
            // Refusing closes the dialog and keeps both cards.
            Tocar(borrar, "No, no quiero eliminarla");
            Assert.Equal(2, Guardadas().Count);
            Assert.Same(page, app.Shown());
            TocarFila(page, "4444", "Eliminar");
            // The delete confirmation's button text is upper-case.
            Responder("SÍ, ELIMINARLA");
            Assert.Same(page, app.Shown());
            Assert.Equal(new[] { "424242XXXXXX4242" }, Guardadas().Select(t => t.CardNumber));
            Assert.Equal(new[] { "424242XXXXXX4242" }, Lista(page).Select(c => c.NumberCard));

            // Reopened offline, the list says so; back online, "Volver a intentar" lists the cards saved meanwhile (here, from another phone).
            lock (app.Store.Sync)
                app.Store.TarjetasOpenPay.Add(new TarjetaOpenPay { Id = Guid.NewGuid().ToString(), id_usuario = cuenta.id_usuario, openpayId = cuenta.openpayId, Brand = "mastercard", Type = "credit",
                    HolderName = "Tere Juárez", CardNumber = "555555XXXXXX4444", ExpirationMonth = "08", ExpirationYear = "31" });
            // With no network access, reopening the list shows the no-internet panel.
            app.On(() => Xamarin.Essentials.StandIn.Network.Access = Xamarin.Essentials.NetworkAccess.None);
            page = Reabrir();
            Assert.True(AppFixture.Part<StackLayout>(page, "stackNoInternet").IsVisible);
            app.On(() => Xamarin.Essentials.StandIn.Network.Access = Xamarin.Essentials.NetworkAccess.Internet);
            // Back online, the retry button reloads and lists the card added to the Store while
            // offline.
            app.Tap(app.On(() => AppFixture.Descendants(page).OfType<Button>().First(b => b.Text == "Volver a intentar")));
            Assert.Equal(new[] { "424242XXXXXX4242", "555555XXXXXX4444" }, Lista(page).Select(c => c.NumberCard));
            // No exception reached the UI loop during the whole flow.
            Assert.Empty(Xamarin.Forms.StandIn.UiLoop.Errors);
        }

        // The checks OpenPay's AddNewCard makes before asking to save; a card OpenPay's tokenisation refuses (its description shown,
        // nothing saved); an American Express card (15 digits, 4-digit CVV); and no fourth card: the app's limit of three.
        [Fact]
        public void OpenPay_new_card_checks_fields_card_and_limit()
        {
            var cuenta = Cliente();
            CarritoCon(cuenta);
            lock (app.Store.Sync)
            {
                // An OpenPay id of "a" plus 19 hex characters is set by hand, so the account looks
                // like it already has OpenPay cards.
                cuenta.openpayId = "a" + Guid.NewGuid().ToString("N").Substring(0, 19);
                // Two masked cards are put in the Store, the first as favourite, with brand and
                // type derived from each number by the Store.
                foreach (var (numero, favorita) in new[] { ("411111XXXXXX1111", true), ("520416XXXXXX0004", false) })
                    app.Store.TarjetasOpenPay.Add(new TarjetaOpenPay { Id = Guid.NewGuid().ToString(), id_usuario = cuenta.id_usuario, openpayId = cuenta.openpayId, Brand = Store.Marca(numero), Type = app.Store.Tipo(numero), HolderName = "Tere Juárez", CardNumber = numero, ExpirationMonth = "01", ExpirationYear = "30", favorita = favorita });
                // Syncs the cards just added for this user before the app reads them.
                app.Store.SincronizarOpenPay(cuenta.id_usuario);
            }
            var page = Tarjetas(Entrar(cuenta));
            // The type text follows each stored card's type: credit for the first, debit for the
            // second.
            Assert.Equal(new[] { ("Tarjeta de crédito", true), ("Tarjeta de débito", false) }, Lista(page).Select(c => (c.TypeCard, c.Selected)));

            app.Tap(AppFixture.Part<Label>(page, "lblAddNewCard"));
            var nueva = app.Shows<OpenPayAddNewCard>();
            // The checks the add page makes before showing its confirmation; a 15-digit Visa
            // number fails the format check.
            var casos = new (string nombre, string numero, string vence, string cvv, string mensaje)[]
            {
                ("", "4242424242424242", "12/30", "123", "Debes llenar todos los campos"),
                ("Tere", "4242424242424242", "13/30", "123", "Verifica que tus datos sean correctos.\nLa fecha debe ser una fecha valida"),
                ("Tere", "4242424242424242", "12/20", "123", "Verifica que tus datos sean correctos.\nLa fecha debe ser una fecha valida"),
                ("Tere", "4242424242424242", "12/30", "12", "Verifica que tus datos sean correctos\nEl Código es incorrecto"),
                ("Tere", "424242424242424", "12/30", "123", "Verifica que tus datos sean correctos\nEl número de la tarjeta tiene un formato incorrecto."),
            };
            foreach (var (nombre, numero, vence, cvv, mensaje) in casos)
            {
                EscribirOpenPay(nueva, nombre, numero, vence, cvv);
                Assert.Equal(mensaje, app.Alert());
                CerrarAlerta();
            }

            // A number that differs from a valid one only in its last digit passes the page's
            // checks, so the confirmation shows first.
            EscribirOpenPay(nueva, "Tere", "4242424242424241", "12/30", "123");
            Responder("Si");
            // The server's description of the refusal is shown as is, and the page stays open with
            // nothing saved.
            Assert.Equal("The card number verification digit is invalid", app.Alert());
            CerrarAlerta();
            Assert.Same(nueva, app.Shown());
            Assert.Equal(2, app.Store.TarjetasDe(cuenta.id_usuario).OpenPay.Count);

            // A 15-digit American Express number with a 4-digit CVV passes the same checks.
            EscribirOpenPay(nueva, "Tere", "378282246310005", "10/29", "1234");
            Assert.Equal("¿Estás seguro de guardar la tarjeta \n****** 005?", AppFixture.Part<Label>(Assert.IsType<ConfirmDialog>(app.Shown()), "lblMessage").Text);
            Responder("Si");
            Assert.Equal("Tarjeta agregada correctamente", app.Alert());
            CerrarAlerta();
            // Masked as six digits, five X's and the last four, and stored as the third card.
            Assert.Equal(("american_express", "378282XXXXX0005"), (app.Store.TarjetasDe(cuenta.id_usuario).OpenPay[2].Brand, app.Store.TarjetasDe(cuenta.id_usuario).OpenPay[2].CardNumber));

            // With three cards saved, the add label gives the limit alert instead of opening the
            // page.
            app.Tap(AppFixture.Part<Label>(page, "lblAddNewCard"));
            Assert.Equal("Has llegado al limite de tarjetas guardadas, elimina una si deseas agregar una nueva", app.Alert());
            Assert.Empty(app.On(() => PopupNavigation.Instance.PopupStack.OfType<OpenPayAddNewCard>().ToList()));
            Assert.Equal(3, app.Store.TarjetasDe(cuenta.id_usuario).OpenPay.Count);
        }

        /// <summary>
        /// Taps the first label with the given text in the page, used for labels without a name.
        /// </summary>
        void Tocar(Page page, string texto) => app.Tap(app.On(() => AppFixture.Descendants(page).OfType<Label>().First(l => l.Text == texto)));
    }
}
