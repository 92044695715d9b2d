using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Services;
using Velnobex.Views.WidgetViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class MyOrdersPage : PopupPage
    {
        public delegate void UpdateTotals();
    }
}
