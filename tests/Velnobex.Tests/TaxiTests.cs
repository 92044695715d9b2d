using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend.Models;
using Velnobex.Views;
using Velnobex.Views.Favors;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Velnobex.Views.Taxi;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;

namespace Velnobex.Tests
{
    [Collection("app")]
    public class TaxiTests
    {
        const string Contraseña = "Velnobex123";
        static readonly HttpClient http = new HttpClient();
        static readonly TimeSpan Espera = TimeSpan.FromSeconds(10);

        private readonly AppFixture app;

        public TaxiTests(AppFixture fixture) => app = fixture;

        // A customer of the seed's partner with three addresses: Casa (Roma Norte), Oficina (Bellas Artes, 2.8 km away) and Vecino (110 m from
        // Casa). Every driver is free again: trips other tests left under way are set cancelled.
        Cuenta Cliente()
        {
            lock (app.Store.Sync)
            {
                foreach (var v in app.Store.Viajes.Where(v => v.id_estatus < Backend.Store.TaxiTerminado)) v.id_estatus = Backend.Store.TaxiCancelado;
                var seed = app.Store.Cuentas.Single(c => c.id_usuario == 1);
                var cuenta = new Cuenta
                {
                    id_socio = seed.id_socio, correo = $"taxi-{Guid.NewGuid():N}@velnobex.test", contraseña = Contraseña, nombre = "Tomás", apellidos = "Vega", celular = "5577777777",
                    registroManual = true, activada = true, habilitada = true, status = 1,
                };
                var id = app.Store.Cuentas.SelectMany(c => c.direcciones).Select(x => x.ID).DefaultIfEmpty(0).Max();
                foreach (var (nombre, calle, lat, lng) in new[] { ("Casa", "Av. Álvaro Obregón", 19.4194m, -99.1617m), ("Oficina", "Av. Juárez", 19.4352m, -99.1412m), ("Vecino", "Córdoba", 19.4204m, -99.1617m) })
                    cuenta.direcciones.Add(new Direccion { ID = ++id, nombre = nombre, calle = calle, numeroExterior = "10", numeroInterior = "3", colonia = "Centro", ciudad = "Ciudad de México", estado = "CDMX", codigoPostal = 6700, latitud = lat, longitud = lng, id_zona_urbana = 1, favorita = nombre == "Casa" });
                return app.Store.AgregarCuenta(cuenta);
            }
        }

        // The page's view whose tap or click runs the handler of that name.
        View Con(Element pagina, string manejador) => app.On(() => AppFixture.Descendants(pagina).OfType<View>().First(v =>
            v is Button b && Manejadores(b, "Clicked").Contains(manejador) || v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => Manejadores(g, "Tapped").Contains(manejador))));

        static IEnumerable<string> Manejadores(object o, string evento) =>
            ((Delegate)o.GetType().GetField(evento, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(o))?.GetInvocationList().Select(d => d.Method.Name) ?? Enumerable.Empty<string>();

        void Toca(Element pagina, string manejador) => app.Tap(Con(pagina, manejador));

        // A user action while the app waits for the user's answer in a dialog (it is not idle until then).
        static void Sin(Action accion) => UiLoop.RunAsync(accion).GetAwaiter().GetResult();

        void TocaSin(Element pagina, string manejador)
        {
            var v = Con(pagina, manejador);
            Sin(() => { if (v is Button b) b.SendClicked(); else v.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(v); });
        }

        // The dialog the app waits on.
        static T Ve<T>() where T : Page
        {
            T page = null;
            Assert.True(UiLoop.WaitUntil(() => (page = PopupNavigation.Instance.PopupStack.LastOrDefault() as T) != null, Espera), typeof(T).Name + " was not shown");
            return page;
        }

        // The countdown popup (3 s): the user sends the request without waiting, unless it already went.
        void Cuenta_Regresiva()
        {
            UiLoop.WaitUntil(() => app.Shown() is PopUpTimerPedido || app.Shown() is SearchDriver, Espera);
            app.On(() => { if (PopupNavigation.Instance.PopupStack.LastOrDefault() is PopUpTimerPedido timer) AppFixture.Part<Button>(timer, "btnAccept").SendClicked(); });
        }

        // An amount as the app shows it (its culture).
        string C(decimal v) => app.On(() => v.ToString("C"));

        static string Texto(Page p, string nombre) => AppFixture.Part<Label>(p, nombre).Text;

        Home Entrar(Cuenta cuenta)
        {
            app.Start();
            var inicio = app.Shown();
            Assert.True(inicio is LoginPage, inicio is AlertDialog ? app.Alert() : inicio?.GetType().Name);
            var login = (LoginPage)inicio;
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = cuenta.correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = Contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
            return app.Shows<Home>();
        }

        // PopUpDirections: the user picks one of their addresses and presses Aceptar.
        void Elige(string direccion)
        {
            var popup = app.Shows<PopUpDirections>();
            var vm = (Velnobex.ViewModels.ListDirectionsViewModel)popup.BindingContext;
            UiLoop.WaitUntil(() => vm.Direccions.Count == 3, Espera);
            app.On(() => popup.DirectionCommand.Execute(vm.Direccions.Single(d => d.nombre == direccion)));
            app.On(() => AppFixture.Part<Button>(popup, "btnAceptar").SendClicked());
        }

        // Home "Taxi" → TaxiOptions "Ahora" → DirectionsTaxi with origin and destination chosen.
        DirectionsTaxi Direcciones(Cuenta cuenta, string origen, string destino)
        {
            var home = Entrar(cuenta);
            Toca(home, "Taxi_Tapped");
            Toca(app.Shows<TaxiOptions>(), "Ahora_Tapped");
            var dir = app.Shows<DirectionsTaxi>();
            Toca(dir, "OpenDirectionsOrigin_Tapped");
            Elige(origen);
            Toca(app.Shows<DirectionsTaxi>(), "OpenDirectionsDestiny_Tapped");
            Elige(destino);
            return app.Shows<DirectionsTaxi>();
        }

        // … → Continuar → DirectionsMapTaxi (route drawn) → Continuar → ResumeTaxi with the price from the server.
        ResumeTaxi Resumen(Cuenta cuenta, string origen = "Casa", string destino = "Oficina")
        {
            var dir = Direcciones(cuenta, origen, destino);
            Toca(dir, "btnContinuar_Clicked");
            var mapa = app.Shows<DirectionsMapTaxi>();
            Assert.True(UiLoop.WaitUntil(() => AppFixture.Part<Xamarin.Forms.GoogleMaps.Map>(mapa, "map").Polylines.Count == 1, Espera));
            app.On(() => AppFixture.Part<Button>(mapa, "btnContinuar").SendClicked());
            var resumen = app.Shows<ResumeTaxi>();
            UiLoop.WaitUntil(() => !string.IsNullOrEmpty(Texto(resumen, "totalPagar")), Espera);
            app.Idle();
            return resumen;
        }

        // Pays cash and confirms; the countdown popup is skipped with its button → SearchDriver; the trip stored.
        (SearchDriver, ViajeTaxi) Solicita(Cuenta cuenta)
        {
            var resumen = Resumen(cuenta);
            Toca(resumen, "Efectivo_Tapped");
            Toca(resumen, "btnContinuar_Clicked");
            Cuenta_Regresiva();
            var buscando = app.Shows<SearchDriver>();
            lock (app.Store.Sync) return (buscando, app.Store.Viajes.Last(v => v.id_cliente == cuenta.id_usuario));
        }

        // The driver's side, through the server stand-in's /stub/taxi routes (which push the hub messages).
        void Taxista(string accion)
        {
            UiLoop.WaitUntil(() => { lock (app.Store.Sync) return app.Store.Sesiones.Any(s => s.Activa && s.SocketConnection != null); }, Espera);
            var res = http.PostAsync($"{app.Url}/stub/taxi/{accion}", null).Result;
            Assert.True(res.IsSuccessStatusCode, res.Content.ReadAsStringAsync().Result);
        }

        // SearchDriver → the driver accepts → AssignedDriver → he starts his route → TaxiDriverOnTheWay.
        (TaxiDriverOnTheWay, ViajeTaxi) EnCamino(Cuenta cuenta)
        {
            var (_, viaje) = Solicita(cuenta);
            Taxista($"{viaje.id}/aceptar");
            var asignado = app.Shows<AssignedDriver>();
            UiLoop.WaitUntil(() => Texto(asignado, "lblPlacas") == "TXI-4821", Espera);
            Taxista($"{viaje.id}/estatus/3");
            return (app.Shows<TaxiDriverOnTheWay>(), viaje);
        }

        // … the driver arrives, the passenger scans his QR (the one the server gave him, or another).
        Page Escanea(Cuenta cuenta, Func<ViajeTaxi, string> codigo, out ViajeTaxi viaje)
        {
            var (camino, v) = EnCamino(cuenta);
            viaje = v;
            Taxista($"{v.id}/estatus/4");
            app.On(() => AppFixture.Part<Button>(camino, "btnScan").SendClicked());
            var scanner = app.Shows<ScannerPage>();
            var qr = codigo(v);
            Assert.True(app.On(() => AppFixture.Descendants(scanner).OfType<GoogleVisionBarCodeScanner.CameraView>().Single().SendDetected(qr)));
            UiLoop.WaitUntil(() => app.Shown() is QRConfirmation || app.Shown() is QrRejected, Espera);
            app.Idle();
            return app.Shown();
        }

        // … QRConfirmation → Continuar → TripInProgress; the driver starts the ride and ends it → EndTaxi.
        (EndTaxi, ViajeTaxi) Viaja(Cuenta cuenta)
        {
            var confirmado = Assert.IsType<QRConfirmation>(Escanea(cuenta, v => v.qr, out var viaje));
            Toca(confirmado, "btnContinuar_Clicked");
            app.Shows<TripInProgress>();
            Taxista($"{viaje.id}/estatus/6");
            Taxista($"{viaje.id}/terminar");
            return (app.Shows<EndTaxi>(), viaje);
        }

        // Home "Taxi" → "Ahora" → origin and destination → map with the route → summary priced by the server (35 base + 10 per km
        // begun after the first: 2.78 km → $55) → cash → countdown → SearchDriver waits; the trip is stored as searching for a driver.
        [Fact]
        public void Requesting_a_taxi_now_waits_for_a_driver()
        {
            var cuenta = Cliente();
            var resumen = Resumen(cuenta);
            Assert.Equal(("Av. Álvaro Obregón 10 Centro", "Av. Juárez 10 Centro", "2 kilometros"), (Texto(resumen, "lblOrigen"), Texto(resumen, "lblDestiny"), Texto(resumen, "lblKm")));
            Assert.Equal((C(35m), C(20m), C(55m)), (Texto(resumen, "lblCostoBase"), Texto(resumen, "lblCostoAdicional"), Texto(resumen, "totalPagar")));

            Toca(resumen, "Efectivo_Tapped");
            Toca(resumen, "btnContinuar_Clicked");
            Cuenta_Regresiva();
            app.Shows<SearchDriver>();
            Assert.Equal("SearchDriver", App.Vista);
            lock (app.Store.Sync)
            {
                var viaje = app.Store.Viajes.Single(v => v.id_cliente == cuenta.id_usuario);
                Assert.Equal((Backend.Store.TaxiBuscando, 0, 55m, "Av. Juárez"), (viaje.id_estatus, viaje.Pago.id_metodo_pago, viaje.Pago.costoTotal, viaje.Destino.calle));
                Assert.Equal(("10", "3"), (viaje.Origen.numeroExterior, viaje.Origen.numeroInterior));
                Assert.InRange(viaje.kmDestinoCliente, 2700, 2900);
            }
        }

        // The taxi request's checks: same address, under 300 m, no payment method, the terminal's minimum ($60 for taxis); nothing is stored.
        [Fact]
        public void Taxi_request_checks_addresses_distance_and_payment_limits()
        {
            var cuenta = Cliente();
            var dir = Direcciones(cuenta, "Casa", "Casa");
            Toca(dir, "btnContinuar_Clicked");
            Assert.Equal("La dirección de origen y destino no pueden ser las mismas.", app.Alert());

            dir = Direcciones(cuenta, "Casa", "Vecino");
            Toca(dir, "btnContinuar_Clicked");
            Assert.Equal("La distancia mínima para ordenar un taxi es de 300 mts, verifica tus direcciones.", app.Alert());

            var resumen = Resumen(cuenta);
            Toca(resumen, "btnContinuar_Clicked");
            Assert.Equal("Selecciona un método de pago.", app.Alert());
            app.On(() => PopupNavigation.Instance.PopAsync(false));
            Toca(resumen, "Terminal_Tapped");
            Toca(resumen, "btnContinuar_Clicked");
            Assert.Equal("El monto mínimo para compras con pago con terminal es de $60.0 pesos.", app.Alert());
            lock (app.Store.Sync) Assert.DoesNotContain(app.Store.Viajes, v => v.id_cliente == cuenta.id_usuario);
        }

        // The driver accepts (hub TaxiServicioAceptado with the trip's QR) → AssignedDriver shows him and his car; he starts his route
        // (TaxiServicioEstatus 3) → TaxiDriverOnTheWay with his last reported position on the map and the time he needs to reach the origin.
        [Fact]
        public void Following_the_assigned_driver()
        {
            var cuenta = Cliente();
            var (_, viaje) = Solicita(cuenta);
            Taxista($"{viaje.id}/aceptar");
            var asignado = app.Shows<AssignedDriver>();
            UiLoop.WaitUntil(() => Texto(asignado, "lblPlacas") == "TXI-4821", Espera);
            Assert.Equal(("Raúl Méndez", "Versa 2022", "5512340001", "(9)"), (Texto(asignado, "lblNameTaxista"), Texto(asignado, "lblModelo"), Texto(asignado, "lblTelefono"), Texto(asignado, "lblCalificacion")));

            Taxista($"{viaje.id}/posicion/19.425/-99.155");
            Taxista($"{viaje.id}/estatus/3");
            var camino = app.Shows<TaxiDriverOnTheWay>();
            var mapa = AppFixture.Part<Xamarin.Forms.GoogleMaps.Map>(camino, "map");
            Assert.True(UiLoop.WaitUntil(() => mapa.Pins.Any(p => p.Label == "Taxista" && Math.Abs(p.Position.Latitude - 19.425) < 1e-6 && Math.Abs(p.Position.Longitude + 99.155) < 1e-6), Espera));
            Assert.Equal("1 minuto(s)", Texto(camino, "lblTime"));
            lock (app.Store.Sync) Assert.Equal((Backend.Store.TaxiEnCamino, 300001), (viaje.id_estatus, viaje.id_taxista));

            // He drives on: the pin follows his next position (hub TaxiServicioPosicion).
            Taxista($"{viaje.id}/posicion/19.421/-99.160");
            Assert.True(UiLoop.WaitUntil(() => app.On(() => mapa.Pins.Any(p => p.Label == "Taxista" && Math.Abs(p.Position.Latitude - 19.421) < 1e-6 && Math.Abs(p.Position.Longitude + 99.160) < 1e-6)), Espera));
            Assert.Empty(UiLoop.Errors);
        }

        // The driver arrives (status 4); "Escanear" → ScannerPage → another code → QrRejected; "Volver a escanear" with another code
        // → a new QrRejected; again with the driver's QR → QRConfirmation; the server records the codes as read and the trip as validated.
        [Fact]
        public void Validating_the_drivers_qr()
        {
            var cuenta = Cliente();
            var rechazado = Assert.IsType<QrRejected>(Escanea(cuenta, v => "OTRO-CODIGO", out var viaje));
            Page Reescanea(Page pagina, string qr)
            {
                Toca(pagina, "TapGestureRecognizer_Tapped");
                var scanner = app.Shows<ScannerPage>();
                Assert.True(app.On(() => AppFixture.Descendants(scanner).OfType<GoogleVisionBarCodeScanner.CameraView>().Single().SendDetected(qr)));
                Assert.True(UiLoop.WaitUntil(() => app.Shown() is QRConfirmation || app.Shown() is QrRejected q && q != pagina, Espera), app.Shown()?.GetType().Name);
                app.Idle();
                Assert.DoesNotContain(pagina, app.On(() => PopupNavigation.Instance.PopupStack.ToList()));
                return app.Shown();
            }
            rechazado = Assert.IsType<QrRejected>(Reescanea(rechazado, "OTRO-CODIGO-2"));
            Assert.IsType<QRConfirmation>(Reescanea(rechazado, viaje.qr));
            lock (app.Store.Sync) Assert.Equal((Backend.Store.TaxiQrValidado, $"OTRO-CODIGO OTRO-CODIGO-2 {viaje.qr}"), (viaje.id_estatus, string.Join(" ", viaje.QrLeidos)));
            Assert.Empty(UiLoop.Errors);
        }

        // A QR that is not the trip's → QrRejected → "cancel" → PopUpReorderTrip → reorder: the trip is cancelled and the same trip asked
        // for again → SearchDriver for the new one.
        [Fact]
        public void A_wrong_qr_lets_the_passenger_reorder_the_trip()
        {
            var cuenta = Cliente();
            var rechazado = Assert.IsType<QrRejected>(Escanea(cuenta, v => "OTRO-CODIGO", out var viaje));
            Toca(rechazado, "CancelTrip_Tapped");
            var reordena = app.Shows<PopUpReorderTrip>();
            app.On(() => AppFixture.Part<Button>(reordena, "btnConfirm").SendClicked());
            app.Shows<SearchDriver>();
            lock (app.Store.Sync)
            {
                Assert.Equal((Backend.Store.TaxiCancelado, "Error en el código QR"), (viaje.id_estatus, viaje.comentarioRechazo));
                var nuevo = app.Store.Viajes.Last(v => v.id_cliente == cuenta.id_usuario);
                Assert.Equal((viaje.id, Backend.Store.TaxiBuscando, viaje.Destino.calle), (nuevo.reordenDe, nuevo.id_estatus, nuevo.Destino.calle));
            }
        }

        // After the QR, TripInProgress shows the route and sends the passenger's position; the driver ends the trip
        // (TaxiServicioEstatus 7) → EndTaxi with the trip's cost, distance, driver and plates.
        [Fact]
        public void Riding_and_the_trip_summary()
        {
            var cuenta = Cliente();
            var (fin, viaje) = Viaja(cuenta);
            UiLoop.WaitUntil(() => Texto(fin, "lblPlacas") == "TXI-4821", Espera);
            Assert.Equal((C(55m), "Raúl Méndez", "1 minuto(s)"), (Texto(fin, "lblCostoViaje"), Texto(fin, "lblNameTaxista"), Texto(fin, "lblTime")));
            Assert.StartsWith("2.", Texto(fin, "lblDistancia").Replace(',', '.'));
            lock (app.Store.Sync)
            {
                Assert.Equal(Backend.Store.TaxiTerminado, viaje.id_estatus);
                Assert.NotEmpty(viaje.PosicionesCliente);
            }
        }

        // EndTaxi → Continuar → RateTaxi (the server's kinds: Conductor, Vehículo); all stars are required; rated → GratitudeTaxi → Home.
        [Fact]
        public void Rating_the_trip()
        {
            var cuenta = Cliente();
            var (fin, viaje) = Viaja(cuenta);
            Toca(fin, "btnContinuar_Clicked");
            var rate = app.Shows<RateTaxi>();
            var vm = (Velnobex.ViewModels.Taxi.RateTaxiViewModel)rate.BindingContext;
            Assert.Equal(new[] { "Conductor", "Vehículo" }, vm.Calificaciones.Select(c => c.Titulo).ToArray());
            View Estrella(string estrella, int i) => app.On(() => AppFixture.Descendants(rate).OfType<Label>().Where(l => l.AutomationId == estrella).ElementAt(i));

            app.Tap(Estrella("star5", 0));
            Toca(rate, "btnContinuar_Clicked");
            Assert.Equal("Selecciona todas las calificaciones.", app.Alert());
            app.On(() => PopupNavigation.Instance.PopAsync(false));

            app.Tap(Estrella("star3", 1));
            app.On(() => { AppFixture.Part<Editor>(rate, "comentariGeneral").Text = "Buen viaje"; });
            Toca(rate, "btnContinuar_Clicked");
            Toca(app.Shows<GratitudeTaxi>(), "btnContinuar_Clicked");
            app.Shows<Home>();
            lock (app.Store.Sync)
            {
                Assert.Equal(new[] { (1, 10), (2, 6) }, viaje.Calificaciones.Select(c => (c.id_tipo_calificacion, c.calificacion)).ToArray());
                Assert.Equal("Buen viaje", viaje.comentarioCalificacion);
            }
        }
        // On the way, "problema" → CancellationReasonTaxi: no reason and "Otro" without a comment are refused; "Otro" with a
        // comment → ConfirmCancelTaxi → confirm → the server cancels the trip with that reason → Home.
        [Fact]
        public void Cancelling_with_a_reason()
        {
            var cuenta = Cliente();
            var (camino, viaje) = EnCamino(cuenta);
            TocaSin(camino, "Problema_Tapped");
            var motivo = Ve<CancellationReasonTaxi>();
            TocaSin(motivo, "btnContinuar_Clicked");
            Assert.Equal("Selecciona un motivo", app.Alert());
            Sin(() => PopupNavigation.Instance.PopAsync(false));
            Sin(() => AppFixture.Part<Button>(motivo, "btn4").SendClicked());
            TocaSin(motivo, "btnContinuar_Clicked");
            Assert.Equal("Ingresa un comentario", app.Alert());
            Sin(() => PopupNavigation.Instance.PopAsync(false));
            Sin(() => { AppFixture.Part<Entry>(motivo, "entryComentario").Text = "El taxi no avanza"; });
            Toca(motivo, "btnContinuar_Clicked");
            var confirma = app.Shows<ConfirmCancelTaxi>();
            app.On(() => AppFixture.Part<Button>(confirma, "btnConfirm").SendClicked());
            app.Shows<Home>();
            lock (app.Store.Sync) Assert.Equal((Backend.Store.TaxiCancelado, "El taxi no avanza"), (viaje.id_estatus, viaje.comentarioRechazo));
        }

        // A trip of the customer already on the server (past or scheduled), as the driver and the server left it.
        ViajeTaxi Viaje(Cuenta cuenta, int estatus)
        {
            lock (app.Store.Sync)
            {
                var casa = cuenta.direcciones[0];
                var oficina = cuenta.direcciones[1];
                DireccionServicioRegistro Dir(Direccion d) => new DireccionServicioRegistro { calle = d.calle, numeroExterior = d.numeroExterior, colonia = d.colonia, ciudad = d.ciudad, estado = d.estado, latitud = d.latitud, longitud = d.longitud, id_direccion = d.ID };
                var v = app.Store.AgregarViaje(new ViajeTaxi
                {
                    id_cliente = cuenta.id_usuario, id_socio = cuenta.id_socio, id_estatus = estatus, kmDestinoCliente = 2780, tiempoAproximado = 334, Origen = Dir(casa), Destino = Dir(oficina),
                    fechaProgramada = estatus == Backend.Store.TaxiProgramado ? DateTime.UtcNow.AddDays(2) : null, id_taxista = estatus == Backend.Store.TaxiTerminado ? 300002 : null,
                    Pago = new PagoTaxi { id_metodo_pago = 0, costoVariable = 35, costoAdicional = 10, costoEnvio = 45, costoEstimadoTotal = 45, costoTotal = 45 },
                });
                return v;
            }
        }

        // Home → menu "Mis viajes" → MyTrips on the given tab, once its list has n trips.
        MyTrips MisViajes(Cuenta cuenta, string pestaña, int n)
        {
            var home = Entrar(cuenta);
            app.Tap(AppFixture.Part<View>(home, "imgUser"));
            var menu = Assert.IsType<MenuPage>(app.Shown());
            var lista = app.On(() => AppFixture.Descendants(menu).OfType<ListView>().Single());
            app.On(() => { lista.SelectedItem = ((ViewModels.MenuVM)menu.BindingContext).LstMenu.Single(m => m.Item == "Mis viajes"); });
            var viajes = app.Shows<MyTrips>();
            var vm = (Velnobex.ViewModels.Taxi.MyTripsViewModel)viajes.BindingContext;
            app.On(() => { AppFixture.Part<Velnobex.Controls.SegmentedControl>(viajes, "segment").ItemSelected = vm.TabOptions.Single(t => t.Name == pestaña); });
            Assert.True(UiLoop.WaitUntil(() => vm.TaxisList.Count == n, Espera));
            app.Idle();
            return viajes;
        }

        // "Mis viajes" → "Pasados" lists the past trip → its details (DetailsTrip: addresses, distance, cost); asking for it again needs
        // a payment method; cash → confirm → SearchDriver for a new trip with the same addresses.
        [Fact]
        public void My_trips_details_and_request_again()
        {
            var cuenta = Cliente();
            var pasado = Viaje(cuenta, Backend.Store.TaxiTerminado);
            Viaje(cuenta, Backend.Store.TaxiProgramado);
            var viajes = MisViajes(cuenta, "Pasados", 1);
            var item = ((Velnobex.ViewModels.Taxi.MyTripsViewModel)viajes.BindingContext).TaxisList.Single();
            Assert.Equal(($"Taxi: {pasado.id}", "Av. Álvaro Obregón 10 Centro", "Lucía Herrera", C(45m)), (item.Title, item.DireccionOrigen, item.NombreConductor, item.Total));

            app.On(() => viajes.OpenDetailsCommand.Execute(item));
            var detalle = app.Shows<DetailsTrip>();
            Assert.Equal(("Av. Juárez 10 Centro", "2.78 kilometros", C(10m)), (Texto(detalle, "lblDestiny"), Texto(detalle, "lblKm").Replace(',', '.'), Texto(detalle, "lblCosotoAd")));
            Toca(detalle, "btnSolicitar_Clicked");
            Assert.Equal("Selecciona un método de pago.", app.Alert());
            app.On(() => PopupNavigation.Instance.PopAsync(false));
            Toca(detalle, "Efectivo_Tapped");
            Toca(detalle, "btnSolicitar_Clicked");
            var confirma = app.Shows<ConfirmDialog>();
            Toca(confirma, "Confirm_Clicked");
            app.Shows<SearchDriver>();
            lock (app.Store.Sync)
            {
                var nuevo = app.Store.Viajes.Last(v => v.id_cliente == cuenta.id_usuario);
                Assert.Equal((pasado.id, Backend.Store.TaxiBuscando, "Av. Juárez", 0), (nuevo.reordenDe, nuevo.id_estatus, nuevo.Destino.calle, nuevo.Pago.id_metodo_pago));
            }
        }

        // "Programados" → cancel the scheduled trip ("Esta acción no genera ningún tipo de penalización") → reason → cancelled on the server.
        [Fact]
        public void Cancelling_a_scheduled_trip()
        {
            var cuenta = Cliente();
            var programado = Viaje(cuenta, Backend.Store.TaxiProgramado);
            var viajes = MisViajes(cuenta, "Programados", 1);
            var item = ((Velnobex.ViewModels.Taxi.MyTripsViewModel)viajes.BindingContext).TaxisList.Single();
            app.On(() => viajes.CancelTripCommand.Execute(item));
            var confirmar = app.Shows<PopUpConfirmCancelTripProgrammed>();
            Assert.Equal("Esta acción no genera ningún tipo de penalización", Texto(confirmar, "lblMsj"));
            Sin(() => AppFixture.Part<Button>(confirmar, "btnConfirm").SendClicked());
            var motivo = Ve<CancellationReasonTaxi>();
            Sin(() => AppFixture.Part<Button>(motivo, "btn2").SendClicked());
            Toca(motivo, "btnContinuar_Clicked");
            Assert.Equal("Servicio cancelado correctamente", app.Alert());
            lock (app.Store.Sync) Assert.Equal((Backend.Store.TaxiCancelado, "Falta de limpieza"), (programado.id_estatus, programado.comentarioRechazo));
        }
        // "Mis viajes" → "En curso" → "Seguir" → TimeLineTaxi: the statuses the trip went through are marked; the driver
        // arrives (TaxiServicioEstatus 4) and the timeline marks it too; the chat with the driver opens from the timeline and closes back to it.
        [Fact]
        public void Following_a_trips_timeline()
        {
            var cuenta = Cliente();
            var (_, viaje) = Solicita(cuenta);
            Taxista($"{viaje.id}/aceptar");
            app.Shows<AssignedDriver>();
            var viajes = MisViajes(cuenta, "En curso", 1);
            var item = ((Velnobex.ViewModels.Taxi.MyTripsViewModel)viajes.BindingContext).TaxisList.Single();
            Assert.Equal(("Seguir", "TXI-4821"), (item.TextoButton, item.PlacasTaxi));
            app.On(() => viajes.ButtonCommand.Execute(item));
            var linea = app.Shows<TimeLineTaxi>();
            var vm = (Velnobex.ViewModels.Taxi.TimeLineTaxiViewModel)linea.BindingContext;
            string[] Marcados() => app.On(() => vm.Estatus.Where(e => e.Hora != "").Select(e => e.nombreEstatus).ToArray());
            Assert.True(UiLoop.WaitUntil(() => Marcados().SequenceEqual(new[] { "Buscando taxista", "Taxista asignado" }), Espera));
            Taxista($"{viaje.id}/estatus/3");
            Taxista($"{viaje.id}/estatus/4");
            Assert.True(UiLoop.WaitUntil(() => Marcados() is var m && m.Length == 4 && m[3] == "El taxista llegó a tu dirección", Espera));

            Toca(linea, "OpenChat_Tapped");
            var chat = app.Shows<Velnobex.Views.Chat.Chat>();
            app.On(() => PopupNavigation.Instance.RemovePageAsync(chat, false));
            Assert.Same(linea, app.Shown());
            app.Idle();

            // Back on the timeline, it follows the trip to its end.
            Taxista($"{viaje.id}/estatus/5");
            Taxista($"{viaje.id}/estatus/6");
            Taxista($"{viaje.id}/terminar");
            Assert.True(UiLoop.WaitUntil(() => Marcados() is var m && m.Length == 7 && m[6] == "Viaje terminado", Espera), string.Join(", ", Marcados()));
            Assert.Empty(UiLoop.Errors);
        }

        // The driver's statuses go in order (the server refuses a jump); the customer cancels from AssignedDriver with a reason; a cancelled
        // trip can no longer be accepted nor moved on.
        [Fact]
        public void Trip_status_goes_in_order_and_a_cancelled_trip_stays_cancelled()
        {
            var cuenta = Cliente();
            var (_, viaje) = Solicita(cuenta);
            Taxista($"{viaje.id}/aceptar");
            var asignado = app.Shows<AssignedDriver>();
            Assert.Equal(System.Net.HttpStatusCode.Conflict, http.PostAsync($"{app.Url}/stub/taxi/{viaje.id}/estatus/4", null).Result.StatusCode);
            lock (app.Store.Sync) Assert.Equal(Backend.Store.TaxiAsignado, viaje.id_estatus);

            TocaSin(asignado, "Cancel_Tapped");
            var motivo = Ve<CancellationReasonTaxi>();
            Sin(() => AppFixture.Part<Button>(motivo, "btn3").SendClicked());
            Toca(motivo, "btnContinuar_Clicked");
            Assert.Equal("Servicio cancelado correctamente", app.Alert());
            lock (app.Store.Sync) Assert.Equal((Backend.Store.TaxiCancelado, "Incumplimiento de tiempo"), (viaje.id_estatus, viaje.comentarioRechazo));
            Assert.Equal(System.Net.HttpStatusCode.Conflict, http.PostAsync($"{app.Url}/stub/taxi/{viaje.id}/estatus/3", null).Result.StatusCode);
        }
        // "Programar" → ProgramTaxi: no date, no day, no hour are refused; tomorrow 10:00, Casa → Oficina → map with the route → summary
        // (2 km, 5 min, $55) → cash, then card → countdown → "Servicio programado exitosamente." over Home; the server keeps the trip as scheduled for that
        // time with the route's metres and seconds and its price.
        [Fact]
        public void Scheduling_a_taxi()
        {
            var cuenta = Cliente();
            Toca(Entrar(cuenta), "Taxi_Tapped");
            Toca(app.Shows<TaxiOptions>(), "Programar_Tapped");
            var prog = app.Shows<ProgramTaxi>();
            var vm = (Velnobex.ViewModels.Taxi.ProgramTaxiViewModel)prog.BindingContext;
            foreach (var (manejador, alerta) in new[] { ("btnContinuar_Clicked", "Selecciona una fecha para tu viaje."), ("btnSaveDays_Clicked", "Selecciona un día.") })
            {
                Toca(prog, manejador);
                Assert.Equal(alerta, app.Alert());
                app.On(() => PopupNavigation.Instance.PopAsync(false));
            }
            app.On(() => prog.DayCommand.Execute(vm.Days.Single(d => d.dayText == "Mañana")));
            Toca(prog, "btnSaveDays_Clicked");
            Assert.Equal("Selecciona una hora.", app.Alert());
            app.On(() => PopupNavigation.Instance.PopAsync(false));
            app.On(() => prog.HourCommand.Execute(vm.Hours[20]));
            Toca(prog, "btnSaveDays_Clicked");
            Assert.Equal("Mañana, " + app.On(() => new DateTime(1, 1, 1, 10, 0, 0).ToShortTimeString()), Texto(prog, "lblDate"));
            Toca(prog, "DirectionsOrigin_Tapped");
            Elige("Casa");
            Toca(app.Shows<ProgramTaxi>(), "DirectionsDestiny_Tapped");
            Elige("Oficina");
            Toca(app.Shows<ProgramTaxi>(), "btnContinuar_Clicked");

            var mapa = app.Shows<ProgramDirectionsMapTaxi>();
            Assert.True(UiLoop.WaitUntil(() => AppFixture.Part<Xamarin.Forms.GoogleMaps.Map>(mapa, "map").Polylines.Count == 1, Espera));
            app.On(() => AppFixture.Part<Button>(mapa, "btnContinuar").SendClicked());
            var resumen = app.Shows<ProgramResumeTaxi>();
            UiLoop.WaitUntil(() => !string.IsNullOrEmpty(Texto(resumen, "totalPagar")), Espera);
            Assert.Equal(("Av. Álvaro Obregón 10 Centro", "Av. Juárez 10 Centro"), (Texto(resumen, "lblOrigen"), Texto(resumen, "lblDestino")));
            Assert.Equal(("2 kilometros", "5 minutos"), (Texto(resumen, "lblDistancia"), Texto(resumen, "lblTiempo")));
            Assert.Equal((C(35m), C(20m), C(55m)), (Texto(resumen, "lblCostoBase"), Texto(resumen, "lblCostoAdicional"), Texto(resumen, "totalPagar")));
            Toca(resumen, "Efectivo_Tapped");
            Toca(resumen, "Tarjeta_Tapped");
            Toca(resumen, "btnContinuar_Clicked");
            Cuenta_Regresiva();
            Assert.Equal("Servicio programado exitosamente.", app.Alert());
            Assert.IsType<Home>(app.On(() => ((NavigationPage)Application.Current.MainPage).CurrentPage));
            lock (app.Store.Sync)
            {
                var viaje = app.Store.Viajes.Single(v => v.id_cliente == cuenta.id_usuario);
                Assert.Equal((Backend.Store.TaxiProgramado, DateTime.Today.AddDays(1).AddHours(10).ToUniversalTime(), "Av. Juárez"), (viaje.id_estatus, viaje.fechaProgramada, viaje.Destino.calle));
                Assert.Equal((55m, 55m, 1), (viaje.Pago.costoTotal, viaje.Pago.costoEstimadoTotal, viaje.Pago.id_metodo_pago));
                Assert.Equal(("10", "3"), (viaje.Origen.numeroExterior, viaje.Origen.numeroInterior));
                Assert.InRange(viaje.kmDestinoCliente, 2700, 2900);
                Assert.InRange(viaje.tiempoAproximado, 300, 360);
            }
        }
    }
}
