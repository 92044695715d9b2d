// Stand-in for Xamarin.Essentials 1.6 (not the real package): SecureStorage. A phone keeps these values in its keystore
// (Android) or keychain (iOS); here they are kept in their own section of the stand-in's preferences file, apart from
// Preferences, so Preferences.Clear() leaves them.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        const string Section = "SecureStorage";

        public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Read<string>(Section, key, null));

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            Preferences.Put(Section, key, new JValue(value));
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var had = Preferences.Contains(Section, key);
            Preferences.RemoveKey(Section, key);
            return had;
        }
    }
}
