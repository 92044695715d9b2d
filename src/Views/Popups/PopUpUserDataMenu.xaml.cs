/*
 * Collects an email address and an optional phone number in a popup form, then hands them to the
 * handlers subscribed to sendInfoCliente. Tapping continue first requires the privacy checkbox. It
 * then checks that the email is present and well-formed and that any phone number has at least ten
 * characters, showing an error popup and stopping at the first failure. The close button notifies
 * each handler registered through ClosePopUp.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpUserDataMenu : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Guards against re-entry while validation awaits popups. It is reset on each failed check
        /// but stays true after a successful send, so later taps do nothing.
        /// </summary>
        bool ActionButton = false;
        public List<Action<Close>> actions = new List<Action<Close>>();
        public enum Close { Close }

        /// <summary>
        /// Custom accessors store handlers in the public list so that btnClose_Clicked can iterate
        /// over them.
        /// </summary>
        public event Action<Close> ClosePopUp
        {
            add { actions.Add(value); }
            remove { actions.Remove(value); }
        }

        public PopUpUserDataMenu()
        {
            InitializeComponent();
            ShowActionsEntry();
        }

        void ShowActionsEntry()
        {
            // Pressing return in the email field moves focus to the phone field.
            entryMail.NextEntry = entryTelefono;
            entryMail.ReturnKeyType = ReturnKeyTypes.Next;
        }

        string telefono;
        public event SendInfoCliente sendInfoCliente;
        public delegate void SendInfoCliente(string correo, string telefono);

        private async void btnContinue_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (rbAvisos.IsChecked == false)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Primero debe aceptar nuestro aviso de privacidad.", Type.Error, false), true);
                    return;
                }

                if (!ActionButton)
                {
                    ActionButton = true;

                    if (await IsValuesNull())
                    {
                        ActionButton = false;
                        return;
                    }

                    if (!Methods.IsEmail(entryMail.Text.Trim()))
                    {
                        ActionButton = false;
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El formato del correo electrónico es incorrecto, revíselo e intente de nuevo.", Type.Error, false), true);
                        return;
                    }

                    // A null phone becomes an empty string, so subscribers never receive null.
                    telefono = entryTelefono.Text == null ? "" : entryTelefono.Text.Trim();
                    sendInfoCliente?.Invoke(entryMail.Text.Trim(), telefono);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        async Task<bool> IsValuesNull()
        {
            if (string.IsNullOrEmpty(entryMail.Text))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un correo electrónico", Type.Error, false), true);
                return true;
            }

            // The phone number is optional: blank passes, but any other value needs ten or more
            // characters, counted before trimming. For example, "12345" has length 5 and shows the
            // alert.
            if (!string.IsNullOrWhiteSpace(entryTelefono.Text) && entryTelefono.Text.Length < 10)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("El número de télefono debe tener mínimo 10 caracteres", Type.Error, false), true);
                return true;
            }
            return false;
        }

        private async void TapGestureRecognizer_Tapped_Privacidad(object sender, EventArgs e)
        {
            try
            {
               await Utils.OpenBrowser("https://privacy-notice.example/aviso-de-privacidad.html");
            }
            catch (Exception ex)
            {
                // Logs the error with device info before rethrowing.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpUserDataMenu.xaml.cs", nameof(TapGestureRecognizer_Tapped_Privacidad)));
                throw;
            }
        }

        private void btnClose_Clicked(object sender, EventArgs e)
        {
            // Invokes every registered handler with Close.Close and skips null entries.
            actions.ForEach(x => x?.Invoke(Close.Close));
        }
    }
}
