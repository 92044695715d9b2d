/*
 * Drives a five-box code entry page that serves two flows: checking a password-reset code and
 * activating a new account. The digit boxes pass focus forward as each one fills and back as each
 * one empties. The continue button joins the five digits into one string. In reset mode it checks
 * that string against the code held by the page, confirms it with the server, and opens the
 * new-password page. In activation mode it sends the string to the server and, on success, logs in
 * with the stored email and password and replaces this page with the home page.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Velnobex.Models;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Velnobex.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;
using Keyboard = Xamarin.Forms.Keyboard;
using TextAlignment = Xamarin.Forms.TextAlignment;
using Type = Velnobex.Views.Popups.Type;
using Velnobex.Controller;
using Velnobex.Interfaces;
using Velnobex.Services;
using Newtonsoft.Json;

namespace Velnobex.Views.Password
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeSecurityPage : ContentPage
    {
        /// <summary>
        /// Guard flag that is true while a continue request runs, so repeated taps before the reply
        /// are ignored.
        /// </summary>
        bool Restorepage;
        /// <summary>
        /// Chooses the flow: true is password reset, false is account activation.
        /// </summary>
        bool RestorePassword;
        /// <summary>
        /// Expected reset code, compared locally with the typed digits; GenerateCode_Tapped
        /// replaces it.
        /// </summary>
        string code;
        string celular;
        string correo;
        /// <summary>
        /// Password kept only for the automatic login after a successful activation.
        /// </summary>
        string password;
        LoginVM vm;

        //Constructor para restaurar la contraseña, viene el correo
        //Constructor para acivar la cuenta, vienen correo, celular, codigo
        public CodeSecurityPage(bool RestorePassword, string code = null, string celular = null, string correo = null, string password = null)
        {
            // The fields are set before InitializeComponent and the handler wiring, and they are
            // not changed by the steps that follow.
            this.RestorePassword = RestorePassword;
            this.code = code;
            this.celular = celular;
            this.correo = correo;
            this.password = password;
            InitializeComponent();
            // The entries exist only after InitializeComponent, so these subscriptions must follow
            // it; box 1 gets no backspace handler because no box comes before it.
            entryDigit2.OnBackSpace += EntryDigit2_OnBackSpace;
            entryDigit3.OnBackSpace += EntryDigit3_OnBackSpace;
            entryDigit4.OnBackSpace += EntryDigit4_OnBackSpace;
            entryDigit5.OnBackSpace += EntryDigit5_OnBackSpace;
            RenderView();
        }

        /// <summary>
        /// Backspace in a box that is already empty moves focus to the previous box and subscribes
        /// that box's text handler so it reacts to edits again.
        /// </summary>
        private void EntryDigit5_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit5.Text))
            {
                entryDigit4.Focus();
                entryDigit4.TextChanged += entryDigit4_TextChanged;
            }
        }

        private void EntryDigit4_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit4.Text))
            {
                 entryDigit3.Focus();
                 entryDigit3.TextChanged += entryDigit3_TextChanged;
            }
        }

        private void EntryDigit3_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit3.Text))
            {
                entryDigit2.Focus();
                entryDigit2.TextChanged += entryDigit2_TextChanged;
            }
        }

        private void EntryDigit2_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit2.Text))
            {
                entryDigit1.Focus();
                entryDigit1.TextChanged += entryDigit1_TextChanged;
            }
        }

        /// <summary>
        /// en ios ajusta el redondeo del boton
        /// </summary>
        private void RenderView()
        {
            // Only iOS gets the rounder 20-unit corner on the continue button; other platforms
            // keep the value from the markup.
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnContinue.CornerRadius = 20;
            }
        }

        /// <summary>
        /// Keeps one character per box and moves focus forward; unlike the later boxes, clearing
        /// box 1 leaves focus in place because there is nothing before it.
        /// </summary>
        void entryDigit1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // A second character typed into a filled box, e.g. "4" then "7" giving "47",
                    // is cut to its last character "7". The handler is detached first so that
                    // setting Text does not call it again. A one-shot timer reattaches it 300 ms
                    // later; returning false stops the timer after its first run.
                    if (entryDigit1.Text.Length == 2)
                    {
                        entryDigit1.TextChanged -= entryDigit1_TextChanged;
                        entryDigit1.Text = e.NewTextValue.Last().ToString();
                        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                        {
                            entryDigit1.TextChanged += entryDigit1_TextChanged;
                            return false;
                        });
                    }
                    // Runs for both one and two characters, so any non-blank entry moves on to box
                    // 2.
                    entryDigit2.Focus();
                }
            }
        }

        void entryDigit2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    if (entryDigit2.Text.Length == 2)
                    {
                        entryDigit2.TextChanged -= entryDigit2_TextChanged;
                        entryDigit2.Text = e.NewTextValue.Last().ToString();
                        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                        {
                            entryDigit2.TextChanged += entryDigit2_TextChanged;
                            return false;
                        });
                    }
                    entryDigit3.Focus();
                }
                else
                {
                    // Text that became blank (the digit was erased) sends focus back to box 1.
                    entryDigit1.Focus();
                }
            }
        }

        void entryDigit3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    if (entryDigit3.Text.Length == 2)
                    {
                        entryDigit3.TextChanged -= entryDigit3_TextChanged;
                        entryDigit3.Text = e.NewTextValue.Last().ToString();
                        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                        {
                            entryDigit3.TextChanged += entryDigit3_TextChanged;
                            return false;
                        });
                    }
                    entryDigit4.Focus();
                }
                else
                {
                    entryDigit2.Focus();
                }
            }
        }

        void entryDigit4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    if (entryDigit4.Text.Length == 2)
                    {
                        entryDigit4.TextChanged -= entryDigit4_TextChanged;
                        entryDigit4.Text = e.NewTextValue.Last().ToString();
                        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                        {
                            entryDigit4.TextChanged += entryDigit4_TextChanged;
                            return false;
                        });
                    }
                    entryDigit5.Focus();
                }
                else
                {
                    entryDigit3.Focus();
                }
            }
        }

        void entryDigit5_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // The last box has no next box, so it only trims. Here the trim runs inside
                    // the 300 ms timer, e.g. "47" becomes "7" after the delay, and the handler is
                    // reattached in the same callback.
                    if (entryDigit5.Text.Length >= 2)
                    {
                        entryDigit5.TextChanged -= entryDigit5_TextChanged;
                        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                        {
                            entryDigit5.Text = e.NewTextValue.Last().ToString();
                            entryDigit5.TextChanged += entryDigit5_TextChanged;
                            return false;
                        });

                    }
                }
                else
                {
                    entryDigit4.Focus();
                }
            }
        }

        /// <summary>
        /// Separate handler for box 5 that only moves focus back to box 4 when the text is null or
        /// blank.
        /// </summary>
        void entryDigit5_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue == null || string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit4.Focus();
            }
        }

        /// <summary>
        /// Each focused handler subscribes that box's text handler so typing in it drives the focus
        /// chain.
        /// </summary>
        void entryDigit1_Focused(object sender, FocusEventArgs e)
        {
            entryDigit1.TextChanged += entryDigit1_TextChanged;
        }

        void entryDigit2_Focused(object sender, FocusEventArgs e)
        {
            entryDigit2.TextChanged += entryDigit2_TextChanged;
        }

        void entryDigit3_Focused(object sender, FocusEventArgs e)
        {
            entryDigit3.TextChanged += entryDigit3_TextChanged;
        }

        void entryDigit4_Focused(object sender, FocusEventArgs e)
        {
            entryDigit4.TextChanged += entryDigit4_TextChanged;
        }

        void entryDigit5_Focused(object sender, FocusEventArgs e)
        {
            entryDigit5.TextChanged += entryDigit5_TextChanged;
        }


        /// <summary>
        /// Shows a loader, runs the flow chosen by RestorePassword, and removes the loader at the
        /// end whether or not an exception was caught.
        /// </summary>
        private async void Continue_Clicked(object sender, EventArgs e)
        {
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                // Skips all work when a previous tap is still pending; the flag is cleared after
                // both branches and in the catch block.
                if (Restorepage == false)
                {
                    Restorepage = true;
                    // A box with null Text adds nothing, e.g. "1","2","3" with two empty boxes
                    // gives "123", which cannot match a five-digit code.
                    string codigoCliente = (entryDigit1.Text + entryDigit2.Text + entryDigit3.Text + entryDigit4.Text + entryDigit5.Text);
                    if (RestorePassword == true)
                    {
                        // The local match is checked first. The server call sends the stored code
                        // (equal to the typed one at this point) along with the phone and email.
                        if (codigoCliente.Equals(code))
                        {
                            var result1 = await UsuariosController.ValidateCode(new VerificarCodigo { celular = celular, codigoVerificacion = code, correo = correo });
                            // The outer result reports whether the request itself worked. The
                            // inner result reports whether the server accepted the code. Each
                            // failure gets its own message.
                            if (result1.IsSuccess())
                            {
                                if (result1.Result.IsSuccess())
                                {
                                    string correoDeValidacion = result1.Result.Result.correo;
                                    // The email passed on is the one the server returned, not the
                                    // field passed into the constructor.
                                    await Navigation.PushAsync(new RestorePasswordPage(correoDeValidacion, code));
                                }
                                else await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado es incorrecto o ha expirado.", Type.Error, false), true);
                            }
                            else await PopupNavigation.Instance.PushAsync(new AlertDialog("Error en petición", Type.Error, false), true);
                        }
                        else await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado es incorrecto", Type.Error, false), true);
                    }
                    else
                    {
                        // Activation sends the typed digits directly, with no local comparison,
                        // and the server decides whether they are valid.
                        var result1 = await UsuariosController.ActivateAccount(new CodigoVarificacion { celular = celular, codigoVerificacion = codigoCliente, correo = correo });
                        if (result1.IsSuccess())
                        {
                            if (result1.Result.IsSuccess())
                            {
                                // The two stored registration markers are cleared together, and
                                // only when both are present.
                                if (await SecureStorage.GetAsync("nuevo_cliente") != null && Preferences.ContainsKey("codigo"))
                                {
                                    SecureStorage.Remove("nuevo_cliente");
                                    Preferences.Remove("codigo");
                                }
                                // LogIn is not awaited, so the flag is reset and the loader
                                // removed while the login may still be running.
                                LogIn(correo, password);
                            }
                            else await PopupNavigation.Instance.PushAsync(new AlertDialog(result1.Result.Log, Type.Error, false), true);
                        }
                        else await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error con el servidor", Type.Error, false), true);
                    }
                    Restorepage = false;
                }
            }
            catch (Exception error)
            {
                // The error is sent to the remote log with the file and method name, the guard is
                // released so the user can retry, and no alert is shown.
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, nameof(CodeSecurityPage) + ".xaml.cs", nameof(Continue_Clicked)));
                Restorepage = false;
            }
            PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Regresa a la página anterior
        /// </summary>
        private async void Cancel_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// deshabilita el botón atrás del dispositivo
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Inverts the base result. When the base returns false, this returns true, which tells
            // Xamarin.Forms the press was handled so the page is not popped.
            return !base.OnBackButtonPressed();
        }

        //Metodo para iniciar sesion después de que se valido que el código ingresado es correcto.
        private async void LogIn(string email, string pass)
        {
            try
            {
                // The login payload carries the current hub connection id, so HubManager's
                // connection must already exist here.
                LogInParametros parametros = new LogInParametros
                {
                    correo = email,
                    contraseña = pass,
                    socketId = HubManager.Instance.SocketConnection.ConnectionId,
                    AccountType = AccountType.Velnobex
                };
                // The device id is read before the login call and registered against the returned
                // user id after it succeeds.
                var tokenFirebase = DependencyService.Get<IGetDeviceId>().GetID();

                // iOS sends "0" for both coordinates. Other platforms need a real position, and
                // the login stops with an alert when none can be obtained.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    parametros.longitud = "0";
                    parametros.latitud = "0";
                }
                else
                {
                    if (await LocationIsNull(parametros))
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al obtener tu ubicación", Type.Error, false), true);
                        return;
                    }
                }

                // Same two-level check as in Continue_Clicked: request success first, then the
                // server's own result, with the server log text shown on either failure.
                var result = await UsuariosController.LoginCliente(parametros, AppEnvironment.IdSocio);
                if (result.IsSuccess())
                {
                    if (result.Result.IsSuccess())
                    {
                        LogInCliente logInCliente = result.Result.Result;
                        AppEnvironment.LogInCliente = logInCliente;
                        AppEnvironment.MiUsuario = logInCliente.MiUsuario;
                        // Copies the top-level manual-registration flag onto the nested user
                        // object so later code reading it there sees the same value.
                        AppEnvironment.MiUsuario.Usuario.registroManual = AppEnvironment.MiUsuario.registroManual;
                        DependencyService.Get<IGetDeviceId>().SetIdFirebase(tokenFirebase, logInCliente.MiUsuario.id_usuario);
                        // SavePreferences is async void and is not awaited, so storing the
                        // credentials may finish after navigation starts.
                        SavePreferences();
                        Methods.SaveClient(AppEnvironment.MiUsuario);
                        // The home page is pushed first and this page is then removed from the
                        // stack, so going back from home skips the code screen.
                        await Navigation.PushAsync(new HomePage());
                        Navigation.RemovePage(this);
                    }
                    else
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Result.Log, Type.Error, false), true);
                }
                else
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Log, Type.Error, false), true);
            }
            catch (Exception error)
            {
                // Any exception is logged remotely and the user sees a generic server error.
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, nameof(CodeSecurityPage) + ".xaml.cs", nameof(LogIn)));
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error con el servidor", Type.Error, false), true);
            }
        }

        /// <summary>
        /// Requests a new code for the stored email. A non-empty reply replaces the expected code,
        /// so the next continue in reset mode checks against it. An empty reply or a failed request
        /// shows the request's log text.
        /// </summary>
        private async void GenerateCode_Tapped(object sender, EventArgs e)
        {
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);
                var result = await UsuariosController.RecoverPassword(correo);
                if (result.IsSuccess() && !string.IsNullOrEmpty(result.Result.Result))
                {
                    var code = result.Result.Result;
                    this.code = code;
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Enviamos un código de verificación a su correo.", Type.Success, false), true);
                }
                else await PopupNavigation.Instance.PushAsync(new AlertDialog(result.Log, Type.Error, false), true);
            }
            catch (Exception error)
            {
                // Exceptions here are only logged; the user gets no alert, and the loader is still
                // removed below.
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, nameof(CodeSecurityPage) + ".xaml.cs", nameof(GenerateCode_Tapped)));

            }
            PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        ///Guarda preferencias del usuario (Correo y contraseña).
        /// </summary>
        private async void SavePreferences()
        {
            try
            {
                // Values are written only when missing, so credentials already stored on the
                // device are never overwritten by this login.
                if (!Preferences.ContainsKey("email"))
                {
                    Preferences.Set("email", AppEnvironment.MiUsuario.Usuario.correo);
                }
                if (await SecureStorage.GetAsync("pass") == null)
                {
                    await SecureStorage.SetAsync("pass", AppEnvironment.MiUsuario.Usuario.contraseña);
                }
            }
            catch (Exception error)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(error.Message, nameof(CodeSecurityPage) + ".xaml.cs", nameof(SavePreferences)));
                // After logging, the exception is rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// setea en parametros la geolocalización del cliente
        /// </summary>
        /// <param name="parametros">LogInParametros</param>
        /// <returns></returns>
        private async Task<bool> LocationIsNull(LogInParametros parametros)
        {
            // Returns true when no position is available and leaves the parameters untouched.
            // Otherwise it fills the latitude and longitude strings and returns false.
            Position coordenates = await CoordinatesService.GetCurrentPosition();

            if (coordenates == null)
                return true;

            // The coordinates are turned into text with the default ToString.
            parametros.latitud = coordenates.Latitude.ToString();
            parametros.longitud = coordenates.Longitude.ToString();

            return false;
        }
    }
}
