/*
 * Defines Evento, the answer passed to Confirm listeners. Regresar is an alias that shares No's
 * value, 0.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Net.Http;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class PopUpDetailsPedido : PopupPage
    {
        public enum Evento
        {
            No = 0,
            Si = 1,
            Regresar = No
        }
    }
}
