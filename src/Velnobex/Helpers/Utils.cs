/*
 * Opens a URL through the Xamarin.Essentials browser and returns true. Any exception is turned
 * into false instead of reaching the caller.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Velnobex.Helpers
{
    public static class Utils
    {
        public static async Task<bool> OpenBrowser(string url)
        {
            try
            {
                await Browser.OpenAsync(url);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
