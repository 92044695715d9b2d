/*
 * Gives DetallePedidoPage a parameterless constructor that only runs InitializeComponent.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class DetallePedidoPage : PopupPage
    {
        public DetallePedidoPage()
        {
            InitializeComponent();
        }
    }
}
