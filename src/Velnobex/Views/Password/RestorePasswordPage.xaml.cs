/*
 * Sets a new password using the email and recovery code received at construction. The first entry
 * must be non-blank and equal to the confirmation entry, or a warning popup appears. Behind a
 * loader, the code, email and new password are then sent with the partner id. Success shows a
 * confirmation popup and returns to the root page; failure shows the inner or outer log, and
 * exceptions are logged. Once shown, the loader is removed on every path.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Password
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestorePasswordPage : ContentPage
    {
        string correo;
        string code;

        public RestorePasswordPage(string correo, string code)
        {
            this.correo = correo;
            this.code = code;
            InitializeComponent();
        }

        // Guarda la nueva contraseña con el código validado y regresa al inicio de sesión
        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryContraseña.Text))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese una contraseña", Type.Warning, false), true);
                return;
            }
            // Only the first entry is checked for blanks, but the exact comparison means a passing
            // confirmation is identical and so also non-blank.
            if (entryContraseña.Text != entryConfirmContraseña.Text)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Las contraseñas no coinciden", Type.Warning, false), true);
                return;
            }
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                // IdSocio is read from AppEnvironment at save time, not when the page was built.
                var result = await UsuariosController.RecoverPassword(new UsuarioRecuperacion { codigo = code, correo = correo, nuevaContraseña = entryContraseña.Text }, AppEnvironment.IdSocio);
                if (result.IsSuccess() && result.Result.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Contraseña actualizada correctamente", Type.Success, false), true);
                    await Navigation.PopToRootAsync();
                }
                else await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Result?.Log ?? result.Log, Type.Error, false), true);
            }
            catch (Exception error)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, nameof(RestorePasswordPage) + ".xaml.cs", nameof(Save_Clicked)));
            }
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        // Regresa a la página anterior
        private async void Cancel_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
