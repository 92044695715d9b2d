/*
 * Shows a combo's details in a popup page: the constructor makes a view model from the combo as
 * binding context, hides the sucursal element when the combo has none, and exposes a close command
 * that pops the top popup.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupDetailsComboV2 : PopupPage
    {
        ICommand llt;
        DetailsPromotionsViewModel VM;
        ComboCliente local;
        public ICommand CloseCommand
        {
            get => llt;
            set
            {
                // Setting the same command again skips the assignment and the change notification.
                if (object.Equals(llt, value))
                    return;
                llt = value;
                OnPropertyChanged("CloseCommand");
            }
        }
        public PopupDetailsComboV2(ComboCliente combo)
        {
            InitializeComponent();
           
            // A null combo throws here, before any binding is set.
            if (combo.sucursal == null)
            {
                sucursal.IsVisible = false;
            }
            BindingContext = VM = new DetailsPromotionsViewModel(combo);
            CloseCommand = new Command(CloseTapped);
        }
        void CloseTapped(object obj)
        {
            // Pops the topmost popup with animation; the task is not awaited.
            PopupNavigation.Instance.PopAsync(true);
        }
       
    }
}
