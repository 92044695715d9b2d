// Stand-in for Xamarin.Essentials 1.6 (not the real package): Connectivity of the stand-in phone (changed by StandIn.Network.Access).
using System;
using System.Collections.Generic;
using Xamarin.Essentials.StandIn;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

        public override string ToString() => $"{nameof(NetworkAccess)}: {NetworkAccess}, {nameof(ConnectionProfiles)}: [{string.Join(", ", ConnectionProfiles)}]";
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Network.Access;

        /// <summary>
        /// The profile is always WiFi whenever access is neither None nor Unknown, where the
        /// package reports the device's actual connections.
        /// </summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Network.Access == NetworkAccess.None || Network.Access == NetworkAccess.Unknown ? new ConnectionProfile[0] : new[] { ConnectionProfile.WiFi };

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void Raise(ConnectivityChangedEventArgs args) => ConnectivityChanged?.Invoke(null, args);
    }
}
