/*
 * Declares a nested delegate type on the partial popup page, giving callbacks one string argument
 * and no return value.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using TogglySkia;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Geolocator;
using Xamarin.Forms.GoogleMaps;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Velnobex.Models;
using XamEffects;
using Acr.UserDialogs;
using FFImageLoading;

namespace Velnobex.Views.Redesign.Popups
{
    public partial class SearchPage : PopupPage
    {
        /// <summary>
        /// Any method taking one string and returning void can be assigned to this delegate.
        /// </summary>
        public delegate void SwitchCategorieListener(string categoria);
    }
}
