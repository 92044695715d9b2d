/*
 * Declares, inside the partial popup page class, a delegate type for methods that take one
 * DireccionCliente and return nothing.
 */
using Newtonsoft.Json;
using System.Net.Http;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Xamarin.Forms.GoogleMaps;
using Velnobex.Views.Popups;

namespace Velnobex.Views.Popups
{
    public partial class AddAdressPage
    {
        public delegate void ExistAdress(DireccionCliente direccionCliente);
    }
}
