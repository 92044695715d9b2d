/*
 * Extension helpers that close all popups without failing, build a device log from an error
 * string, and turn on the iOS safe area for certain iPhone models.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Velnobex.Clases
{
    public static class ExtensionsMethods
    {
        public static async Task TryPopAllAsync(this IPopupNavigation navigation)
        {
            try
            {
                // Any exception from PopAllAsync is discarded, so callers need no try block.
                await navigation.PopAllAsync(animate: true);
            }
            catch { }
        }

        public static Models.ModelDeviceInfo.Log GetInfoDevice(this string error, string nombreClase, string nombreMetodo) => Methods.GetInfoDevice(error, nombreClase, nombreMetodo);

        public static void SetIPhoneSafeArea(this ContentPage page)
        {
            string model = DeviceInfo.Model;

            model = model.ToLower();

            // The model is lowercased, then the digits between "iphone" and the comma are parsed:
            // "iphone12,1" gives 12, which is at least 11, so the safe area is enabled. Two models
            // are matched by exact name.
            if (model == "iphone10,3" || model == "iphone10,6" || (model.StartsWith("iphone", StringComparison.Ordinal) && int.TryParse(model.Substring(6).Split(',')[0], out int major) && major >= 11))
                page.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
