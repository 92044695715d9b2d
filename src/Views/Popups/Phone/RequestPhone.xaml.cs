/*
 * Runs a popup that changes the signed-in user's phone number by SMS verification. The user enters
 * a number, which is validated locally, and requests a code; the code is kept in verifySMS and the
 * five-digit entry area is revealed. Typing the fifth digit compares the entered digits with that
 * code, confirms it with the server, then saves the number to the account. Callers await
 * ShowDialog: its task completes with "Si" after a successful update, or with null if the page
 * disappears first. The contact number fetched at construction feeds the WhatsApp help link.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestPhone : PopupPage
    {
        /// <summary>
        /// Completed once: "Si" from CodePhone_UpdatedNumberEvent or null from OnDisappearing.
        /// TrySetResult lets whichever comes first win.
        /// </summary>
        TaskCompletionSource<string> TaskCompletionSource = new TaskCompletionSource<string>();

        /// <summary>
        /// Set by UpdatePhone before the success result is sent, so OnDisappearing does not
        /// complete the task with null.
        /// </summary>
        bool resultSended;

        CodePhone codePhone;

        /// <summary>
        /// Stays empty until GetContact finishes. Until then GoToWhatsApp_Tapped opens a chat with
        /// only the prefix.
        /// </summary>
        private string telefonoContacto = "";

        /// <summary>
        /// Code returned by GenerateCode. It stays null until a request succeeds, so no digit
        /// string can match it before then.
        /// </summary>
        private string verifySMS;

        public RequestPhone()
        {
            InitializeComponent();
            // Clicking the background does not close the popup. Only Exit_Tapped, the iOS right
            // swipe, or UpdatePhone remove it.
            this.CloseWhenBackgroundIsClicked = false;
            // Entries 2–5 step focus back on backspace. Entry 1 is the first box, so it needs no
            // handler.
            entryDigit2.OnBackSpace += EntryDigit2_OnBackSpace;
            entryDigit3.OnBackSpace += EntryDigit3_OnBackSpace;
            entryDigit4.OnBackSpace += EntryDigit4_OnBackSpace;
            entryDigit5.OnBackSpace += EntryDigit5_OnBackSpace;

            // Async void, started without awaiting, so the constructor returns before the contact
            // number arrives.
            GetContact();
        }

        private void EntryDigit5_OnBackSpace(object sender, EventArgs e)
        {
            // Moves back only when the box is already empty. A backspace that deletes this box's
            // digit keeps focus here.
            if (string.IsNullOrWhiteSpace(entryDigit5.Text))
            {
                entryDigit4.Focus();
            }
        }

        private void EntryDigit4_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit4.Text))
            {
                entryDigit3.Focus();
            }
        }

        private void EntryDigit3_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit3.Text))
            {
                entryDigit2.Focus();
            }
        }

        private void EntryDigit2_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit2.Text))
            {
                entryDigit1.Focus();
            }
        }

        /// <summary>
        /// The push is not awaited. The returned task completes later, when the popup resolves or
        /// disappears.
        /// </summary>
        public Task<string> ShowDialog()
        {
            PopupNavigation.Instance.PushAsync(this);
            return TaskCompletionSource.Task;
        }

        void Exit_Tapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected override void OnDisappearing()
        {
            if (!resultSended)
                TaskCompletionSource.TrySetResult(null);
            base.OnDisappearing();
        }

        void CodePhone_UpdatedNumberEvent()
        {
            TaskCompletionSource.TrySetResult("Si");
            Exit_Tapped(this, new EventArgs());
        }

        private void entryDigit1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit2.Focus();
            }
        }

        private void entryDigit2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any non-blank text moves focus forward. Clearing the box moves it back, so the five
            // boxes act as one code field.
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit3.Focus();
            }
            else
            {
                entryDigit1.Focus();
            }
        }

        private void entryDigit3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit4.Focus();
            }
            else
            {
                entryDigit2.Focus();
            }
        }

        private void entryDigit4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit5.Focus();
            }
            else
            {
                entryDigit3.Focus();
            }
        }

        private async void entryDigit5_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The loader is created on every change but is pushed only when the full code matches.
            var loader = Methods.Loader();

            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // IsCorrectDataCode checks boxes 1–4. Box 5 is already non-blank here, so all five
                // hold text.
                if (IsCorrectDataCode())
                {
                    // Example: boxes "1","2","3","4","5" join to "12345", which must equal
                    // verifySMS exactly. Only then is the server asked.
                    if ((entryDigit1.Text + entryDigit2.Text + entryDigit3.Text + entryDigit4.Text + entryDigit5.Text).Equals(verifySMS))
                    {
                        await PopupNavigation.Instance.PushAsync(loader);
                        if (await VerifyCode(verifySMS))
                        {
                            // UpdatePhone is async void and not awaited, so the loader is removed
                            // while the update may still be running.
                            UpdatePhone();
                        }
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                    }
                    else
                    {
                        PopupNavigation.Instance.PushAsync(new AlertDialog("Tu código es incorrecto, escríbelo de nuevo", Type.Warning));
                    }
                }
            }
            else
            {
                entryDigit4.Focus();
            }
        }

        async void GetContact()
        {
            try
            {
                var transaction = await InformacionController.GetContact();

                // Two levels are checked: the outer transaction, then its inner Result. Each
                // failure shows the log from its own level.
                if (transaction.IsSuccess())
                {
                    if (transaction.Result.IsSuccess())
                    {
                        telefonoContacto = transaction.Result.Result;                        
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(transaction.Result.Log, Type.Error));
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(transaction.Log, Type.Error));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. telefonoContacto keeps its empty default.
                CoreController.SendLogError(ex.Message.GetInfoDevice("RequestPhone.xaml.cs", "GetContact"));
            }
        }

        async Task<bool> VerifyCode(string verifySMS)
        {
            try
            {
                // Sends the account email, the code and the trimmed number entered, so the server
                // checks the code against that number.
                var transactionVerify = await UsuariosController.ValidateCode(new VerificarCodigo { correo = AppEnvironment.MiUsuario.Usuario.correo, codigoVerificacion = verifySMS, celular = entryNumero.Text.Trim() });

                if (transactionVerify.IsSuccess())
                {
                    if (transactionVerify.Result.IsSuccess())
                    {
                        // Returns the server's valido flag only when both levels succeed. Every
                        // other path ends at the final return false.
                        return transactionVerify.Result.Result.valido;
                    }
                    else if(transactionVerify.Result.StatusCode == 403)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El número ingresado ya esta registrado. Ingresa uno nuevo", Type.Error));
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado es incorrecto o ha expirado.", Type.Error));
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(ex.Message.GetInfoDevice("VerifyCode.xaml.cs", "VerifyCode"));
            }

            return false;
        }

        async void UpdatePhone()
        {
            try
            {
                // Rebuilds the account settings from the stored user data and changes only
                // celular, so the other fields are sent unchanged.
                var model = new ConfiguracionCuentaCliente
                {
                    contraseña = AppEnvironment.MiUsuario.Usuario.contraseña,
                    fechaNacimiento = AppEnvironment.MiUsuario.fechaNacimiento,
                    id_usuario = AppEnvironment.LogInCliente.MiUsuario.id_usuario,
                    foto = AppEnvironment.LogInCliente.MiUsuario.foto,
                    celular = entryNumero.Text.Trim()
                };

                var transaction = await CoreController.UpdateAccount(model);

                if (transaction.IsSuccess())
                {
                    // The in-memory user gets the new number only after the server accepts it.
                    AppEnvironment.MiUsuario.Usuario.celular = model.celular;
                    PopupNavigation.Instance.RemovePageAsync(this);
                    // Set before the result is sent, so a disappearance raised by the removal
                    // above cannot resolve the task with null.
                    resultSended = true;
                    CodePhone_UpdatedNumberEvent();
                }
            }
            catch(Exception ex)
            {
                CoreController.SendLogError(ex.Message.GetInfoDevice("UpdatePhone.xaml.cs", "UpdatePhone"));
            }
        }

        bool IsCorrectDataCode()
        {
            // Uses IsNullOrEmpty, unlike the focus handlers, so a box holding only whitespace
            // still counts as filled.
            if (string.IsNullOrEmpty(entryDigit1.Text) ||
                    string.IsNullOrEmpty(entryDigit2.Text) ||
                    string.IsNullOrEmpty(entryDigit3.Text) ||
                    string.IsNullOrEmpty(entryDigit4.Text))
            {                
                return false;
            }

            return true;
        }

        async void GenerateCode(string telefono)
        {
            var loader = Methods.Loader();

            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                // A null email is sent as an empty string. AppEnvironment.IdSocio is passed along
                // with the number.
                var transaction = await UsuariosController.GetCodeVerify(AppEnvironment.MiUsuario.Usuario.correo ?? "", telefono, AppEnvironment.IdSocio);

                if (transaction.IsSuccess())
                {
                    if (transaction.Result.IsSuccess())
                    {
                        verifySMS = transaction.Result.Result;
                        // Reveals the digit entry area only once a code has been received.
                        stlCode.IsVisible = true;
                        btnGetCode.BackgroundColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    }
                    else if(transaction.Result.StatusCode == 1505 || transaction.Result.StatusCode == 403)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(transaction.Result.Log, Type.Error));
                    }
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(ex.Message.GetInfoDevice("CodeSecurityV2.xaml.cs", "SendCode"));
            }

            // Placed after the try/catch, so the loader is removed even when the request throws.
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        async void btnGetCode_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Checks run in order: empty, then non-digit characters, then length. The first
                // failing check shows its alert and stops.
                if (string.IsNullOrEmpty(entryNumero.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingrese un número de teléfono", Type.Error));
                    return;
                }

                // All over an empty array is true, which is why the empty check must come first.
                var validnumer = entryNumero.Text.ToCharArray().All(Char.IsDigit);

                if (!validnumer)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El número de teléfono es invalido.", Type.Error));
                    return;
                }

                // Only a minimum is enforced. Numbers of 11 or more digits pass on to
                // GenerateCode.
                if (entryNumero.Text.Length < 10)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El número de teléfono debe contener 10 dígitos.", Type.Error));
                    return;
                }

                GenerateCode(entryNumero.Text.Trim());
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(ex.Message.GetInfoDevice("rEQUESTage.xaml.cs", "Continue_clicked")); ;
            }
        }

        void GenerateCodeAgain(object sender, EventArgs e)
        {
            // Resending reuses the click handler, so the number is validated again before a new
            // code is requested.
            btnGetCode_Clicked(this, new EventArgs());
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Right swipes close the popup only on iOS. On other platforms swipes are ignored.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        void GoToWhatsApp_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Prefixes the fetched contact number with +52 and opens a chat with a preset help
                // message.
                Xamarin.Forms.OpenWhatsApp.Chat.Open($"+52{telefonoContacto}", "Hola tengo problemas con mi cuenta, me pueden ayudar.");
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(ex.Message.GetInfoDevice("CodeSecurityV2.xaml.cs", "GoToWhatsApp_Tapped"));
            }
        }

        private void entryNumero_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // Only the last character is checked, since typing appends there.
                var lastchar = e.NewTextValue.ToCharArray().Last();

                if (!Char.IsDigit(lastchar))
                {
                    // Replace removes every occurrence of that character, not only the last.
                    // Example: "55-12-" loses both dashes and becomes "5512". Setting Text fires
                    // this handler again, and it stops once the last character is a digit.
                    var text = e.NewTextValue.Replace(lastchar.ToString(), "");
                    entryNumero.Text = text;
                }
            }
        }
    }
}
