/*
 * Shows a popup offering three tip amounts, 5, 10 and 20 percent of an integer total, alongside an
 * icon for the vehicle type. It hands the choice back to the caller through a task. ShowDialog
 * pushes the page and returns that task at once. The three commands record an amount and restyle
 * the option frames. The accept button completes the task with the recorded amount, the tap
 * gesture completes it with 0, and OnDisappearing completes it with null. Because each path uses
 * TrySetResult, whichever completes first decides the caller's result.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{           
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpAddPropina : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// The constructor assigns all three commands. The setters ignore reassignment of the same
        /// instance and otherwise raise a property change so that XAML bindings pick up the new
        /// command.
        /// </summary>
        public ICommand CincoCommand { get { return cincoCommand; } set { if (cincoCommand == value) { return; }
                cincoCommand = value; OnPropertyChanged("CincoCommand"); } }
        ICommand cincoCommand;
        public ICommand DiezCommand { get { return diezCommand; } set { if (diezCommand == value) { return; }
                diezCommand = value; OnPropertyChanged("DiezCommand"); } }
        ICommand diezCommand;
        public ICommand VeinteCommand { get { return veinteCommand; } set { if (veinteCommand == value) { return; }
                veinteCommand = value; OnPropertyChanged("VeinteCommand"); } }
        ICommand veinteCommand;
        /// <summary>
        /// This holds the tip amount itself, not a percentage. The value -1 means nothing has been
        /// chosen yet, which is what btnAceptar_Clicked checks for.
        /// </summary>
        int PorcentajeSelected = -1;
        /// <summary>
        /// This source can complete only once, so later TrySetResult calls from other paths have no
        /// effect.
        /// </summary>
        TaskCompletionSource<int?> TaskCompletionSource = new TaskCompletionSource<int?>();
        int cinco, diez, veinte;
        public PopUpAddPropina(int total, int idVehiculo)
        {
            InitializeComponent();

            this.CincoCommand = new Command(CincoTapped);
            this.DiezCommand = new Command(DiezTapped);
            this.VeinteCommand = new Command(VeinteTapped);

            // Integer arithmetic multiplies before dividing and truncates the remainder. For a
            // total of 1234: 1234*5/100 = 61, 1234*10/100 = 123 and 1234*20/100 = 246. The product
            // total*20 has to fit in an int.
            cinco = total * 5 / 100;
            diez = total * 10 / 100;
            veinte = total * 20 / 100;

            // The "C" format renders each amount as currency in the current culture.
            lbl5.Text = cinco.ToString("C");
            lbl10.Text = diez.ToString("C");
            lbl20.Text = veinte.ToString("C");

            string path = "";

            // An idVehiculo that matches none of the four cases leaves path at its initial value.
            switch (idVehiculo)
            {
                case (int)Enums.TipoVehiculoEnum.Bici:
                    path = "resource://Velnobex.Svg.bici-a.svg";
                    break;
                case (int)Enums.TipoVehiculoEnum.Moto:
                    path = "resource://Velnobex.Svg.moto-a.svg";
                    break;
                case (int)Enums.TipoVehiculoEnum.Carro:
                    path = "resource://Velnobex.Svg.carro-a.svg";
                    break;
                case (int)Enums.TipoVehiculoEnum.Empresarial:
                    path = "resource://Velnobex.Svg.store.svg";
                    break;
            }

            // The string converts implicitly to an ImageSource.
            iconVehicle.Source = path;

        }

        public Task<int?> ShowDialog()
        {
            // PushAsync is not awaited, so the caller gets the task back immediately. The task
            // completes only later, when the user acts or the popup disappears.
            PopupNavigation.Instance.PushAsync(this);
            return TaskCompletionSource.Task;
        }

        protected override void OnDisappearing()
        {
            // If accept or the tap gesture has already set a result, this call does nothing.
            // Otherwise, any other dismissal yields null.
            TaskCompletionSource.TrySetResult(null);
            base.OnDisappearing();
        }

        /// <summary>
        /// The three tapped handlers mirror one another. Each fills the chosen frame with navy and
        /// whites its labels, then resets the other two frames to white with sky-blue borders and
        /// labels.
        /// </summary>
        private void VeinteTapped(object obj)
        {
            PorcentajeSelected = veinte;
            lbl20.TextColor = Color.White;
            lbl20Info.TextColor = Color.White;
            frameCinco.BackgroundColor = Color.White;
            frameDiez.BackgroundColor = Color.White;
            frameVeinte.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];


            frameCinco.BorderColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            frameDiez.BorderColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            frameVeinte.BorderColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
            lbl5.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl5Info.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl10.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl10Info.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
        }

        private void DiezTapped(object obj)
        {
            PorcentajeSelected = diez;
            lbl10.TextColor = Color.White;
            lbl10Info.TextColor = Color.White;
            frameCinco.BackgroundColor = Color.White;
            frameDiez.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
            frameVeinte.BackgroundColor = Color.White;
            frameCinco.BorderColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            frameDiez.BorderColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
            frameVeinte.BorderColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl5.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl5Info.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl20.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl20Info.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];

        }

        private void CincoTapped(object obj)
        {
            PorcentajeSelected = cinco;
            lbl5.TextColor = Color.White;
            lbl5Info.TextColor = Color.White;
            frameCinco.BackgroundColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
            frameDiez.BackgroundColor = Color.White;
            frameVeinte.BackgroundColor = Color.White;
            frameCinco.BorderColor = (Color)Application.Current.Resources["NavyBlueVelnobex"];
            frameDiez.BorderColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            frameVeinte.BorderColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl10.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl10Info.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl20.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];
            lbl20Info.TextColor = (Color)Application.Current.Resources["SkyBlueVelnobex"];

        }

        /// <summary>
        /// This flag blocks re-entry while a button or gesture handler is running. In
        /// btnAceptar_Clicked it stays set across the awaited alert.
        /// </summary>
        bool action;
        private async void btnAceptar_Clicked(object sender, EventArgs e)
        {
            if (!action)
            {
                action = true;
                // With no selection, the handler shows an error alert and clears the flag so the
                // user can pick an option and try again.
                if (PorcentajeSelected == -1)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Selecciona un porcentaje de propina",
                        Type.Error));
                    action = false;
                    return;
                }
                // The result is set before the page is removed, so the null from OnDisappearing
                // cannot replace it.
                TaskCompletionSource.TrySetResult(PorcentajeSelected);
                PopupNavigation.Instance.RemovePageAsync(this, true);
                action = false;
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!action)
            {
                action = true;
                // Completing with 0 lets the caller tell a deliberate zero tip apart from the null
                // that a plain dismissal produces.
                TaskCompletionSource.TrySetResult(0);
                PopupNavigation.Instance.RemovePageAsync(this, true);
                action = false;
            }
        }

        /// <summary>
        /// Handlers of this delegate receive a tip amount as an int.
        /// </summary>
        public delegate void PropinaResult(int propinaSelected);
        public event PropinaResult propinaResult;
    }
}
