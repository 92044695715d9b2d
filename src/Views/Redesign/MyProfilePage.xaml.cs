/*
 * Shows and edits the signed-in user's profile. It fills the name, birth date, phone and photo
 * from AppEnvironment.MiUsuario, and lets the user save a new birth date (and, when password
 * editing is on, a password), change the phone through a popup, and open the password and
 * delete-account pages. Saving runs from SaveButton_Clicked through validation to the confirm
 * popup, then Confirm_Confirm, then UpdateUser, which calls CoreController.UpdateAccount and on
 * success writes back to the in-memory user and SecureStorage. The shared App.isPageOpen flag
 * stops several popups from opening at once, and OnAppearing clears it. When the network is lost,
 * stackMain is swapped for stackNoInternet until btnTryConnection_Clicked finds a connection.
 */
using System;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;
namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfilePage : ContentPage
    {
        /// <summary>
        /// Set from BindingContext with an as-cast, so it is null when the XAML context is not a
        /// CameraVM.
        /// </summary>
        CameraVM vm;
        /// <summary>
        /// Built once in the constructor and reused for every save; its Confirm event is routed to
        /// Confirm_Confirm.
        /// </summary>
        ConfirmDialog confirm;

        /// <summary>
        /// While false, saving sends the stored password unchanged and skips the password checks in
        /// SaveButton_Clicked and GetPassword.
        /// </summary>
        bool editPasswordIsEnabled;
        /// <summary>
        /// Re-entry guard for the phone popup: it is set when the popup is pushed and cleared by
        /// the popup's Disappearing event.
        /// </summary>
        bool EditPhoneAction;

        /// <summary>
        /// Guard against double taps while the delete-account page is being pushed.
        /// </summary>
        bool deleteAccount;

        /// <summary>
        /// Created here only so its UpdatedNumberEvent can refresh the phone label.
        /// </summary>
        PhonePage phonePage;

        public MyProfilePage()
        {
            InitializeComponent();

            // With status 2 the delete label offers reactivation instead;
            // PopupDeleteAcc_Disappearing applies the same rule again later.
            if (AppEnvironment.MiUsuario.status == 2)
            {
                delAccount.Text = "Reactivar mi cuenta";
            }

            vm = BindingContext as CameraVM;
            confirm = Methods.ConfirmDialog("Su información será actualizada. ¿Desea continuar?");
            confirm.Confirm += Confirm_Confirm;

            SetValues();

            RenderView();

            phonePage = new PhonePage(null);
            phonePage.UpdatedNumberEvent += PhonePage_UpdatedNumberEvent;

            KeyBoardActions();
        }

        void KeyBoardActions()
        {
            // Return on the current-password entry moves focus to the new one, then to the
            // confirmation; the confirmation has no next entry.
            entryActualContraseña.NextEntry = entryNuevaContraseña;
            entryNuevaContraseña.NextEntry = entryConfirmContraseña;

            entryActualContraseña.ReturnKeyType = LeoJHarris.FormsPlugin.Abstractions.ReturnKeyTypes.Next;
            entryNuevaContraseña.ReturnKeyType = LeoJHarris.FormsPlugin.Abstractions.ReturnKeyTypes.Next;
        }

        async void PhonePage_UpdatedNumberEvent()
        {
            // Reads the number from the global user, not from the event, so the phone page must
            // have updated AppEnvironment.MiUsuario before raising it.
            lblTelefono.Text = "Teléfono: " + AppEnvironment.MiUsuario.Usuario.celular;
            await PopupNavigation.Instance.PushAsync(new AlertDialog("Teléfono actualizado correctamente", Type.Success), true);
        }

        void RenderView()
        {
            // Entry heights are fixed at 40 on iOS only; other platforms keep the XAML sizes.
            if (Device.RuntimePlatform == Device.iOS)
            {
                entryUsuario.HeightRequest = 40;
                entryActualContraseña.HeightRequest = 40;
                entryNuevaContraseña.HeightRequest = 40;
                entryConfirmContraseña.HeightRequest = 40;
            }
        }
        async void Confirm_Confirm(Evento obj)
        {
            switch (obj)
            {
                // Closing the confirm popup also releases the isPageOpen guard, so Save can be
                // tapped again.
                case Evento.No:
                    await PopupNavigation.Instance.RemovePageAsync(confirm);
                    App.isPageOpen = false;
                    break;
                // The confirm popup stays open here; UpdateUser removes it on success or when
                // there is no network.
                case Evento.Si:
                    UpdateUser();
                    break;
                default:
                    break;
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.RemovePage(this);
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // A right swipe closes the page only on iOS; other platforms ignore the gesture.
            if (e.Direction == SwipeDirection.Right)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Navigation.RemovePage(this);
                }
            }
        }

        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // Accounts not registered manually cannot change their password; the warning is shown
            // only if no other popup holds the guard, and the guard is left set here.
            if (!AppEnvironment.MiUsuario.Usuario.registroManual)
            {
                if (!App.isPageOpen)
                {
                    App.isPageOpen = true;
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Tu cuenta fue registrada a través de redes sociales, por lo tanto no es posible modificar tu contraseña.", Type.Warning), true);
                }
                return;
            }
            Navigation.PushAsync(new EditPasswordPage());
        }

        async void UpdateUser()
        {
            // Without network the main content is hidden behind the retry panel, and the confirm
            // popup is closed without sending anything.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
                PopupNavigation.Instance.RemovePageAsync(confirm);
                return;
            }

            // The loader stays up for the whole request and is removed at the end on both success
            // and failure.
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader, true);

            // The password comes from GetPassword and the birth date from the picker, while id,
            // photo and phone come from the LogInCliente copy of the user.
            ConfiguracionCuentaCliente user = new ConfiguracionCuentaCliente()
            {
                contraseña = GetPassword(),
                fechaNacimiento = dateNacimiento.Date,
                id_usuario = AppEnvironment.LogInCliente.MiUsuario.id_usuario,
                foto = AppEnvironment.LogInCliente.MiUsuario.foto,
                celular = AppEnvironment.LogInCliente.MiUsuario.Usuario.celular
            };

            var resp = await CoreController.UpdateAccount(user);
            if (resp.IsSuccess())
            {
                // Only the birth date and password are written back; the password is also stored
                // in SecureStorage under "pass".
                AppEnvironment.MiUsuario.fechaNacimiento = user.fechaNacimiento;
                AppEnvironment.MiUsuario.Usuario.contraseña = user.contraseña;
                await SecureStorage.SetAsync("pass", user.contraseña);
                // The page is removed before the success alert, so the alert appears over the
                // previous page.
                Navigation.RemovePage(this);
                PopupNavigation.Instance.RemovePageAsync(confirm);
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Datos actualizados correctamente", Type.Success), true);
            }
            else
            {
                // On failure the server's Log text is shown and the confirm popup stays open.
                await PopupNavigation.Instance.PushAsync(new AlertDialog(resp.Log, Type.Error), true);
            }
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Returns the stored password when editing is off; otherwise it returns the confirmation
        /// entry, which IsActualPasswordCorrect has already matched against the new entry.
        /// </summary>
        string GetPassword()
        {
            if (!editPasswordIsEnabled)
            {
                return AppEnvironment.LogInCliente.MiUsuario.Usuario.contraseña;
            }
            return entryConfirmContraseña.Text;
        }

        /// <summary>
        /// First checks the current entry against the stored password, then checks the new entry
        /// against the confirmation, writing the reason into message; the guard is raised on every
        /// path because a popup follows either way.
        /// </summary>
        bool IsActualPasswordCorrect(ref string message)
        {
            if (!AppEnvironment.LogInCliente.MiUsuario.Usuario.contraseña.Equals(entryActualContraseña.Text))
            {
                message = "Su contraseña actual es incorrecta.";
                App.isPageOpen = true;
                return false;
            }
            if (!entryNuevaContraseña.Text.Equals(entryConfirmContraseña.Text))
            {
                message = "Las contraseñas no coinciden.";
                App.isPageOpen = true;
                return false;
            }
            App.isPageOpen = true;
            return true;
        }

        void SetValues()
        {
            // Limits the picker to dates from 1950 up to 13 years before today, so the chosen
            // birth date always makes the user at least 13.
            dateNacimiento.MinimumDate = new DateTime(1950, 1, 1);
            dateNacimiento.MaximumDate = DateTime.Now.AddYears(-13);

            entryUsuario.Text = AppEnvironment.MiUsuario.Usuario.nombre + " " + AppEnvironment.MiUsuario.Usuario.apellidos;
            dateNacimiento.Date = AppEnvironment.MiUsuario.fechaNacimiento.Date;
            SpanTelefono.Text = AppEnvironment.MiUsuario.Usuario.celular;
            // For manual registrations foto is a relative path joined to APIService.URL, falling
            // back to the bundled ic_userdef when empty; otherwise foto is used as given.
            if (AppEnvironment.MiUsuario.registroManual)
            {
                imgUser.Source = String.IsNullOrEmpty(AppEnvironment.MiUsuario.foto) ? "ic_userdef" : APIService.URL + "/" + AppEnvironment.MiUsuario.foto;
            }
            else
            {
                imgUser.Source = AppEnvironment.MiUsuario.foto;
            }
        }

        void Password_Tapped(object sender, EventArgs e)
        {
            // Each eye icon toggles masking on its own entry, showing ic_visible_pass while masked
            // and ic_hidden_pass while the text is visible.
            var img = sender as Image;
            entryActualContraseña.IsPassword = !entryActualContraseña.IsPassword;
            if (entryActualContraseña.IsPassword)
            {
                img.Source = "ic_visible_pass";
            }
            else
            {
                img.Source = "ic_hidden_pass";
            }
        }

        void PasswordEdit_Tapped(object sender, EventArgs e)
        {
            var img = sender as Image;
            entryNuevaContraseña.IsPassword = !entryNuevaContraseña.IsPassword;
            if (entryNuevaContraseña.IsPassword)
            {
                img.Source = "ic_visible_pass";
            }
            else
            {
                img.Source = "ic_hidden_pass";
            }
        }

        void PasswordConfirm_Tapped(object sender, EventArgs e)
        {
            var img = sender as Image;
            entryConfirmContraseña.IsPassword = !entryConfirmContraseña.IsPassword;
            if (entryConfirmContraseña.IsPassword)
            {
                img.Source = "ic_visible_pass";
            }
            else
            {
                img.Source = "ic_hidden_pass";
            }
        }

        void SaveButton_Clicked(object sender, EventArgs e)
        {
            // Only one popup per tap; the flag is cleared by OnAppearing or by choosing No.
            if (!App.isPageOpen)
            {
                App.isPageOpen = true;

                string message = "";
                //Validar solo si se habilitó el change pasword
                if (!editPasswordIsEnabled || IsActualPasswordCorrect(ref message))
                {
                    PopupNavigation.Instance.PushAsync(confirm, true);
                }
                else
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog(message, Type.Error), true);
                }
            }
        }

        /// <summary>
        /// Clears the global guard each time the page shows, such as on return from
        /// EditPasswordPage or DeleteAccount.
        /// </summary>
        protected override void OnAppearing()
        {
            App.isPageOpen = false;
            base.OnAppearing();
        }

        async void EditPhone_Tapped(object sender, EventArgs e)
        {
            // Same offline handling as UpdateUser; no popup is opened while disconnected.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
                return;
            }

            if (!EditPhoneAction)
            {
                EditPhoneAction = true;
                var requestPhone = new Views.Popups.Phone.RequestPhoneV2();
                requestPhone.Disappearing += RequestPhone_Disappearing;
                requestPhone.valid += RequestPhone_valid;
                await PopupNavigation.Instance.PushAsync(requestPhone, true);
            }
        }

        private async void RequestPhone_valid()
        {
            // Same refresh as PhonePage_UpdatedNumberEvent, relying on the popup having stored the
            // new number in the global user.
            lblTelefono.Text = "Teléfono: " + AppEnvironment.MiUsuario.Usuario.celular;
            await PopupNavigation.Instance.PushAsync(new AlertDialog("Teléfono actualizado correctamente", Type.Success), true);
        }

        void RequestPhone_Disappearing(object sender, EventArgs e)
        {
            EditPhoneAction = false;
        }

        async void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            // Once connected, the content returns; otherwise the loader flashes and the offline
            // panel stays.
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                var loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader, true);
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
                PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        async void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            try
            {
                // The guard is held only until PushAsync completes, not for the page's whole
                // lifetime.
                if (deleteAccount)
                    return;
                deleteAccount = true;
                var popupDeleteAcc = new DeleteAccount();
                await Navigation.PushAsync(popupDeleteAcc);
                // Subscribed after the push, so the label is refreshed whenever the delete page
                // leaves the stack.
                popupDeleteAcc.Disappearing += PopupDeleteAcc_Disappearing;
                deleteAccount = false;
            }
            catch (Exception ex)
            {
                // Failures are reported with device info, the file name and the action name.
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "MyProfile.xaml.cs", "TapEliminar/Restaurar"));
            }
        }

        private void PopupDeleteAcc_Disappearing(object sender, EventArgs e)
        {
            // Re-reads the status because the delete page may have changed it, then relabels the
            // option to match.
            if (AppEnvironment.MiUsuario.status == 2)
            {
                delAccount.Text = "Reactivar mi cuenta";
            }
            else
            {
                delAccount.Text = "Eliminar mi cuenta";
            }
        }
    }
}
