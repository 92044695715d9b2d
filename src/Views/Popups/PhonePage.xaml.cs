/*
 * Shows a popup that asks for a phone number, checks it locally, then sends it with the current
 * user's id to UsuariosController.CambioTelefono. When the server accepts it, a CodePhone popup
 * opens with the returned id. When CodePhone reports the update, this page closes itself and
 * raises its own event.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Resources;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.Clases.Methods;

namespace Velnobex.Views.Popups
{
    [XamlFilePath("Views/Popups/PhonePage.xaml")]
    public partial class PhonePage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public delegate void UpdatedNumber();
        /// <summary>
        /// Raised only after the CodePhone popup opened by this page reports success.
        /// </summary>
        public event UpdatedNumber UpdatedNumberEvent;
        CodePhone codePhone;
        string message;

        public PhonePage(string mesaage = null)
        {
            this.message = mesaage;
            InitializeComponent();
        }

        /// <summary>
        /// Wired to CodePhone's event. Removes this popup without awaiting, then notifies
        /// subscribers.
        /// </summary>
        private void CodePhone_UpdatedNumberEvent()
        {
            PopupNavigation.Instance.RemovePageAsync(this, true);
            UpdatedNumberEvent?.Invoke();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void Continue_Clicked(object sender, EventArgs e)
        {
            // Created before the try so the same instance can be removed at the end.
            Rg.Plugins.Popup.Pages.PopupPage loader = Loader();
            try
            {
                if (string.IsNullOrEmpty(entryNumero.Text)) // primero se valida que haya ingresado sus datos
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa un número de teléfono", Type.Error, false));
                    return;
                }

                // Every character must be a digit, so "55a1234567" or a number with spaces stops
                // here.
                if (!entryNumero.Text.ToCharArray().All(char.IsDigit))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Caracteres inválidos.", Type.Error, false));
                    return;

                }

                // Only a minimum is checked: 9 digits fail, 10 or more pass.
                if (entryNumero.Text.Length < 10)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El número de teléfono debe contener 10 dígitos.", Type.Error, false));
                    return;
                }

                //validar numero
                PopupNavigation.Instance.PushAsync(loader, true);
                // The outer Transaction tells whether the call succeeded. The inner one carries
                // the server's verdict, and its Result is the id that CodePhone needs.
                Clases.Transaction<Clases.Transaction<string>> response = await UsuariosController.CambioTelefono($"{Clases.AppEnvironment.MiUsuario.id_usuario}", entryNumero.Text.Trim());
                if (response.IsSuccess())
                {
                    if (response.Result.IsSuccess())
                    {
                        string id = response.Result.Result;
                        codePhone = new CodePhone(id, entryNumero.Text.Trim());
                        codePhone.UpdatedNumberEvent += CodePhone_UpdatedNumberEvent;
                        await PopupNavigation.Instance.PushAsync(codePhone, true);
                    }
                    else if (response.Result.StatusCode == 1505) 
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(response.Result.Log, Type.Warning, false));

                }               
            }
            catch (Exception ex)
            {
                // Errors are only logged with device info. No alert is shown.
                await CoreController.SendLogError(Clases.Methods.GetInfoDevice($"{ex.Message}", "PhonePage.xaml.cs", "Continue_clicked"));
            }
            // The early returns happen before the loader is pushed, so reaching here covers every
            // case where it was shown.
            PopupNavigation.Instance.RemovePageAsync(loader, true);
        }
    }
}
