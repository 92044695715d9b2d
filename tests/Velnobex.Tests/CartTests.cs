using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend.Models;
using Velnobex.DAO;
using Velnobex.Views;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;
using SucursalInfo = Velnobex.ViewModels.ShoppingCarViewModelV1_1.SucursalInfo;

namespace Velnobex.Tests
{
    [Collection("app")]
    public class CartTests
    {
        static readonly Guid Tacos = Guid.Parse("a0000000-0000-4000-8000-000000000001");
        const long Pastor = 101, Gringa = 102;
        private readonly AppFixture app;

        public CartTests(AppFixture fixture) => app = fixture;

        // A customer of the seed's partner with a phone and three addresses: near Tacos El Güero, 3 km away, and outside
        // every zone; their cart at Tacos holds the lines given.
        Cuenta Cliente(params (long producto, int cantidad)[] lineas)
        {
            Cuenta c;
            lock (app.Store.Sync)
            {
                c = app.Store.AgregarCuenta(new Cuenta
                {
                    id_socio = app.Store.Socios.Single().id_socio, correo = $"carrito{Guid.NewGuid():N}@velnobex.test", contraseña = "Carrito123",
                    nombre = "Carla", apellidos = "Ruiz", celular = "5512345678", codigoVelnobex = app.Store.NuevoCodigoReferencia(),
                    direcciones = new List<Direccion>
                    {
                        new() { ID = 9001, nombre = "Casa", calle = "Av. Álvaro Obregón", numeroExterior = "120", colonia = "Roma Norte", ciudad = "Ciudad de México", estado = "CDMX", CP = "06700", latitud = 19.4194m, longitud = -99.1617m, favorita = true, id_zona_urbana = 1, pais = "MX" },
                        new() { ID = 9002, nombre = "Oficina", calle = "Zócalo", numeroExterior = "1", colonia = "Centro", ciudad = "Ciudad de México", estado = "CDMX", CP = "06000", latitud = 19.4326m, longitud = -99.1332m, id_zona_urbana = 1, pais = "MX" },
                        new() { ID = 9003, nombre = "Guadalajara", calle = "Av. Vallarta", numeroExterior = "5", colonia = "Americana", ciudad = "Guadalajara", estado = "Jalisco", CP = "44160", latitud = 20.6767m, longitud = -103.3475m, pais = "MX" },
                    },
                });
                foreach (var (producto, cantidad) in lineas)
                    Assert.Null(app.Store.AgregarAlCarrito(c.id_usuario, producto, cantidad, "", new List<long>(), DateTime.Now));
            }
            return c;
        }

        // Logs in from the start: Home.
        Home Entrar(Cuenta c)
        {
            app.Start(() => { CuponCarritoDAO.Instance.Collection.DeleteAll(); });
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = c.correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = c.contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
            return Assert.IsType<Home>(app.Shown());
        }

        // Home → Tacos El Güero → its cart button (the cart over the business page, as the app opens it).
        ShoppingCarV2 AbrirCarrito(Cuenta c)
        {
            var home = Entrar(c);
            var tacos = home.vm.ActividadesComerciales.SelectMany(a => a.Sucursales).Single(s => s.ID == Tacos);
            app.On(() => home.SucursalCommand.Execute(tacos));
            var negocio = Assert.IsType<NegocioPage>(app.Shown());
            app.Tap(app.On(() => (View)AppFixture.Part<Controls.CarritoButton>(negocio, "shopCar").Content));
            return app.Shows<ShoppingCarV2>();
        }

        static SucursalInfo Bloque(ShoppingCarV2 car) => car.VM.Sucursals.Single();

        // The business block as the cart's item template shows it, bound to the business.
        View Vista(ShoppingCarV2 car) => app.On(() =>
        {
            var view = (View)AppFixture.Part<CollectionView>(car, "carouselMain").ItemTemplate.CreateContent();
            view.Parent = AppFixture.Part<CollectionView>(car, "carouselMain");
            view.BindingContext = Bloque(car);
            return view;
        });

        // The user picks an address in the block's picker.
        void Direccion(ShoppingCarV2 car, View vista, string nombre) => app.On(() =>
        {
            var picker = AppFixture.Descendants(vista).OfType<Controls.BorderlessPicker>().Single();
            picker.SelectedIndex = Bloque(car).Direcciones.FindIndex(d => d.StartsWith(nombre));
        });

        void Ejecutar(System.Windows.Input.ICommand command, object parametro) => app.On(() => command.Execute(parametro));

        // The cart lists the business's order with its lines, subtotal and total; an empty cart says so; offline,
        // "PEDIR" shows the "Sin conexión" view and "Volver a intentar" brings the cart back once online.
        [Fact]
        public void Cart_shows_each_business_order_with_totals()
        {
            var home = Entrar(Cliente());
            app.Tap(app.On(() => AppFixture.Descendants(home).OfType<StackLayout>().First(s => s.GestureRecognizers.Count > 0 && s.Children.OfType<Label>().Any(l => l.Text == "Carrito"))));
            var vacio = app.Shows<ShoppingCarV2>();
            Assert.True(vacio.VM.NotDataFound);
            Assert.True(app.On(() => AppFixture.Descendants(vacio).OfType<Label>().Single(l => l.Text == "Aún no tienes productos en tu carrito de compras.").IsVisible));

            var car = AbrirCarrito(Cliente((Pastor, 2), (Gringa, 1)));
            var s = Bloque(car);
            Assert.Equal("Tacos El Güero", s.NombreSucursal);
            Assert.Equal(new[] { ("Taco al pastor", 2), ("Gringa de pastor", 1) }, s.CarritoDetalles.Select(d => (d.nombre, d.cantidad)));
            Assert.Equal(("$95.00", "$95.00", "3"), (s.SubTotal, s.Total, s.NumeroProductos));
            Assert.Equal("$95.00", app.On(() => AppFixture.Part<Label>(car, "lblTotal").Text));

            Xamarin.Essentials.StandIn.Network.Access = Xamarin.Essentials.NetworkAccess.None;
            Ejecutar(car.PedirCommand, s);
            Assert.True(app.On(() => AppFixture.Part<ScrollView>(car, "stackNoInternet").IsVisible && !AppFixture.Part<StackLayout>(car, "stackMain").IsVisible));
            Xamarin.Essentials.StandIn.Network.Access = Xamarin.Essentials.NetworkAccess.Internet;
            app.Tap(app.On(() => AppFixture.Part<Button>(car, "btnTryConnection")));
            Assert.True(app.On(() => AppFixture.Part<StackLayout>(car, "stackMain").IsVisible));
        }

        int Cantidad(Cuenta c, long producto) { lock (app.Store.Sync) return app.Store.Carritos.Where(x => x.id_usuario == c.id_usuario).SelectMany(x => x.Lineas).Where(l => l.id_producto == producto).Sum(l => l.cantidad); }

        // "+" and "−" change a line's quantity on the server and the totals; "+" stops at the business's stock with
        // the app's message; deleting a line removes it; "Editar" opens the product to edit.
        [Fact]
        public void Quantities_change_and_lines_are_removed_within_stock()
        {
            var c = Cliente((Pastor, 2), (Gringa, 29));
            var car = AbrirCarrito(c);
            var s = Bloque(car);
            var pastor = s.CarritoDetalles.Single(d => d.nombre == "Taco al pastor");
            var gringa = s.CarritoDetalles.Single(d => d.nombre == "Gringa de pastor");

            Ejecutar(car.SumCommand, pastor);
            Assert.Equal(3, Cantidad(c, Pastor));
            Ejecutar(car.RestCommand, pastor);
            Ejecutar(car.RestCommand, pastor);
            Assert.Equal(1, Cantidad(c, Pastor));
            Assert.Equal("$1,330.00", s.SubTotal);

            Ejecutar(car.SumCommand, gringa);
            Assert.Equal(30, Cantidad(c, Gringa));
            Ejecutar(car.SumCommand, gringa);
            Assert.Equal("La cantidad deseada es mayor a la cantidad disponible por el negocio para este producto", app.Alert());
            Assert.Equal(30, Cantidad(c, Gringa));
            app.On(() => { PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.Last()); });

            Ejecutar(car.DeleteCommand, pastor);
            Assert.Equal(0, Cantidad(c, Pastor));
            Assert.Equal(new[] { "Gringa de pastor" }, s.CarritoDetalles.Select(d => d.nombre));
            Assert.Equal("$1,350.00", s.Total);

            // "Editar" on the line: the product page shows the line at its unit price ($45 × 30); "Agregar" saves it, the cart
            // re-opens with its confirmation on top and nothing under it, so delivery is priced again.
            var lineas = Vista(car);
            var editar = app.On(() => AppFixture.Descendants(lineas).OfType<Button>().Single(b => b.Text == "Editar" && b.BindingContext == gringa));
            Assert.True(editar.IsVisible);
            app.Tap(editar);
            var detalle = app.Shows<ProductDetailPage>();
            Assert.Equal("$1,350.00", app.On(() => AppFixture.Descendants(detalle).OfType<Label>().First(l => l.Text != null && l.Text.StartsWith("$")).Text));
            app.Tap(Boton(detalle, "Agregar"));
            Assert.Equal("Producto agregado correctamente", app.Alert());
            app.Tap(app.On(() => AppFixture.Part<Button>(PopupNavigation.Instance.PopupStack.Last(), "btnAccept")));
            var nuevo = Assert.IsType<ShoppingCarV2>(Assert.Single(app.On(() => PopupNavigation.Instance.PopupStack.ToList())));
            Assert.Equal(30, Cantidad(c, Gringa));
            s = Bloque(nuevo);
            Ejecutar(nuevo.DomicilioCommand, s);
            Direccion(nuevo, Vista(nuevo), "Casa");
            Assert.Equal(("$27.64", "$1,377.64"), (s.CostoEnvio, s.Total));
            Assert.Empty(UiLoop.Errors);
        }

        // Home delivery to a saved address prices each vehicle by distance (flag-fall + rate per km from the seed)
        // and selects the motorbike; a farther address costs more and is out of the bicycle's reach; pick-up costs nothing;
        // an address outside the coverage zones gets the app's message.
        [Fact]
        public void Delivery_is_priced_by_distance_and_vehicle()
        {
            var c = Cliente((Pastor, 2));
            var car = AbrirCarrito(c);
            var s = Bloque(car);
            var vista = Vista(car);

            Ejecutar(car.DomicilioCommand, s);
            Direccion(car, vista, "Casa");
            var moto = s.VehiculosDeEntrega.Single(v => v.idVehiculo == 4);
            Assert.Equal(("$27.64", 4, "$27.64", "$77.64"), (moto.CostoInterfaz, s.idVehiculoSelected, s.CostoEnvio, s.Total));
            Assert.Equal("$77.64", app.On(() => AppFixture.Part<Label>(car, "lblTotal").Text));

            // "Abrir mapa": the map opens at the phone's position (the Zócalo); Continuar, name it, save: priced as the Oficina.
            var zocalo = new Xamarin.Essentials.Placemark { Location = new Xamarin.Essentials.Location(19.4326, -99.1332), Thoroughfare = "Plaza de la Constitución", SubThoroughfare = "1", SubLocality = "Centro", Locality = "Ciudad de México", AdminArea = "CDMX", PostalCode = "06000", CountryName = "México", CountryCode = "MX" };
            Xamarin.Essentials.StandIn.Phone.Places.Add(zocalo);
            Direccion(car, vista, "Abrir mapa");
            var mapa = app.Shows<PopUpMap>();
            app.Tap(app.On(() => AppFixture.Descendants(mapa).OfType<Button>().Single(b => b.Text == "Continuar")));
            Xamarin.Essentials.StandIn.Phone.Places.Remove(zocalo);
            var confirmar = Assert.IsType<PopUpConfirmAddress>(app.Shown());
            app.On(() => { AppFixture.Part<Entry>(confirmar, "entryNombre").Text = "Mapa"; });
            app.Tap(AppFixture.Part<Button>(confirmar, "btnSave"));
            var km0 = Backend.Store.DistanciaKm(19.4234, -99.1617, 19.4326, -99.1332);
            var envio = 25 + 6 * Math.Round((decimal)km0, 2);
            Assert.StartsWith("Ubicación mapa", Bloque(car).Direcciones[1]);
            Assert.Equal(("$" + envio.ToString("0.00"), "$" + (50 + envio).ToString("0.00")), (s.CostoEnvio, app.On(() => AppFixture.Part<Label>(car, "lblTotal").Text)));
            Assert.IsType<ShoppingCarV2>(app.Shown());
            Assert.Empty(UiLoop.Errors);

            Direccion(car, vista, "Oficina");
            var km = Backend.Store.DistanciaKm(19.4234, -99.1617, 19.4326, -99.1332);
            Assert.Equal("$" + (25 + 6 * Math.Round((decimal)km, 2)).ToString("0.00"), s.CostoEnvio);
            lock (app.Store.Sync)
            {
                var costos = app.Store.CostosEnvio(app.Store.Negocio(Tacos), 19.4326, -99.1332).Select(o => Newtonsoft.Json.Linq.JObject.FromObject(o)).ToList();
                Assert.Equal(new[] { false, true, true }, costos.Select(x => (bool)x["valido"]));
                Assert.True((decimal)costos[2]["costoEnvio"] > (decimal)costos[1]["costoEnvio"]);
            }

            Ejecutar(car.SucursalCommand, s);
            Assert.Equal(("$0.00", "$50.00", false), (s.CostoEnvio, s.Total, s.VisiblePicker));

            Ejecutar(car.DomicilioCommand, s);
            Direccion(car, vista, "Guadalajara");
            Assert.Equal("Por el momento no tenemos cobertura en tu zona.", app.Alert());
        }
        Button Boton(Element page, string texto) => app.On(() => AppFixture.Descendants(page).OfType<Button>().First(b => b.Text == texto));

        void Cerrar() => app.On(() => { PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.Last()); });

        // A typed percentage coupon takes 10% of the subtotal, capped at its maximum; removing it asks first; a
        // scanned shipping coupon needs a delivery address, then makes shipping free; unknown, expired, used-up and other
        // businesses' coupons are refused with the server's reason.
        [Fact]
        public void Coupons_are_applied_typed_or_scanned_and_removed()
        {
            var car = AbrirCarrito(Cliente((Pastor, 2), (Gringa, 4)));
            var s = Bloque(car);
            var vista = Vista(car);

            app.On(() => { s.codigoCupon = "DESC10"; });
            Ejecutar(car.ValidateCuponCommand, s);
            Assert.Equal((true, 20m, 210m, "10% en tu pedido"), (s.hasCupon, s.Descuento, s.totalConDescuento, s.cuponHelper.nombreCupon));
            Assert.Equal(new[] { "Descuento: $20.00", "Total con descuento: $210.00" }, app.On(() => AppFixture.Descendants(vista).OfType<Label>()
                .Where(l => l.IsVisible && l.Text != null && (l.Text.StartsWith("Descuento") || l.Text.StartsWith("Total con"))).Select(l => l.Text).ToArray()));

            Ejecutar(car.DeleteCuponCommand, s);
            var confirmar = Assert.IsType<ConfirmDialog>(app.Shown());
            Assert.Equal("¿Estás seguro de eliminar el cupón de tu compra?", app.On(() => AppFixture.Part<Label>(confirmar, "lblMessage").Text));
            app.Tap(Boton(confirmar, "Si"));
            Assert.Equal((false, 0m, ""), (s.hasCupon, s.Descuento, s.codigoCupon));

            Ejecutar(car.ScanCuponCommand, s);
            var scanner = Assert.IsType<ScannerPage>(app.Shown());
            Assert.True(app.On(() => AppFixture.Descendants(scanner).OfType<GoogleVisionBarCodeScanner.CameraView>().Single().SendDetected("ENVIOGRATIS")));
            app.Idle();
            Assert.Equal("ENVIOGRATIS", s.codigoCupon);
            Ejecutar(car.ValidateCuponCommand, s);
            Assert.Equal("Seleccione una dirección de entrega para activar el cupón de costo de envío.", app.Alert());
            Cerrar();
            Ejecutar(car.DomicilioCommand, s);
            Direccion(car, vista, "Casa");
            Ejecutar(car.ValidateCuponCommand, s);
            Assert.Equal((true, 27.64m, 230m), (s.hasCupon, s.Descuento, s.totalConDescuento));

            foreach (var (codigo, motivo) in new[] { ("NOEXISTE", "El cupón no existe."), ("VENCIDO", "El cupón ya no está vigente."),
                ("AGOTADO", "El cupón ya no tiene usos disponibles."), ("PIZZA20", "El cupón no aplica en este negocio.") })
            {
                app.On(() => { s.codigoCupon = codigo; });
                Ejecutar(car.ValidateCuponCommand, s);
                Assert.Equal(motivo, app.Alert());
                Cerrar();
            }
        }

        // Cash shows "paga con" (a bill chosen in PopUpAddEfectivo, or an amount; none → the app's message); terminal,
        // transfer and MercadoPago are tiles of the business's methods; a tip with letters is refused when ordering.
        [Fact]
        public void Payment_is_chosen_with_pay_with_and_tip()
        {
            var car = AbrirCarrito(Cliente((Pastor, 2)));
            var s = Bloque(car);
            Assert.Equal((true, true, true, true), (s.VisibleEfectivo, s.VisiblePagoTerminal, s.VisibleconTransferencia, s.VisibleconMercadoPago));

            Ejecutar(car.EfectivoCommand, s);
            Assert.Equal((0, true), (s.PagoEnEfectivo, s.ShowPayWith));
            Ejecutar(car.PagaConCommand, s);
            var efectivo = Assert.IsType<PopUpAddEfectivo>(app.Shown());
            app.Tap(app.On(() => AppFixture.Part<Button>(efectivo, "btnAceptar")));
            Assert.Equal("Por favor ingresa un monto", app.Alert());
            Cerrar();
            app.Tap(app.On(() => AppFixture.Part<Frame>(efectivo, "frame100")));
            app.Tap(app.On(() => AppFixture.Part<Button>(efectivo, "btnAceptar")));
            Assert.Equal(("El cliente pagará con un billete de $100", 100), (s.PagaCon, s.NumeroPagaCon));
            Assert.IsType<ShoppingCarV2>(app.Shown());

            Ejecutar(car.TerminalCommand, s);
            Assert.Equal((4, false), (s.PagoEnEfectivo, s.ShowPayWith));
            Ejecutar(car.MercadoCommand, s);
            Assert.Equal(2, s.PagoEnEfectivo);
            Ejecutar(car.DomicilioCommand, s);
            Direccion(car, Vista(car), "Casa");
            Ejecutar(car.TransferenciaCommand, s);
            Assert.Equal((10, true), (s.PagoEnEfectivo, s.ShowTip));
            app.On(() => { s.tip = "diez"; });
            Ejecutar(car.PedirCommand, s);
            Assert.Equal("Ingresa una cantidad para propina valida.", app.Alert());
        }

        // "PEDIR" → PopUpDetailsPedido → "Confirmar pedido" → PopUpTimerPedido → "Continuar con mi pedido".
        void Pedir(ShoppingCarV2 car, SucursalInfo bloque = null)
        {
            Ejecutar(car.PedirCommand, bloque ?? Bloque(car));
            var detalle = Assert.IsType<PopUpDetailsPedido>(app.Shown());
            app.Tap(Boton(detalle, "Confirmar pedido"));
            var timer = Assert.IsType<PopUpTimerPedido>(app.Shown());
            app.Tap(app.On(() => AppFixture.Part<Button>(timer, "btnAccept")));
        }

        // Home delivery, cash and a tip: "PEDIR" → summary → countdown → the order is stored with its lines, the
        // shipping the server computes, the tip and the payment; the cart is emptied and AcceptedPage shows.
        [Fact]
        public void Placing_the_order_sends_it_and_shows_the_confirmation()
        {
            var c = Cliente((Pastor, 2), (Gringa, 1));
            var car = AbrirCarrito(c);
            var s = Bloque(car);
            Ejecutar(car.DomicilioCommand, s);
            Direccion(car, Vista(car), "Casa");
            Ejecutar(car.TransferenciaCommand, s);
            app.On(() => { s.tip = "15"; });

            Pedir(car);
            app.Tap(Boton(app.Shows<PaymentSPEI>(), "Realizar compra"));
            var aceptado = app.Shows<AcceptedPage>();
            Assert.NotNull(Boton(aceptado, "Sigue su estatus"));
            lock (app.Store.Sync)
            {
                var p = app.Store.Pedidos.Single(x => x.id_usuario == c.id_usuario);
                Assert.Equal((Tacos, 10, 27.64m, 15m, 95m, 4), (p.id_sucursal, p.tipoPago, p.costoEnvio, p.propina, p.importe, p.id_tipo_vehiculo.Value));
                Assert.Equal(new[] { ("Taco al pastor", 2), ("Gringa de pastor", 1) }, p.Productos.Select(l => (l.nombreProducto, l.cantidad)));
                Assert.DoesNotContain(app.Store.Carritos, x => x.id_usuario == c.id_usuario);
            }
        }

        // The summary before sending: a "total to pay" coupon is taken off the products plus the shipping; "Regresar" tapped
        // twice closes the summary once, with nothing thrown on the main loop.
        [Fact]
        public void Order_summary_shows_the_coupon_base_and_goes_back()
        {
            var car = AbrirCarrito(Cliente((Pastor, 2), (Gringa, 4)));
            var s = Bloque(car);
            Ejecutar(car.DomicilioCommand, s);
            Direccion(car, Vista(car), "Casa");
            Ejecutar(car.TerminalCommand, s);
            app.On(() => { s.codigoCupon = "BIENVENIDA50"; });
            Ejecutar(car.ValidateCuponCommand, s);
            Ejecutar(car.PedirCommand, s);
            var detalle = Assert.IsType<PopUpDetailsPedido>(app.Shown());
            var textos = app.On(() => AppFixture.Descendants(detalle).OfType<Label>().Select(l => l.Text).ToList());
            Assert.Equal("$257.64", textos[textos.IndexOf("Total a pagar") + 1]);

            var regresar = Boton(detalle, "Regresar");
            app.Tap(regresar);
            app.Tap(regresar);
            Assert.IsType<ShoppingCarV2>(app.Shown());
            Assert.Empty(UiLoop.Errors);
        }

        // A transfer order is sent, then PaymentSPEI shows the SPEI account of the business's zone; its copy icon puts the
        // CLABE on the clipboard with the platform's toast; "Realizar compra" goes on to AcceptedPage.
        [Fact]
        public void Transfer_order_shows_the_SPEI_account()
        {
            var c = Cliente((Gringa, 2));
            var car = AbrirCarrito(c);
            var s = Bloque(car);
            Ejecutar(car.DomicilioCommand, s);
            Direccion(car, Vista(car), "Casa");
            Ejecutar(car.TransferenciaCommand, s);
            app.On(() => { s.tip = "0"; });

            Pedir(car);
            var spei = app.Shows<PaymentSPEI>();
            var textos = app.On(() => AppFixture.Descendants(spei).OfType<Label>().Select(l => l.Text).ToList());
            Assert.Contains("Velnobex Servicios SA de CV", textos);
            Assert.Contains("012180001234567891", textos);
            Assert.Contains("BBVA", textos);
            app.Tap(app.On(() => AppFixture.Descendants(spei).OfType<Label>().Single(l => l.GestureRecognizers.Count > 0 && l.Parent is StackLayout)));
            Assert.Equal("012180001234567891", Xamarin.Essentials.Clipboard.GetTextAsync().Result);
            Assert.Equal(("toast", "CLABE copiada con éxito"), (Dialogs.History.Last().Kind, Dialogs.History.Last().Message));
            lock (app.Store.Sync) Assert.Equal(10, app.Store.Pedidos.Single(x => x.id_usuario == c.id_usuario).tipoPago);

            app.Tap(Boton(spei, "Realizar compra"));
            app.Shows<AcceptedPage>();
            Assert.Empty(UiLoop.Errors);
        }

        // The checks before sending: no address, no payment method, a cash order over the cash maximum, and (on the server)
        // a business that closed while the cart was open and a product whose stock ran out meanwhile.
        [Fact]
        public void Orders_are_checked_before_sending()
        {
            var c = Cliente((Gringa, 3));
            var car = AbrirCarrito(c);
            var s = Bloque(car);
            Ejecutar(car.PedirCommand, s);
            Assert.Equal("Seleccione una dirección de entrega.", app.Alert());
            Cerrar();
            Ejecutar(car.SucursalCommand, s);
            Ejecutar(car.PedirCommand, s);
            Assert.Equal("Seleccione su método de pago.", app.Alert());
            Cerrar();

            var efectivo = app.Store.Socios.Single().metodosPago.Single(m => m.ID == 0);
            var negocio = app.Store.Negocio(Tacos);
            try
            {
                lock (app.Store.Sync) efectivo.montoMaximo = 100;
                car = AbrirCarrito(c);
                s = Bloque(car);
                Ejecutar(car.SucursalCommand, s);
                Ejecutar(car.EfectivoCommand, s);
                Ejecutar(car.PedirCommand, s);
                Assert.Equal("Has excedido el monto máximo de compra para pago en efectivo. El monto máximo es de $100.0", app.Alert());
                Cerrar();

                lock (app.Store.Sync) { efectivo.montoMaximo = 3000; negocio.horaFin = DateTime.Now.TimeOfDay.Subtract(TimeSpan.FromMinutes(1)); negocio.horaInicio = TimeSpan.Zero; }
                Ejecutar(car.TerminalCommand, s);
                Ejecutar(car.PedirCommand, s);
                var detalle = Assert.IsType<PopUpDetailsPedido>(app.Shown());
                app.Tap(Boton(detalle, "Confirmar pedido"));
                app.Tap(app.On(() => AppFixture.Part<Button>(Assert.IsType<PopUpTimerPedido>(app.Shown()), "btnAccept")));
                Assert.Equal("Lo sentimos, el negocio se encuentra cerrado en este momento.", app.Alert());
                Cerrar();

                lock (app.Store.Sync) { negocio.horaFin = new TimeSpan(23, 59, 59); app.Store.Producto(Gringa).Producto["stock"] = 2; }
                Pedir(car);
                Assert.Equal("Hay uno o más productos sin existencia", app.Alert());
                lock (app.Store.Sync) Assert.DoesNotContain(app.Store.Pedidos, x => x.id_usuario == c.id_usuario);
            }
            finally
            {
                lock (app.Store.Sync) { efectivo.montoMaximo = 3000; negocio.horaInicio = TimeSpan.Zero; negocio.horaFin = new TimeSpan(23, 59, 59); app.Store.Producto(Gringa).Producto["stock"] = 30; }
            }
        }

        // MercadoPago: the order is sent, the server makes the checkout link, the app asks, "Continuar" opens the
        // link and AcceptedPage shows.
        [Fact]
        public void MercadoPago_order_opens_the_checkout_link()
        {
            var c = Cliente((Gringa, 2));
            var car = AbrirCarrito(c);
            var s = Bloque(car);
            Ejecutar(car.SucursalCommand, s);
            Ejecutar(car.MercadoCommand, s);

            Pedir(car);
            var mp = app.Shows<PaymentMercadoPago>();
            app.Tap(Boton(mp, "Continuar"));
            app.Shows<AcceptedPage>();
            lock (app.Store.Sync)
            {
                var p = app.Store.Pedidos.Single(x => x.id_usuario == c.id_usuario);
                Assert.Equal((2, 90m), (p.tipoPago, p.totalPagado));
                Assert.Equal(app.Store.PreferenciasMercadoPago[p.ID], Opened.Uris.Last().ToString());
                Assert.Contains($"pref_id=VLX-{p.ID}", Opened.Uris.Last().ToString());
            }
        }

        // With carts at two businesses, a MercadoPago order at one of them still asks and opens its checkout link.
        [Fact]
        public void MercadoPago_order_opens_the_checkout_link_with_two_businesses_in_the_cart()
        {
            var c = Cliente((Gringa, 2));
            var pizzeria = app.Store.Negocio(Guid.Parse("a0000000-0000-4000-8000-000000000002"));
            var pizza = (Newtonsoft.Json.Linq.JObject)app.Store.Producto(Gringa).Producto.DeepClone();
            pizza["ID"] = 201; pizza["nombre"] = "Pizza margarita"; pizza["id_sucursal"] = pizzeria.ID;
            lock (app.Store.Sync) { pizzeria.productos.Add(pizza); Assert.Null(app.Store.AgregarAlCarrito(c.id_usuario, 201, 1, "", new List<long>(), DateTime.Now)); }
            try
            {
                var car = AbrirCarrito(c);
                var s = car.VM.Sucursals.Single(x => x.IdSucursal == Tacos);
                Assert.Equal(2, car.VM.Sucursals.Count);
                Ejecutar(car.SucursalCommand, s);
                Ejecutar(car.MercadoCommand, s);

                Pedir(car, s);
                app.Tap(Boton(app.Shows<PaymentMercadoPago>(), "Continuar"));
                app.Shows<AcceptedPage>();
                lock (app.Store.Sync) Assert.Equal(app.Store.PreferenciasMercadoPago[app.Store.Pedidos.Single(x => x.id_usuario == c.id_usuario).ID], Opened.Uris.Last().ToString());
            }
            finally
            {
                lock (app.Store.Sync) pizzeria.productos.Remove(pizza);
            }
        }
        // Redeem a promo code as the cart sees it: a coupon to be redeemed first is refused in the cart; once the
        // user redeems its code in the menu's "Promociones", the cart applies it, the order carries it with its discount,
        // and it cannot be used again.
        [Fact]
        public void A_redeemed_promo_code_is_usable_in_the_cart()
        {
            var c = Cliente((Gringa, 2));
            var car = AbrirCarrito(c);
            var s = Bloque(car);
            app.On(() => { s.codigoCupon = "PROMO35"; });
            Ejecutar(car.ValidateCuponCommand, s);
            Assert.Equal("Canjea primero el código en Promociones.", app.Alert());

            var home = Entrar(c);
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            app.On(() =>
            {
                var lista = AppFixture.Descendants(menu).OfType<ListView>().First();
                lista.SelectedItem = lista.ItemsSource.Cast<Velnobex.Models.MenuApp>().First(i => i.Item == "Promociones");
            });
            var promos = app.Shows<PopUpPromotions>();
            app.On(() => { AppFixture.Part<Entry>(promos, "entryCodeCupon").Text = "PROMO35"; });
            app.Tap(Boton(promos, "Validar"));
            lock (app.Store.Sync) Assert.Contains(7, app.Store.CuponesCanjeados[c.id_usuario]);

            car = AbrirCarrito(c);
            s = Bloque(car);
            app.On(() => { s.codigoCupon = "PROMO35"; });
            Ejecutar(car.ValidateCuponCommand, s);
            Assert.Equal((true, 30m, "$30 de promoción"), (s.hasCupon, s.Descuento, s.cuponHelper.nombreCupon));
            Ejecutar(car.SucursalCommand, s);
            Ejecutar(car.TerminalCommand, s);
            Pedir(car);
            app.Shows<AcceptedPage>();
            lock (app.Store.Sync)
            {
                var p = app.Store.Pedidos.Single(x => x.id_usuario == c.id_usuario);
                Assert.Equal((7, 30m, 60m), (p.Cupones.Single(), p.descuento, p.totalPagado));
                Assert.Equal("Ya utilizaste este cupón.", app.Store.RevisarCupon(app.Store.Cupon("PROMO35"), c.id_usuario, Tacos, null, DateTime.Now));
            }
        }
        // Saved card: with a saved Conekta card the card tile selects it (a credit card) and asks for the CVV; the order is sent and
        // charged to that card for the order's total (recorded by the server, no payment made).
        [Fact]
        public void A_saved_card_pays_the_order()
        {
            var c = Cliente((Gringa, 2));
            lock (app.Store.Sync)
            {
                c.id_customer_conekta = $"cus_{c.id_usuario}";
                app.Store.ClientesConekta.Add(new Backend.ClienteConekta
                {
                    id = c.id_customer_conekta, id_usuario = c.id_usuario, name = "Carla Ruiz", email = c.correo, default_payment_source_id = $"src_{c.id_usuario}",
                    fuentes = { new Backend.FuenteConekta { id = $"src_{c.id_usuario}", bin = "424242", last4 = "4242", brand = "visa", card_type = "credit", exp_month = "12", exp_year = "30" } },
                });
            }
            var car = AbrirCarrito(c);
            var s = Bloque(car);
            Assert.True(s.VisiblePagoTarjeta);
            Ejecutar(car.SucursalCommand, s);
            Ejecutar(car.CardCommand, s);
            Assert.Equal((6, true, "4242", "Tarjeta de crédito"), (s.PagoEnEfectivo, s.ShowCvv, s.CardDB.NumberCard, s.CardDB.TypeCard));
            app.On(() => { s.CVV = "123"; });

            Pedir(car);
            app.Shows<AcceptedPage>();
            lock (app.Store.Sync)
            {
                var p = app.Store.Pedidos.Single(x => x.id_usuario == c.id_usuario);
                Assert.Equal((6, $"src_{c.id_usuario}", 9000L), (p.tipoPago, (string)app.Store.CargosConekta[p.ID]["payment_source_id"], (long)app.Store.CargosConekta[p.ID]["amount"]));
            }
        }
    }
}
