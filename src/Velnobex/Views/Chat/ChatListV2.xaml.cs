/*
 * Shows a popup with the client's chat list and a shortcut to a support contact on WhatsApp. The
 * constructor sets a ChatListV2ViewModel as binding context, builds the back and WhatsApp
 * commands, starts an unawaited lookup of support contacts for the address coordinates, and
 * subscribes to "RefreshListChats" messages that reload the view model. OnAppearing also reloads
 * the list, and OnDisappearing removes the subscription. Choosing a row pushes a ChatPage and
 * closes this popup. When that chat disappears, the list reloads and selection is enabled again.
 * Boolean flags block repeated taps on each action.
 */
using System;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatListV2 : PopupPage
    {

        #region Variables
        private ICommand _BackCommand;
        private ICommand _OpenWhatsAppCommand;

        /// <summary>
        /// Backing field for HasContactNumber; it stays false until a contact lookup finds a
        /// non-blank number.
        /// </summary>
        private bool _hasSupportContact = false;

        private ChatListV2ViewModel _ViewModel;

        /// <summary>
        /// Set only by GetContact; OpenWhatsApp dials _contacto instead.
        /// </summary>
        string telefonoContacto;

        /// <summary>
        /// Set when a row is chosen; cleared only when the opened chat disappears or when opening
        /// it throws.
        /// </summary>
        private bool OpenChtaAction = false;

        /// <summary>
        /// Only ever set to true, so this popup is removed at most once per instance.
        /// </summary>
        private bool BackAction = false;
        /// <summary>
        /// Cleared at the end of OpenWhatsApp, which runs synchronously, so it only blocks re-entry
        /// during a call.
        /// </summary>
        private bool OpenWhatsAppAction = false;

        /// <summary>
        /// Support contact of type 2 found by GetContactList; OpenWhatsApp reads its prefijo and
        /// numero.
        /// </summary>
        ContactoSoporte _contacto;
        DireccionCliente direccion;

        public ICommand BackCommand
        {
            get => _BackCommand;
            set
            {
                // Skipping an equal value avoids a needless change notification.
                if (Equals(_BackCommand, value))
                {
                    return;
                }

                _BackCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenWhatsAppCommand
        {
            get => _OpenWhatsAppCommand;
            set
            {
                if (Equals(_OpenWhatsAppCommand, value))
                {
                    return;
                }

                _OpenWhatsAppCommand = value;
                OnPropertyChanged();
            }
        }


        public bool HasContactNumber
        {
            get => _hasSupportContact;
            set
            {
                if (_hasSupportContact == value)
                {
                    return;
                }

                _hasSupportContact = value;
                OnPropertyChanged();
                // A null property name tells bindings that every property changed, so all of them
                // refresh.
                OnPropertyChanged(null);
            }
        }
        #endregion

        #region Main Methods

        public ChatListV2(DireccionCliente direccion)
        {
            this.direccion = direccion;
            InitializeComponent();
            // The same instance is kept in _ViewModel so the message listener and the lifecycle
            // handlers can reload it.
            BindingContext = _ViewModel = new ChatListV2ViewModel();
            BackCommand = new Command(Back);
            OpenWhatsAppCommand = new Command(OpenWhatsApp);
            // This async void call is not awaited, so the page shows before HasContactNumber is
            // set.
            GetContactList(direccion);
            NewMessagesListener();
        }


        private async void GetContactList(DireccionCliente direccion)
        {
            try
            {
                var response = await InformacionController.GetContactos((double)direccion.latitud, (double)direccion.longitud);
                // Both the outer call and its inner result must report success before the contact
                // list is read.
                if (response.IsSuccess() && response.Result.IsSuccess())
                {
                    var contactos = response.Result.Result;

                    // Find returns the first contact whose type id is 2, or null. The
                    // null-conditional then makes HasContactNumber false.
                    _contacto = contactos.Find(x => x.id_SoporteTipoContacto == 2);
                    HasContactNumber = !string.IsNullOrWhiteSpace(_contacto?.numero);
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and HasContactNumber keeps its current value.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "RequestPhone.xaml.cs", "GetContact"));
            }
        }

        private async void GetContact()
        {
            try
            {
                var response = await InformacionController.GetContact();
                if (response.IsSuccess() && response.Result.IsSuccess())
                {
                    telefonoContacto = response.Result.Result; ;
                    HasContactNumber = !string.IsNullOrWhiteSpace(telefonoContacto);
                }

            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "RequestPhone.xaml.cs", "GetContact"));
            }

        }
        private void OpenWhatsApp(object obj)
        {
            try
            {
                if (!OpenWhatsAppAction)
                {
                    OpenWhatsAppAction = true;
                    var prellenado = "Hola soy " + AppEnvironment.LogInCliente.MiUsuario.Usuario.nombre + ", tengo una duda.";
                    try
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            // Unescaping and then escaping yields single encoding. For example, a
                            // space becomes %20, and text that is already "%20" stays "%20" rather
                            // than becoming "%2520".
                            prellenado = Uri.EscapeDataString(Uri.UnescapeDataString(prellenado));
                        }
                        Xamarin.Forms.OpenWhatsApp.Chat.Open(_contacto.prefijo + _contacto.numero, prellenado);

                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // Fallback wa.me link. HttpUtility.UrlEncode turns spaces in the text
                            // into "+".
                            Device.OpenUri(new Uri("https://wa.me/" + _contacto.prefijo + _contacto.numero + "/?text=" + System.Web.HttpUtility.UrlEncode(prellenado)));
                        }
                        catch (Exception)
                        {
                            // The logged message comes from the first failure (ex), not from the
                            // failed fallback.
                            CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CodeSecurityV2.xaml.cs", "GoToWhatsApp_Tapped"));

                        }
                    }

                    OpenWhatsAppAction = false;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void NewMessagesListener()
        {
            try
            {
                // The subscription is tied to this page instance. A message from any string sender
                // reloads the list.
                MessagingCenter.Subscribe<string>(this, "RefreshListChats", (sender) =>
                {
                    _ViewModel.GetLoadInfo();
                });
            }
            catch (Exception ex)
            {
            }
        }

        private void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                // The removal task is discarded, so the back command returns without waiting for
                // the animation.
                _ = PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (!OpenChtaAction)
                {
                    OpenChtaAction = true;
                    // Clearing SelectedItem lets the same row be chosen again later. The
                    // ItemSelected event it raises is ignored because the flag is already set.
                    var user = ((ListView)sender).SelectedItem as ViewCellChat;
                    ((ListView)sender).SelectedItem = null;

                    if (user != null)
                    {
                        var chat = new ChatPage(user, false);
                        await this.Navigation.PushAsync(chat);
                        // The chat is pushed before this popup is removed. The Disappearing
                        // handler is attached only after both awaits finish.
                        await PopupNavigation.Instance.RemovePageAsync(this, true);
                        chat.Disappearing += Chat_Disappearing;
                    }
                }
            }
            catch (Exception ex)
            {
                // Resetting the flag here lets the user try another row after a failure.
                OpenChtaAction = false;
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ChatListV2.xaml.cs", "ListView_ItemSelected"));

            }
        }

        private void Chat_Disappearing(object sender, EventArgs e)
        {
            try
            {
                _ViewModel.GetLoadInfo();
                // Marks the chat list as the current view again after returning from a chat.
                App.Vista = "ChatList";
                OpenChtaAction = false;
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ChatListV2.xaml.cs", "Chat_Disappearing"));

            }
        }
        #endregion
        protected override void OnDisappearing()
        {
            // Removes the subscription made in the constructor, so "RefreshListChats" no longer
            // reloads this page.
            MessagingCenter.Unsubscribe<string>(this, "RefreshListChats");
            base.OnDisappearing();
        }

       


        protected override void OnAppearing()
        {
            // The list reloads every time the popup appears, not only on creation.
            _ViewModel.GetLoadInfo();
            App.Vista = "ChatList";
            base.OnAppearing();
        }


    }
}
