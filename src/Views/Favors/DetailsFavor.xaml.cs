/*
 * Shows a favor's details in a popup page. The constructor uses the favor's service type to choose
 * which of two layouts is visible, loads the favor into a new view model that serves as the
 * binding context, and wires BackCommand to close the popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Velnobex.ViewModels;
using Velnobex.ViewModels.Favors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsFavor : PopupPage
    {
        #region Commands
        ICommand backCommand;

        public ICommand BackCommand
        {
            get => backCommand;
            set
            {
                // Assigning the same command again raises no change notification.
                if (Equals(backCommand, value))
                    return;
                backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }
        #endregion

        DetailsFavorViewModel _ViewModel;

        /// <summary>
        /// Set on the first back request and never reset, so the popup is removed only once however
        /// many times Back runs.
        /// </summary>
        bool BackAction;
        public DetailsFavor(Velnobex.ViewModels.MyFavorsViewModel.FavorUI infoFavor)
        {
            InitializeComponent();
            // Type 2 shows stackEnvio and hides stackFavor; any other value shows stackFavor
            // instead.
            if (infoFavor.IdTipoServicio.Equals(2))
            {
                stackEnvio.IsVisible = true;
                stackFavor.IsVisible = false;
            }
            else
            {
                stackEnvio.IsVisible = false;
                stackFavor.IsVisible = true;
            }
            BindingContext = _ViewModel = new Velnobex.ViewModels.Favors.DetailsFavorViewModel();
            // The view model is bound before it loads the favor.
            _ViewModel.LoadInfoFavor(infoFavor);
            BackCommand=new Command(Back);
        }

        void Back(object obj)
        {
            if (!BackAction)
            {
                BackAction = true;
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        private void SwipeGestureRecognizer_Swiped(object sender, Xamarin.Forms.SwipedEventArgs e)
        {

        }
    }
}
