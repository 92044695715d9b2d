/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign.HomeTemplateSelector
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorizontalList : ContentView
    {
        public HorizontalList()
        {
            // Builds the XAML-defined children; without this call the view renders empty.
            InitializeComponent();
        }
    }
}
