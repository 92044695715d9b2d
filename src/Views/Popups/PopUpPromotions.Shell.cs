using Rg.Plugins.Popup.Extensions;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpPromotions : Rg.Plugins.Popup.Pages.PopupPage
    {
       
    }
}
