/*
 * Gives the CarritoTutorial popup a private PopUpDetailsPedido field.
 */
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Views.Popups.ToolTips
{
    public partial class CarritoTutorial : PopupPage
    {
        PopUpDetailsPedido pageConfirmPedido;
    }
}
