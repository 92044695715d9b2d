/*
 * Shows a chat photo popup bound to a gallery view model for the given chat and message, and
 * closes it on tap.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Velnobex.ViewModels;
using Xamarin.Forms;

namespace Velnobex.Views.Chat
{
    public partial class PopUpShowPhotoChat : PopupPage
    {
        private bool CloseAction;

        public PopUpShowPhotoChat(int id_chat, int idMessage)
        {
            InitializeComponent();
            BindingContext = new GalleryPhotosChatViewModel(id_chat, idMessage);

        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The flag makes repeat taps do nothing, so the page is removed only once even
                // while that removal is still awaited.
                if(CloseAction == false)
                {
                    CloseAction = true;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
