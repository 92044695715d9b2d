// Stand-in for Xamarin.Essentials 1.6 (not the real package): the phone's data folder ($VELNOBEX_DATA) shared by Preferences, FileSystem and MonkeyCache.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    internal static class StandInData
    {
        public static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("VELNOBEX_DATA");
                if (string.IsNullOrWhiteSpace(dir)) dir = Path.Combine(Path.GetTempPath(), "velnobex-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string Sub(string name)
        {
            var dir = Path.Combine(Folder, name);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
