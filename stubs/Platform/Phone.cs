// Stand-in for the phone's platform project (not a real device): where the app keeps its files, and the start-up a platform head does.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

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

        // What a platform head does before it creates the App: the platform name (setting VELNOBEX_PLATFORM: Android or iOS),
        // and the push the app was opened from, if any.
        public static void Init()
        {
            var platform = Environment.GetEnvironmentVariable("VELNOBEX_PLATFORM");
            if (!string.IsNullOrEmpty(platform))
                Xamarin.Forms.Device.RuntimePlatform = platform;
            var push = Environment.GetEnvironmentVariable("VELNOBEX_PUSH");
            if (!string.IsNullOrEmpty(push))
                Push(push);
        }

        // A push notification the user tapped to open the app, handed in as a platform head does before it creates the App:
        // App's notification fields ("CodePage=4;IdCupon=2", setting VELNOBEX_PUSH) and NotificationAction.
        public static void Push(string fields)
        {
            foreach (var pair in fields.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)))
            {
                var property = typeof(App).GetProperty(pair[0]);
                property.SetValue(null, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(pair[1]));
            }
            App.NotificationAction = true;
        }
    }
}
