// Stand-in for the phone's platform project (not a real device): where the app keeps its files, and the start-up a platform head does.
using System;
using System.IO;

namespace Velnobex.Platform
{
    public static class Phone
    {
        // The data folder of the app (setting VELNOBEX_DATA), created when missing.
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("VELNOBEX_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Path.GetTempPath(), "velnobex-data");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        // What a platform head does before it creates the App: the platform name (setting VELNOBEX_PLATFORM: Android or iOS).
        public static void Init()
        {
            var platform = Environment.GetEnvironmentVariable("VELNOBEX_PLATFORM");
            if (!string.IsNullOrEmpty(platform))
                Xamarin.Forms.Device.RuntimePlatform = platform;
        }
    }
}
