/*
 * Chat cell for incoming messages: tapping a photo opens it in a popup, and tapping a location
 * label opens the device map app. The photo command is built in the constructor, and a flag stops
 * a second popup while one push is still awaited. A location tap finds the message by the label's
 * AutomationId and starts driving navigation. Any exception in either handler is caught and
 * dropped.
 */
using System;
using System.Linq;
using System.Windows.Input;
using FFImageLoading;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Velnobex.DAO;
using Velnobex.Views.Chat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InconmingViewCell : ViewCell
    {
        /// <summary>
        /// Set only while a popup push is being awaited, so rapid taps don't stack popups.
        /// </summary>
        bool OpenGalleryAction;
        ICommand openPhotoCommand;
        public ICommand OpenPhotoCommand
        {
            get => openPhotoCommand;
            set
            {
                // Assigning the same command again raises no change notification.
                if (Equals(openPhotoCommand, value))
                {
                    return;
                }
                openPhotoCommand = value;
                OnPropertyChanged(nameof(OpenPhotoCommand));
            }
        }
        public InconmingViewCell()
        {
            InitializeComponent();
            OpenPhotoCommand = new Command(OpenPhoto);
        }

        async void OpenPhoto(object obj)
        {
            try
            {
                var photo = obj as Models.ChatMensajesInfo;

                // A command parameter that isn't a ChatMensajesInfo is ignored.
                if (photo == null) return;

                if (!OpenGalleryAction)
                {
                    OpenGalleryAction = true;
                    await PopupNavigation.Instance.PushAsync(new PopUpShowPhotoChat(photo.id_chat, photo.ID));
                    OpenGalleryAction = false;
                }
            }
            catch (Exception)
            {
                // Clearing the flag after a failed push keeps later taps working.
                OpenGalleryAction = false;
            }
        }

        //Abrir geolocalizacion
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var topp = sender as Label;
                if (topp != null)
                {
                    // AutomationId must be the message ID as an integer; a non-numeric value or no
                    // matching message throws, and the catch below ends the tap silently.
                    var items = ChatMensajesInfoDAO.Instance.Collection.Find(x => x.ID == Convert.ToInt32(topp.AutomationId)).First();
                    if (items != null)
                    {
                        // latitud and longitud are nullable; a missing coordinate throws here and
                        // is caught.
                        var location = new Location(items.latitud.Value, items.longitud.Value);
                        var options = new MapLaunchOptions { Name = "Maps", NavigationMode = NavigationMode.Driving };

                        await Map.OpenAsync(location, options);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
