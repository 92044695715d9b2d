/*
 * End-to-end tests of the customer chat feature: each test either drives the app's screens through
 * the shared AppFixture and checks the server data in app.Store, or calls the server's HTTP routes
 * directly. Helpers seed chats and services into the Store, log the seed customer in (Entrar),
 * open the Mensajes tab (Mensajes) and then one chat in it (Abrir), so tests use them in that
 * order: seed, log in, list, open. Store data is shared across tests, so most Store access is
 * wrapped in lock (app.Store.Sync), and tests that remove data put it back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Velnobex.Backend;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.ViewModels;
using Velnobex.Views;
using Velnobex.Views.Chat;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Essentials;
using Xamarin.Essentials.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Xunit;
using ServicioArticulo = Velnobex.Backend.Models.ServicioArticulo;
using ServicioCliente = Velnobex.Backend.Models.ServicioCliente;
using ServicioDireccion = Velnobex.Backend.Models.ServicioDireccion;
using Taxista = Velnobex.Backend.Models.Taxista;
using ViajeTaxi = Velnobex.Backend.Models.ViajeTaxi;

namespace Velnobex.Tests
{
    /// <summary>
    /// The xUnit collection lets this class share its AppFixture with other classes in the "app"
    /// collection and keeps their tests from running in parallel, which matters because every test
    /// changes the same Store.
    /// </summary>
    [Collection("app")]
    public class ChatTests
    {
        /// <summary>
        /// Credentials that Entrar types into the login page; the tests treat this account as
        /// customer 1, whose chats, seen marks and unread counts they check.
        /// </summary>
        const string Correo = "cliente@velnobex.test";
        const string Contraseña = "Velnobex123";
        /// <summary>
        /// Branch id used as the business of every chat NuevoChat makes and of the order chat in
        /// the last test; a different Guid there must get a 404.
        /// </summary>
        static readonly Guid TacosElGuero = Guid.Parse("a0000000-0000-4000-8000-000000000001");
        /// <summary>
        /// Bytes written as the picked gallery file and stored as chat photos; tests only compare
        /// downloaded bytes to this exact array.
        /// </summary>
        static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 };
        /// <summary>
        /// One client, shared by all tests, for stub and API calls; each call blocks on .Result.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        private readonly AppFixture app;

        public ChatTests(AppFixture fixture) => app = fixture;

        // The seed customer's chats all seen, and a new order chat with Tacos El Güero holding the business's messages.
        ChatServidor NuevoChat(params string[] mensajes)
        {
            // The marking, the chat creation and its messages run as one step under the Store's
            // lock.
            lock (app.Store.Sync)
            {
                // Marks every earlier message of customer 1 as seen, so the Home badge and unread
                // counts reflect only the new chat; for example, the last test's chat with "uno",
                // "dos", "tres" counts 3 unread even though the closed chat made just before it
                // holds "fin".
                foreach (var m in app.Store.Chats.Where(c => c.id_cliente == 1).SelectMany(c => c.mensajes)) m.vistoPor.Add(1);
                // id_pedido is read before the chat is added: with 7 chats stored it becomes 5007,
                // so each new chat gets a higher order number than the one before it.
                var chat = app.Store.NuevoChat(new ChatServidor
                {
                    id_cliente = 1, id_pedido = 5000 + app.Store.Chats.Count, id_sucursal = TacosElGuero, id_tipo_servicio = 1, nombreNegocio = "Tacos El Güero",
                    integrantes = { new ChatIntegrante { ID = 100000, tipoUsuario = "Administrador Negocio", nombre = "Tacos El Güero", foto = "images/sucursales/1.png" } },
                });
                // Each text is added in order as a message from the business member 100000, which
                // customer 1 has not yet seen.
                foreach (var texto in mensajes) app.Store.AgregarMensaje(chat, new ChatMensaje { id_remitente = 100000, mensaje = texto });
                return chat;
            }
        }

        Home Entrar()
        {
            app.Start();
            // The cast throws unless the first page shown after Start is the login page.
            var login = (LoginPage)app.Shown();
            app.On(() =>
            {
                AppFixture.Part<Entry>(login, "entryUsuario").Text = Correo;
                AppFixture.Part<Entry>(login, "entrycontraseña").Text = Contraseña;
                AppFixture.Part<Button>(login, "btnlogin").SendClicked();
            });
            // Fails the test unless logging in with these credentials leads to Home.
            return Assert.IsType<Home>(app.Shown());
        }

        // Home tab "Mensajes" → ChatListV2.
        ChatListV2 Mensajes(Home home)
        {
            // The tab is found as the StackLayout with ClassId "Mensajes" under the "menu" part;
            // Indicador looks up the badge in the same way.
            app.Tap(app.On(() => AppFixture.Descendants(AppFixture.Part<View>(home, "menu")).OfType<StackLayout>().First(s => s.ClassId == "Mensajes")));
            return app.Shows<ChatListV2>();
        }

        // The chat chosen in the list → ChatPage, once its messages are shown and marked seen on the server.
        ChatPage Abrir(ChatListV2 lista, ChatServidor chat)
        {
            // Single requires the list page to hold exactly one ListView.
            var list = app.On(() => AppFixture.Descendants(lista).OfType<ListView>().Single());
            // The selection below uses Single on the view model's Chats and would throw if the
            // chat were not loaded yet, so this waits up to 10 s for it.
            UiLoop.WaitUntil(() => ((ChatListV2ViewModel)lista.BindingContext).Chats.Any(c => c.id_chat == chat.ID), TimeSpan.FromSeconds(10));
            // Setting SelectedItem is how the test opens the chat, in place of a tap on its cell.
            app.On(() => { list.SelectedItem = ((ChatListV2ViewModel)lista.BindingContext).Chats.Single(c => c.id_chat == chat.ID); });
            var page = app.Shows<ChatPage>();
            // Waits first until the server has customer 1 in vistoPor for each message (true at
            // once for an empty chat), then until the page shows as many messages as the server
            // holds, e.g. 3 for a chat with three messages.
            UiLoop.WaitUntil(() => { lock (app.Store.Sync) return chat.mensajes.All(m => m.vistoPor.Contains(1)); }, TimeSpan.FromSeconds(10));
            UiLoop.WaitUntil(() => app.On(() => ((ChatVM)page.BindingContext).Messages.Count) == chat.mensajes.Count, TimeSpan.FromSeconds(10));
            return page;
        }

        /// <summary>
        /// True when any BoxView inside the Mensajes tab is visible; the unread badge is such a
        /// BoxView.
        /// </summary>
        bool Indicador(Home home) => app.On(() => AppFixture.Descendants(AppFixture.Part<View>(home, "menu")).OfType<StackLayout>()
            .First(s => s.ClassId == "Mensajes").Children.OfType<BoxView>().Any(b => b.IsVisible));

        // The business writes through the server stand-in (which pushes `Chats` to the app).
        void Escribe(ChatServidor chat, string texto)
        {
            // Posts only after customer 1 has a session with a socket connection, so the app is
            // connected when the new message is pushed to it.
            UiLoop.WaitUntil(() => { lock (app.Store.Sync) return app.Store.SesionesActivas(1).Any(s => s.SocketConnection != null); }, TimeSpan.FromSeconds(10));
            // The stub route adds the text to the chat as a message from the business; the call
            // must succeed.
            var res = http.PostAsync($"{app.Url}/stub/chats/{chat.ID}/mensaje", new StringContent(JsonConvert.SerializeObject(new { mensaje = texto }), Encoding.UTF8, "application/json")).Result;
            Assert.True(res.IsSuccessStatusCode);
        }

        static string Archivo()
        {
            // A new Guid in "N" format (32 hex digits, no hyphens) gives each picked file its own
            // name.
            var path = Path.Combine(Path.GetTempPath(), $"chat-{Guid.NewGuid():N}.png");
            File.WriteAllBytes(path, Png);
            return path;
        }

        // A message from the business lights the Home badge (hub `Chats`); "Mensajes" lists the chat with its unread count; the
        // chat opens with the message (seen on the server); the customer sends text, a gallery photo and their location; an empty
        // message sends nothing; the business's answer reaches the open chat.
        [Fact]
        public void Messages_tab_opens_a_chat_that_sends_and_receives()
        {
            // Empty chat, so nothing about it is unread before Escribe.
            var chat = NuevoChat();
            var home = Entrar();
            // The badge is off at first because NuevoChat marked all older messages seen.
            Assert.False(Indicador(home));
            Escribe(chat, "Tu pedido va en camino");
            UiLoop.WaitUntil(() => Indicador(home), TimeSpan.FromSeconds(10));
            Assert.True(Indicador(home));

            var lista = Mensajes(home);
            var celda = app.On(() => ((ChatListV2ViewModel)lista.BindingContext).Chats.Single(c => c.id_chat == chat.ID));
            // The cell shows the business name, the last text, the unread count as the string "1"
            // and a visible indicator.
            Assert.Equal(("Tacos El Güero", "Tu pedido va en camino", "1", true), (celda.TituloChat, celda.Mensaje, celda.NumMensajes, celda.VisibleIndicador));

            var page = Abrir(lista, chat);
            var vm = (ChatVM)page.BindingContext;
            // Pedido holds the business name for this order chat.
            Assert.Equal("Tacos El Güero", vm.Pedido);
            Assert.Equal(new[] { "Tu pedido va en camino" }, app.On(() => vm.Messages.Select(m => m.mensaje).ToArray()));
            // Opening the chat marked the business's message as seen on the server.
            lock (app.Store.Sync) Assert.Contains(1, chat.mensajes[0].vistoPor);

            // The editor is still empty, so sending must add nothing; the chat keeps its single
            // message.
            app.On(() => vm.OnSendCommand.Execute(null));
            lock (app.Store.Sync) Assert.Single(chat.mensajes);

            app.On(() => { AppFixture.Part<Editor>(page, "chatTextInput").Text = "Gracias, aquí espero"; });
            app.On(() => vm.OnSendCommand.Execute(null));
            // Checked with no wait right after the command: the new message is stored from
            // customer 1 with the typed text.
            lock (app.Store.Sync) Assert.Equal((1, "Gracias, aquí espero"), (chat.mensajes[1].id_remitente, chat.mensajes[1].mensaje));
            // ?? "" accepts either null or an empty string for the cleared editor.
            Assert.Equal("", AppFixture.Part<Editor>(page, "chatTextInput").Text ?? "");

            // Queues the file the picker returns and "Galería" as the answer to the image-source
            // prompt; ChoiceTypeImageCommand uses both.
            Phone.PickedFiles.Enqueue(Archivo());
            lock (Dialogs.Answers) Dialogs.Answers.Enqueue("Galería");
            app.On(() => vm.ChoiceTypeImageCommand.Execute(null));
            // The photo arrives later than the command returns, so the test waits for a third
            // message.
            UiLoop.WaitUntil(() => { lock (app.Store.Sync) return chat.mensajes.Count == 3; }, TimeSpan.FromSeconds(10));
            string foto;
            // The photo message holds exactly one file path, and downloading it from the server
            // returns the same bytes.
            lock (app.Store.Sync) foto = Assert.Single(chat.mensajes[2].files);
            Assert.Equal(Png, http.GetByteArrayAsync($"{app.Url}/{foto}").Result);

            // The placemark the address lookup returns for the device location set below.
            var aqui = new Placemark { Location = new Location(19.4183, -99.1629), Thoroughfare = "Calle Chiapas", SubThoroughfare = "88", SubLocality = "Roma Norte", Locality = "Ciudad de México", AdminArea = "CDMX", PostalCode = "06700" };
            Phone.Location = new Location(19.4183, -99.1629);
            Phone.Places.Add(aqui);
            // finally clears the shared Phone location and placemark even if the command throws,
            // so later tests do not see them.
            try { app.On(() => vm.LocationCommand.Execute(null)); }
            finally { Phone.Places.Remove(aqui); Phone.Location = null; }
            UiLoop.WaitUntil(() => { lock (app.Store.Sync) return chat.mensajes.Count == 4; }, TimeSpan.FromSeconds(10));
            // The message text is "Dirección\n " followed by street, number, neighbourhood, city,
            // state and postal code joined by single spaces; the coordinates are stored as
            // decimals.
            lock (app.Store.Sync)
                Assert.Equal(("Dirección\n Calle Chiapas 88 Roma Norte Ciudad de México CDMX 06700", 19.4183m, -99.1629m),
                    (chat.mensajes[3].mensaje, chat.mensajes[3].latitud, chat.mensajes[3].longitud));

            // A business answer sent while the chat is open must appear in its messages without
            // reopening it.
            Escribe(chat, "Ya casi llego");
            UiLoop.WaitUntil(() => app.On(() => vm.Messages.Any(m => m.mensaje == "Ya casi llego")), TimeSpan.FromSeconds(10));
            // Lets pending UI work finish before the message list is copied.
            app.Idle();
            var mensajes = app.On(() => vm.Messages.ToList());
            // Five messages in order; the photo message has no text (null).
            Assert.Equal(new[] { "Tu pedido va en camino", "Gracias, aquí espero", null, "Dirección\n Calle Chiapas 88 Roma Norte Ciudad de México CDMX 06700", "Ya casi llego" },
                mensajes.Select(m => m.mensaje));
            // user is "Cliente" for the customer's own messages and null for the business's.
            Assert.Equal(new[] { null, "Cliente", "Cliente", "Cliente", null }, mensajes.Select(m => m.user));
            // The photo's file is the server URL joined to the stored path with "/".
            Assert.Equal((true, $"{app.Url}/{foto}"), (mensajes[2].IsPhoto, mensajes[2].file));
            Assert.True(mensajes[3].IsPosition);
            // Every message, including the one received while the chat was open, is marked seen by
            // customer 1.
            lock (app.Store.Sync) Assert.All(chat.mensajes, m => Assert.Contains(1, m.vistoPor));
        }
        // The list's "CONTÁCTANOS" opens WhatsApp with the zone's administrator number and the greeting; with no WhatsApp
        // number for the partner the button is hidden.
        [Fact]
        public void Contact_button_opens_WhatsApp_only_when_the_partner_has_a_number()
        {
            var home = Entrar();
            var lista = Mensajes(home);
            // The contact number loads after the list opens, so this waits up to 10 s for
            // HasContactNumber.
            UiLoop.WaitUntil(() => app.On(() => lista.HasContactNumber), TimeSpan.FromSeconds(10));
            // The contact area is the Grid that holds the "¿Tienes alguna duda?" label; First
            // throws if it is missing.
            var contacto = app.On(() => AppFixture.Descendants(lista).OfType<Grid>().First(g => g.Children.OfType<Label>().Any(l => l.Text == "¿Tienes alguna duda?")));
            Assert.True(app.On(() => contacto.IsVisible));
            // Taps the Frame in that area that has a gesture recognizer, i.e. the contact button.
            app.Tap(app.On(() => AppFixture.Descendants(contacto).OfType<Frame>().First(f => f.GestureRecognizers.Count > 0)));
            // The last URI opened must be the WhatsApp link with the zone administrator's number
            // and the greeting built with the customer's name.
            Assert.Equal("whatsapp:+525512345678?text=Hola soy Ana, tengo una duda.", Opened.Uris.Last());

            // Back to Home, so the list below is a new page that reads the contacts again.
            app.On(() => lista.BackCommand.Execute(null));
            Assert.IsType<Home>(app.Shown());
            System.Collections.Generic.List<Velnobex.Backend.ContactoSoporte> quitados;
            lock (app.Store.Sync)
            {
                // Takes out the support contacts with id_SoporteTipoContacto 2, whose absence the
                // test expects to hide the button.
                quitados = app.Store.ContactosSoporte.Where(c => c.id_SoporteTipoContacto == 2).ToList();
                // RemoveAll with quitados.Contains removes exactly the instances copied above, so
                // the same objects can be added back.
                app.Store.ContactosSoporte.RemoveAll(quitados.Contains);
            }
            // The finally block restores the removed contacts even if an assertion fails, since
            // other tests share the Store.
            try
            {
                lista = Mensajes(home);
                contacto = app.On(() => AppFixture.Descendants(lista).OfType<Grid>().First(g => g.Children.OfType<Label>().Any(l => l.Text == "¿Tienes alguna duda?")));
                // Without those contacts, HasContactNumber stays false and the contact area is
                // hidden.
                Assert.False(app.On(() => lista.HasContactNumber));
                Assert.False(app.On(() => contacto.IsVisible));
            }
            finally { lock (app.Store.Sync) app.Store.ContactosSoporte.AddRange(quitados); }
        }

        // A tap on a chat photo opens PopUpShowPhotoChat on that photo among the chat's photos; a swipe shows the other one;
        // "Cerrar" closes it.
        [Fact]
        public void Chat_photo_opens_full_screen_and_swipes_through_the_chat_photos()
        {
            // One text message; the two photo messages are added below.
            var chat = NuevoChat("Así quedó tu pedido:");
            // Photo paths built from the sender id 100000, the chat id and an index.
            var fotos = new[] { $"images/chats/100000_{chat.ID}_1.png", $"images/chats/100000_{chat.ID}_2.png" };
            lock (app.Store.Sync)
                foreach (var f in fotos)
                {
                    // FotosChat maps each path to the bytes the server returns for it.
                    app.Store.FotosChat[f] = Png;
                    app.Store.AgregarMensaje(chat, new ChatMensaje { id_remitente = 100000, files = { f } });
                }
            var page = Abrir(Mensajes(Entrar()), chat);
            var vm = (ChatVM)page.BindingContext;
            // The last message is the second photo, the one the test taps.
            var segunda = app.On(() => vm.Messages.Last());
            Assert.Equal((true, $"{app.Url}/{fotos[1]}"), (segunda.IsPhoto, segunda.file));

            var list = AppFixture.Part<ListView>(page, "ChatList");
            var celda = app.On(() =>
            {
                // Builds the cell the list's DataTemplateSelector picks for that message and binds
                // it by hand, so the tap goes to a known cell instead of a rendered row.
                var cell = (ViewCell)((DataTemplateSelector)list.ItemTemplate).SelectTemplate(segunda, list).CreateContent();
                cell.BindingContext = segunda;
                return cell;
            });
            // Messages from the business get the incoming cell type.
            Assert.IsType<Views.Cells.InconmingViewCell>(celda);
            // Taps the CachedImage in the cell that has a gesture recognizer.
            app.Tap(app.On(() => AppFixture.Descendants(celda).OfType<View>().First(v => v is FFImageLoading.Forms.CachedImage && v.GestureRecognizers.Count > 0)));

            var popup = app.Shows<PopUpShowPhotoChat>();
            var galeria = (GalleryPhotosChatViewModel)popup.BindingContext;
            var carrusel = app.On(() => AppFixture.Descendants(popup).OfType<CarouselView>().Single());
            // The gallery holds every photo of the chat as a full URL, in chat order.
            Assert.Equal(fotos.Select(f => $"{app.Url}/{f}"), galeria.PhotoChats.Select(p => p.Photo));
            // The carousel starts at index 1, the tapped second photo.
            Assert.Equal((1, fotos[1]), app.On(() => (carrusel.Position, ((PhotoChats)carrusel.CurrentItem).Photo.Replace(app.Url + "/", ""))));

            // Moving the carousel to position 0 stands for the swipe; the gallery's Current
            // follows it.
            app.On(() => { carrusel.Position = 0; });
            Assert.Equal($"{app.Url}/{fotos[0]}", galeria.Current.Photo);
            // Tapping the "Cerrar" label closes the popup and leaves the chat page shown.
            app.Tap(app.On(() => AppFixture.Descendants(popup).OfType<Label>().Single(l => l.Text == "Cerrar")));
            Assert.IsType<ChatPage>(app.Shown());
        }

        // A favor of the customer, moved by the courier through the given statuses.
        ServicioCliente Favor(int idCliente, params int[] estatus)
        {
            // Callers hold the Store's Sync lock; both call sites do. The favor has fixed articles
            // and addresses.
            var s = app.Store.AgregarServicio(new ServicioCliente
            {
                id_cliente = idCliente, id_zona_urbana = 1, id_tipo_servicio = Store.TipoFavor, comentario = "",
                Articulos = { new ServicioArticulo { nombre = "Pan de caja", cantidad = 1 } },
                DireccionOrigen = new ServicioDireccion { calle = "Av. Álvaro Obregón", numeroExterior = "120", latitud = 19.4194m, longitud = -99.1617m },
                DireccionDestino = new ServicioDireccion { calle = "Av. Juárez", numeroExterior = "1", latitud = 19.4352m, longitud = -99.1412m },
            });
            // Each status change must return null, which the test takes as success.
            foreach (var e in estatus) Assert.Null(app.Store.CambiarEstatus(s, e));
            return s;
        }

        // A service chat (a favor's, made on its first request with the courier who took it) is listed by its service; the customer's
        // answer goes through the service route (ChatMensajeRegistro) and is kept.
        [Fact]
        public void Service_chat_is_listed_by_its_service_and_answered()
        {
            ChatServidor chat;
            lock (app.Store.Sync)
            {
                // The favor is moved to status 3; ChatDeServicio makes its chat with
                // RepartidorChat as the only member.
                var favor = Favor(1, 3);
                chat = app.Store.ChatDeServicio(1, Store.TipoFavor, favor.id_servicio, out _);
                Assert.Equal((favor.id_servicio, app.Store.RepartidorChat), (chat.id_servicio, Assert.Single(chat.integrantes)));
                // A message from the courier gives the list a last message to show.
                app.Store.AgregarMensaje(chat, new ChatMensaje { id_remitente = app.Store.RepartidorChat.ID, mensaje = "Ya compré lo que pediste" });
            }
            var lista = Mensajes(Entrar());
            UiLoop.WaitUntil(() => ((ChatListV2ViewModel)lista.BindingContext).Chats.Any(c => c.id_chat == chat.ID), TimeSpan.FromSeconds(10));
            var celda = app.On(() => ((ChatListV2ViewModel)lista.BindingContext).Chats.Single(c => c.id_chat == chat.ID));
            // A service chat is titled "Favor " plus the service id and shows the courier's photo
            // as a full URL.
            Assert.Equal(($"Favor {chat.id_servicio}", $"{app.Url}/{app.Store.RepartidorChat.foto}"), (celda.TituloChat, celda.FotoChat));

            var page = Abrir(lista, chat);
            app.On(() => { AppFixture.Part<Editor>(page, "chatTextInput").Text = "Gracias"; });
            app.On(() => ((ChatVM)page.BindingContext).OnSendCommand.Execute(null));
            // The answer goes through the service route and is waited for until the store holds
            // two messages.
            UiLoop.WaitUntil(() => { lock (app.Store.Sync) return chat.mensajes.Count == 2; }, TimeSpan.FromSeconds(10));
            lock (app.Store.Sync) Assert.Equal((1, "Gracias"), (chat.mensajes[1].id_remitente, chat.mensajes[1].mensaje));
        }

        // A closed conversation: the app says so and sends nothing (the server refuses it too).
        [Fact]
        public void Closed_conversation_cannot_be_answered()
        {
            var chat = NuevoChat("Tu pedido fue entregado");
            // The stub route closes the chat before the customer opens it.
            Assert.True(http.PostAsync($"{app.Url}/stub/chats/{chat.ID}/cerrar", null).Result.IsSuccessStatusCode);
            var page = Abrir(Mensajes(Entrar()), chat);
            app.On(() => { AppFixture.Part<Editor>(page, "chatTextInput").Text = "¿Sigue abierto?"; });
            app.On(() => ((ChatVM)page.BindingContext).OnSendCommand.Execute(null));
            // The app shows this alert and the server keeps only the original message.
            Assert.Equal("No puedes responder a esta conversación, ya no se encuentra disponible", app.Alert());
            lock (app.Store.Sync) Assert.Single(chat.mensajes);
        }

        // The server's rules: messages after ultimoId in order; unread count and seen marks (only of the customer's own chats);
        // empty, closed and foreign chats refused; service and order chats only for the customer's own service (with the courier/driver
        // who took it) or order (with its business), made once, on their first request.
        [Fact]
        public void Server_keeps_order_seen_marks_and_refuses_bad_messages()
        {
            // A chat to close, an open chat with three messages, and below a chat of customer 2
            // with a support member.
            var cerrado = NuevoChat("fin");
            var chat = NuevoChat("uno", "dos", "tres");
            ChatServidor ajeno;
            lock (app.Store.Sync)
            {
                // Closed by setting the flag directly on the stored chat.
                cerrado.activo = false;
                ajeno = app.Store.NuevoChat(new ChatServidor { id_cliente = 2, integrantes = { new ChatIntegrante { ID = 800, tipoUsuario = "Administrador", nombre = "Soporte" } } });
                app.Store.AgregarMensaje(ajeno, new ChatMensaje { id_remitente = 800, mensaje = "otro" });
            }
            Entrar();
            // Token of the session Entrar opened; Pide sends it in the "token" header.
            var token = AppEnvironment.LogInCliente.MiSesion.Token.ToString();
            // Requests must succeed at HTTP level; refusals come back in the body's statusCode and
            // log fields, which later checks read.
            Newtonsoft.Json.Linq.JToken Pide(HttpMethod metodo, string ruta, object body = null)
            {
                var req = new HttpRequestMessage(metodo, app.Url + ruta);
                req.Headers.Add("token", token);
                if (body != null) req.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var res = http.SendAsync(req).Result;
                Assert.True(res.IsSuccessStatusCode, ruta);
                return Newtonsoft.Json.Linq.JToken.Parse(res.Content.ReadAsStringAsync().Result);
            }

            int[] ids;
            lock (app.Store.Sync) ids = chat.mensajes.Select(m => m.ID).ToArray();
            // Messages after the first id come back in order, "dos" then "tres", with the sender's
            // user type.
            var despues = Pide(HttpMethod.Get, $"/api/Informacion/Cliente/Chat/Mensajes/{chat.ID}/{ids[0]}");
            Assert.Equal(new[] { "dos", "tres" }, despues.Select(m => (string)m["mensaje"]));
            Assert.Equal("Administrador Negocio", (string)despues[0]["tipoUsuarioRemitente"]);

            // Three unread: only this chat's messages, since NuevoChat marked the closed chat's
            // "fin" seen.
            Assert.Equal(3, (int)Pide(HttpMethod.Get, "/api/Informacion/Cliente/Chats/MensajesNuevos")["result"]);
            // Marks the first two messages and the foreign chat's message; the count drops to 1
            // ("tres") and the foreign mark is ignored.
            Pide(HttpMethod.Put, "/api/Core/Chat/Cliente/MensajeVisto", new[] { ids[0], ids[1], ajeno.mensajes[0].ID });
            Assert.Equal(1, (int)Pide(HttpMethod.Get, "/api/Informacion/Cliente/Chats/MensajesNuevos")["result"]);
            lock (app.Store.Sync) Assert.DoesNotContain(1, ajeno.mensajes[0].vistoPor);
            // The chat list shows 1 unread with "tres" as last message and leaves out the other
            // customer's chat.
            var lista = Pide(HttpMethod.Get, "/api/Informacion/Cliente/Chats")["result"];
            Assert.Equal((1, "tres"), ((int)lista.Single(c => (int)c["ID"] == chat.ID)["mensajesNuevos"], (string)lista.Single(c => (int)c["ID"] == chat.ID)["ultimoMensaje"]["mensaje"]));
            Assert.DoesNotContain(lista, c => (int)c["ID"] == ajeno.ID);

            // A blank message, a message to the closed chat through the other send route and a
            // message to the foreign chat give 400, 400 and 404, and no chat gains a message.
            var vacio = Pide(HttpMethod.Post, "/api/Core/Chat/Cliente/EnviarMensaje", new { id_chat = chat.ID, id_remitente = 1, mensaje = " " });
            var enCerrado = Pide(HttpMethod.Post, "/api/Core/Cliente/Chats/NuevoMensaje", new { id_chat = cerrado.ID, id_remitente = 1, mensaje = "hola" });
            var enAjeno = Pide(HttpMethod.Post, "/api/Core/Chat/Cliente/EnviarMensaje", new { id_chat = ajeno.ID, id_remitente = 1, mensaje = "hola" });
            Assert.Equal((400, 400, 404), ((int)vacio["statusCode"], (int)enCerrado["statusCode"], (int)enAjeno["statusCode"]));
            Assert.Equal("No puedes responder a esta conversación, ya no se encuentra disponible", (string)enCerrado["log"]);
            lock (app.Store.Sync) Assert.Equal((3, 1, 1), (chat.mensajes.Count, cerrado.mensajes.Count, ajeno.mensajes.Count));

            // Service chats: only for the customer's own service that a courier/driver took, with that courier/driver; made once.
            ServicioCliente tomado, sinRepartidor, otro;
            ViajeTaxi viaje, sinTaxista;
            Taxista taxista;
            lock (app.Store.Sync)
            {
                // A favor taken at status 3, one with no courier, one of customer 2, a finished
                // taxi trip with a driver and a cancelled trip without one.
                tomado = Favor(1, 3);
                sinRepartidor = Favor(1);
                otro = Favor(2, 3);
                taxista = app.Store.Taxistas.Last();
                viaje = app.Store.AgregarViaje(new ViajeTaxi { id_cliente = 1, id_estatus = Store.TaxiTerminado, id_taxista = taxista.id });
                sinTaxista = app.Store.AgregarViaje(new ViajeTaxi { id_cliente = 1, id_estatus = Store.TaxiCancelado });
            }
            // Asking twice returns the same chat ID, so the chat is made only once.
            var favor = Pide(HttpMethod.Get, $"/api/Informacion/Cliente/Favor/Chat/{tomado.id_servicio}")["result"];
            Assert.Equal((int)favor["ID"], (int)Pide(HttpMethod.Get, $"/api/Informacion/Cliente/Favor/Chat/{tomado.id_servicio}")["result"]["ID"]);
            // The favor chat is type 3, active, with RepartidorChat as a "Repartidor" member.
            Assert.Equal((3, app.Store.RepartidorChat.ID, "Repartidor", true), ((int)favor["id_tipo_servicio"], (int)favor["Integrantes"][0]["ID"], (string)favor["Integrantes"][0]["tipoUsuario"], (bool)favor["activo"]));
            // The taxi chat is type 4 with the trip's driver as its only member, named by first
            // name and surnames.
            var taxi = Pide(HttpMethod.Get, $"/api/Informacion/Cliente/TaxiServicio/Chat/{viaje.id}")["result"];
            Assert.Equal((4, taxista.id, "Repartidor"), ((int)taxi["id_tipo_servicio"], (int)taxi["Integrantes"].Single()["ID"], (string)taxi["Integrantes"][0]["tipoUsuario"]));
            lock (app.Store.Sync) Assert.Equal($"{taxista.nombre} {taxista.apellidos}", app.Store.Chats.Single(c => c.ID == (int)taxi["ID"]).integrantes.Single().nombre);
            // Each route must give 404 with its message: another customer's favor, the wrong
            // service kind, an unknown id, a favor without courier, a trip without driver, and a
            // favor id on the taxi route.
            foreach (var (ruta, error) in new[]
            {
                ($"Favor/Chat/{otro.id_servicio}", "No existe el servicio indicado."), ($"Envio/Chat/{tomado.id_servicio}", "No existe el servicio indicado."),
                ("Favor/Chat/999999", "No existe el servicio indicado."), ($"Favor/Chat/{sinRepartidor.id_servicio}", "El servicio aún no tiene repartidor asignado."),
                ($"TaxiServicio/Chat/{sinTaxista.id}", "El viaje aún no tiene taxista asignado."), ($"TaxiServicio/Chat/{tomado.id_servicio}", "No existe el servicio indicado."),
            })
            {
                var r = Pide(HttpMethod.Get, "/api/Informacion/Cliente/" + ruta);
                Assert.Equal((404, error), ((int)r["statusCode"], (string)r["log"]));
            }
            // && binds tighter than ||, so this checks that neither refused favor got a type-3
            // chat.
            lock (app.Store.Sync) Assert.DoesNotContain(app.Store.Chats, c => c.id_servicio == otro.id_servicio && c.id_tipo_servicio == 3 || c.id_servicio == sinRepartidor.id_servicio && c.id_tipo_servicio == 3);

            // Order chats: only for the customer's own order, with its business.
            long idPedido;
            // An order of customer 1 at the branch with one product; its id is removed again in
            // the finally block.
            lock (app.Store.Sync)
                idPedido = app.Store.AgregarPedido(1, Newtonsoft.Json.Linq.JObject.FromObject(new { id_sucursal = TacosElGuero, Productos = new[] { new { id_producto = 101, cantidad = 1 } } }));
            // The finally block removes the order even if an assertion fails.
            try
            {
                // The route returns an array holding exactly one chat, stored with the order, the
                // branch, the business name and a single business administrator member.
                var pedido = Pide(HttpMethod.Get, $"/api/Informacion/Cliente/Chat/PedidoChats/{idPedido}/{TacosElGuero}").Single();
                lock (app.Store.Sync)
                {
                    var guardado = app.Store.Chats.Single(c => c.ID == (int)pedido["ID"]);
                    Assert.Equal((1, (int?)idPedido, (Guid?)TacosElGuero, "Tacos El Güero", "Administrador Negocio"),
                        (guardado.id_cliente, guardado.id_pedido, guardado.id_sucursal, guardado.nombreNegocio, guardado.integrantes.Single().tipoUsuario));
                }
                // A different branch and an order id 100000 higher must each get a real HTTP 404,
                // so these requests bypass Pide, which requires HTTP success.
                foreach (var ruta in new[] { $"{idPedido}/{Guid.Parse("a0000000-0000-4000-8000-000000000002")}", $"{idPedido + 100000}/{TacosElGuero}" })
                {
                    var req = new HttpRequestMessage(HttpMethod.Get, $"{app.Url}/api/Informacion/Cliente/Chat/PedidoChats/{ruta}");
                    req.Headers.Add("token", token);
                    Assert.True(404 == (int)http.SendAsync(req).Result.StatusCode, ruta);
                }
            }
            finally { lock (app.Store.Sync) app.Store.Pedidos.RemoveAll(p => p.ID == idPedido); }
        }
    }
}
