// Stand-in for Xamarin.Essentials 1.6 (not the real package): AppInfo, VersionTracking, DeviceInfo, DeviceDisplay and FileSystem of the stand-in phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.StandIn;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static string Env(string name, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(v) ? fallback : v;
        }

        /// <summary>
        /// Each access reads the environment again and falls back to a fixed value, where the
        /// package reads these values from the installed app.
        /// </summary>
        public static string PackageName => Env("VELNOBEX_PACKAGE", "com.velnobex.cliente");
        public static string Name => "Velnobex";
        public static string VersionString => Env("VELNOBEX_APP_VERSION", "1.0.0");
        public static Version Version => System.Version.TryParse(VersionString, out var v) ? v : new Version(1, 0, 0);
        public static string BuildString => Env("VELNOBEX_APP_BUILD", "1");

        /// <summary>
        /// Only records a URI and opens no settings screen.
        /// </summary>
        public static void ShowSettingsUI() => Opened.Uris.Add("app-settings:" + PackageName);
    }

    public static class VersionTracking
    {
        const string Section = "xamarin.essentials.versiontracking";
        const string VersionsKey = "VersionTracking.Versions";
        const string BuildsKey = "VersionTracking.Builds";

        static bool tracked;
        static string[] versionsAtStart = new string[0];
        static string[] buildsAtStart = new string[0];

        static string[] ReadList(string key) =>
            (Preferences.Read<string>(Section, key, null) ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Until Track runs, the three flags are false, and PreviousVersion and PreviousBuild are
        /// null because the start lists are empty. The history is read and written through
        /// Preferences in its own section.
        /// </summary>
        public static void Track()
        {
            if (tracked) return;
            tracked = true;
            versionsAtStart = ReadList(VersionsKey);
            buildsAtStart = ReadList(BuildsKey);
            IsFirstLaunchEver = versionsAtStart.Length == 0 && buildsAtStart.Length == 0;
            IsFirstLaunchForCurrentVersion = !versionsAtStart.Contains(CurrentVersion);
            IsFirstLaunchForCurrentBuild = !buildsAtStart.Contains(CurrentBuild);
            if (IsFirstLaunchForCurrentVersion)
                Preferences.Put(Section, VersionsKey, string.Join("|", versionsAtStart.Append(CurrentVersion)));
            if (IsFirstLaunchForCurrentBuild)
                Preferences.Put(Section, BuildsKey, string.Join("|", buildsAtStart.Append(CurrentBuild)));
        }

        public static bool IsFirstLaunchEver { get; private set; }
        public static bool IsFirstLaunchForCurrentVersion { get; private set; }
        public static bool IsFirstLaunchForCurrentBuild { get; private set; }
        public static string CurrentVersion => AppInfo.VersionString;
        public static string CurrentBuild => AppInfo.BuildString;
        public static string PreviousVersion => Previous(versionsAtStart, CurrentVersion);
        public static string PreviousBuild => Previous(buildsAtStart, CurrentBuild);
        public static string FirstInstalledVersion => ReadList(VersionsKey).FirstOrDefault();
        public static IEnumerable<string> VersionHistory => ReadList(VersionsKey);

        static string Previous(string[] history, string current)
        {
            var others = history.Where(v => v != current).ToArray();
            return others.Length == 0 ? null : others[others.Length - 1];
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;
        DeviceIdiom(string name) => this.name = name;
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");
        public bool Equals(DeviceIdiom other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DeviceIdiom p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        static bool IsIos => Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS;

        public static DevicePlatform Platform => IsIos ? DevicePlatform.iOS : DevicePlatform.Create(Xamarin.Forms.Device.RuntimePlatform ?? "Android");
        public static string Model => IsIos ? "iPhone12,1" : "Pixel 5";
        public static string Manufacturer => IsIos ? "Apple" : "Google";
        public static string Name => IsIos ? "iPhone" : "Pixel 5";
        public static string VersionString => IsIos ? "14.4" : "11";
        public static Version Version => IsIos ? new Version(14, 4) : new Version(11, 0);
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DeviceType DeviceType => DeviceType.Physical;
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }
    public enum DisplayRotation { Unknown, Rotation0, Rotation90, Rotation180, Rotation270 }

    public readonly struct DisplayInfo : IEquatable<DisplayInfo>
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation, float rate = 60f)
        {
            Width = width; Height = height; Density = density; Orientation = orientation; Rotation = rotation; RefreshRate = rate;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
        public float RefreshRate { get; }

        public bool Equals(DisplayInfo other) => Width == other.Width && Height == other.Height && Density == other.Density && Orientation == other.Orientation && Rotation == other.Rotation;
        public override bool Equals(object obj) => obj is DisplayInfo d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(Width, Height, Density, Orientation, Rotation);
        public override string ToString() => $"Height: {Height}, Width: {Width}, Density: {Density}, Orientation: {Orientation}, Rotation: {Rotation}";
        public static bool operator ==(DisplayInfo left, DisplayInfo right) => left.Equals(right);
        public static bool operator !=(DisplayInfo left, DisplayInfo right) => !left.Equals(right);
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Only stores the value; no screen is kept on.
        /// </summary>
        public static bool KeepScreenOn { get; set; }
        /// <summary>
        /// A fixed portrait display of 1080 by 2340 at density 2.75, where the package reports the
        /// real screen.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => StandInData.Sub("AppData");
        public static string CacheDirectory => StandInData.Sub("Cache");
    }
}
