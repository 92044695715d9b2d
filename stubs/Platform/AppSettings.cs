// Stand-in for the phone's IAppSettings: opening the app's page in the phone's settings is recorded as an opened URI.
using Velnobex.Interfaces;
using Velnobex.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(AppSettings))]
namespace Velnobex.Platform
{
    public class AppSettings : IAppSettings
    {
        public void OpenAppSettings() => Xamarin.Forms.StandIn.Opened.Uris.Add("app-settings:");
    }
}
