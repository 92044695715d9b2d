// Stand-in only (not in Xamarin.Essentials): the state of the stand-in phone that tests set (location, places, permissions, picked files, network).
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms.StandIn;

namespace Xamarin.Essentials.StandIn
{
    public static class Phone
    {
        static Location location;

        public static Location Location
        {
            get => location ?? FromEnvironment();
            set => location = value;
        }

        public static bool LocationAvailable { get; set; } = true;
        public static List<Placemark> Places { get; } = new List<Placemark>();
        public static PermissionStatus PermissionStatus { get; set; } = PermissionStatus.Granted;
        public static Queue<string> PickedFiles { get; } = new Queue<string>();

        static Location FromEnvironment()
        {
            var raw = Environment.GetEnvironmentVariable("VELNOBEX_LOCATION");
            if (!string.IsNullOrWhiteSpace(raw))
            {
                var parts = raw.Split(',');
                if (parts.Length == 2
                    && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                    return new Location(lat, lng);
            }
            return new Location(19.4326, -99.1332);
        }

        public static void Reset()
        {
            location = null;
            LocationAvailable = true;
            Places.Clear();
            PermissionStatus = PermissionStatus.Granted;
            PickedFiles.Clear();
            Network.SetSilently(NetworkAccess.Internet);
            Clipboard.Reset();
            DeviceDisplay.KeepScreenOn = false;
        }
    }

    public static class Network
    {
        static NetworkAccess access = NetworkAccess.Internet;

        public static NetworkAccess Access
        {
            get => access;
            set
            {
                if (access == value) return;
                access = value;
                var args = new ConnectivityChangedEventArgs(value, Connectivity.ConnectionProfiles);
                if (UiLoop.IsOnLoop) Connectivity.Raise(args);
                else UiLoop.Post(() => Connectivity.Raise(args));
            }
        }

        internal static void SetSilently(NetworkAccess value) => access = value;
    }
}
