/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Velnobex.ViewModels.Redesign;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        public Home()
        {
            // Builds the page from its XAML; named elements stay null until this call.
            InitializeComponent();
        }
    }
}
