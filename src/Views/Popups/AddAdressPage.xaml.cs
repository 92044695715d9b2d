/*
 * Code-behind for a compiled XAML page that builds its markup and binds it to a newly created
 * AddressVM.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Services;
using Velnobex.Clients;
using Velnobex.Clients.Interfaces;
using Velnobex.Generals;
using Velnobex.Misc;
using Velnobex.Models;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAdressPage
    {
        public AddAdressPage()
        {
            InitializeComponent();

            // Each page instance gets its own new AddressVM as its binding context, after
            // InitializeComponent has built the XAML elements.
            this.BindingContext = new AddressVM();
        }
    }
}
