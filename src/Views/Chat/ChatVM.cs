/*
 * Runs a single chat conversation. DownloadMessages fetches the chat's messages from the server,
 * stores new ones in a local collection, marks them seen, and then GetMessages rebuilds the bound
 * Messages list from that local store. Text, location and photo sends all post a message addressed
 * to every chat member and then call DownloadMessages again. SendMyLocation puts an address into
 * TextToSend and the coordinates into latitud/longitude, then goes through SendMessage. Photo
 * sends pass through the takePhotoIsEnabled gate: TakePhotoAsync opens it, and OpenCamera or
 * OpenGalery closes it before uploading through SendImage.
 */
namespace Velnobex.ViewModels
{
    using Acr.UserDialogs;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using PropertyChanged;
    using Rg.Plugins.Popup.Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using Velnobex.Clases;
    using Velnobex.Controller;
    using Velnobex.Controls;
    using Velnobex.DAO;
    using Velnobex.Enums;
    using Velnobex.Interfaces;
    using Velnobex.Models;
    using Velnobex.Services;
    using Velnobex.Views.Popups;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Type = Velnobex.Views.Popups.Type;

    /// <summary>
    /// View model bound to one chat page. Its chat, list view and push flag are fixed at
    /// construction.
    /// </summary>
    public class ChatVM : INotifyPropertyChanged
    {
        #region PROPERTIES

        /// <summary>
        /// Photo most recently taken or picked. SendImage receives it as an argument rather than
        /// reading this field.
        /// </summary>
        private MediaFile mediaFile;

        /// <summary>
        /// Static, so all chat view models share it. It is set to true before the camera or gallery
        /// opens, and set back to false only when SendImage starts.
        /// </summary>
        public static bool CameraIsOpen = false;

        private ImageSource photo;

        /// <summary>
        /// Set by TakePhotoAsync and cleared by OpenCamera or OpenGalery, which return early if it
        /// is false. This allows one capture each time the action sheet opens.
        /// </summary>
        private bool takePhotoIsEnabled;

        public bool ShowScrollTap { get; set; } = false;
        public bool LastMessageVisible { get; set; } = true;
        public int PendingMessageCount { get; set; } = 0;
        /// <summary>
        /// Recomputed on every read from PendingMessageCount.
        /// </summary>
        public bool PendingMessageCountVisible => PendingMessageCount > 0;
        public Queue<ChatMensajesInfo> DelayedMessages { get; set; } = new Queue<ChatMensajesInfo>();
        public ObservableCollection<ChatMensajesInfo> Messages { get; set; } = new ObservableCollection<ChatMensajesInfo>();
        public string TextToSend { get; set; }

        /// <summary>
        /// Copied from the chat title in the constructor.
        /// </summary>
        public string Pedido { get; set; }

        /// <summary>
        /// Coordinates attached to the next outgoing message. SendMessage clears both after a
        /// successful send.
        /// </summary>
        public decimal? latitud { get; set; }

        public decimal? longitude { get; set; }
        #endregion

        #region COMMANDS
        public ICommand OnSendCommand { get; set; }
        public ICommand MessageAppearingCommand { get; set; }
        public ICommand MessageDisappearingCommand { get; set; }
        public ICommand ChoiceTypeImageCommand { get; set; }

        public ICommand RemovePhotoCommand { get; set; }

        public ICommand LocationCommand { get; set; }
        #endregion

        public bool ShowPreview { get; set; }

        public ExtendedListView lista { get; set; }

        public ImageSource PhotoPreview { get; set; }

        /// <summary>
        /// When true, DownloadMessages broadcasts "UpdateIconChat" after marking messages as seen.
        /// </summary>
        public bool FromPush = false;

        public event PropertyChangedEventHandler PropertyChanged;

        ViewCellChat chat;
        /// <summary>
        /// DownloadMessages runs synchronously up to its first await before the collection handler
        /// and lista are assigned. GetMessages, which uses lista, runs only after that await.
        /// </summary>
        public ChatVM(ViewCellChat chat, ExtendedListView listView, bool fromPush = false)
        {
            this.chat = chat;
            FromPush = fromPush;
            Pedido = chat.TituloChat;
            ChoiceTypeImageCommand = new Command(TakePhotoAsync);
            OnSendCommand = new Command(SendMessage);
            LocationCommand = new Command(SendMyLocation);
            DownloadMessages(chat);

            Messages.CollectionChanged += Messages_CollectionChanged;
            lista = listView;
        }

        private void Messages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sends the device's current address as a chat message. Without location permission it
        /// offers to open the app settings and sends nothing.
        /// </summary>
        private  async void SendMyLocation()
        {

            PermissionStatus status = await Methods.RequestAsync_Fixed<Permissions.LocationWhenInUse>();

            if (status != PermissionStatus.Granted)
            {
                string plataforma = "Dispositivo";
                if (Device.RuntimePlatform == "iOS")
                {
                    plataforma = "iPhone";
                }

                if (await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la ubicación.", $"En la configuración del {plataforma}, selecciona Velnobex y activa la ubicación.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }

            // The loader stays on screen until one of the exits below removes it.
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);

            try
            {
                (bool isSuccess, string cordenadas, string error) = await CoordinatesService.GetLocation();
                if (!isSuccess)
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(error, Type.Error, false));
                    return;
                }

                var lat = cordenadas.Split('/')[0];
                var lng = cordenadas.Split('/')[1];
                (Placemark placemark, string errorGeoCoding) = await CoordinatesService.GeoCodingCoordinate(Convert.ToDouble(lat), Convert.ToDouble(lng));

                if (placemark == null)
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(errorGeoCoding, Type.Error, false));
                    return;
                }
                // The address lines become the message body. Empty placemark parts leave extra
                // spaces.
                var result = $"Dirección\n {placemark.Thoroughfare} {placemark.SubThoroughfare} {placemark.SubLocality} {placemark.Locality} {placemark.AdminArea} {placemark.PostalCode}";
                TextToSend = result;
                this.latitud = Convert.ToDecimal(lat);
                this.longitude = Convert.ToDecimal(lng);
                // SendMessage is async void and is not awaited, so the loader below can be removed
                // before the send completes.
                SendMessage();
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al obtener ubicación actual, inténtelo de nuevo", Type.Error, false));
                var test = ex.Message;
            }

            PopupNavigation.Instance.RemovePageAsync(loader);

        }

        private void HandleMessages()
        {
            MessagingCenter.Subscribe<string>(this, "mensaje", (mensaje) =>
            {
                DownloadMessages(chat);
            });
        }

        /// <summary>
        /// Sends TextToSend to every chat member. Empty text returns silently, and an inactive chat
        /// shows an error instead of sending.
        /// </summary>
        async void SendMessage()
        {
            if (string.IsNullOrEmpty(TextToSend))
            {
                return;
            }
            else if (!(bool)chat.activo)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("No puedes responder a esta conversación, ya no se encuentra disponible", Type.Error, false));
                return;
            }

            if (Device.RuntimePlatform == "Android")
            {
                Vibration.Vibrate(TimeSpan.FromMilliseconds(100));
            }

            Transaction<Transaction<bool>> transaccion;
            // A service type of 1, or no service type, posts through CoreController.SendMessage
            // with the order id. Any other type posts a ChatMensajeRegistro through
            // SendMsjServicio, which carries no order id.
            if (chat.id_tipo_servicio.Equals(1) || !chat.id_tipo_servicio.HasValue)
            {
                var mensaje = new ChatMensajeNuevo()
                {
                    id_chat = chat.id_chat,
                    id_remitente = AppEnvironment.MiUsuario.id_usuario,
                    mensaje = TextToSend,
                    id_pedido = chat.id_pedido,
                    latitud = latitud,
                    longitud = longitude
                };

                // Every member of the chat is listed as a recipient of the message.
                foreach (var item in chat.integrantes)
                {
                    mensaje.Integrantes.Add(new IntegranteInfo()
                    {
                        id_chat = chat.id_chat,
                        id_usuario = item.ID
                    });
                }
                // The input is cleared before the request is awaited, so failed text is not
                // restored.
                TextToSend = string.Empty;
                transaccion = await CoreController.SendMessage(mensaje);
            } else
            {
                var mensaje = new ChatMensajeRegistro()
                {
                    id_chat = chat.id_chat,
                    id_remitente = AppEnvironment.MiUsuario.id_usuario,
                    mensaje = TextToSend,
                    latitud = latitud,
                    longitud = longitude
                };

                foreach (var item in chat.integrantes)
                {
                    mensaje.Integrantes.Add(new IntegranteInfo()
                    {
                        id_chat = chat.id_chat,
                        id_usuario = item.ID
                    });
                }
                TextToSend = string.Empty;
                transaccion = await CoreController.SendMsjServicio(mensaje);
            }     
            
            // Coordinates are cleared only on success. After a failure they stay set and go out
            // with the next message.
            if (TransactionExtension.IsSuccess(transaccion))
            {
                latitud = null;
                longitude = null;
            }
            

            // Reloads whether or not the send succeeded.
            DownloadMessages(chat);
        }

        /// <summary>
        /// Downloads the chat's messages from page 0, normalises each one, and caches the new ones.
        /// Whatever the download result, the list is then rebuilt from the cache.
        /// </summary>
        public async void DownloadMessages(ViewCellChat chat)
        {
            GetLastMessage();
            var transaccion = await InformacionController.GetMessages(chat.id_chat, 0);

            if (TransactionExtension.IsSuccess(transaccion))
            {
                var MessageShow = new List<int>();
                foreach (var mensaje in transaccion.Result)
                {
                    // For the user's own messages the photo is the default icon when none is set.
                    // A manually registered user gets a path relative to APIService.URL, and
                    // anyone else gets the stored value as is.
                    if (mensaje.id_remitente == AppEnvironment.MiUsuario.id_usuario)
                    {
                        mensaje.user = "Cliente";
                        mensaje.fotoRemitente = AppEnvironment.MiUsuario.foto == null ? "ic_userdef.png" :
                                                    AppEnvironment.MiUsuario.registroManual ? APIService.URL + "/" + AppEnvironment.MiUsuario.foto : AppEnvironment.MiUsuario.foto;
                    }

                    // Server times are converted to local time before they are cached.
                    mensaje.fechaCreacion = mensaje.fechaCreacion.ToLocalTime();

                    if (mensaje.tipoUsuarioRemitente.Contains("Admin"))
                    {
                        // For example, "Admin Soporte" becomes "Soporte".
                        mensaje.tipoUsuarioRemitente = mensaje.tipoUsuarioRemitente.Replace("Admin ", "");
                    }

                    // When a business name is present, it is shown in place of the sender's name.
                    if (!string.IsNullOrEmpty(mensaje.nombreNegocio))
                    {
                        mensaje.nombreRemitente = mensaje.nombreNegocio;
                    }

                    // Messages already cached by ID are not overwritten, so their earlier stored
                    // values remain.
                    SaveMessages(mensaje);
                    MessageShow.Add(mensaje.ID);
                }
                // Every downloaded ID is marked seen, including IDs that were already cached.
                await CoreController.SetVistoMsjs(MessageShow);

                if (FromPush)
                {
                    string msj = "UpdateView";
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send(msj, "UpdateIconChat");
                    });
                }
            }
            // Also runs after a failed download, so cached messages are still shown.
            GetMessages();
        }

        /// <summary>
        /// Inserts the message only when no cached record has the same ID.
        /// </summary>
        private void SaveMessages(ChatMensajesInfo mensaje)
        {
            var MessageExist = ChatMensajesInfoDAO.Instance.Collection.FindOne(x => x.ID == mensaje.ID);
            if (MessageExist == null)
            {
                ChatMensajesInfoDAO.Instance.Collection.Insert(mensaje);
            }
        }

        /// <summary>
        /// Loads the whole message collection, across all chats, and returns the ID of its last
        /// record. Returns 0 when the collection is empty.
        /// </summary>
        int GetLastMessage()
        {
            var messagesCount = ChatMensajesInfoDAO.Instance.Collection.FindAll().ToList();
            if (messagesCount.Count > 0)
            {
                return messagesCount[messagesCount.Count - 1].ID;
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds Messages from the cached records for this chat, adding absolute URLs and
        /// display flags. Any exception is swallowed and can leave the list partly rebuilt.
        /// </summary>
        void GetMessages()
        {
            try
            {
                // Skip 0 and limit int.MaxValue return every cached record for the chat.
                var messages = ChatMensajesInfoDAO.Instance.Collection.Find(x => x.id_chat == chat.id_chat, 0, int.MaxValue).ToList();

                // With no cached records the current list is left as it is instead of being
                // cleared.
                if (messages.Count > 0)
                {
                    Messages.Clear();
                    foreach (var mensaje in messages)
                    {
                        // After Clear, this only filters repeats within this batch, based on
                        // ChatMensajesInfo equality.
                        if (!Messages.Contains(mensaje))
                        {
                            // Own messages repeat the photo rule from DownloadMessages. Other
                            // senders' photos are treated as paths relative to APIService.URL.
                            mensaje.fotoRemitente = mensaje.id_remitente == AppEnvironment.MiUsuario.id_usuario ? AppEnvironment.MiUsuario.foto == null ? "ic_userdef.png" :
                                                                   AppEnvironment.MiUsuario.registroManual ? APIService.URL + "/" + AppEnvironment.MiUsuario.foto : AppEnvironment.MiUsuario.foto :
                                                                    APIService.URL + "/" + mensaje.fotoRemitente;

                            if (mensaje.files != null && mensaje.files.Count > 0)
                            {
                                // For each attached file, the message gets that file's absolute
                                // URL and is flagged as a photo. It is added to the list, and the
                                // file path is upserted into the chat image store under the
                                // message and chat IDs.
                                foreach (var file in mensaje.files)
                                {
                                    mensaje.file = APIService.URL + "/" + file.fileUrl;
                                    mensaje.IsPhoto = true;
                                    Messages.Add(mensaje);
                                    lista.ScrollToLast();
                                    ChatImagesDAO.Instance.Collection.Upsert(new PhotoChats()
                                    {
                                        idMessage = mensaje.ID,
                                        idChat = mensaje.id_chat,
                                        Photo = file.fileUrl
                                    });
                                }
                            }
                            else
                            {
                                // A message with a latitude is shown as an underlined location
                                // entry.
                                if (mensaje.latitud != null)
                                {
                                    mensaje.IsPosition = true;
                                    mensaje.textDecoration = TextDecorations.Underline;
                                    lista.ScrollToLast();
                                    Messages.Add(mensaje);
                                }
                                else
                                {
                                    lista.ScrollToLast();
                                    Messages.Add(mensaje);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the gate for one capture and shows a bottom sheet offering camera, gallery or
        /// cancel. Each option runs its own handler without awaiting it.
        /// </summary>
        private async void TakePhotoAsync()
        {
            takePhotoIsEnabled = true;
            var config = new ActionSheetConfig().SetUseBottomSheet(true);
            config.Message = "Opciones";
            config.Title = "Escoge una opción";
            config.SetCancel("Cancelar");
            config.Add("Cámara", () => OpenCamera(), icon: "camera_icon.png");
            config.Add("Galería", () => OpenGalery(), icon: "photo_icon.png");
            UserDialogs.Instance.ActionSheet(config);
        }

        /// <summary>
        /// Checks camera permission first and offers the settings screen if it is missing. After
        /// that a capture needs the gate that TakePhotoAsync opened.
        /// </summary>
        private async void OpenCamera()
        {
            PermissionStatus status = await Methods.RequestAsync_Fixed<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                if (await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", $"Entra a los permisos de la aplicación y activa la cámara.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }

            if (!takePhotoIsEnabled)
            {
                return;
            }

            takePhotoIsEnabled = false;
            CameraIsOpen = true;
            // The media plugin is initialised before the camera is used.
            await CrossMedia.Current.Initialize();

            mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Profile",
                Name = $"{DateTime.Now:ddMyyyy_HHmmss}profilePhoto.png",
                PhotoSize = PhotoSize.Medium
            });

            // A cancelled capture returns null and nothing is sent.
            if (mediaFile != null)
            {
                SendImage(mediaFile);
            }

        }

        /// <summary>
        /// Reads the whole photo into memory and uploads it under an "IMG_" name stamped with the
        /// current time. On success it posts a message that references the uploaded file.
        /// </summary>
        private async void SendImage(MediaFile mediaFile)
        {
            CameraIsOpen = false;
            string nombre = DateTime.Now.ToString("ddMyyyy_HHmmss");
            byte[] array = File.ReadAllBytes(mediaFile.Path);
            var transaction = await ArchivosController.SendImageChat("IMG_" + nombre + ".png", array);

            // The outer transaction reports the request and the inner one reports the upload. The
            // inner Result is the stored file path that is placed in files.
            if (TransactionExtension.IsSuccess(transaction) && TransactionExtension.IsSuccess(transaction.Result))
            {
                // The message has no text or coordinates. It always goes through
                // CoreController.SendMessage, whatever the chat's service type.
                var mensaje = new ChatMensajeNuevo()
                {
                    id_chat = chat.id_chat,
                    id_remitente = AppEnvironment.MiUsuario.id_usuario,
                    id_pedido = chat.id_pedido,
                    files = new string[] { transaction.Result.Result }
                };

                foreach(var item in chat.integrantes)
                {
                    mensaje.Integrantes.Add(new IntegranteInfo()
                    {
                        id_chat = chat.id_chat,
                        id_usuario = item.ID
                    });
                }
                await CoreController.SendMessage(mensaje);
                // Reloads after posting without checking the post result. Nothing is reloaded if
                // the upload fails.
                DownloadMessages(chat);
            }
        }

        /// <summary>
        /// Same permission and gate steps as OpenCamera, but it picks from the gallery without
        /// calling Initialize first.
        /// </summary>
        private async void OpenGalery()
        {

            PermissionStatus status = await Methods.RequestAsync_Fixed<Permissions.Photos>();
            if (status != PermissionStatus.Granted)
            {
                if (await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la geleria.", $"Entra a los permisos de la aplicación y activa la galería.", "Ir a Configuración", "Ahora no"))
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                }
                return;
            }
            if (!takePhotoIsEnabled)
            {
                return;
            }

            takePhotoIsEnabled = false;
            CameraIsOpen = true;

            // Returns null when the user cancels, in which case nothing is uploaded.
            mediaFile = await CrossMedia.Current.PickPhotoAsync();
            if (mediaFile != null)
            {
                SendImage(mediaFile);
            }
        }




    }
}
