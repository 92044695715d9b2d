/*
 * A popup that fetches a support phone number when it is built and stores it in a field. It closes
 * itself from an accept button, and from a tap opens a WhatsApp chat to that number with a message
 * built from the logged-in user's name. The number is fetched without being awaited, so until the
 * request finishes the field stays empty. Boolean flags make repeated clicks or taps do nothing
 * while a close or open is in progress.
 */
using System;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Views.Popups.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpMsjPhone : PopupPage
    {
        public bool CloseAction = false;
        public bool OpenWAAction = false;
        string telefonoContacto = "";
        public PopUpMsjPhone()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before the number arrives.
            GetContact();
        }
        private async void GetContact()
        {
            try
            {
                var respuesta = await InformacionController.GetContact();
                if (respuesta.IsSuccess())
                {
                    // The response wraps a second result, and both must succeed before the number
                    // is stored.
                    if (respuesta.Result.IsSuccess())
                    {
                        telefonoContacto = respuesta.Result.Result;
                    }
                    else
                    {

                        await PopupNavigation.Instance.PushAsync(new AlertDialog(respuesta.Result.Log, Type.Error, false));
                    }

                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(respuesta.Log, Type.Error, false));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged and the field keeps its previous value.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "RequestPhone.xaml.cs", "GetContact"));
            }
        }
        private async void btnAccept_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (CloseAction == false)
                {
                    // Set before the await, so a second click during removal is ignored.
                    CloseAction = true;
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    CloseAction = false;
                }
            }
            catch (Exception)
            {
                // Reset here so a later click can still close the popup after a failed removal.
                CloseAction = false;
            }
        }

        private void GoToWhatsApp_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (OpenWAAction == false)
                {
                    OpenWAAction = true;
                    string NameCliente = "Hola soy " + AppEnvironment.LogInCliente.MiUsuario.Usuario.nombre + ", tengo problemas con mi cuenta, me pueden ayudar";
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Uri.UnescapeDataString(NameCliente);
                        // Only on iOS is the message percent-encoded, for example each space
                        // becomes %20.
                        var escapedTxt = Uri.EscapeDataString(NameCliente);
                        NameCliente = escapedTxt;
                    }
                    // The prefix is joined to the stored number as text, so an empty number leaves
                    // only the prefix.
                    Xamarin.Forms.OpenWhatsApp.Chat.Open("+52"+ telefonoContacto, NameCliente);
                    OpenWAAction = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopUpMsjPhone.xaml.cs", "GoToWhatsApp_Tapped"));
                OpenWAAction = false;
            }
        }
    }
}
