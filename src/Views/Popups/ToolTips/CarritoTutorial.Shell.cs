using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.ToolTips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarritoTutorial : PopupPage
    {
    }
}
