/*
 * Runs a phone-verification screen: the user enters a phone number, requests a code, types it into
 * five single-character entries, and the account is then activated and the phone saved.
 * GenerateCode stores the server's code in verifySMS. When the fifth digit is typed, the entered
 * code is first compared with that stored value, then checked by the server in VerifyCode, and
 * only then passed to ActivateAccount. ActivateAccount awaits UpdatePhone, which writes the number
 * into the shared AppEnvironment user, before running the view model's login command with the
 * constructor's email and password. Focus moves across the digit entries through TextChanged and
 * backspace handlers, and the support contact number loads in the background for the WhatsApp
 * link.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Velnobex.Models;
using Velnobex.Services;
using Rg.Plugins.Popup.Services;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.OpenWhatsApp;
using Xamarin.Forms.Xaml;
using HomePage = Velnobex.Views.Redesign.Home;

namespace Velnobex.Views.Password
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CodeSecurityV2 : ContentPage
	{
		/// <summary>
		/// Support phone for the WhatsApp link. It stays empty until GetContact succeeds, so a tap
		/// before then opens a chat with only the "+52" prefix.
		/// </summary>
		string telefonoContacto = "";
		/// <summary>
		/// Code returned by GenerateCode. The fifth-digit handler requires the typed code to equal
		/// it before asking the server, so while it is null every entry is rejected as incorrect.
		/// </summary>
		string verifySMS;
		/// <summary>
		/// Credentials from the caller. The email goes into every code request, and both values are
		/// forwarded to the view model's login command after activation.
		/// </summary>
		string email;
		string pass;
		LoginVM vm;
		public CodeSecurityV2 (string email, string pass)
		{
			this.email = email;
			this.pass = pass;
			InitializeComponent ();
			this.BindingContext = LoginVM.Instance;
			// Kept as LoginVM so ActivateAccount can run OnLoginVelnobexUpdatePhoneCommand.
			vm = BindingContext as LoginVM;
			// Only entries 2 to 5 get backspace handlers, because the first entry has no earlier
			// entry to move to.
			entryDigit2.OnBackSpace += EntryDigit2_OnBackSpace;
			entryDigit3.OnBackSpace += EntryDigit3_OnBackSpace;
			entryDigit4.OnBackSpace += EntryDigit4_OnBackSpace;
			entryDigit5.OnBackSpace += EntryDigit5_OnBackSpace;
			// GetContact is async void and not awaited, so construction finishes while the number
			// loads, and any failure popup appears later.
			GetContact();
		}

		private void EntryDigit5_OnBackSpace(object sender, EventArgs e)
		{
			// Moves back only when this entry is already empty; with text present, focus stays
			// here.
			if (string.IsNullOrWhiteSpace(entryDigit5.Text))
				entryDigit4.Focus();
		}

		private void EntryDigit4_OnBackSpace(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(entryDigit4.Text))
				entryDigit3.Focus();
		}

		private void EntryDigit3_OnBackSpace(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(entryDigit3.Text))
				entryDigit2.Focus();
		}

		private void EntryDigit2_OnBackSpace(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(entryDigit2.Text))
				entryDigit1.Focus();
		}

		private void btnGetCode_Clicked(object sender, EventArgs e)
		{
			if (!PhoneIsValid())
                return;
            GenerateCode(entryTelefono.Text.Trim());
		}

        /// <summary>
        /// Checks run in order (present, digits only, at least 10 characters) and the first failure
        /// shows its toast. They use the untrimmed text, so "5512345678" passes, "55 1234 5678"
        /// fails the digit check and "551234" fails the length check. Only the lower bound is
        /// tested, so longer numbers pass.
        /// </summary>
        bool PhoneIsValid()
        {
            if (string.IsNullOrEmpty(entryTelefono.Text))
            {
                Methods.Toast("Ingresa un número de teléfono.");
                return false;
            }

            if (!entryTelefono.Text.ToCharArray().All(char.IsDigit))
            {
                Methods.Toast("Ingresa un número de teléfono valido.");
                return false;
            }
            if (entryTelefono.Text.Length < 10)
            {
                Methods.Toast("El teléfono debe tener 10 digitos.");
                return false;
            }
            return true;
        }

		/// <summary>
		/// Success has two levels: the outer result is the call and the inner result carries the
		/// phone string. Each failing level shows its own Log in an error popup, and exceptions are
		/// only logged.
		/// </summary>
		private async void GetContact()
        {
            try
            {
                var contactResult = await InformacionController.GetContact();
                if (contactResult.IsSuccess())
                {
                    if (contactResult.Result.IsSuccess())
                    {
                        telefonoContacto = contactResult.Result.Result;
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog(contactResult.Result.Log, Popups.Type.Error, false),true);
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog(contactResult.Log, Popups.Type.Error, false), true);
                }
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message,
                        "CodeSecurityV2.xaml.cs",
                        "GetContact"));
            }
        }


        /// <summary>
        /// Only the first four entries are checked, because the fifth is checked by its own
        /// TextChanged handler before this runs. IsNullOrEmpty lets a whitespace-only digit count
        /// as filled.
        /// </summary>
        bool IsCorrectDataCode()
        {
            if (string.IsNullOrEmpty(entryDigit1.Text) ||
                string.IsNullOrEmpty(entryDigit2.Text) ||
                string.IsNullOrEmpty(entryDigit3.Text) ||
                string.IsNullOrEmpty(entryDigit4.Text)
                )
                return false;
            else
                return true;
        }

        /// <summary>
        /// Shows its own loader. Activation counts only when both result levels succeed.
        /// UpdatePhone is then awaited so AppEnvironment holds the new number before the command
        /// runs with (email, pass, trimmed phone). An inner failure shows a toast, and an outer
        /// failure shows nothing.
        /// </summary>
        async void ActivateAccount(string code)
        {
            var loading = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loading);

                var codeRequest = new CodigoVarificacion()
                {
                    celular = entryTelefono.Text.Trim(),
                    codigoVerificacion = code,
                    correo = email
                };
                var result = await UsuariosController.ActivateAccount(codeRequest);

                if(result.IsSuccess())
                {
                    if(result.Result.IsSuccess())
                    {
                        await UpdatePhone();
                        vm.OnLoginVelnobexUpdatePhoneCommand.Execute((this.email, this.pass, this.entryTelefono.Text.Trim()));
                    }
                    else
                    {
                        Methods.Toast(result.Result.Log);
                    }
                }
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message,
                        "CodeSecurityV2.xaml.cs",
                        "ActivateAccount"));
            }
            // Sits outside the try, so the loader is removed after success, after failure or after
            // a logged exception.
            await PopupNavigation.Instance.RemovePageAsync(loading);
        }

        /// <summary>
        /// Builds login parameters with fixed "0" coordinates and the current hub connection id.
        /// The device id is read before the request and linked to the returned user id afterwards.
        /// </summary>
        async Task LogIn(string email, string pass)
        {
            try
            {
                LogInParametros logInParametros = new LogInParametros();
                logInParametros.correo = email;
                logInParametros.contraseña = pass;
                logInParametros.socketId = HubManager.Instance.SocketConnection.ConnectionId;
                logInParametros.longitud = "0";
                logInParametros.latitud = "0";
                logInParametros.AccountType = AccountType.Velnobex;

                string tokenFirebase = DependencyService.Get<IGetDeviceId>().GetID();
                var resultCliente = await UsuariosController.LoginCliente(logInParametros, AppEnvironment.IdSocio);
                if (resultCliente.IsSuccess())
                {
                    if (resultCliente.Result.IsSuccess())
                    {
                        var result = resultCliente.Result.Result;
                        AppEnvironment.LogInCliente = result;
                        AppEnvironment.MiUsuario = result.MiUsuario;
                        // Copies the top-level registroManual flag onto the nested Usuario so both
                        // objects agree.
                        AppEnvironment.MiUsuario.Usuario.registroManual = AppEnvironment.MiUsuario.registroManual;
                        DependencyService.Get<IGetDeviceId>().SetIdFirebase(tokenFirebase, result.MiUsuario.id_usuario);
                        // SavePreferences and UpdatePhone are not awaited, so they may still be
                        // running when navigation to HomePage starts.
                        SavePreferences();
                        UpdatePhone();
                        Methods.SaveClient(AppEnvironment.MiUsuario);
                        // Pushing Home before removing this page leaves Home in this page's place,
                        // so going back from Home does not return here.
                        await Navigation.PushAsync(new HomePage());
                        Navigation.RemovePage(this);
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog(resultCliente.Result.Log, Popups.Type.Error, false), true);
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog(resultCliente.Log, Popups.Type.Error, false), true);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message,
                        "CodeSecurityV2.xaml.cs",
                        "LogIn"));
                // Rethrows after logging so the caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Password, birth date, id and photo are taken from AppEnvironment, and only the phone
        /// changes. If those user objects are null, the resulting exception is caught and logged
        /// and no request is sent.
        /// </summary>
        async Task UpdatePhone()
        {
            try
            {
                var cuentaCliente = new ConfiguracionCuentaCliente()
                {
                    contraseña = AppEnvironment.MiUsuario.Usuario.contraseña,
                    fechaNacimiento = AppEnvironment.MiUsuario.fechaNacimiento,
                    id_usuario = AppEnvironment.LogInCliente.MiUsuario.id_usuario,
                    foto = AppEnvironment.LogInCliente.MiUsuario.foto,
                    celular = entryTelefono.Text.Trim(),
                };

                var result = await CoreController.UpdateAccount(cuentaCliente);
                if (result.IsSuccess())
                {
                    // The in-memory user changes only after the server accepts, keeping it in step
                    // with the account.
                    AppEnvironment.MiUsuario.Usuario.celular = cuentaCliente.celular;
                }
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message,
                        "UpdatePhone.xaml.cs",
                        "UpdatePhone"));
            }
        }

        /// <summary>
        /// Each value is written only when none exists yet, so the first saved email and password
        /// remain even after later logins. Being async void, callers cannot await it.
        /// </summary>
        async void SavePreferences()
        {
            try
            {
                //Seccion para guardar preferencias del login (email,password)
                if (!Preferences.ContainsKey("email"))
                    Preferences.Set("email", AppEnvironment.MiUsuario.Usuario.correo);
                if (await SecureStorage.GetAsync("pass") == null)
                    await SecureStorage.SetAsync("pass", AppEnvironment.MiUsuario.Usuario.contraseña);
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message,
                            "CodeSecurityPage.xaml.cs",
                            "SavePreferences"));
            }
        }

        void entryDigit1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any non-blank character advances focus. There is no else branch because digit 1 has
            // no earlier entry.
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
                entryDigit2.Focus();
        }

        void entryDigit2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the entry moves focus back one, alongside the backspace handler.
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
                entryDigit3.Focus();
            else
                entryDigit1.Focus();
        }

        void entryDigit3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
                entryDigit4.Focus();
            else
                entryDigit2.Focus();
        }

        void entryDigit4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
                entryDigit5.Focus();
            else
                entryDigit3.Focus();
        }

        async void entryDigit5_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The loader is created up front but pushed only after the local comparison passes, so
            // the early return leaves nothing to remove.
            var loading = Methods.Loader();
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                if (IsCorrectDataCode())
                {
                    // For example, entries "1","2","3","4","5" give "12345", which is compared
                    // exactly with verifySMS.
                    string codeEntered = entryDigit1.Text + entryDigit2.Text + entryDigit3.Text + entryDigit4.Text + entryDigit5.Text;
                    if (!codeEntered.Equals(verifySMS))
                    {
                        Methods.Toast("Tu código es incorrecto, escríbelo de nuevo");
                        return;
                    }
                    await PopupNavigation.Instance.PushAsync(loading); 
                    // ActivateAccount is not awaited and shows its own loader, so this loader is
                    // removed while activation may still be in progress.
                    if (await VerifyCode(codeEntered))
                    {
                        ActivateAccount(codeEntered);
                    }
                    await PopupNavigation.Instance.RemovePageAsync(loading);
                }
            }
            else
                entryDigit4.Focus();
        }

      /// <summary>
      /// The parameter shadows the verifySMS field, so the request uses the typed code. The
      /// server's valido is returned only when both levels succeed. An inner 403 shows the
      /// already-registered popup, and any other inner failure shows the incorrect-or-expired
      /// popup. Outer failures and exceptions return false.
      /// </summary>
      async Task<bool> VerifyCode(string verifySMS)
      {
            try
            {
                var codeVerify = new VerificarCodigo()
                {
                    correo = email,
                    codigoVerificacion = verifySMS,
                    celular = entryTelefono.Text.Trim()
                };

                var result = await UsuariosController.ValidateCode(codeVerify);
                if (result.IsSuccess())
                {
                    if (result.Result.IsSuccess())
                        return result.Result.Result.valido;
                    else
                    {
                        if (result.Result.StatusCode == 403)
                        {
                            await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("El número ingresado ya esta registrado. Ingresa uno nuevo", Popups.Type.Error, false), true);
                        }
						else
						{
                            await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("El código ingresado es incorrecto o ha expirado.", Popups.Type.Error, false), true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message,
                    "VerifyCode.xaml.cs",
                    "VerifyCode"));
            }
            return false;
      }

      /// <summary>
      /// On success, the code is stored, the code-entry section is revealed and the button is
      /// recolored from the app resources. Calling again overwrites verifySMS, so only the latest
      /// code matches locally. Exceptions are logged, and the loader is removed in every case.
      /// </summary>
      async void GenerateCode(string telefono)
        {
            Rg.Plugins.Popup.Pages.PopupPage loading = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loading);
                var result = await UsuariosController.GetCodeVerify(email, telefono, AppEnvironment.IdSocio);
                if (result.IsSuccess())
                {
                    if (result.Result.IsSuccess())
                    {
                        verifySMS = result.Result.Result;
                        stlCode.IsVisible = true;
                        btnGetCode.BackgroundColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog(result.Result.Log, Popups.Type.Error, false), true);
                    }
                    
                }
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message,
                    "CodeSecurityV2.xaml.cs",
                    "SendCode")); 
            }
            await PopupNavigation.Instance.RemovePageAsync(loading);
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only a left swipe closes the page.
            if (e.Direction == SwipeDirection.Left)
                Navigation.RemovePage(this);
        }

        /// <summary>
        /// Uses the same validation and request as btnGetCode_Clicked, replacing any previously
        /// stored code.
        /// </summary>
        void GenerateCodeAgain(object sender, EventArgs e)
        {
            if (!PhoneIsValid())
                return;
            GenerateCode(entryTelefono.Text.Trim());
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled. Negating the base result therefore
            // swallows the back press whenever the base leaves it unhandled.
            return !base.OnBackButtonPressed();
        }

        void GoToWhatsApp_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The "+52" prefix is prepended to the stored contact number, and the chat opens
                // with a fixed greeting.
                Xamarin.Forms.OpenWhatsApp.Chat.Open("+52" + telefonoContacto, "Hola tengo problemas con mi cuenta, me pueden ayudar.");
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message,
                        "CodeSecurityV2.xaml.cs",
                        "GoToWhatsApp_Tapped"));
            }
        }
    }

}
