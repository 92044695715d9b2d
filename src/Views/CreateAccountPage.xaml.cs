/*
 * Code-behind for a sign-up page that checks the form fields, shows an error popup for the first
 * problem it finds, opens legal pages in the browser, reads the location permission status and
 * checks a reference code when its field loses focus. Some handlers send their exceptions to
 * CoreController.SendLogError, tagged with the file and method name. The _onboarding flag changes
 * what the back button does, and ValidCode holds the outcome of the latest successful
 * reference-code check.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Velnobex.Clases;
using Velnobex.Views.Popups;
using Velnobex.Controller;
using Plugin.Permissions;
using Velnobex.Helpers;
using Plugin.Permissions.Abstractions;

namespace Velnobex.Views
{    
    public partial class CreateAccountPage : ContentPage
    {
        /// <summary>
        /// Returns true when a field fails a check. Fields are checked in a fixed order: email,
        /// password, phone, name, then phone length. Only the first failure shows a popup.
        /// </summary>
        async Task<bool> IsValuesNull()
        {
            try
            {
                if (string.IsNullOrEmpty(entryCorreo.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un correo electrónico", Popups.Type.Error), true);
                    return true;
                }
                else if (string.IsNullOrEmpty(entrycontraseña.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese una contraseña", Popups.Type.Error), true);
                    return true;
                }
                else if (string.IsNullOrEmpty(entryNumeroTelefono.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un número de teléfono", Popups.Type.Error), true);
                    return true;
                }
                else if (string.IsNullOrEmpty(entryNombre.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un nombre",Popups.Type.Error), true);
                    return true;
                }
                else if (entryNumeroTelefono.Text.Length < 10)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El número de teléfono debe contener 10 dígitos",Popups.Type.Error), true);
                    return true;
                }
            }
            catch (Exception error)
            {
                // After logging, control falls through to return false, so the caller sees the
                // form as valid.
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, "CreateAccount.xaml.cs", "IsValuesNull"));
            }
            return false;

        }
        protected override bool OnBackButtonPressed()
        {
            if (_onboarding)
            {
                // Pushing the login page before this page is removed leaves the login page as the
                // visible page.
                Navigation.PushAsync(new LoginPage());
            }
            Navigation.RemovePage(this);
            // Negates the base result, so the press counts as handled whenever the base reports it
            // unhandled.
            return !base.OnBackButtonPressed();
            
        }
        async void TapGestureRecognizer_Tapped_Privacidad(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The exception is logged here because an async void handler has no caller that
                // could await it.
                await Utils.OpenBrowser("https://www.app-site.example/aviso-de-privacidad.html");
            }
            catch (Exception error)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, "CreateAccount.xaml.cs", "TapGestureRecognizer_Tapped_Privacidad"));
            }
        }

        async void TapGestureRecognizer_Tapped_Terminos(System.Object sender, System.EventArgs e)
        {
            try
            {
                await Utils.OpenBrowser("https://www.app-site.example/terminos-y-condiciones-cliente.html");
            }
            catch (Exception error)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, "CreateAccount.xaml.cs", "TapGestureRecognizer_Tapped_Terminos"));
            }
        }
        async Task<bool> IsLocationGrated()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
            // Any status other than Granted gives false. No permission request is made here.
            if (status != PermissionStatus.Granted)
            {
                return false;
            }
            return true;
        }

        async void entryReferenceCode_Unfocused(object sender, FocusEventArgs e)
        {
            var result = await InformacionController.ValidateReferenceCode(entryReferenceCode.Text, AppEnvironment.IdSocio);
            // If the call is not successful, ValidCode keeps its earlier value and no toast is
            // shown.
            if (result.IsSuccess())
            {
                Methods.Toast(result.Result.Log);
                // A successful response with any status code other than 200 marks the code as
                // invalid.
                if (result.Result.StatusCode.Equals(200))
                {
                    ValidCode = true;
                }
                else
                {
                    ValidCode = false;
                }
            }
        }
    }
}
