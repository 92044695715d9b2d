/*
 * Lets the signed-in client change their password. The save handler checks the entered current
 * password against the in-memory user record and requires a new password of at least 6 characters,
 * then shows a shared confirmation popup. That popup's Confirm event either dismisses it or runs
 * UpdateUser, which sends the account update and, on success, stores the new password locally
 * before closing the page. The App.isPageOpen flag stops repeated save taps from stacking popups.
 */
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPasswordPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused for every save attempt; its Confirm event is
        /// routed to Confirm_Confirm.
        /// </summary>
        private ConfirmDialog confirm;
        public EditPasswordPage()
        {
            InitializeComponent();
            confirm = Methods.ConfirmDialog("Su información será actualizada. ¿Desea continuar?");
            confirm.Confirm += Confirm_Confirm;
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Toggles masking of the current-password entry. While the text is masked, the icon is set
        /// to "ic_visible_pass".
        /// </summary>
        private void Password_Tapped(object sender, System.EventArgs e)
        {
            var image = sender as Image;
            entryActualContraseña.IsPassword = !entryActualContraseña.IsPassword;
            if (entryActualContraseña.IsPassword)
                image.Source = "ic_visible_pass";
            else
                image.Source = "ic_hidden_pass";
        }

        /// <summary>
        /// Same toggle as Password_Tapped, applied to the new-password entry.
        /// </summary>
        private void PasswordEdit_Tapped(object sender, System.EventArgs e)
        {
            var image = sender as Image;
            entryNuevaContraseña.IsPassword = !entryNuevaContraseña.IsPassword;
            if (entryNuevaContraseña.IsPassword)
                image.Source = "ic_visible_pass";
            else
                image.Source = "ic_hidden_pass";
        }

        private async void SaveButton_Clicked(object sender, System.EventArgs e)
        {
            // While the flag is true, taps are ignored. This method sets it, and the No branch of
            // Confirm_Confirm clears it.
            if (!App.isPageOpen)
            {
                App.isPageOpen = true;
                if (string.IsNullOrEmpty(entryActualContraseña.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Introduzca su contraseña actual", Views.Popups.Type.Warning), true);
                    return;
                }
                // Checks against the password held in the logged-in user record in memory; no
                // server call is made here.
                if (AppEnvironment.LogInCliente.MiUsuario.Usuario.contraseña != entryActualContraseña.Text)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Su contraseña actual es incorrecta.", Views.Popups.Type.Error), true);
                    return;
                }
                // For example, "abc12" (5 characters) is rejected and "abc123" passes.
                if (string.IsNullOrEmpty(entryNuevaContraseña.Text) || entryNuevaContraseña.Text.Length < 6)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La nueva contraseña debe tener al menos 6 caracteres", Views.Popups.Type.Warning), true);
                    return;
                }
                await PopupNavigation.Instance.PushAsync(confirm, true);
            }
        }

        async void Confirm_Confirm(Evento obj)
        {
            switch (obj)
            {
                case Evento.No:
                    await PopupNavigation.Instance.RemovePageAsync(confirm, true);
                    App.isPageOpen = false;
                    break;
                // The confirm popup stays open during the update and is removed only on the
                // success path.
                case Evento.Si:
                    UpdateUser();
                    break;
            }
        }

        async void UpdateUser()
        {
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader, true);
            // Only the password comes from the page. The date of birth is read from
            // AppEnvironment.MiUsuario, and the photo and phone number from the logged-in client
            // record.
            var cuentaCliente = new ConfiguracionCuentaCliente
            {
                contraseña = entryNuevaContraseña.Text,
                id_usuario = AppEnvironment.LogInCliente.MiUsuario.id_usuario,
                fechaNacimiento = AppEnvironment.MiUsuario.fechaNacimiento,
                foto = AppEnvironment.LogInCliente.MiUsuario.foto,
                celular = AppEnvironment.LogInCliente.MiUsuario.Usuario.celular
            };

            var result = await Controller.CoreController.UpdateAccount(cuentaCliente);
            // On success the new password is copied into the in-memory user and into SecureStorage
            // under "pass". On failure the server's result.Log text is shown.
            if (result.IsSuccess())
            {
                AppEnvironment.MiUsuario.fechaNacimiento = cuentaCliente.fechaNacimiento;
                AppEnvironment.MiUsuario.Usuario.contraseña = cuentaCliente.contraseña;
                await Xamarin.Essentials.SecureStorage.SetAsync("pass", cuentaCliente.contraseña);
                Navigation.RemovePage(this);
                PopupNavigation.Instance.RemovePageAsync(confirm, true);
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Datos actualizados correctamente", Views.Popups.Type.Success), true);
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Log, Views.Popups.Type.Error), true);
            }
            // Runs after either branch, so the loader pushed at the start is always dismissed.
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }
    }
}
