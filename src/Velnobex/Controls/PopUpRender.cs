/*
 * Declares a popup page subclass that adds no members of its own.
 */
using Rg.Plugins.Popup.Pages;

namespace Velnobex.Controls
{
    public class PopUpRender : PopupPage
    {
    }
}
