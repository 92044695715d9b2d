/*
 * Shows an outgoing chat message: it opens a photo popup through a command and opens the device
 * map app when a location label is tapped. The constructor sets OpenPhotoCommand so that invoking
 * it with a message runs OpenPhoto. The tap handler reads a message ID from the label's
 * AutomationId, looks up the stored message and opens driving navigation to its coordinates.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Velnobex.DAO;
using Velnobex.Views.Chat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingViewCell : ViewCell
    {
        /// <summary>
        /// Open ACTION
        /// </summary>
        public System.Windows.Input.ICommand OpenPhotoCommand
        {
            get { return _OpenPhotoCommand; }
            set
            {
                // Returning early on an equal value avoids raising a change notification when
                // nothing changed.
                if (object.Equals(_OpenPhotoCommand, value))
                    return;
                _OpenPhotoCommand = value;
                OnPropertyChanged("OpenPhotoCommand");
            }
        }
        private System.Windows.Input.ICommand _OpenPhotoCommand;
        private bool OpenGalleryAction = false;
        public OutgoingViewCell()
        {
            InitializeComponent();
            OpenPhotoCommand = new Command(OpenPhoto);
        }

        private async void OpenPhoto(object obj)
        {
            try
            {
                // A parameter that is not a ChatMensajesInfo is ignored.
                var info = obj as Models.ChatMensajesInfo;
                if (info == null)
                    return;
                // The flag blocks a second popup while one is still being pushed. It is cleared
                // when the push completes, or in the catch block if the push throws.
                if (!OpenGalleryAction)
                {
                    OpenGalleryAction = true;
                    await PopupNavigation.Instance.PushAsync(new Views.Chat.PopUpShowPhotoChat(info.id_chat, info.ID), true);
                    OpenGalleryAction = false;
                }

            }
            catch (Exception ex)
            {
                OpenGalleryAction = false;
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var label = sender as Label;
                if (label != null)
                {
                    // AutomationId must parse as an integer message ID. A parse failure or no
                    // match throws, the exception is caught below, and no map opens.
                    var mensaje = DAO.ChatMensajesInfoDAO.Instance.Collection.Find(x => x.ID == Convert.ToInt32(label.AutomationId), 0, int.MaxValue).First();
                    if (mensaje != null)
                    {
                        var location = new Xamarin.Essentials.Location((double)mensaje.latitud, (double)mensaje.longitud);
                        var options = new MapLaunchOptions { Name = "Maps", NavigationMode = NavigationMode.Driving };
                        await Xamarin.Essentials.Map.OpenAsync(location, options);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
