/*
 * These tests drive the app through the shared AppFixture: they log in on LoginPage and open the
 * side menu's Promociones popup. They then run that page's commands through app.On and check the
 * message from app.Alert and the fixture's store, reading the store only under its Sync lock.
 * Every test empties user 1's carts after logging in and again at its end, so cart counts and
 * single-line checks never see lines left by another test. The cart-quantity test also changes
 * combo 1's stock and puts it back in a finally block.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Forms;
using Xunit;

namespace Velnobex.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection do not run in parallel, so these tests never edit the
    /// store's carts or stock at the same time as other tests in "app".
    /// </summary>
    [Collection("app")]
    public class PromotionTests
    {
        /// <summary>
        /// The seed customer's credentials; the cart cleanups below filter on id_usuario 1, the id
        /// these tests treat as this user's.
        /// </summary>
        const string Correo = "cliente@velnobex.test";
        const string Contraseña = "Velnobex123";
        /// <summary>
        /// The business whose server cart should receive Combo Pastor.
        /// </summary>
        static readonly Guid TacosElGuero = Guid.Parse("a0000000-0000-4000-8000-000000000001");

        private readonly AppFixture app;

        public PromotionTests(AppFixture fixture) => app = fixture;

        // Logs in (Home) and empties the user's server carts.
        Home Entrar()
        {
            // Start brings the app back to LoginPage before each login.
            app.Start();
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = Correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = Contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
            // The cart is cleared only after the login has finished, so no cart content left by an
            // earlier test can change this test's counts.
            lock (app.Store.Sync) app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
            return Assert.IsType<Home>(app.Shown());
        }

        // Home's side menu → "Promociones".
        PopUpPromotions Promociones(Home home)
        {
            // Tapping the user image opens MenuPage.
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            var lista = app.On(() => AppFixture.Descendants(menu).OfType<ListView>().Single());
            // Setting SelectedItem to the menu entry named "Promociones" is what opens the popup,
            // the same as a user selecting that row.
            app.On(() => { lista.SelectedItem = ((ViewModels.MenuVM)menu.BindingContext).LstMenu.Single(m => m.Item == "Promociones"); });
            return Assert.IsType<PopUpPromotions>(app.Shown());
        }

        /// <summary>
        /// The page's BindingContext is assumed to be this view model; any other type makes the
        /// cast throw.
        /// </summary>
        static ViewModels.PromotiosViewModel Vm(PopUpPromotions page) => (ViewModels.PromotiosViewModel)page.BindingContext;

        // The menu's "Promociones" lists the combos of the businesses that deliver to the user (not Monterrey's);
        // "Ver detalles" shows the combo's products and price; "Usar" puts the combo in the server cart of its business and
        // the cart button counts it.
        [Fact]
        public void Promotions_list_combos_show_details_and_put_a_combo_in_the_cart()
        {
            var page = Promociones(Entrar());
            var combos = Vm(page).Combos;
            // The order is checked as well as the names.
            Assert.Equal(new[] { "Combo Pastor", "Combo Quesadillas" }, combos.Select(c => c.nombre));
            var pastor = combos[0];
            Assert.Equal(("Tacos El Güero", 99m), (pastor.sucursal, pastor.precioCombo));

            app.On(() => page.SeeDetailsCommand.Execute(pastor));
            var detalle = Assert.IsType<PopupDetailsComboV2>(app.Shown());
            var dvm = (ViewModels.DetailsPromotionsViewModel)detalle.BindingContext;
            Assert.Equal(("Nombre: Combo Pastor", "$99.00"), (dvm.ComboName, dvm.Total));
            // Each tuple is (product, quantity, amount): three Taco al pastor for 60 and one
            // Gringa de pastor for 39, totalling the combo's 99.
            Assert.Equal(new[] { ("Taco al pastor", 3, 60m), ("Gringa de pastor", 1, 39m) }, dvm.Products.Select(p => (p.nombreProducto, p.cantidad, p.importe)));
            app.On(() => detalle.CloseCommand.Execute(null));
            // Closing the details returns to the same Promociones page instance.
            Assert.Same(page, app.Shown());

            app.On(() => page.UseComboCommand.Execute(pastor));

            Assert.Equal("Producto agregado correctamente", app.Alert());
            lock (app.Store.Sync)
            {
                // Single on the carts and on its lines fails if the combo went to another business
                // or landed as two lines.
                var linea = Assert.Single(app.Store.Carritos.Single(c => c.id_usuario == 1 && c.id_sucursal == TacosElGuero).Lineas);
                Assert.Equal((1, 1), (linea.id_combo, linea.cantidad));
            }
            // The cart button's count is a string, not a number.
            Assert.Equal("1", App.carritoButtonData.Cantidad);
            lock (app.Store.Sync) app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
        }

        // Stock: a combo with one unit goes in once; then its code is refused (no more stock) and the list no longer offers it.
        // A second "Usar" of a combo with stock adds one more to the same line.
        [Fact]
        public void Combo_stock_limits_what_goes_in_the_cart()
        {
            var home = Entrar();
            var page = Promociones(home);
            var quesadillas = Vm(page).Combos.Single(c => c.nombre == "Combo Quesadillas");
            var pastor = Vm(page).Combos.Single(c => c.nombre == "Combo Pastor");

            app.On(() => page.UseComboCommand.Execute(quesadillas));
            Assert.Equal("Producto agregado correctamente", app.Alert());
            // Pops the popup that showed the message before the next "Usar" runs.
            app.On(() => { PopupNavigation.Instance.PopAsync(); });
            app.On(() => page.UseComboCommand.Execute(quesadillas));
            Assert.Equal("Por el momento ya no hay más existencias de este combo.", app.Alert());
            app.On(() => { PopupNavigation.Instance.PopAsync(); });
            app.On(() => page.UseComboCommand.Execute(pastor));
            Assert.Equal("Producto agregado correctamente", app.Alert());
            app.On(() => { PopupNavigation.Instance.PopAsync(); });
            app.On(() => page.UseComboCommand.Execute(pastor));
            Assert.Equal("Producto agregado correctamente", app.Alert());

            lock (app.Store.Sync)
                Assert.Equal(new[] { (2, 1), (1, 2) }, app.Store.Carritos.Single(c => c.id_usuario == 1).Lineas.Select(l => (l.id_combo.Value, l.cantidad)));
            app.On(() => { PopupNavigation.Instance.PopAllAsync(); });
            // Reopening Promociones after closing every popup builds a fresh list, which no longer
            // includes Combo Quesadillas.
            Assert.Equal(new[] { "Combo Pastor" }, Vm(Promociones(home)).Combos.Select(c => c.nombre));
            lock (app.Store.Sync) app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
        }

        // In the cart, the combo put in from Promociones is a line of its business's cart with its price; its details
        // open PopupDetailsComboV2; "+" raises its quantity on the server up to the combo's stock (then the app's message);
        // "−" lowers it.
        [Fact]
        public void Combo_in_the_cart_shows_its_details_and_changes_quantity_within_stock()
        {
            var combo = app.Store.Combo(1);
            // With stock 2, "+" can raise the line once, from 1 to 2, and the next "+" must be
            // refused.
            lock (app.Store.Sync) combo.stock = 2;
            try
            {
                var home = Entrar();
                var page = Promociones(home);
                app.On(() => page.UseComboCommand.Execute(Vm(page).Combos.Single(c => c.nombre == "Combo Pastor")));
                Assert.Equal("Producto agregado correctamente", app.Alert());
                app.On(() => { PopupNavigation.Instance.PopAllAsync(); });

                // The cart button is found as the first tappable StackLayout holding a "Carrito"
                // label.
                app.Tap(app.On(() => AppFixture.Descendants(home).OfType<StackLayout>().First(s => s.GestureRecognizers.Count > 0 && s.Children.OfType<Label>().Any(l => l.Text == "Carrito"))));
                var car = app.Shows<ShoppingCarV2>();
                var bloque = car.VM.Sucursals.Single();
                var linea = Assert.Single(bloque.CarritoDetalles);
                // In the cart the amount is a double (99d), while the promotion details use
                // decimals.
                Assert.Equal(("Combo Pastor", 1, 99d), (linea.nombre, linea.cantidad, linea.importe));

                app.On(() => car.SeeDetailsCommand.Execute(linea));
                var detalle = Assert.IsType<PopupDetailsComboV2>(app.Shown());
                Assert.Equal(new[] { "Taco al pastor", "Gringa de pastor" }, ((ViewModels.DetailsPromotionsViewModel)detalle.BindingContext).Products.Select(p => p.nombreProducto));
                app.On(() => detalle.CloseCommand.Execute(null));

                // Reads the quantity of the single cart line under the store lock, so each check
                // reflects the server.
                int Cantidad() { lock (app.Store.Sync) return app.Store.Carritos.Single(c => c.id_usuario == 1).Lineas.Single().cantidad; }
                app.On(() => car.SumCommand.Execute(linea));
                Assert.Equal(2, Cantidad());
                app.On(() => car.SumCommand.Execute(linea));
                Assert.Equal("La cantidad deseada es mayor a la cantidad disponible por el negocio para este combo", app.Alert());
                Assert.Equal(2, Cantidad());
                // Removes the topmost popup (the refusal message) so "−" runs on the cart page.
                app.On(() => { PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.Last()); });
                app.On(() => car.RestCommand.Execute(linea));
                Assert.Equal(1, Cantidad());
            }
            finally
            {
                lock (app.Store.Sync)
                {
                    // Puts combo 1's stock back to 5 and clears the cart even when an assertion
                    // failed, so later tests start from the same store.
                    combo.stock = 5;
                    app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
                }
            }
        }

        // Combo vs coupon: the "Descuentos" tab lists the coupons the user can use (not used-up, expired or still to be
        // redeemed ones); a coupon needs products in the cart, and is refused while the cart holds a combo.
        [Fact]
        public void Coupon_needs_a_cart_without_combos()
        {
            var home = Entrar();
            var page = Promociones(home);
            app.On(() => page.DescuentosCommand.Execute(null));
            var cupones = Vm(page).Cupones;
            // Only these four codes, in this order, are expected for this user.
            Assert.Equal(new[] { "ENVIOGRATIS", "DESC10", "BIENVENIDA50", "PIZZA20" }, cupones.Select(c => c.codigo));
            var desc10 = cupones.Single(c => c.codigo == "DESC10");

            // With the cart just emptied by Entrar, the coupon is refused for lack of products.
            app.On(() => page.UseDescuentoCommand.Execute(desc10));
            Assert.Equal("Lo sentimos, para poder usar un descuento primero debes agregar productos a tu carrito", app.Alert());
            app.On(() => { PopupNavigation.Instance.PopAsync(); });

            app.On(() => page.UseComboCommand.Execute(Vm(page).Combos.Single(c => c.nombre == "Combo Pastor")));
            Assert.Equal("Producto agregado correctamente", app.Alert());
            app.On(() => { PopupNavigation.Instance.PopAsync(); });
            app.On(() => page.UseDescuentoCommand.Execute(desc10));
            Assert.Equal("No fue posible aplicar tu cupón. Tienes un combo agregado en tu carrito.", app.Alert());
            app.On(() => { PopupNavigation.Instance.PopAsync(); });

            lock (app.Store.Sync)
            {
                // Drops the combo line; the cart is then refilled directly in the store, not
                // through the app.
                app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
                // Calls the store's AgregarAlCarrito for user 1 and expects null back before
                // applying the coupon.
                Assert.Null(app.Store.AgregarAlCarrito(1, 101, 2, "", new System.Collections.Generic.List<long>(), DateTime.Now));
            }
            app.On(() => page.UseDescuentoCommand.Execute(desc10));
            Assert.Equal("Descuento aplicado correctamente", app.Alert());
            // Clears the cart that the applied coupon was used on.
            lock (app.Store.Sync) app.Store.Carritos.RemoveAll(c => c.id_usuario == 1);
        }
    }
}
