using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumeTaxi : PopupPage
    {
        
    }
}
