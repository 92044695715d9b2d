/*
 * Checks a five-digit SMS code, typed into separate entry boxes, against the CodigoValidacionSMS
 * the page holds, and reports a match to subscribers of codeResult. The constructor receives the
 * code and the phone number. Generate_Tapped can swap that code for a fresh one fetched from
 * UsuariosController for the same phone, so later checks in btnContinue_Clicked use the newest
 * code. Typing in a digit box moves focus to the next box, and Cancel_Tapped marks the codes read
 * from CodigoSMSDAO inactive and then removes the page.
 */
using Plugin.Media;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Password
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeSecurityPageSocial : ContentPage
    {
        /// <summary>
        /// Code that Continue checks against; Generate_Tapped replaces it, and it must be non-null
        /// before Continue is clicked.
        /// </summary>
        Models.CodigoValidacionSMS CodigoValidacionSMS;
        /// <summary>
        /// While true, further Generate taps are ignored until the running request finishes.
        /// </summary>
        bool generateNew;
        string _telefono;

        public CodeSecurityPageSocial(Models.CodigoValidacionSMS codigoValidacionSMS, string telefono)
        {
            InitializeComponent();
            CodigoValidacionSMS = codigoValidacionSMS;
            _telefono = telefono;
            RenderView();
            entryDigit5.TextChanged += entryDigit5_TextChanged;
        }

        void RenderView()
        {
            // Rounded corners are set only on iOS; other platforms keep the values from the XAML.
            if (Device.RuntimePlatform == "iOS")
            {
                entryDigit1.CornerRadius = 5;
                entryDigit2.CornerRadius = 5;
                entryDigit3.CornerRadius = 5;
                entryDigit4.CornerRadius = 5;
                entryDigit5.CornerRadius = 5;
                btnContinue.CornerRadius = 20;
            }
        }
        async void Generate_Tapped(object sender, EventArgs e)
        {
            if (!generateNew)
            {
                generateNew = true;
                var popLoading = Methods.Loader();
                try
                {
                    await PopupNavigation.Instance.PushAsync(popLoading, true);
                    var transaction = await UsuariosController.GetCodeSMS(_telefono, AppEnvironment.IdSocio);
                    if (transaction.IsSuccess())
                    {
                        // Before the server's code is inserted, every code read from the
                        // collection gets activo set to false; the new code then becomes the one
                        // Continue checks.
                        CodigoSMSDAO.Instance.Collection.FindAll().ToList().ForEach(x => x.activo = false);
                        CodigoSMSDAO.Instance.Collection.Insert(transaction.Result.Result);
                        CodigoValidacionSMS = transaction.Result.Result;
                    }
                    else
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrio un error en el servidor, intentalo nuevamente.", Type.Error, false), true);
                }
                catch (Exception ex)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrio un error en el servidor, intentalo nuevamente.", Type.Error, false), true);
                    await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, $"{GetType().Name}.xaml.cs", $"Generate_Tapped"));
                }
                finally
                {
                    // Reset in finally so that a failed or thrown request still lets the user tap
                    // Generate again; the loader is removed without awaiting.
                    generateNew = false;
                    PopupNavigation.Instance.RemovePageAsync(popLoading, true);
                }
            }
        }

        /// <summary>
        /// Raised only with true and "Correcto"; a failed check shows an alert and raises nothing.
        /// </summary>
        public delegate void CodeResult(bool result,string msj);
        public event CodeResult codeResult;

        async void btnContinue_Clicked(object sender, EventArgs e)
        {

            // All five boxes must hold non-blank text. The code is their concatenation, so boxes
            // 1, 2, 3, 4, 5 give "12345".
            if (String.IsNullOrWhiteSpace(entryDigit1.Text) || String.IsNullOrWhiteSpace(entryDigit2.Text) || String.IsNullOrWhiteSpace(entryDigit3.Text) || String.IsNullOrWhiteSpace(entryDigit4.Text) || String.IsNullOrWhiteSpace(entryDigit5.Text))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog($"Ingresa un código.", Type.Error, false), true);
                return;
            }

            var codigoSMS = $"{entryDigit1.Text}{entryDigit2.Text}{entryDigit3.Text}{entryDigit4.Text}{entryDigit5.Text}";

            // Checks run in order: active, then not expired, then an exact string match; the first
            // failure shows its alert and stops.
            if (!CodigoValidacionSMS.activo)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado no se encuentra activo.", Type.Error, false), true);
                return;
            }

            // The code counts as expired when fechaVencimiento is earlier than the device's
            // current local time.
            if (CodigoValidacionSMS.fechaVencimiento.CompareTo(DateTime.Now) < 0)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado ha expirado, intenta generando uno nuevo.", Type.Error, false), true);
                return;
            }

            if (!CodigoValidacionSMS.codigo.Equals(codigoSMS))
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado es incorrecto.", Type.Error, false), true);
                return;
            }

            codeResult?.Invoke(true, "Correcto");
        }

        private void entryDigit1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !String.IsNullOrWhiteSpace(e.NewTextValue))
                entryDigit2.Focus();
        }

        /// <summary>
        /// Unlike the other boxes, clearing this one keeps focus on it.
        /// </summary>
        private void entryDigit2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !String.IsNullOrWhiteSpace(e.NewTextValue))
                entryDigit3.Focus();
            else
                entryDigit2.Focus();
        }

        private void entryDigit3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !String.IsNullOrWhiteSpace(e.NewTextValue))
                entryDigit4.Focus();
        }

        private void entryDigit4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !String.IsNullOrWhiteSpace(e.NewTextValue))
                entryDigit5.Focus();
        }

        /// <summary>
        /// The last box has no next box to focus, so this handler does nothing.
        /// </summary>
        private void entryDigit5_TextChanged(object sender, TextChangedEventArgs e)
        { 
        }

        async void Cancel_Tapped(object sender, EventArgs e)
        {
            // Marks the codes read from the collection inactive, then leaves the page without
            // raising codeResult.
            CodigoSMSDAO.Instance.Collection.FindAll().ToList().ForEach(x => x.activo = false);
            Navigation.RemovePage(this);
        }
    }
}
