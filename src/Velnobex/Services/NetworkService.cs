/*
 * Tracks network access for the app. The singleton records the current access level when it is
 * created and updates NetworkStatus on each connectivity change. It then raises
 * NetworkListenerEvent, which carries no arguments, so handlers read NetworkStatus.
 */
using Xamarin.Essentials;

namespace Velnobex.Services
{
    public class NetworkService
    {
        public delegate void NetworkListener();
        public event NetworkListener NetworkListenerEvent;

        public static NetworkService Instance { get; } = new NetworkService();

        public NetworkService Networkservice;

        public NetworkAccess NetworkStatus;

        private NetworkService()
        {
            NetworkStatus = Connectivity.NetworkAccess;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            NetworkStatus = e.NetworkAccess;
            NetworkListenerEvent?.Invoke();
        }
    }
}
