/*
 * Drives a popup in which the user gets a six-digit verification code for a phone number and types
 * it back. A code can be requested by SMS through a platform Firebase service, with a
 * server-generated code as fallback, or by email or WhatsApp through UsuariosController. Each
 * successful request starts the cooldown on the TimerHelper passed in by the caller. The timer's
 * remaining seconds arrive through MessagingCenter under "UpdateTimerView", and UpdateView uses
 * them to disable or re-enable the request buttons. Six single-character entries pass focus
 * forward as digits are typed and backward on deletion, and SetNumberServer saves the number,
 * closes the popup and raises valid.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeSendV2 : PopupPage
    {
        #region variables

        /// <summary>
        /// Support contact number loaded by GetContact. GoToWhatsApp_Tapped dials it with +52 in
        /// front.
        /// </summary>
        private string telefonoContacto = "";
        /// <summary>
        /// Celular is the number without its prefix, as given to the constructor. Prefifo is joined
        /// to it only for the Firebase SMS request, while IdPrefijo identifies the prefix to the
        /// server in SetNumberServer.
        /// </summary>
        string Celular;
        string Prefifo;
        string CodeGenerateEmail;
        /// <summary>
        /// Code returned by the server fallback in getCode_Clicked when the Firebase SMS could not
        /// be sent.
        /// </summary>
        string CodeGenerated;
        int Seconds;
        int IdPrefijo;
        /// <summary>
        /// SendCodeAction, SendMailAction, BackAction, ValidateAction and OpenWAAction are re-entry
        /// flags. Each handler that uses one sets it before its awaited work and clears it
        /// afterwards, so a second tap while the first is still running is ignored.
        /// </summary>
        bool SendCodeAction;
        bool SendMailAction;
        /// <summary>
        /// True after a code is sent on the SMS path (Firebase or the server fallback), and false
        /// after an email or WhatsApp send.
        /// </summary>
        bool isCodeForFirebase;
        bool BackAction;
        bool ValidateAction;
        bool OpenWAAction;

        /// <summary>
        /// Starts true and is cleared once getCode_Clicked has sent an SMS code by either route.
        /// </summary>
        bool SendMsjForFirebase = true;


        #endregion
        #region commands

        System.Windows.Input.ICommand backCommand;
        /// <summary>
        /// Bound command that closes the popup through Back. The setter raises PropertyChanged only
        /// when a different command is assigned, so assigning the same instance again does not
        /// notify bindings.
        /// </summary>
        public System.Windows.Input.ICommand BackCommand
        {
            get => backCommand;
            set
            {
                if (Equals(backCommand, value))
                    return;

                backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }

        bool executeSwipe = true;
        /// <summary>
        /// Lets a right swipe close the popup a single time. SwipeGestureRecognizer_Swiped clears
        /// it on the first right swipe, and the setter is private, so bindings can read it but not
        /// reset it.
        /// </summary>
        public bool ExecuteSwipe
        {
            get => executeSwipe;
            private set
            {
                if (executeSwipe == value)
                    return;

                executeSwipe = value;
                OnPropertyChanged("ExecuteSwipe");
            }
        }

        #endregion
        #region others
        //Timer actualziado
        TimerHelper TimerHelper;

        #endregion
        /// <summary>
        /// Takes the dialing prefix, the number without prefix, the prefix id the server expects
        /// and a TimerHelper from the caller. Because the helper is passed in rather than created
        /// here, a cooldown already running elsewhere still governs these buttons.
        /// </summary>
        public CodeSendV2(string prefifo, string numTel, int idPrefijoSelected, TimerHelper timerHelper)
        {
            InitializeComponent();

            BackCommand = new Command(Back);

            Celular = numTel;
            Prefifo = prefifo;
            noTel.Text = numTel;
            IdPrefijo = idPrefijoSelected;
            isCodeForFirebase = true;
            // GetContact is async void, so it runs without being awaited and telefonoContacto may
            // be filled after the constructor returns.
            GetContact();

            // Backspace on an empty box moves focus to the previous box. Box 1 gets no handler
            // because no box comes before it.
            entryDigit2.OnBackSpace += EntryDigit2_OnBackSpace;
            entryDigit3.OnBackSpace += EntryDigit3_OnBackSpace;
            entryDigit4.OnBackSpace += EntryDigit4_OnBackSpace;
            entryDigit5.OnBackSpace += EntryDigit5_OnBackSpace;
            entryDigit6.OnBackSpace += EntryDigit6_OnBackSpace;
            //Subscribir a actualziaciones
            SubscribeTimer();

            // Subscribing before this field is stored does not matter, because the UpdateTimerView
            // callback touches only view controls and never TimerHelper.
            TimerHelper = timerHelper;

            // Both buttons start in their enabled styles with their click handlers attached.
            // UpdateView switches this state as the countdown runs.
            sendWA.Style = (Style)Application.Current.Resources["Short-Button-Velnobex-Line"];
            getCode.Style = (Style)Application.Current.Resources["Short-Button-Velnobex"];
            sendWA.Clicked += senWA_Clicked;
            getCode.Clicked += getCode_Clicked;
            timer.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
           

        }

        /// <summary>
        /// Listens, with this page as subscriber, for the remaining-seconds string sent under
        /// UpdateTimerView. Each message redraws the buttons and the countdown label.
        /// </summary>
        private void SubscribeTimer()
        {
            MessagingCenter.Subscribe<string>(this, "UpdateTimerView", (seconds) =>
            {
                UpdateView(seconds);
            });
        }

        /// <summary>
        /// While seconds remain, both buttons get disabled styles and lose their click handlers, so
        /// taps do nothing. At zero or below they get their enabled styles and handlers back. The
        /// label is formatted as m:ss: "75" becomes TimeSpan 1:15 and the text "(1:15)". A string
        /// Convert.ToInt32 cannot parse throws, the exception is swallowed and the view stays as it
        /// was.
        /// </summary>
        private void UpdateView(string seconds)
        {
            try
            {
                int time = Convert.ToInt32(seconds);

                if (time > 0)
                {
                    sendWA.Style = (Style)Application.Current.Resources["Short-Button-Velnobex-Line-Disabled"];
                    sendWA.Clicked -= senWA_Clicked;
                    getCode.Style = (Style)Application.Current.Resources["Short-Button-Velnobex-DisabledGray"];
                    getCode.Clicked -= getCode_Clicked;
                    timer.TextColor = (Color)Application.Current.Resources["GreenVelnobex"];
                    TimeSpan result = TimeSpan.FromSeconds(time);
                    string sr = @"m\:ss";
                    timer.Text = "(" + result.ToString(sr) + ")";
                }
                else
                {
                    sendWA.Style = (Style)Application.Current.Resources["Short-Button-Velnobex-Line"];
                    getCode.Style = (Style)Application.Current.Resources["Short-Button-Velnobex"];
                    sendWA.Clicked += senWA_Clicked;
                    getCode.Clicked += getCode_Clicked;
                    timer.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
                    TimeSpan result = TimeSpan.FromSeconds(time);
                    string sr = @"m\:ss";
                    timer.Text = "(" + result.ToString(sr) + ")";
                }
            }
            catch (Exception ex)
            {

            }
        }

        #region commands

        /// <summary>
        /// Removes this popup. BackAction blocks a second removal while the first is awaited, and
        /// it is reset in the catch so Back can be tried again after a failure.
        /// </summary>
        async void Back(object obj)
        {
            try
            {
                if (!BackAction)
                {
                    BackAction = true;
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    BackAction = false;
                }
            }
            catch (Exception ex)
            {
                BackAction = false;
            }
        }

        /// <summary>
        /// Send Code To Server
        /// </summary>
        /// <param name="codeUser"></param>
        async void SendCodeServer(string codeUser)
        {
            try
            {
                //Transaction
                Transaction<Transaction<bool>> trans = await UsuariosController.SendCodeSMS(AppEnvironment.MiUsuario.id_usuario, codeUser);

                // The result is nested. The outer transaction tells whether the call itself went
                // through, and the inner bool tells whether the server accepted the code. Either
                // failure is only logged, with no message shown to the user.
                if (!trans.IsSuccess())
                {
                    CoreController.SendLogError(Methods.GetInfoDevice(trans.Log, "AccountService", "OnVerificationCompleted"));
                    return;
                }

                if (!trans.Result.Result)
                {
                    CoreController.SendLogError(Methods.GetInfoDevice(trans.Result.Log, "AccountService", "OnVerificationCompleted"));
                    return;
                }
            }
            catch (Exception ex)
            {
          
            }
        }

        /// <summary>
        /// Update or Set Number to Service
        /// </summary>
        async void SetNumberServer()
        {
            // The loader is pushed only if it is not already on the popup stack. It is then
            // removed on every path (success, server rejection or exception) before any alert is
            // shown.
            PopupPage loader = Methods.Loader();
            try
            {
                if (!PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.PushAsync(loader);
                }

                //Transaction
                Transaction<Transaction<bool>> transSetNumberServer = await UsuariosController.SetCelularUser(AppEnvironment.MiUsuario.id_usuario, Celular, IdPrefijo);

           
                if (transSetNumberServer.IsSuccess())
                {
                    if (transSetNumberServer.Result.IsSuccess())
                    {
                        // On success this popup and then the loader are removed before valid is
                        // raised. The number cached in AppEnvironment is set only after the event,
                        // so handlers of valid still read the previous value there.
                        await PopupNavigation.Instance.RemovePageAsync(this);
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        valid?.Invoke();

                        AppEnvironment.MiUsuario.Usuario.celular = Celular;
                    }
                    else
                    {
                        // An inner failure shows the server's own message. The outer failure below
                        // shows a fixed text instead.
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        //Mostrar alerta
                        AlertDialog a = new AlertDialog(transSetNumberServer.Result.Log, Type.Error);
                        await PopupNavigation.Instance.PushAsync(a);
                    }
                }
                else
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    //Mostrar alerta
                    AlertDialog a = new AlertDialog("Ocurrió un error al enviar la información al servidor, reintenta más tarde.", Type.Error);
                    await PopupNavigation.Instance.PushAsync(a);
                }
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.RemovePageAsync(loader);
                //Mostrar alerta de error
                AlertDialog a = new AlertDialog("Ocurrió un error al validar el código, reintenta más tarde.", Type.Error);
                await PopupNavigation.Instance.PushAsync(a);
            }
        }

        #endregion

        #region events

        /// <summary>
        /// For send by email
        /// </summary>
        async void sendMail_Clicked(object sender, EventArgs e)
        {
            PopupPage loader = Methods.Loader();
            try
            {
                // Does nothing unless the shared cooldown allows a new request and no email send
                // is already running.
                if (TimerHelper.IsAvialable)
                {
                    if (!SendMailAction)
                    {
                        SendMailAction = true;
                        await PopupNavigation.Instance.PushAsync(loader);

                        // Draws a six-digit number from a cryptographic generator. Four random
                        // bytes are read as a UInt32, reduced modulo 809999 to 0..809998, and
                        // 100000 is added, giving 100000..909998. For example, a UInt32 of 1000000
                        // leaves remainder 190001, so the number is 290001.
                        int _number;
                        using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                        {
                            byte[] bytes = new byte[4];
                            rng.GetBytes(bytes);
                            _number = 100000 + (int)(BitConverter.ToUInt32(bytes, 0) % 809999);
                        }

                        //Transaction
                        Transaction<Transaction<bool>> trans = await UsuariosController.SendCorreoMail(AppEnvironment.MiUsuario.id_usuario, _number.ToString());

                        if (trans.IsSuccess())
                        {
                            // A full success shows the WhatsApp help banner, starts the shared
                            // cooldown and marks the code as not from SMS. A failure shows an
                            // alert and leaves the timer idle, so the user can ask again at once.
                            if (trans.Result.Result)
                            {
                                //Mostrar banner de Wa
                                stackMsjWA.IsVisible = true;
                                TimerHelper.StartTimer();
                                isCodeForFirebase = false;
                            }
                            else
                            {
                                //Mostrar alerta de error
                                AlertDialog a = new AlertDialog(trans.Result.Log, Type.Error);
                                await PopupNavigation.Instance.PushAsync(a);
                            }
                        }
                        else
                        {
                            //Mostrar alerta de error
                            AlertDialog a = new AlertDialog("Ocurrió un error al enviar el correo electrónico, reintenta más tarde", Type.Error);
                            await PopupNavigation.Instance.PushAsync(a);
                        }
                        // The loader is removed and the guard reset after either outcome. On an
                        // exception the catch block does both, after pushing its alert.
                        await PopupNavigation.Instance.RemovePageAsync(loader);

                        SendMailAction = false;
                    }
                }
            }
            catch (Exception ex)
            {
                //Mostrar alerta de error
                AlertDialog a = new AlertDialog("Ocurrió un error al enviar el correo electrónico, reintenta más tarde", Type.Error);
                await PopupNavigation.Instance.PushAsync(a);
                SendMailAction = false;
                await PopupNavigation.Instance.RemovePageAsync(loader);

            }
        }

        /// <summary>
        /// For send by wa
        /// </summary>
        async void senWA_Clicked(object sender, EventArgs e)
        {
            PopupPage loader = Methods.Loader();
            try
            {
                // Sends the code by WhatsApp to Celular without the prefix, and only when the
                // cooldown allows it. There is no re-entry flag here, so repeated taps are limited
                // only by TimerHelper.IsAvialable and by UpdateView detaching the handler once the
                // timer runs.
                if (TimerHelper.IsAvialable)
                {
                    await PopupNavigation.Instance.PushAsync(loader);

                    Transaction<Transaction<string>> trans = await UsuariosController.CodeSend(Celular, AppEnvironment.IdSocio);

                    if (trans.IsSuccess())
                    {
                        // Success follows the same steps as the email path: show the banner, start
                        // the cooldown and mark the code as not from SMS.
                        if (trans.Result.IsSuccess())
                        {
                            //Mostrar banner de Wa
                            stackMsjWA.IsVisible = true;
                            TimerHelper.StartTimer();
                            isCodeForFirebase = false;
                        }
                        else
                        {
                            //Mostrar alerta de error
                            AlertDialog a = new AlertDialog(trans.Result.Log, Type.Error);
                            await PopupNavigation.Instance.PushAsync(a);
                        }
                    }
                    else
                    {
                        //Mostrar alerta de error
                        AlertDialog a = new AlertDialog("Ocurrió un error al enviar el código por WhatsApp, reintenta más tarde", Type.Error);
                        await PopupNavigation.Instance.PushAsync(a);
                    }
                    await PopupNavigation.Instance.RemovePageAsync(loader);

                    SendMailAction = false;
                }
            }
            catch (Exception ex)
            {
                //Mostrar alerta de error
                AlertDialog a = new AlertDialog("Ocurrió un error al enviar el código por WhatsApp, reintenta más tarde", Type.Error);
                await PopupNavigation.Instance.PushAsync(a);
                SendMailAction = false;
                await PopupNavigation.Instance.RemovePageAsync(loader);

            }
        }

        async void getCode_Clicked(object sender, EventArgs e)
        {
            PopupPage loader = Methods.Loader();
            try
            {
                if (!SendCodeAction)
                {
                    SendCodeAction = true;
                    // The loader is pushed before the cooldown check. When the timer is not
                    // available, it is shown and removed straight away and nothing is sent.
                    await PopupNavigation.Instance.PushAsync(loader);

                    if (TimerHelper.IsAvialable)
                    {
                        (bool msjSend, int eventSend) = await DependencyService.Get<Velnobex.Interfaces.ISendMsjFireBase>().SendMsj(Prefifo + Celular);

                        // The platform service returns whether the SMS went out, plus an event
                        // code. It receives the full number, prefix included.
                        if (msjSend)
                        {
                            //Ocultar banner de Wa
                            stackMsjWA.IsVisible = false;
                            TimerHelper.StartTimer();
                            isCodeForFirebase = true;
                            SendMsjForFirebase = false;
                        }
                        else if (eventSend.Equals(1))
                        {
                            // Reached only when Firebase did not send and reported event 1. The
                            // server then generates the code, keyed by the user's email, the
                            // number without prefix and the partner id. Any other event code ends
                            // with no alert.
                            Transaction<Transaction<string>> trans = await UsuariosController.GetCodeVerifyv3(AppEnvironment.MiUsuario.Usuario.correo, Celular, AppEnvironment.IdSocio);

                            if (trans.IsSuccess())
                            {
                                // On an inner failure, an alert is shown only for status 1505 or
                                // 403. Other inner failures end silently.
                                if (trans.Result.IsSuccess())
                                {
                                    //Ocultar botón de Wa
                                    sendWA.IsVisible = false;
                                    // When the fallback succeeds, the WhatsApp button is hidden
                                    // instead of the banner, and the returned code is kept in
                                    // CodeGenerated.
                                    TimerHelper.StartTimer();
                                    isCodeForFirebase = true;
                                    CodeGenerated = trans.Result.Result;
                                    SendMsjForFirebase = false;
                                }
                                else if ((trans.Result.StatusCode == 1505 || trans.Result.StatusCode == 403))
                                {
                                    //Mostrar alerta de error
                                    AlertDialog a = new AlertDialog(trans.Result.Log, Type.Error);
                                    await PopupNavigation.Instance.PushAsync(a);
                                }
                            }
                            else
                            {
                                //Mostrar alerta de error
                                AlertDialog a = new AlertDialog(trans.Log, Type.Error);
                                await PopupNavigation.Instance.PushAsync(a);
                            }
                            
                        }
                    }

                    await PopupNavigation.Instance.RemovePageAsync(loader);

                    SendCodeAction = false;
                }
            }
            catch (Exception ex)
            {
                SendCodeAction = false;
                // The exception may come before the loader was pushed, so it is removed only if it
                // is on the popup stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                //Mostrar alerta de error
                AlertDialog a = new AlertDialog("Ocurrió un error al enviar el código, reintenta más tarde", Type.Error);
                await PopupNavigation.Instance.PushAsync(a);
              
            }
        }

        void GoToWhatsApp_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Opens a WhatsApp chat with support, with a fixed message that contains the
                // user's name. OpenWAAction stops overlapping opens, and any exception is logged
                // with this method's name.
                if (!OpenWAAction)
                {
                    OpenWAAction = true;
                    string msj = "Hola soy " + AppEnvironment.LogInCliente.MiUsuario.Usuario.nombre + ", tengo problemas con mi cuenta, me pueden ayudar";

                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                    {
                        Uri.UnescapeDataString(msj);
                        // On iOS the message is percent-escaped before it is handed over, so each
                        // space becomes %20.
                        msj = Uri.EscapeDataString(msj);

                    }
                    // The support number from GetContact is dialed with +52 in front.
                    Xamarin.Forms.OpenWhatsApp.Chat.Open("+52" + telefonoContacto, msj);
                    OpenWAAction = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CodeSendV2.xaml.cs", "GoToWhatsApp_Tapped"));
                OpenWAAction = false;
            }
        }

        #endregion

        #region AsyncOperations

        /// <summary>
        /// Get Celular
        /// </summary>
        async void GetContact()
        {
            try
            {
                // Fills telefonoContacto. An inner failure shows the server's message, an outer
                // one shows its transport log, and an exception is only logged.
                Transaction<Transaction<string>> trans = await InformacionController.GetContact();

                if (trans.IsSuccess())
                {
                    if (trans.Result.IsSuccess())
                    {
                        telefonoContacto = trans.Result.Result;
                    }
                    else
                    {
                        //Mostrar alerta
                        AlertDialog a = new AlertDialog(trans.Result.Log, Type.Error);
                        await PopupNavigation.Instance.PushAsync(a);
                    }
                }
                else
                {
                    //Mostrar alerta
                    AlertDialog a = new AlertDialog(trans.Log, Type.Error);
                    await PopupNavigation.Instance.PushAsync(a);
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "RequestPhone.xaml.cs", "GetContact"));
            }
        }


        async void GetValueTimer()
        {
            PopupPage loader = Methods.Loader();
            try
            {
                // Reads the cooldown length in seconds from the server into Seconds and then calls
                // StartTimer. Failed transactions are shown as alerts, and exceptions are
                // swallowed.
                Transaction<Transaction<int>> trans = await UsuariosController.GetDelayTime();

                if (trans.IsSuccess())
                {
                    if (trans.Result.IsSuccess())
                    {
                        Seconds = trans.Result.Result;

                        StartTimer();
                    }
                    else
                    {
                        //Mostrar alerta
                        AlertDialog a = new AlertDialog(trans.Result.Log, Type.Error);
                        await PopupNavigation.Instance.PushAsync(a);
                    }
                }
                else
                {
                    //Mostrar alerta
                    AlertDialog a = new AlertDialog(trans.Log, Type.Error);
                    await PopupNavigation.Instance.PushAsync(a);
                }
            }
            catch (Exception ex)
            {
            }
        }

        async void StartTimer()
        {
        }


        void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Only right swipes are handled, and only while ExecuteSwipe is set. The popup is
            // removed only on iOS, without awaiting, but the flag is cleared on every platform, so
            // any later right swipe does nothing.
            if (e.Direction == SwipeDirection.Right)
            {
                if (!ExecuteSwipe)
                    return;
                ExecuteSwipe = false;

                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
        }


        #endregion

        /// <summary>
        /// Raised by SetNumberServer after the server has stored the number and this popup has been
        /// removed.
        /// </summary>
        public event ValidNumber valid;

        /// <summary>
        /// Each box attaches its TextChanged handler when it gains focus and again when it loses
        /// focus.
        /// </summary>
        private void entryDigit1_Focused(object sender, FocusEventArgs e)
        {
            entryDigit1.TextChanged += entryDigit1_TextChanged;
        }

        private void entryDigit2_Focused(object sender, FocusEventArgs e)
        {
            entryDigit2.TextChanged += entryDigit2_TextChanged;

        }

        private void entryDigit3_Focused(object sender, FocusEventArgs e)
        {
            entryDigit3.TextChanged += entryDigit3_TextChanged;

        }


        private void entryDigit4_Focused(object sender, FocusEventArgs e)
        {
            entryDigit4.TextChanged += entryDigit4_TextChanged;

        }

        private void entryDigit5_Focused(object sender, FocusEventArgs e)
        {
            entryDigit5.TextChanged += entryDigit5_TextChanged;
        }

        private void entryDigit6_Focused(object sender, FocusEventArgs e)
        {
            entryDigit6.TextChanged += entryDigit6_TextChanged;
        }

        private void entryDigit6_Unfocused(object sender, FocusEventArgs e)
        {
            entryDigit6.TextChanged += entryDigit6_TextChanged;
        }

        private void entryDigit5_Unfocused(object sender, FocusEventArgs e)
        {
            entryDigit5.TextChanged += entryDigit5_TextChanged;
        }

        private void entryDigit4_Unfocused(object sender, FocusEventArgs e)
        {
            entryDigit4.TextChanged += entryDigit4_TextChanged;

        }

        private void entryDigit3_Unfocused(object sender, FocusEventArgs e)
        {
            entryDigit3.TextChanged += entryDigit3_TextChanged;

        }

        private void entryDigit2_Unfocused(object sender, FocusEventArgs e)
        {
            entryDigit2.TextChanged += entryDigit2_TextChanged;

        }

        private void entryDigit1_Unfocused(object sender, FocusEventArgs e)
        {
            entryDigit1.TextChanged += entryDigit1_TextChanged;

        }

        /// <summary>
        /// When a box is already empty, backspace changes no text, so no TextChanged fires. Focus
        /// is moved back to the previous box here instead.
        /// </summary>
        private void EntryDigit6_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit6.Text))
            {
                entryDigit5.Focus();
            }
        }

        private void EntryDigit5_OnBackSpace(object sender, EventArgs e)
        {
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
        /// Keeps only the last character typed: typing 5 into a box that holds 3 turns "35" into
        /// "5", and focus then moves to the next box. Box 1 has no previous box, so clearing it
        /// leaves focus where it is.
        /// </summary>
        private void entryDigit1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit1.Text = e.NewTextValue.Last().ToString();
                entryDigit2.Focus();
            }
        }
        private void entryDigit2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // Assigning the single character makes the box hold exactly one digit before focus
                // moves on to box 3.
                entryDigit2.Text = e.NewTextValue.Last().ToString();
                entryDigit3.Focus();
            }
            else
            {
                // Clearing box 2 sends focus back to box 1, so deleting walks backward through the
                // boxes.
                entryDigit1.Focus();
            }
        }

        private void entryDigit3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit3.Text = e.NewTextValue.Last().ToString();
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
                // Same pattern: keep the last character and move to box 5, or go back to box 3
                // when cleared.
                entryDigit4.Text = e.NewTextValue.Last().ToString();
                entryDigit5.Focus();
            }
            else
            {
                entryDigit3.Focus();
            }
        }

        private void entryDigit5_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit5.Text = e.NewTextValue.Last().ToString();
                entryDigit6.Focus();
            }
            else
            {
                entryDigit5.Focus();
            }
        }
    }
}
