/*
 * Shows a popup where the user confirms an address: the street and number are prefilled, the name
 * is optional, and references can be added. The caller gets the result by awaiting ShowDialog or
 * through the confirmAddressComplete event. On a valid save the task completes with the address. A
 * background tap or the page disappearing completes it with null. A failed check shows an error
 * alert and leaves the popup open.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Models;

namespace Velnobex.Views.Popups {
    public partial class PopUpConfirmAddress : PopupPage {

        /// <summary>
        /// Set while a save runs so that a repeated click does nothing; it is cleared on a failed
        /// check and after completion.
        /// </summary>
        bool ActionSave;
        /// <summary>
        /// Only the first TrySetResult takes effect, so a null sent by a later OnDisappearing does
        /// not replace a saved address.
        /// </summary>
        TaskCompletionSource<DireccionHelper> TaskCompletionSource = new TaskCompletionSource<DireccionHelper>();
        public delegate void ConfirmAddressComplete (DireccionHelper direccionHelper);
        public event ConfirmAddressComplete confirmAddressComplete;
        public PopUpConfirmAddress (string thoroughfare, string subThoroughfare, bool saveAddress = true) {
            InitializeComponent ();
            HasKeyboardOffset = false;
            entryCalle.Text = thoroughfare;
            entryNumero.Text = subThoroughfare;

            // Hiding frameNombre also turns off the name-required check in IsValuesNull.
            if (!saveAddress) {
                frameNombre.IsVisible = false;
                lblNombre.IsVisible = false;
            }
        }

        public Task<DireccionHelper> ShowDialog () {
            // The push is not awaited; the returned task completes later, when the user saves,
            // taps the background or the page disappears.
            PopupNavigation.Instance.PushAsync (this);
            return TaskCompletionSource.Task;
        }

        private async void TapGestureRecognizer_Tapped (object sender, EventArgs e) {
            await PopupNavigation.Instance.RemovePageAsync (this);
            TaskCompletionSource?.TrySetResult (null);
        }

        private void btnSave_Clicked (object sender, EventArgs e) {
            if (!ActionSave) {
                ActionSave = true;
                if (IsValuesNull ()) {
                    ActionSave = false;
                    return;
                }

                DireccionHelper direccionHelper = new DireccionHelper{
                    Calle = entryCalle.Text,
                    Nombre = entryNombre.Text,
                    Numero = entryNumero.Text,
                    Referencias = entryReferencias.Text
                };

                // The event fires before the task completes.
                confirmAddressComplete?.Invoke(direccionHelper);
                TaskCompletionSource?.TrySetResult(direccionHelper);
                ActionSave = false;
            }
        }

        protected override void OnDisappearing () {
            TaskCompletionSource?.TrySetResult (null);
            base.OnDisappearing ();
        }

        /// <summary>
        /// Returns true at the first failing check, in this order: name, duplicate name, street,
        /// number. For example, typing "Casa" when a saved address is already named "Casa" stops
        /// the save.
        /// </summary>
        bool IsValuesNull () {
            if (string.IsNullOrEmpty (entryNombre.Text) && frameNombre.IsVisible) {
                PopupNavigation.Instance.PushAsync (new AlertDialog ("Ingrese un nombre para la dirección", Type.Error, false));
                return true;
            }

            if (Velnobex.Clases.AppEnvironment.MiUsuario.Direcciones?.Find (x => x.nombre.Equals(entryNombre.Text)) != null) {
                PopupNavigation.Instance.PushAsync (new AlertDialog ("Ya tienes una dirección guardada con el mismo nombre", Type.Error, false));
                return true;
            }

            if (string.IsNullOrEmpty (entryCalle.Text)) {
                PopupNavigation.Instance.PushAsync (new AlertDialog ("Ingrese calle", Type.Error, false));
                return true;
            }

            if (string.IsNullOrEmpty (entryNumero.Text)) {
                PopupNavigation.Instance.PushAsync (new AlertDialog ("Ingrese número", Type.Error, false));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every focus clears the number, including a prefilled one.
        /// </summary>
        void entryNumero_Focused (System.Object sender, Xamarin.Forms.FocusEventArgs e) {
            (sender as LeoJHarris.FormsPlugin.Abstractions.EnhancedEntry).Text = string.Empty;
        }

        /// <summary>
        /// The keyboard offset is on only while the references field has focus.
        /// </summary>
        void entryReferencias_Focused (System.Object sender, Xamarin.Forms.FocusEventArgs e) {
            HasKeyboardOffset = true;
        }

        void entryReferencias_Unfocused (System.Object sender, Xamarin.Forms.FocusEventArgs e) {
            HasKeyboardOffset = false;
        }
    }
}
