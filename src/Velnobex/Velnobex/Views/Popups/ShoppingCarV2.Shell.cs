using Acr.UserDialogs;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using NodaTime;
using Velnobex.Controls;
using Velnobex.Controls.Cells;
using Velnobex.Data;
using Velnobex.Interfaces;
using Velnobex.Services;
using Velnobex.Views.ContentPages;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Factura = Velnobex.Models.Factura;

namespace Velnobex.Views.Popups
{
    /// <summary>
    /// Shopping car menu popup
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingCarV2 : PopUpRender
    {
    }
}
