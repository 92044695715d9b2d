/*
 * Runs a two-step popup that collects a shipment's pickup side and then its delivery side: an
 * address and who hands over or receives the object. Both sides go into one EnvioClienteRegistro,
 * which is passed to ProductsShipping at the end. SaveOrigin decides which side the check boxes,
 * the map callback and Validations work on. Button_Clicked sets it to false once the origin passes
 * Validations, and Back sets it to true again while restoring the saved origin into the controls.
 * Addresses come from PopUpDirections and then PopUpMap, whose adressComplete callback fills the
 * label and the DireccionRegistro. Boolean flags stop double taps, and network changes swap the
 * form for a no-internet panel.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Controller;
using Velnobex.Controls;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views.Popups;
using Velnobex.Views.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectionsShipping : PopUpRender
    {
        #region Variables

        /// <summary>
        /// Backing field for BackCommand. The setter ignores an equal value, so bindings are
        /// notified only when the command really changes.
        /// </summary>
        ICommand joi;
        public ICommand BackCommand
        {
            set
            {
                if (Equals(joi, value))
                    return;
                joi = value;
                OnPropertyChanged(nameof(BackCommand));
            }
            get => joi;
        }

        /// <summary>
        /// Backing field for ShakeCommand. Nothing in this class assigns it, yet
        /// TryConnection_Clicked executes it, so it must be set from outside before that button is
        /// tapped, or the call throws a NullReferenceException.
        /// </summary>
        ICommand joj;
        public ICommand ShakeCommand
        {
            set
            {
                if (Equals(joj, value))
                    return;
                joj = value;
                OnPropertyChanged(nameof(ShakeCommand));
            }
            get => joj;
        }

        /// <summary>
        /// Singleton taken in the constructor. Its listener is attached there and detached in
        /// OnDisappearing.
        /// </summary>
        NetworkService NetworkService;

        /// <summary>
        /// Re-entrancy guards, one per user action. Each is set when its handler starts and cleared
        /// when the action ends or when the popup it opened disappears, so taps that repeat during
        /// an await or an animation are ignored.
        /// </summary>
        bool ContinueAction = false;
        bool BackAction = false;
        bool CancelAction = false;
        bool GoToHomeAction = false;
        bool DirectionsAction = false;

        /// <summary>
        /// True during the pickup step and false during the delivery step. The check-box handlers
        /// use it to choose between ClienteProporciona and ClienteRecibe, and the map callback uses
        /// it to choose between DireccionOrigen and DireccionDestino.
        /// </summary>
        public bool SaveOrigin = true;

        /// <summary>
        /// Record that gathers both steps. It is created once per page; the check-box handlers
        /// replace its customer objects whole, and the map callback replaces its address objects
        /// whole.
        /// </summary>
        EnvioClienteRegistro EnvioClienteRegistro;

        /// <summary>
        /// Zone list handed to PopUpMap when the map is opened.
        /// </summary>
        private List<Models.ZonaUrbana> ZonasUrbanas = new List<Models.ZonaUrbana>();

        private List<Views.Popups.AreasCobertura> AreasCobertura = new List<Views.Popups.AreasCobertura>();

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the page, binds BackCommand to Back and starts listening for network changes,
        /// which must be paired with the unsubscribe in OnDisappearing.
        /// </summary>
        public DirectionsShipping()
        {
            InitializeComponent();

            base.HasKeyboardOffset = false;

            EnvioClienteRegistro = new EnvioClienteRegistro();

            BackCommand = new Command(Back);

            NetworkService = NetworkService.Instance;

            // The singleton keeps a reference to this page through this handler until
            // OnDisappearing removes it. Without that removal, a closed page would keep receiving
            // status changes.
            NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
        }

        /// <summary>
        /// Detaching here ends the pairing made in the constructor.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
        }

        #endregion

        #region Networking

        /// <summary>
        /// Raised by NetworkService when connectivity changes. Any status other than
        /// NetworkAccess.Internet, including a constrained connection, hides ContentMain and shows
        /// the NoInternet panel.
        /// </summary>
        private void NetworkService_NetworkListenerEvent()
        {
            if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
            {
                ContentMain.IsVisible = false;
                NoInternet.IsVisible = true;
            }
            else
            {
                ContentMain.IsVisible = true;
                NoInternet.IsVisible = false;
            }
        }

        /// <summary>
        /// Retry button. If there is still no internet it only shakes. If the connection is back it
        /// does nothing, because restoring the form is left to the listener event.
        /// </summary>
        private void TryConnection_Clicked(object sender, EventArgs e)
        {
            if (NetworkService.NetworkStatus != Xamarin.Essentials.NetworkAccess.Internet)
            {
                ShakeCommand.Execute(null);
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// In the delivery step, this returns to the pickup step and refills the controls from the
        /// stored origin; delivery data already in EnvioClienteRegistro stays in place. In the
        /// pickup step it closes the popup and leaves BackAction true, so further back presses are
        /// ignored while the page is being removed.
        /// </summary>
        private void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;

                if (!SaveOrigin)
                {
                    // Regresar datos de direccion de origen
                    checkAlguien.IsChecked = EnvioClienteRegistro.ClienteProporciona.id_tipo_persona.Equals((int)Enums.TipoPersona.Alguien);
                    // These assignments run while SaveOrigin is still false. Any of them that
                    // changes a box fires its handler, and a handler fired for Yo or Alguien
                    // writes a fresh record into ClienteRecibe, not ClienteProporciona.
                    checkYo.IsChecked = EnvioClienteRegistro.ClienteProporciona.id_tipo_persona.Equals((int)Enums.TipoPersona.Yo);
                    checkPropietario.IsChecked = EnvioClienteRegistro.ClienteProporciona.id_tipo_persona.Equals((int)Enums.TipoPersona.Propietario);
                    // Putting the saved address name back means Validations no longer sees the
                    // "Agrega la dirección" placeholder.
                    lblDireccion.Text = EnvioClienteRegistro.DireccionOrigen.nombreDireccion;

                    // Textos para origen
                    direction.Text = "¿Dónde debemos recogerlo?";
                    person.Text = "¿Quién proporcionará el objeto?";
                    entryNamePerson.Placeholder = "Nombre de quien entregará el producto";

                    // The entry texts are assigned only after the boxes are set. Otherwise the
                    // Alguien handler fired above, which clears both entries, would wipe them
                    // again.
                    SaveOrigin = true;
                    BackAction = false;
                    referenciasDirection.Text = EnvioClienteRegistro.DireccionOrigen.referencia;
                    entryNamePerson.Text = EnvioClienteRegistro.ClienteProporciona.nombre;
                    entryTipoPerson.Text = EnvioClienteRegistro.ClienteProporciona.parentesco;
                }
                else
                {
                    // Regresar a la pagina anterior
                    PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
        }

        /// <summary>
        /// Continue button. In the pickup step it saves the origin inputs, clears the form and
        /// switches to the delivery step. In the delivery step it runs three cross-checks, saves
        /// the destination inputs and opens ProductsShipping. Each early return resets
        /// ContinueAction itself. Every other path reaches the reset after the try block.
        /// </summary>
        async private void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;

                    // Validar los campos
                    if (await Validations())
                    {
                        if (SaveOrigin)
                        {
                            // Guardar datos de cliente pierde origen
                            if (EnvioClienteRegistro.ClienteProporciona.id_tipo_persona.Equals((int)Enums.TipoPersona.Alguien))
                            {
                                // Only an Alguien contact has editable entries, so only that case
                                // copies name and relationship. When Yo is checked, the handler
                                // has already stored the user's name.
                                EnvioClienteRegistro.ClienteProporciona.nombre = entryNamePerson.Text;
                                EnvioClienteRegistro.ClienteProporciona.parentesco = entryTipoPerson.Text;
                            }
                            // Guardar referencias de dirección
                            if (!string.IsNullOrEmpty(referenciasDirection.Text))
                            {
                                // Empty references keep whatever the map callback stored from
                                // direccionHelper.Referencias.
                                EnvioClienteRegistro.DireccionOrigen.referencia = referenciasDirection.Text;
                            }

                            // Limpiar la información y colocar los datos para la direccion de destino
                            CleanAll();

                            // Textos para destino
                            direction.Text = "¿Dónde debemos entregarlo?";
                            person.Text = "¿Quién recibirá el objeto?";
                            entryNamePerson.Placeholder = "Nombre de quien recibirá el producto";

                            // From here on, the boxes, map picks and Validations target the
                            // destination. CleanAll ran while SaveOrigin was still true, but its
                            // uncheckings only reach the handlers' false branches, which touch
                            // controls and not the record.
                            SaveOrigin = false;
                            ContinueAction = false;
                        }
                        else
                        {
                            // Guardando la direccion de origen y de destino

                            #region Validaciones de la direccion de origen y de destino

                            // Validar que la dirección de origen sea distinta a la direccion de destino
                            if (EnvioClienteRegistro.DireccionOrigen.id_direccion != null && EnvioClienteRegistro.DireccionDestino.id_direccion != null)
                            {
                                // This runs only when both sides carry id_direccion. The map
                                // callback below never sets that field, so two map-picked
                                // addresses skip this comparison.
                                if (EnvioClienteRegistro.DireccionOrigen.id_direccion.Equals(EnvioClienteRegistro.DireccionDestino.id_direccion))
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La dirección de origen y destino no pueden ser las mismas.", Popups.Type.Error), true);
                                    ContinueAction = false;
                                    return;
                                }
                            }

                            // Validar que la persona que recibe sea distinta a la persona que entrega
                            if (EnvioClienteRegistro.ClienteProporciona.id_tipo_persona != (int)Enums.TipoPersona.Alguien &&
                                EnvioClienteRegistro.ClienteRecibe.id_tipo_persona != (int)Enums.TipoPersona.Alguien &&
                                EnvioClienteRegistro.ClienteProporciona.id_tipo_persona == EnvioClienteRegistro.ClienteRecibe.id_tipo_persona)
                            {
                                // Rejects the same non-Alguien type on both sides. For example, Yo
                                // to Yo is refused, while Alguien to Alguien, or Yo to Alguien,
                                // goes on.
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("No puede recibir el envío la misma persona, intenta con un nuevo destinatario.", Popups.Type.Error), true);
                                ContinueAction = false;
                                return;
                            }

                            // Validar que la direccion de origen sea igual a la direccion de destino en base a la zona
                            if (EnvioClienteRegistro.DireccionOrigen.idZona != null && EnvioClienteRegistro.DireccionDestino.idZona != null)
                            {
                                // When both zone ids are known they are compared locally.
                                // Otherwise, as with map-picked addresses that have no idZona,
                                // ValidateZoneV2 is asked with the four coordinates.
                                if (!EnvioClienteRegistro.DireccionOrigen.idZona.Equals(EnvioClienteRegistro.DireccionDestino.idZona))
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La dirección de origen y destino deben estar dentro de la misma zona.", Popups.Type.Error), true);
                                    ContinueAction = false;
                                    return;
                                }
                            }
                            else
                            {
                                // Validar la zona para ambas direcciones
                                var transaction = await InformacionController.ValidateZoneV2(
                                    Convert.ToDouble(EnvioClienteRegistro.DireccionOrigen.latitud),
                                    Convert.ToDouble(EnvioClienteRegistro.DireccionOrigen.longitud),
                                    Convert.ToDouble(EnvioClienteRegistro.DireccionDestino.latitud),
                                    Convert.ToDouble(EnvioClienteRegistro.DireccionDestino.longitud));

                                // Blocks only when the request and its inner result both succeed
                                // and report false. A failed request lets the flow continue.
                                if (transaction.IsSuccess() && transaction.Result.IsSuccess() && !transaction.Result.Result)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("La dirección de origen y destino deben estar dentro de la misma zona.", Popups.Type.Error), true);
                                    ContinueAction = false;
                                    return;
                                }
                            }

                            #endregion

                            // Guardar datos de cliente pierde destino
                            if (EnvioClienteRegistro.ClienteRecibe.id_tipo_persona.Equals((int)Enums.TipoPersona.Alguien))
                            {
                                // Same rule as for the origin: only Alguien entries are copied
                                // into ClienteRecibe.
                                EnvioClienteRegistro.ClienteRecibe.nombre = entryNamePerson.Text;
                                EnvioClienteRegistro.ClienteRecibe.parentesco = entryTipoPerson.Text;
                            }
                            // Guardar referencias de dirección
                            if (!string.IsNullOrEmpty(referenciasDirection.Text))
                            {
                                // Empty references keep the value the map callback stored for the
                                // destination.
                                EnvioClienteRegistro.DireccionDestino.referencia = referenciasDirection.Text;
                            }

                            // Abrir el popup con los siguientes datos
                            await PopupNavigation.Instance.PushAsync(new ProductsShipping(EnvioClienteRegistro), true);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The error is only logged; the user sees no alert, and the reset below unlocks
                // the button.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsShipping.xaml.cs", "Button_Clicked"));
            }
            // Reached after success, after a failed validation and after a caught exception. The
            // early returns inside try skip it, which is why each of them resets ContinueAction
            // itself.
            ContinueAction = false;
        }

        /// <summary>
        /// Revierte la información al estado inicial de las direcciones
        /// </summary>
        private void CleanAll()
        {
            try
            {
                checkYo.IsChecked = false;
                checkAlguien.IsChecked = false;
                checkPropietario.IsChecked = false;
                frameDetailsPerson.Opacity = 0.5;
                frameName.Opacity = 0.5;
                entryNamePerson.IsEnabled = false;
                entryTipoPerson.IsEnabled = false;
                entryNamePerson.Text = "";
                entryTipoPerson.Text = "";
                // The placeholder text must match the one Validations compares against exactly,
                // because that comparison is the only "no address chosen" test.
                lblDireccion.Text = "Agrega la dirección";
                referenciasDirection.Text = "";
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsShipping.xaml.cs", "CleanAll"));
            }
        }

        /// <summary>
        /// Opens a cancel confirmation. CancelAction stays set until that popup disappears,
        /// whatever the user chooses.
        /// </summary>
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            // Validar que no venga doble tap
            if (!CancelAction)
            {
                CancelAction = true;

                ConfirmCancelFavor confirm = new ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu favor.");

                // The push is not awaited. The subscriptions below are attached straight away,
                // before the popup can take a tap.
                _ = PopupNavigation.Instance.PushAsync(confirm, true);
                confirm.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
                confirm.Disappearing += Confirm_Disappearing;
            }
        }

        /// <summary>
        /// Clears the guard so the cancel option can be used again.
        /// </summary>
        private void Confirm_Disappearing(object sender, EventArgs e)
        {
            CancelAction = false;
        }

        /// <summary>
        /// Confirmed cancel. It constructs a Home and discards the reference, then pops every open
        /// popup on the main thread. GoToHomeAction stays set, so a second confirmation does
        /// nothing.
        /// </summary>
        private void Confirm_ConfirmTappedEvent()
        {
            try
            {
                if (!GoToHomeAction)
                {
                    GoToHomeAction = true;

                    _ = new Home();

                    // Ruta para remover todas las paginas que se encuentren abiertas por invitado
                    Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.TryPopAllAsync());


                    CancelAction = false;
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region Validaciones extras

        /// <summary>
        /// Checks the current step's inputs in a fixed order: an address was chosen, one box is
        /// checked, Alguien has a name and a relationship, and the name holds only letters and
        /// separators. Each failure shows the matching alert for pickup or delivery, resets
        /// ContinueAction and returns false. The first failing check wins.
        /// </summary>
        public async Task<bool> Validations()
        {
            // The address counts as missing while the label still shows the placeholder written by
            // CleanAll.
            if (lblDireccion.Text.Equals("Agrega la dirección") && SaveOrigin)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de origen.", Popups.Type.Error), true);
                ContinueAction = false;
                return false;
            }
            else if (lblDireccion.Text.Equals("Agrega la dirección") && !SaveOrigin)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona una dirección de destino.", Popups.Type.Error), true);
                ContinueAction = false;
                return false;
            }
            else if (!checkYo.IsChecked && !checkAlguien.IsChecked && !checkPropietario.IsChecked && SaveOrigin)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona quién proporcionará el objeto.", Popups.Type.Error), true);
                ContinueAction = false;
                return false;
            }
            else if (!checkYo.IsChecked && !checkAlguien.IsChecked && !checkPropietario.IsChecked && !SaveOrigin)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona quién recibirá el objeto.", Popups.Type.Error), true);
                ContinueAction = false;
                return false;
            }
            else if (checkAlguien.IsChecked && string.IsNullOrWhiteSpace(entryNamePerson.Text) && SaveOrigin)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa el nombre de quién entregará el objeto.", Popups.Type.Error), true);
                ContinueAction = false;
                return false;
            }
            else
            {
                // Reached whenever none of the branches above returned, whichever box is checked,
                // so a name filled in by the Yo handler is checked too. Char.IsSeparator accepts
                // spaces, so "Ana María" passes, while "Ana-María" or "Ana2" is rejected.
                List<char> charList = entryNamePerson.Text.ToCharArray().ToList();
                foreach (var item in charList)
                {
                    if (!Char.IsLetter(item) && !Char.IsSeparator(item))
                    {
                        await PopupNavigation.Instance.PushAsync(
                            new AlertDialog("Solo puedes ingresar letras en el campo nombre.", Popups.Type.Error), true);
                        ContinueAction = false;
                        return false;
                    }
                }
            }
            // The relationship entry is required only for an Alguien contact in the pickup step.
            if (checkAlguien.IsChecked && string.IsNullOrWhiteSpace(entryTipoPerson.Text) && SaveOrigin)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa quién es la persona que entregará el objeto.", Popups.Type.Error), true);
                ContinueAction = false;
                return false;
            }
            else if (checkAlguien.IsChecked && string.IsNullOrWhiteSpace(entryNamePerson.Text) && !SaveOrigin)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa el nombre de quién recibirá el objeto.", Popups.Type.Error), true);
                ContinueAction = false;
                return false;
            }
            else
            {
                // The same letters-only test runs again after the second chain. The text has not
                // changed, so it gives the same result as the first pass.
                List<char> charList = entryNamePerson.Text.ToCharArray().ToList();
                foreach (var item in charList)
                {
                    if (!Char.IsLetter(item) && !Char.IsSeparator(item))
                    {
                        await PopupNavigation.Instance.PushAsync(
                            new AlertDialog("Solo puedes ingresar letras en el campo nombre.", Popups.Type.Error), true);
                        ContinueAction = false;
                        return false;
                    }
                }
            }
            // The delivery-step counterpart of the relationship check.
            if (checkAlguien.IsChecked && string.IsNullOrWhiteSpace(entryTipoPerson.Text) && !SaveOrigin)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ingresa quién es la persona que recibirá el objeto.", Popups.Type.Error), true);
                ContinueAction = false;
                return false;
            }

            // True only when every check for the current step has passed.
            return true;
        }

        #endregion

        #region Eventos de cambio de cada check

        /// <summary>
        /// Makes Yo exclusive and fills the name with the logged-in user. The record for the
        /// current side then holds type Yo and Usuario.nombre only, without the surname.
        /// </summary>
        private void CheckBoxYo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (e.Value)
                {
                    // The other boxes are unchecked before the name is set. Unchecking Alguien
                    // fires its handler, which clears both entries, so setting the name afterwards
                    // keeps it.
                    checkAlguien.IsChecked = false;
                    checkPropietario.IsChecked = false;
                    frameDetailsPerson.Opacity = 0.5;
                    frameName.Opacity = 0.7;

                    // The surname is appended only if the first name does not already contain it.
                    // For example, nombre "Ana" with apellidos "Ruiz" gives "Ana Ruiz", and nombre
                    // "Ana Ruiz" stays as is. A null or empty surname is always contained, so only
                    // the name is shown.
                    if ((AppEnvironment.MiUsuario.Usuario.nombre ?? "").Contains(AppEnvironment.MiUsuario.Usuario.apellidos ?? ""))
                        entryNamePerson.Text = AppEnvironment.MiUsuario.Usuario.nombre ?? "";
                    else
                        entryNamePerson.Text = AppEnvironment.MiUsuario.Usuario.nombre + " " + AppEnvironment.MiUsuario.Usuario.apellidos;

                    entryTipoPerson.Text = "";
                    entryNamePerson.IsEnabled = false;
                    entryTipoPerson.IsEnabled = false;
                    if (SaveOrigin)
                    {
                        // Replaces the whole record, discarding any name or relationship stored
                        // for this side before.
                        EnvioClienteRegistro.ClienteProporciona = new ServicioClienteRegistro() { id_tipo_persona = (int)Enums.TipoPersona.Yo, nombre = AppEnvironment.MiUsuario.Usuario.nombre, parentesco = null };
                    }
                    else
                    {
                        EnvioClienteRegistro.ClienteRecibe = new ServicioClienteRegistro() { id_tipo_persona = (int)Enums.TipoPersona.Yo, nombre = AppEnvironment.MiUsuario.Usuario.nombre, parentesco = null };
                    }
                }
                else
                {
                    // Unchecking Yo clears the shown name but leaves the record untouched.
                    frameName.Opacity = 0.5;
                    entryNamePerson.Text = "";
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsShipping.xaml.cs", "CheckBoxYo_CheckedChanged"));
            }
        }

        /// <summary>
        /// Makes Alguien exclusive, enables and empties both entries, and gives the current side a
        /// record with only the type set. Button_Clicked later copies the typed name and
        /// relationship into it.
        /// </summary>
        private void CheckBoxAlguien_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                if (e.Value)
                {
                    checkPropietario.IsChecked = false;
                    // Unchecking Yo fires its handler, which clears the name. The entries are
                    // emptied again just below anyway.
                    checkYo.IsChecked = false;
                    frameDetailsPerson.Opacity = 1;
                    frameName.Opacity = 1;
                    entryTipoPerson.IsEnabled = true;
                    entryNamePerson.IsEnabled = true;
                    entryNamePerson.Text = "";
                    entryTipoPerson.Text = "";
                    if (SaveOrigin)
                    {
                        EnvioClienteRegistro.ClienteProporciona = new ServicioClienteRegistro() { id_tipo_persona = (int)Enums.TipoPersona.Alguien };
                    }
                    else
                    {
                        EnvioClienteRegistro.ClienteRecibe = new ServicioClienteRegistro() { id_tipo_persona = (int)Enums.TipoPersona.Alguien };
                    }
                }
                else
                {
                    // Unchecking dims and locks the entries but keeps the record's type, since the
                    // next box checked replaces the record.
                    frameDetailsPerson.Opacity = 0.5;
                    frameName.Opacity = 0.5;
                    entryNamePerson.Text = "";
                    entryTipoPerson.Text = "";
                    entryNamePerson.IsEnabled = false;
                    entryTipoPerson.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "DirectionsShipping.xaml.cs", "CheckBoxAlguien_CheckedChanged"));
            }
        }

        #endregion

        #region Directions

        /// <summary>
        /// Opens the address picker, guarded against double taps. Its selection events are wired to
        /// this page's handlers.
        /// </summary>
        private void OpenDirections_Tapped(object sender, EventArgs e)
        {
            // Validar que no venga doble tap
            if (!DirectionsAction)
            {
                DirectionsAction = true;

                PopUpDirections directions = new PopUpDirections();

                _ = PopupNavigation.Instance.PushAsync(directions, true);
                directions.DirectionSelectedEvent += PopUpDirections_DirectionSelectedEvent;
                directions.MapaSelectedEvent += PopUpDirections_MapaSelectedEvent;

                directions.Disappearing += PopUpDirections_Disappearing;
            }
        }

        /// <summary>
        /// Clears the guard so the picker can be opened again.
        /// </summary>
        private void PopUpDirections_Disappearing(object sender, EventArgs e)
        {
            DirectionsAction = false;
        }

        /// <summary>
        /// Map option. It shows a loader, reads the device location and opens PopUpMap centred
        /// there. When the user confirms a place, the callback writes the address for the current
        /// side.
        /// </summary>
        private async void PopUpDirections_MapaSelectedEvent()
        {
            var loader = Methods.Loader();

            try
            {
                // Abrir loader
                await PopupNavigation.Instance.PushAsync(loader, true);

                // Cleared here so the picker can be reopened after this flow, even before
                // PopUpDirections disappears.
                DirectionsAction = false;

                // Obtener configuracion de ubicacion
                (bool success, string value, string msg) = await CoordinatesService.GetLocation();
                {
                    // On failure the loader is removed before the error alert is shown, so the
                    // alert is not stacked under the loader.
                    if (!success)
                    {
                        // Remover loader
                        await PopupNavigation.Instance.RemovePageAsync(loader);

                        await PopupNavigation.Instance.PushAsync(new AlertDialog(msg, Popups.Type.Error), true);
                        return;
                    }
                }

                // The location arrives as one "lat/lng" string. For example, "19.4/-99.1" splits
                // into 19.4 and -99.1.
                var latt = Convert.ToDouble(value.Split('/')[0]);
                var lngg = Convert.ToDouble(value.Split('/')[1]);
                var popUpMap = new PopUpMap(latt, lngg, ZonasUrbanas, false);

                if (PopupNavigation.Instance.PopupStack.Contains(popUpMap))
                {
                    return;
                }

                popUpMap.adressComplete += async (placemark, position, direccionHelper) =>
                {
                    if (placemark != null)
                    {
                        // Parts are joined with fixed separators; a null part becomes an empty
                        // string and leaves adjacent commas. Once this label differs from the
                        // placeholder, Validations accepts the address.
                        lblDireccion.Text = placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.SubLocality + ", " + placemark.Locality + ", " + placemark.AdminArea + ", " + placemark.PostalCode;

                        if (!string.IsNullOrEmpty(direccionHelper.Referencias))
                        {
                            referenciasDirection.Text = direccionHelper.Referencias;
                        }
                        else
                        {
                            referenciasDirection.Text = "";
                        }

                        // Replaces the whole address for the current side. codigoPostal falls back
                        // to 0 when the text is not numeric, and leading zeros are lost, so
                        // "06600" is stored as 6600.
                        if (SaveOrigin)
                        {
                            EnvioClienteRegistro.DireccionOrigen = new DireccionRegistro()
                            {
                                calle = placemark.Thoroughfare,
                                ciudad = placemark.Locality,
                                codigoPostal = int.TryParse(placemark.PostalCode, out var cpOrigen) ? cpOrigen : 0,
                                colonia = placemark.SubLocality,
                                estado = placemark.AdminArea,
                                latitud = Convert.ToDecimal(placemark.Latitude),
                                longitud = Convert.ToDecimal(placemark.Longitude),
                                numeroExterior = placemark.SubThoroughfare,
                                numeroInterior = placemark.SubThoroughfare,
                                pais = placemark.CountryName,
                                referencia = direccionHelper.Referencias,
                                nombreDireccion = lblDireccion.Text
                            };
                        }
                        else
                        {
                            EnvioClienteRegistro.DireccionDestino = new DireccionRegistro()
                            {
                                calle = placemark.Thoroughfare,
                                ciudad = placemark.Locality,
                                codigoPostal = int.TryParse(placemark.PostalCode, out var cpDestino) ? cpDestino : 0,
                                colonia = placemark.SubLocality,
                                estado = placemark.AdminArea,
                                latitud = Convert.ToDecimal(placemark.Latitude),
                                longitud = Convert.ToDecimal(placemark.Longitude),
                                numeroExterior = placemark.SubThoroughfare,
                                numeroInterior = placemark.SubThoroughfare,
                                pais = placemark.CountryName,
                                referencia = direccionHelper.Referencias,
                                nombreDireccion = lblDireccion.Text
                            };
                        }
                    }
                };

                // Pushes the map only if no PopUpMap is already on the popup stack, so a repeated
                // event cannot open a second map.
                var valida = PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(PopUpMap));
                if (valida == null)
                {
                    await PopupNavigation.Instance.PushAsync(popUpMap, true);
                }

                // Remover loader
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception ex)
            {
                // Any failure, such as a location string without '/', removes the loader and ends
                // without an alert.
                var error = ex.Message;

                // Remover loader
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }
        #endregion
    }
}
