/*
 * Shows a popup where the user types a five-digit verification code into separate boxes and, if it
 * matches the expected code, saves a new phone number to the account. The constructor stores the
 * expected code and number before the view is built. Each digit box's text handler moves focus to
 * the next box. Verify shows a loader, joins the five boxes and calls CoreController.UpdateAccount
 * with the current user's details plus the new number. On success it updates the in-memory user,
 * closes this popup and raises UpdatedNumberEvent.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.ViewModels;
using Velnobex.Models;
using Velnobex.Controller;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodePhone : PopupPage
    {
        /// <summary>
        /// Expected code; the five typed digits must equal it exactly as a string.
        /// </summary>
        string code; 
        /// <summary>
        /// Phone number that is saved only after the code matches.
        /// </summary>
        string tel; 

        public delegate void UpdatedNumber();
        /// <summary>
        /// Raised only after the server update succeeds and the local user already holds the new
        /// number, so subscribers can refresh from it.
        /// </summary>
        public event UpdatedNumber UpdatedNumberEvent;
        public CodePhone(string code, string  tel)
        {
            this.code = code;
            this.tel = tel;
            InitializeComponent();
            RenderView();
        }

        private void RenderView()
        {
            // Only on iOS are the corners of the digit boxes and the button rounded; other
            // platforms keep their XAML values.
            if (Device.RuntimePlatform == Device.iOS)
            {
                entryDigit1.CornerRadius = 5;
                entryDigit2.CornerRadius = 5;
                entryDigit3.CornerRadius = 5;
                entryDigit4.CornerRadius = 5;
                entryDigit5.CornerRadius = 5;
                Verify.CornerRadius = 20;
            }
        }

        void entryDigit1_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Any non-blank text moves focus forward, so typing one character per box walks the
            // user from box one to box five.
            if (e.NewTextValue != null && !String.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit2.Focus();
            }
        }

        void entryDigit2_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !String.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit3.Focus();
            }
            else
            {
                // When box two is cleared, focus stays on box two.
                entryDigit2.Focus();
            }
        }

        void entryDigit3_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !String.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit4.Focus();
            }
        }

        void entryDigit4_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !String.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit5.Focus();
            }
        }

        void entryDigit5_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            
        }

        async void Verify_Clicked(System.Object sender, System.EventArgs e)
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);

                // Boxes are joined in order and a null Text adds nothing, so "1","2",null,"4","5"
                // gives "1245", which must still equal code exactly.
                var entrycode = entryDigit1.Text + entryDigit2.Text + entryDigit3.Text + entryDigit4.Text + entryDigit5.Text;
                if(entrycode.Equals(code))
                {
                   // The stored password, birth date, user id and photo are sent unchanged
                   // alongside the new number.
                   var updateAccount = await CoreController.UpdateAccount(new ConfiguracionCuentaCliente
                    {
                        contraseña = AppEnvironment.MiUsuario.Usuario.contraseña,
                        fechaNacimiento = AppEnvironment.MiUsuario.fechaNacimiento,
                        id_usuario = AppEnvironment.LogInCliente.MiUsuario.id_usuario,
                        foto = AppEnvironment.LogInCliente.MiUsuario.foto,
                        celular = tel
                    });
                    // If the code does not match or the update fails, nothing local changes and
                    // the popup stays open.
                    if (updateAccount.IsSuccess())
                    {
                        AppEnvironment.MiUsuario.Usuario.celular = tel;
                        PopupNavigation.Instance.RemovePageAsync(this, true);
                        UpdatedNumberEvent?.Invoke();

                    }
                }
            }
            catch(Exception errorLoader)
            {

            }
            // This runs after the try/catch, so the loader closes on a match, a mismatch or a
            // thrown exception.
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        async void Cancel_Tapped(System.Object sender, System.EventArgs e)
        {
            // Closes the top popup without saving anything.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
