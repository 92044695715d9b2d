/*
 * Shows a tutorial as a popup carousel bound to TutorialV4ViewModel, whose ItemOB items supply the
 * slides. The action button moves the carousel forward one position. On the last item,
 * carouselOB_CurrentItemChanged relabels the button "Cerrar", so the next click closes the popup.
 * The button, the back button and CloseCommand all close through CloseTutorial.
 */
using Lottie.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Windows.Input;
using Velnobex.ViewModels.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.ViewModels.Redesign.TutorialV4ViewModel;

namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialV4 : PopupPage
    {
        ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand;
            }
            set
            {
                // Assigning the same command again raises no change notification.
                if (Object.Equals(_closeCommand, value))
                    return;

                _closeCommand = value;
                this.OnPropertyChanged("CloseCommand");
            }
        }

        TutorialV4ViewModel _ViewModel;
        public TutorialV4()
        {
            InitializeComponent();
            this.CloseCommand = new Command(this.CloseTutorial);
            BindingContext = _ViewModel = new TutorialV4ViewModel();
        }

        /// <summary>
        /// Set while a removal is awaited, so repeated close requests during it are ignored.
        /// </summary>
        bool CloseAction = false;
        async void CloseTutorial(object obj)
        {
            if (!CloseAction)
            {
                CloseAction = true;
                await PopupNavigation.Instance.RemovePageAsync(this);
                CloseAction = false;
            }
        }

        private void btnAction_Clicked(object sender, EventArgs e)
        {
            // The button label doubles as the state flag telling a close click from a next click.
            if (btnAction.Text.Equals("Cerrar"))
            {
                CloseTutorial(null);
                return;
            }
            var position = carouselOB.Position;
            // The last item's index is compared with the carousel Position, so indexes are treated
            // as positions.
            var positionMax = _ViewModel.ItemOB.Last().index;
            if (position.Equals(positionMax))
                return;
            var newPosition = position + 1;
            carouselOB.Position = newPosition;
        }

        protected override bool OnBackButtonPressed()
        {
            // CloseTutorial is not awaited, so this method returns before the popup is removed.
            CloseTutorial(null);
            return !base.OnBackButtonPressed();
        }

        private void carouselOB_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            var positionMax = _ViewModel.ItemOB.Last().index;
            if ((e.CurrentItem as Tuto).index.Equals(positionMax))
                btnAction.Text = "Cerrar";
            else
                btnAction.Text = "Siguiente";
        }

    }
}
