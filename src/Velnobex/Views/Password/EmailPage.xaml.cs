/*
 * Starts password recovery. The entered email is trimmed and checked for presence and then format,
 * with each failure shown as a warning popup. While a loader shows, the server is asked for a
 * recovery code, and a non-empty code opens the code entry page with that code and the email.
 * Otherwise the server or transport log is shown as an error, and exceptions are logged.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Password
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPage : ContentPage
    {
        public EmailPage()
        {
            InitializeComponent();
        }

        // Pide el código de recuperación para el correo y abre la página donde se escribe
        private async void Continue_Clicked(object sender, EventArgs e)
        {
            string correo = entryCorreo.Text?.Trim();
            if (string.IsNullOrWhiteSpace(correo))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un correo electrónico", Type.Warning, false), true);
                return;
            }
            if (!Methods.IsEmail(correo))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("El formato del correo electrónico no es valido", Type.Warning, false), true);
                return;
            }
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                var result = await UsuariosController.RecoverPassword(correo);
                // Both the call and a non-empty inner result are required; the error message
                // prefers the inner log, then the outer one.
                if (result.IsSuccess() && !string.IsNullOrEmpty(result.Result.Result))
                    await Navigation.PushAsync(new CodeSecurityPage(true, result.Result.Result, null, correo));
                else await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Result?.Log ?? result.Log, Type.Error, false), true);
            }
            catch (Exception error)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, nameof(EmailPage) + ".xaml.cs", nameof(Continue_Clicked)));
            }
            // This sits after the try/catch, so the loader also closes when an exception was
            // logged.
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        // Regresa a la página anterior
        private async void Cancel_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
