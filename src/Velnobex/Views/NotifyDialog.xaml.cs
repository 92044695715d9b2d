/*
 * Shows a popup with a message label and an image, and removes itself from the popup stack when
 * the close element is tapped.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.Notify
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotifyDialog : PopupPage
    {
        string message = string.Empty;
        string icon = string.Empty;


        public NotifyDialog(string message, string icon)
        {
            // Must run before the label and image are set, because it creates lblMessage and img
            // from the XAML.
            InitializeComponent();
            this.message = message;
            this.icon = icon;
            lblMessage.Text = this.message;
            // The icon string is converted implicitly to an ImageSource.
            img.Source = this.icon;
        }

        private void Close_Tapped(object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
