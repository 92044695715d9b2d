/*
 * Shows the signed-in user's profile (name, birth date, phone, photo) in a popup and lets the user
 * change the birth date and password and start a phone change. Save checks the password fields if
 * that section is open, then pushes a shared confirm dialog. Its "Si" answer runs UpdateUser,
 * which sends the account to the server and, on success, writes the date and password back to the
 * global user and to secure storage. The static App.isPageOpen flag stops a second popup from
 * stacking: Save sets it, and OnAppearing or a "No" answer clears it. When offline, the main stack
 * is swapped for a no-internet stack, and the retry button swaps it back.
 */
using System;
using Velnobex.Clases;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfilePage : Rg.Plugins.Popup.Pages.PopupPage
    {
        Velnobex.ViewModels.CameraVM vm;

        /// <summary>
        /// One dialog instance is reused for every Save. Its Confirm handler is attached once in
        /// the constructor, so pushing it again adds no extra handlers.
        /// </summary>
        ConfirmDialog confirm;

        /// <summary>
        /// True while the password section is expanded. It decides whether Save validates the
        /// password fields and whether GetPassword sends the typed password or the stored one.
        /// </summary>
        bool editPasswordIsEnabled = false;

        /// <summary>
        /// Set while a phone-request popup is open so repeated taps do not push more of them. It is
        /// cleared when that popup disappears.
        /// </summary>
        bool EditPhoneAction = false;

        /// <summary>
        /// Its UpdatedNumberEvent refreshes the phone label and shows a success alert.
        /// </summary>
        PhonePage phonePage;
        public MyProfilePage()
        {
            InitializeComponent();
            HasKeyboardOffset = false;
            vm = BindingContext as Velnobex.ViewModels.CameraVM;


            confirm = Clases.Methods.ConfirmDialog("Su información será actualizada. ¿Desea continuar?");
            confirm.Confirm += Confirm_Confirm;
            // Must run after InitializeComponent, because it writes to the named XAML controls
            // that it creates.
            SetValues();

            RenderView();

            phonePage = new PhonePage(null);
            phonePage.UpdatedNumberEvent += PhonePage_UpdatedNumberEvent;

            KeyBoardActions();
        }

        void KeyBoardActions()
        {
            // Chains focus from the current field to the new one to the confirm one. The confirm
            // field has no next entry and keeps its default return key.
            entryActualContraseña.NextEntry = entryNuevaContraseña;
            entryNuevaContraseña.NextEntry = entryConfirmContraseña;

            entryActualContraseña.ReturnKeyType = LeoJHarris.FormsPlugin.Abstractions.ReturnKeyTypes.Next;
            entryNuevaContraseña.ReturnKeyType = LeoJHarris.FormsPlugin.Abstractions.ReturnKeyTypes.Next;
        }

        private async void PhonePage_UpdatedNumberEvent()
        {
            //Actualiza Numero
            lblTelefono.Text = "Teléfono: " + Clases.AppEnvironment.MiUsuario.Usuario.celular;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Teléfono actualizado correctamente", Type.Success, false));
        }

        void RenderView()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                entryUsuario.HeightRequest = 40;
                entryActualContraseña.HeightRequest = 40;
                entryNuevaContraseña.HeightRequest = 40;
                entryConfirmContraseña.HeightRequest = 40;
            }
        }

        /// <summary>
        /// "No" closes the dialog and clears the flag so Save can be used again. "Si" starts
        /// UpdateUser, which closes the dialog itself when it succeeds or finds no network.
        /// </summary>
        private async void Confirm_Confirm(Evento obj)
        {
            switch (obj)
            {
                case Evento.No:

                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(confirm);

                    App.isPageOpen = false;
                    break;
                case Evento.Si:

                    UpdateUser();

                    break;
            }
        }

        #region Toolbar
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // The right-swipe close only applies on iOS. On other platforms the swipe is ignored.
            if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
        async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // Accounts without manual registration cannot open the password section. They get a
            // warning instead, guarded by isPageOpen so repeated taps don't stack alerts.
            if (!Clases.AppEnvironment.MiUsuario.Usuario.registroManual)
            {
                if (!App.isPageOpen)
                {
                    App.isPageOpen = true;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                        new AlertDialog("Tu cuenta fue registrada a través de redes sociales, " +
                        "por lo tanto no es posible modificar tu contraseña.", Type.Warning, false));
                }
                return;
            }
            Label l = sender as Label;
            editPasswordIsEnabled = !editPasswordIsEnabled;
            l.IsVisible = !editPasswordIsEnabled;
            lblPassword.IsVisible = editPasswordIsEnabled;

            // Toggled from its own state rather than from the flag, so it stays in step with
            // editPasswordIsEnabled only while both start closed.
            stlPassword.IsVisible = !stlPassword.IsVisible;
        }
        #endregion

        async void UpdateUser()
        {
            // When offline, no request is sent and no loader is shown. The page switches to the
            // no-internet stack and closes the confirm dialog.
            if(Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;

                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(confirm);

                return;
            }

            var loader = Clases.Methods.Loader();

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);

            // The photo, phone and id are sent back unchanged from the logged-in user. Only the
            // password and birth date can differ from the stored values.
            var configCliente = new Models.ConfiguracionCuentaCliente
            {
                contraseña = GetPassword(),
                fechaNacimiento = dateNacimiento.Date,
                id_usuario = Clases.AppEnvironment.LogInCliente.MiUsuario.id_usuario,
                foto = Clases.AppEnvironment.LogInCliente.MiUsuario.foto,
                celular = Clases.AppEnvironment.LogInCliente.MiUsuario.Usuario.celular
            };

            var response = await Controller.CoreController.UpdateAccount(configCliente);

            // On success, the page and the confirm dialog are removed before the alert is pushed.
            // On failure, the server's Log text is shown and both stay open.
            if (response.IsSuccess())
            {
                Clases.AppEnvironment.MiUsuario.fechaNacimiento = configCliente.fechaNacimiento;
                Clases.AppEnvironment.MiUsuario.Usuario.contraseña = configCliente.contraseña;

                // Stores the sent password under the "pass" key. When the section was closed, this
                // is the same stored password written again.
                await SecureStorage.SetAsync("pass", configCliente.contraseña);

                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(confirm);

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Datos actualizados correctamente", Type.Success, false));
            }
            else
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog(response.Log, Type.Error, false));
            }

            // The loader is removed last on both paths, after the result alert has been pushed.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);

        }

        /// <summary>
        /// With the section closed, the current stored password is returned so the update keeps it.
        /// With it open, the confirm field's text is returned; Save has already checked that it
        /// matches the new field.
        /// </summary>
        string GetPassword()
        {
            if (!editPasswordIsEnabled)
                return Clases.AppEnvironment.LogInCliente.MiUsuario.Usuario.contraseña;
            return entryConfirmContraseña.Text;
        }

        /// <summary>
        /// Checks run in order, and the first failure sets the message through ref. For example, a
        /// correct current password with new "abc" and confirm "abd" passes the first check but
        /// fails the second. Every path leaves isPageOpen set to true.
        /// </summary>
        bool IsActualPasswordCorrect(ref string message)
        {
            if (!Clases.AppEnvironment.LogInCliente.MiUsuario.Usuario.contraseña.Equals(entryActualContraseña.Text))
            {
                message = "Su contraseña actual es incorrecta.";
                App.isPageOpen = true;
                return false;
            }
            // The static string.Equals treats two null texts as equal, so empty new and confirm
            // fields pass this check.
            if (!string.Equals(entryNuevaContraseña.Text, entryConfirmContraseña.Text))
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
            // The range runs from the first day of 1950 up to exactly 13 years before now, so
            // users younger than 13 cannot be picked.
            dateNacimiento.MinimumDate = new DateTime(1950, 1, 1);
            dateNacimiento.MaximumDate = DateTime.Now.AddYears(-13);
            entryUsuario.Text = Clases.AppEnvironment.MiUsuario.Usuario.nombre + " " + Clases.AppEnvironment.MiUsuario.Usuario.apellidos;
            dateNacimiento.Date = Clases.AppEnvironment.MiUsuario.fechaNacimiento.Date;

            lblTelefono.Text = "Teléfono: " + Clases.AppEnvironment.MiUsuario.Usuario.celular;
            // A manually registered user's photo is a relative path joined to the API URL with
            // "/", or "ic_userdef" when it is empty. Other users' photo value is used as the image
            // source directly.
            if (Clases.AppEnvironment.MiUsuario.registroManual)
                imgUser.Source = string.IsNullOrEmpty(Clases.AppEnvironment.MiUsuario.foto) ? "ic_userdef" : Services.APIService.URL + "/" + Clases.AppEnvironment.MiUsuario.foto;
            else
                imgUser.Source = Clases.AppEnvironment.MiUsuario.foto;
        }
        #region Visible and invisible password
        /// <summary>
        /// Each eye handler flips masking on its own entry. The icon reads "ic_visible_pass" while
        /// the text is masked and "ic_hidden_pass" while it is shown.
        /// </summary>
        private void Password_Tapped(object sender, EventArgs e)
        {
            Image image = sender as Image;
            entryActualContraseña.IsPassword = !entryActualContraseña.IsPassword;

            if (entryActualContraseña.IsPassword)
                image.Source = "ic_visible_pass";
            else
                image.Source = "ic_hidden_pass";
        }

        private void PasswordEdit_Tapped(object sender, EventArgs e)
        {
            Image image = sender as Image;
            entryNuevaContraseña.IsPassword = !entryNuevaContraseña.IsPassword;

            if (entryNuevaContraseña.IsPassword)
                image.Source = "ic_visible_pass";
            else
                image.Source = "ic_hidden_pass";
        }
        private void PasswordConfirm_Tapped(object sender, EventArgs e)
        {
            Image image = sender as Image;
            entryConfirmContraseña.IsPassword = !entryConfirmContraseña.IsPassword;

            if (entryConfirmContraseña.IsPassword)
                image.Source = "ic_visible_pass";
            else
                image.Source = "ic_hidden_pass";
        }
        #endregion
        /// <summary>
        /// The isPageOpen guard makes taps while another popup is open do nothing. Password
        /// validation runs only when the section is open. A failed check shows the error and
        /// returns with the flag still set.
        /// </summary>
        void SaveButton_Clicked(object sender, EventArgs e)
        {
            if (!App.isPageOpen)
            {
                App.isPageOpen = true;

                string message = "";


                if (editPasswordIsEnabled && !IsActualPasswordCorrect(ref message))
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                        new AlertDialog(message, Type.Error, false));
                    return;
                }

                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(confirm);
            }

        }

        /// <summary>
        /// Clears the shared flag each time this page appears, so Save and the warning alert can
        /// fire again.
        /// </summary>
        protected override void OnAppearing()
        {
            App.isPageOpen = false;
            base.OnAppearing();
        }

        /// <summary>
        /// A new RequestPhoneV2 is built for each open, and handlers are attached to that new
        /// instance only, so handlers never pile up on one popup.
        /// </summary>
        async void EditPhone_Tapped(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
                return;
            }

           
            if (!EditPhoneAction)
            {
                EditPhoneAction = true;

                var requestPhoneV2 = new Velnobex.Views.Popups.Phone.RequestPhoneV2();
                requestPhoneV2.Disappearing += RequestPhone_Disappearing;
                requestPhoneV2.valid += RequestPhone_valid;

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(requestPhoneV2);
            }
        }

        /// <summary>
        /// Reads the phone from the global user, so it shows the new number only once the request
        /// popup has stored it there.
        /// </summary>
        private async void RequestPhone_valid()
        {
            //Actualiza Numero
            lblTelefono.Text = "Teléfono: " + Clases.AppEnvironment.MiUsuario.Usuario.celular;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Teléfono actualizado correctamente", Type.Success, false));
        }

        private void RequestPhone_Disappearing(object sender, EventArgs e)
        {
            EditPhoneAction = false;
        }

        /// <summary>
        /// When online, it restores the main stack. When still offline, it shows a loader briefly
        /// and keeps the no-internet stack visible.
        /// </summary>
        async void btnTryConnection_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                var loader = Clases.Methods.Loader();

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);

                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;

                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }
    }
}
