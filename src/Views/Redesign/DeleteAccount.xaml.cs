/*
 * Shows a page where the signed-in user either asks for account deletion or reactivates an
 * inactive account, chosen by the user's status read once at construction. The constructor loads a
 * server message for that status and fills the label and button text. For status 2 it also fills
 * in the deletion date and hides the password field. The button handler sends the unsubscribe or
 * reactivate request. On success it updates the shared user status, shows a popup and pops the
 * page. Exceptions from either path are sent to the error log.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Velnobex.Clases;
using Velnobex.Controller;

using Rg.Plugins.Popup.Services;
using Velnobex.Views.Popups;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccount : ContentPage
    {
        /// <summary>
        /// Copied from the shared user only once, in the constructor, so it keeps its value while
        /// the page is open even after the handler writes a new status to the shared user.
        /// </summary>
        int statusCli; //1 = activo, 2 = inactivo      
        /// <summary>
        /// Re-entry guard for Button_Clicked: set while a request runs so repeated taps during the
        /// awaits are ignored, and cleared on each exit path.
        /// </summary>
        bool clickAction;

        public DeleteAccount()
        {
            InitializeComponent();

            statusCli = AppEnvironment.MiUsuario.status;

            // GetMsg is async void and not awaited, so the page can appear before the message and
            // button text arrive.
            GetMsg();

        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            Image img = sender as Image;

            // Flips masking on each tap; masked text gets the ic_visible_pass icon and shown text
            // gets ic_hidden_pass.
            entryContraseña.IsPassword = !entryContraseña.IsPassword;

            if (entryContraseña.IsPassword)
            {
                img.Source = "ic_visible_pass";
            }
            else
            {
                img.Source = "ic_hidden_pass";
            }

        }

        private async void Button_Clicked(object sender, EventArgs e)
        {

            try
            {

                if (clickAction) return;
                clickAction = true;

                // A status other than 1 or 2 skips both branches and only resets the guard.
                if (statusCli == 1)
                {
                    //cuenta activa
                    if(string.IsNullOrEmpty(entryContraseña.Text) || string.IsNullOrWhiteSpace(entryContraseña.Text))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese la contraseña", Type.Warning, false), true);
                        // Reset here because this early return skips the reset at the end of the
                        // try block.
                        clickAction = false;
                        return;
                    }

                    // Only the deletion path sends the password; reactivation sends just the user
                    // id.
                    var log = await UsuariosController.UnsubscribeClient(AppEnvironment.MiUsuario.id_usuario, entryContraseña.Text.ToString());

                    if (log.Result.Result == true)
                    {

                        //todo bien
                        AppEnvironment.MiUsuario.status = 2;

                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Solicitud de eliminación enviada correctamente", Type.Success, false), true);

                        await Navigation.PopAsync();

                    }
                    else
                    {
                        //error                   

                        await PopupNavigation.Instance.PushAsync(new AlertDialog(log.Result.Log, Type.Error, false), true);

                    }

                }
                else if(statusCli == 2)
                {
                    //cuenta inactiva
                    //reactiva

                    var log = await UsuariosController.ReactivateClient(AppEnvironment.MiUsuario.id_usuario);

                    if (log.Result.Result == true)
                    {

                        //todo bien
                        AppEnvironment.MiUsuario.status = 1;

                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Cuenta reactivada correctamente", Type.Success, false), true);

                        await Navigation.PopAsync();

                    }
                    else
                    {
                        //error                   

                        await PopupNavigation.Instance.PushAsync(new AlertDialog(log.Result.Log, Type.Error, false), true);

                    }

                }

                clickAction = false;

            }
            catch (Exception ex)
            {
                //enviar log
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DeleteAccount.xaml.cs", "TapClicButton"));
                // Clears the guard so the button works again after an exception; no popup is shown
                // in this case.
                clickAction = false;
            }
        }

        private async void GetMsg()
        {
            try
            {
                //obtiene definición del mensaje
                var log = await InformacionController.GetMsgUnsuscribe(statusCli);

                if(statusCli == 1)
                {
                    //cuenta activa
                    //se elimina configuración

                    var text = log.Result.Result;

                    // Each period becomes a period plus a blank line, so "A. B." shows as "A." and
                    // "B." in separate paragraphs.
                    text = text.Replace(".", ".\n\n");

                    lblMsg.Text = text;
                    btnDel.Text = "Eliminar cuenta";
                }
                else
                {
                    //cuenta inactiva
                    //se reactiva

                    //se obtiene la fecha

                    var date = await UsuariosController.DateEliminationAccount(AppEnvironment.MiUsuario.id_usuario);

                    var text = log.Result.Result;

                    text = text.Replace(".", ".\n\n");
                    // The date is inserted after the period split, so periods inside the date text
                    // are not turned into paragraph breaks.
                    text = text.Replace("{DATE}", date.Result.Result);

                    lblMsg.Text = text;
                    btnDel.Text = "Reactivar cuenta";

                    //ocultar contraseña
                    entryContraseña.IsVisible = false;
                    // The password label and frame are hidden along with the entry because
                    // reactivation sends no password.
                    lblContraseña.IsVisible = false;
                    frmPass.IsVisible = false;
                }


            }
            catch (Exception ex)
            {
                //enviar log
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DeleteAccount.xaml.cs", "GetMsg"));
            }
        }

    }
}
