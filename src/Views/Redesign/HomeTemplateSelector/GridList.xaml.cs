/*
 * Code-behind for a compiled XAML content view that adds no behavior beyond loading its markup.
 */
using Velnobex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Redesign.HomeTemplateSelector
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridList : ContentView
    {
        public GridList()
        {
            // Builds the children declared in XAML, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
