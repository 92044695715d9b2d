/*
 * Lets a guest user dismiss this popup or leave guest mode for sign-up. Tapping only closes the
 * popup. The login button clears the guest flag, then on the main thread pushes a login page,
 * strips every other page from the main navigation stack, and pushes account creation on top
 * before closing all popups.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Clases;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpInvitado : PopupPage
    {
        public PopUpInvitado()
        {
            InitializeComponent();
        }


        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        private void btnLogin_Clicked(object sender, EventArgs e)
        {
            AppEnvironment.UserInvitado = false;
            LoginPage loginPage = new LoginPage();

            // clear all
            Device.BeginInvokeOnMainThread(async () =>
            {
                await this.Navigation.PushAsync(loginPage);
                // ToList snapshots the stack so pages can be removed while looping; any failed
                // removal is ignored and the loop continues.
                foreach (var page in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                {
                    if (page != loginPage)
                    {
                        try
                        {
                            Application.Current.MainPage.Navigation.RemovePage(page);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Pushed after the cleanup, so going back from account creation lands on the login
                // page.
                await this.Navigation.PushAsync(new CreateAccountV2());
                // Popups close last, once the new stack is in place.
                await PopupNavigation.Instance.TryPopAllAsync();
            });
        }
    }
}
