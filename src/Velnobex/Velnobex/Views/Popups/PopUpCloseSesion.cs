/*
 * Logs the user out when the popup is tapped. It clears preferences and the stored "pass" entry,
 * closes all popups and pushes a new login page. It then removes every other page, leaving the
 * login page as the only page on the stack. Meanwhile, the server logout runs, and session state,
 * local collections and the singleton are cleared.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LiteDB;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Singleton;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpCloseSesion : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set on the first tap and never reset, so later taps on this popup instance do nothing.
        /// </summary>
        bool close;
        public PopUpCloseSesion() { InitializeComponent(); }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!close)
            {
                close = true;
                Preferences.Clear();
                SecureStorage.Remove("pass");

                Device.BeginInvokeOnMainThread(async () =>
                {
                    PopupNavigation.PopAllAsync(true);

                    LoginPage loginPage = new LoginPage();
                    // The login page is pushed before the loop below, so it is already on the
                    // stack when the other pages are removed.
                    await Application.Current.MainPage.Navigation.PushAsync(loginPage);

                    // CleanAppData is not awaited, so its server logout and data clearing run
                    // while the loop below removes pages.
                    CleanAppData();
                    // ToList copies the stack, so removing pages does not change the collection
                    // being iterated.
                    foreach (var item in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                    {
                        if (item != loginPage)
                        {
                            try
                            {
                                Application.Current.MainPage.Navigation.RemovePage(item);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                });
            }
        }

        async Task LogOut()
        {
            // Guests end their session by token, while registered users log out with their stored
            // email and password.
            if (AppEnvironment.UserInvitado)
            {
                AppEnvironment.UserInvitado = false;
                await Controller.UsuariosController.DeleteSesionOfInvited(AppEnvironment.LogInCliente.MiSesion.Token);
            }
            else
                await Controller.UsuariosController.LogOut(new UsuarioLogOut { correo = AppEnvironment.MiUsuario.Usuario.correo, contraseña = AppEnvironment.MiUsuario.Usuario.contraseña });
        }

        private async void CleanAppData()
        {
            // Awaited first because LogOut reads AppEnvironment values that the lines below set to
            // null.
            await LogOut();

            App.IsLogediOS = false;

            Preferences.Clear();
            SecureStorage.Remove("pass");
            AppEnvironment.LogInCliente = null;

            AppEnvironment.TimelinePedido = null;
            AppEnvironment.MiUsuario = null;
            AppEnvironment.UserInvitado = false;

            //Tables persistences
            ProductoDAO.Instance.Collection.Delete(Query.All());
            // Query.All matches every document, so each collection is emptied.
            ClienteDAO.Instance.Collection.Delete(Query.All());
            ChatMensajesInfoDAO.Instance.Collection.Delete(Query.All());
            ComboShoppingCarDAO.Instance.Collection.Delete(Query.All());
            ComplementosDAO.Instance.Collection.Delete(Query.All());
            DescuentoShoppingCarDAO.Instance.Collection.Delete(Query.All());
            SucursalCarritoDAO.Instance.Collection.Delete(Query.All());

            SingletonClass.getInstance.Clean();
        }
    }
}
