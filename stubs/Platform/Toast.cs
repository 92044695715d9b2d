// Stand-in for the phone's Toast (the app's own DependencyService interface; Android shows a short native toast): records the
// message as a "toast" in Dialogs, as Acr.UserDialogs' toast does.
using Velnobex.Platform;
using Xamarin.Forms.StandIn;

[assembly: Xamarin.Forms.Dependency(typeof(Toast))]
namespace Velnobex.Platform
{
    public class Toast : Velnobex.Interfaces.Toast
    {
        public void Show(string message) => Dialogs.Record("toast", null, message);
    }
}
