// Stand-in for Xamarin.Essentials 1.6 (not the real package): Preferences kept in preferences.json under the data folder.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        internal const string DefaultSection = "default";
        static readonly object Gate = new object();

        /// <summary>
        /// Values are kept in one JSON file, one object per section, instead of the platform store
        /// (SharedPreferences on Android, NSUserDefaults on iOS); each Save writes a temporary file
        /// and moves it over the old one.
        /// </summary>
        static string FilePath => Path.Combine(StandInData.Folder, "preferences.json");

        static JObject Load()
        {
            var path = FilePath;
            if (!File.Exists(path)) return new JObject();
            // A file that is not valid JSON reads as empty, so the next Put rewrites it with only
            // the new value.
            try
            {
                using var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None };
                return JObject.Load(reader);
            }
            catch (JsonException) { return new JObject(); }
        }

        static void Save(JObject all)
        {
            var path = FilePath;
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, all.ToString(Formatting.Indented));
            File.Move(tmp, path, true);
        }

        static JObject Section(JObject all, string section, bool create)
        {
            if (all[section] is JObject o) return o;
            if (!create) return null;
            o = new JObject();
            all[section] = o;
            return o;
        }

        internal static bool Contains(string section, string key)
        {
            lock (Gate) return Section(Load(), section, false)?[key] != null;
        }

        internal static void RemoveKey(string section, string key)
        {
            lock (Gate)
            {
                var all = Load();
                if (Section(all, section, false)?.Remove(key) == true) Save(all);
            }
        }

        internal static void ClearSection(string section)
        {
            lock (Gate)
            {
                var all = Load();
                if (all.Remove(section)) Save(all);
            }
        }

        internal static void Put(string section, string key, JToken value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (Gate)
            {
                var all = Load();
                var s = Section(all, section, true);
                if (value == null || value.Type == JTokenType.Null) s.Remove(key);
                else s[key] = value;
                Save(all);
            }
        }

        internal static T Read<T>(string section, string key, T defaultValue)
        {
            JToken token;
            lock (Gate) token = Section(Load(), section, false)?[key];
            if (token == null || token.Type == JTokenType.Null) return defaultValue;
            try { return token.ToObject<T>(); }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException) { return defaultValue; }
        }

        public static bool ContainsKey(string key) => Contains(DefaultSection, key);
        public static void Remove(string key) => RemoveKey(DefaultSection, key);
        public static void Clear() => ClearSection(DefaultSection);

        public static string Get(string key, string defaultValue) => Read(DefaultSection, key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(DefaultSection, key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(DefaultSection, key, defaultValue);
        public static double Get(string key, double defaultValue) => Read(DefaultSection, key, defaultValue);
        public static float Get(string key, float defaultValue) => Read(DefaultSection, key, defaultValue);
        public static long Get(string key, long defaultValue) => Read(DefaultSection, key, defaultValue);
        public static DateTime Get(string key, DateTime defaultValue)
        {
            var raw = Read<string>(DefaultSection, key, null);
            return raw != null && long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var bin) ? DateTime.FromBinary(bin) : defaultValue;
        }

        public static void Set(string key, string value) => Put(DefaultSection, key, value == null ? null : new JValue(value));
        public static void Set(string key, bool value) => Put(DefaultSection, key, new JValue(value));
        public static void Set(string key, int value) => Put(DefaultSection, key, new JValue(value));
        public static void Set(string key, double value) => Put(DefaultSection, key, new JValue(value));
        public static void Set(string key, float value) => Put(DefaultSection, key, new JValue(value));
        public static void Set(string key, long value) => Put(DefaultSection, key, new JValue(value));
        public static void Set(string key, DateTime value) => Put(DefaultSection, key, new JValue(value.ToBinary().ToString(CultureInfo.InvariantCulture)));
    }
}
