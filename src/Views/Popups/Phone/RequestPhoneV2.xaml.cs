/*
 * Asks for a phone number with a selectable country prefix, checks that the number is not already
 * registered, and sends a verification code before opening CodeSendV2 to enter it. The constructor
 * starts loading a contact number in the background, and the WhatsApp help link uses it. The
 * shared App.TimerHelper limits how often a code can be sent. The GetCodeAction, BackAction and
 * OpenWAAction flags stop repeated taps from running the same action twice. When CodeSendV2
 * reports a valid code, this popup closes itself and raises its own valid event.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Helpers;
using Velnobex.Interfaces;
using Velnobex.ViewModels.Phone;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestPhoneV2 : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// GetCodeAction is set while getCode_Clicked is checking or sending, and every exit path
        /// clears it, including errors. CodeSend_Disappearing also clears it when the code popup
        /// closes.
        /// </summary>
        bool GetCodeAction = false;
        bool BackAction = false;
        bool OpenWAAction = false;
        /// <summary>
        /// Stays empty until GetContact finishes and both of its results succeed.
        /// </summary>
        string telefonoContacto = "";
        public delegate void ValidNumber();
        /// <summary>
        /// Raised only after CodeSendV2 raises its own valid event and this popup has been removed
        /// from the popup stack.
        /// </summary>
        public event ValidNumber valid;
        private RequestPhoneViewModel _ViewModel;
        ICommand backCommand;
        ICommand flagCommand;
        /// <summary>
        /// Both setters ignore a value equal to the current one, so bindings are notified only on a
        /// real change.
        /// </summary>
        public ICommand FlagCommand { get => flagCommand; set { if (Equals(flagCommand, value)) { return; } flagCommand = value; OnPropertyChanged(nameof(FlagCommand)); } }
        public ICommand BackCommand { get => backCommand; set { if (Equals(backCommand, value)) { return; } backCommand = value; OnPropertyChanged(nameof(BackCommand)); } }
        /// <summary>
        /// Uses the App-wide instance, so the resend cooldown is shared with any other page that
        /// uses App.TimerHelper.
        /// </summary>
        private Helpers.TimerHelper TimerHelper;

        public RequestPhoneV2()
        {
            InitializeComponent();
            HasKeyboardOffset = false;
            // GetContact is async void, so the constructor does not wait for it. The contact
            // number arrives later, and failures appear as alert popups.
            GetContact();
            // The same view model is both the binding context and _ViewModel, so the changes
            // FlagTapped makes show up in the view.
            BindingContext = _ViewModel = new RequestPhoneViewModel();
            FlagCommand = new Command(FlagTapped);
            BackCommand = new Command(Back);
            TimerHelper = App.TimerHelper;
        }

        private void GoToWhatsApp_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Open runs synchronously here, so the flag is cleared right after it returns. The
                // catch block clears it too.
                if (!OpenWAAction)
                {
                    OpenWAAction = true;

                    string message = $"Hola soy {AppEnvironment.LogInCliente.MiUsuario.Usuario.nombre}, tengo problemas con mi cuenta, me pueden ayudar";

                    // The message is percent-encoded only on iOS. Other platforms pass the raw
                    // text.
                    if(Device.RuntimePlatform == Device.iOS)
                    {
                        message = Uri.EscapeDataString(message);
                    }


                    // The fixed "+52" prefix is put in front of the loaded contact number.
                    Xamarin.Forms.OpenWhatsApp.Chat.Open($"+52{telefonoContacto}", message);

                    OpenWAAction = false;
                }
            }
            catch (Exception ex)
            {

                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "CodeSendV2.xaml.cs", "GoToWhatsApp_Tapped"));
                OpenWAAction = false;
            }
        }

        private async void GetContact()
        {
            try
            {
                // The outer Transaction reports the call itself and the inner one reports the
                // server result. Each level's failure shows its own Log in an alert.
                Transaction<Transaction<String>> GetContact = await InformacionController.GetContact();
                if (GetContact.IsSuccess())
                {
                    if (GetContact.Result.IsSuccess())
                    {
                        telefonoContacto = GetContact.Result.Result;
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(GetContact.Result.Log,Type.Error,false));
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog(GetContact.Log, Type.Error, false));
                }
            }
            catch (Exception ex)
            {

                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "RequestPhone.xaml.cs", "GetContact"));
            }
        }

        private async void Back(object obj)
        {
            try
            {
                // Ignores further back taps while the removal is being awaited.
                if (!BackAction)
                {
                    BackAction = true;
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    BackAction = false;
                }
            }
            catch (Exception)
            {

            }
        }

        private void FlagTapped(object obj)
        {
            try
            {
                // Shows every prefix again and then hides the one chosen, so the list offers only
                // the other prefixes. If no item has the tapped ID, Find returns null, and the
                // empty catch absorbs the exception.
                if (obj is RequestPhoneViewModel.PrefijosTelefonicos infoFlag)
                {
                    _ViewModel.Prefijos.ForEach(p => p.IsVisible = true);
                    _ViewModel.Prefijos.Find(p => p.ID == infoFlag.ID).IsVisible = false;
                    _ViewModel.Prefijo = infoFlag.prefijo;
                    _ViewModel.FlagSeleceted = infoFlag.urlShow;
                    _ViewModel.IdPrefijoSelected = infoFlag.ID;
                }
            }
            catch (Exception)
            {


            }
        }

        private void entryNumero_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private async void getCode_Clicked(object sender, EventArgs e)
        {
            PopupPage loader = Methods.Loader();
            try
            {
                // The checks run in this order: presence, digits only, then length. Each failure
                // shows an alert and returns before the loader is pushed.
                if(phone.PhoneData is null || phone.PhoneData.PhoneNumber is null || phone.PhoneData.Prefijo is null)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Por favor ingrese un número teléfonico.", Type.Error, false));
                    return;
                }

                if (!Regex.IsMatch(phone.PhoneData.PhoneNumber, "^[0-9]+$"))
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Por favor ingrese solo números.", Type.Error, false));
                    return;
                }
                else if (phone.PhoneData.PhoneNumber.Length < phone.PhoneData.Prefijo.minimo && phone.PhoneData.Prefijo.minimo == phone.PhoneData.Prefijo.maximo)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog($"El número teléfonico debe tener {phone.PhoneData.Prefijo.minimo} dígitos.", Type.Error, false));
                    return;
                } 
                else if (phone.PhoneData.PhoneNumber.Length < phone.PhoneData.Prefijo.minimo)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog($"Por favor ingrese por lo menos {phone.PhoneData.Prefijo.minimo} dígitos.", Type.Error, false));
                    return;
                }

                // The loader is pushed before the GetCodeAction check. If a send is already in
                // progress, the block is skipped and the loader is removed at the end.
                await PopupNavigation.Instance.PushAsync(loader);
                if (!GetCodeAction)
                {
                    GetCodeAction = true;
                    // A true inner result means the number already exists for this partner, which
                    // blocks registration. A failure at either level gives a generic error.
                    Transaction<Transaction<bool>> getClientEmail = await UsuariosController.ExistsCelular(phone.PhoneData.PhoneNumber, AppEnvironment.IdSocio);
                    if (!getClientEmail.IsSuccess() || !getClientEmail.Result.IsSuccess())
                    {
                        Console.WriteLine(getClientEmail.Log);
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al validar tu número de teléfono, reintenta más tarde.",Type.Error,false));
                        GetCodeAction = false;
                        return;
                    }
                    else if (getClientEmail.Result.Result)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El número de teléfono ingresado ya se encuentra registrado en la plataforma, intenta con otro.", Type.Error, false));
                        GetCodeAction = false;
                        return;
                    }
                    else
                    {
                        // IsAvialable false means the cooldown is still running. The remaining
                        // newSeconds are shown instead of sending.
                        if (TimerHelper.IsAvialable)
                        {
                            CodeSendV2 codeSend = new CodeSendV2(phone.PhoneData.PrefijoStr, phone.PhoneData.PhoneNumber,_ViewModel.IdPrefijoSelected, TimerHelper);
                            // The handler is attached before the popup is shown. It removes this
                            // page first and then forwards valid to the callers.
                            codeSend.valid +=async () =>
                            {
                                await PopupNavigation.Instance.RemovePageAsync(this);
                                valid?.Invoke();
                            };
                            // Item1 is the success flag and Item2 a status code. When Item1 is
                            // false and Item2 is not 1, no alert appears and only the loader is
                            // removed.
                            var sendMsj = await DependencyService.Get<ISendMsjFireBase>().SendMsj(phone.PhoneData.PrefijoStr + phone.PhoneData.PhoneNumber);
                            if (sendMsj.Item1)
                            {
                                await PopupNavigation.Instance.PushAsync(codeSend);
                                // The cooldown timer starts only after a successful send, and the
                                // Disappearing handler releases GetCodeAction when the code popup
                                // closes.
                                codeSend.Disappearing += CodeSend_Disappearing;
                                TimerHelper.StartTimer();
                            }else if (sendMsj.Item2 == 1 && !sendMsj.Item1)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ha ocurrido un error al enviar el codigo de verificación.", Type.Error, false));
                                GetCodeAction = false;
                            }
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                        }
                        else
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            // For example, 75 remaining seconds formats as "1:15".
                            TimeSpan t = TimeSpan.FromSeconds(TimerHelper.newSeconds);
                            string answer = t.ToString(@"m\:ss");
                            await PopupNavigation.Instance.PushAsync(new AlertDialog($"Aún no puedes enviar un nuevo código, espera {answer} minutos.", Type.Error, false));
                        }
                        GetCodeAction = false;
                    }
                }
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception ex)
            {
                // Removes the loader only if it is still on the popup stack, because the exception
                // may have happened before the push or after the removal.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
                GetCodeAction = false;
            }
        }

        private void CodeSend_Disappearing(object sender, EventArgs e)
        {
            GetCodeAction = false;
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Right swipe closes the popup only on iOS. Other platforms ignore it.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
    }
}
