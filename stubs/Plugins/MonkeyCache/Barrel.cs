// Stand-in for MonkeyCache.FileStore 1.x (not the real package): Barrel keeps each entry as a JSON file under the data folder ($VELNOBEX_DATA/{ApplicationId}/MonkeyCacheFS).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MonkeyCache;
using Newtonsoft.Json;

namespace MonkeyCache
{
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null, JsonSerializerSettings jsonSerializationSettings = null);
        string Get(string key);
        T Get<T>(string key, JsonSerializerSettings jsonSettings = null);
        string GetETag(string key);
        DateTime? GetExpiration(string key);
        bool Exists(string key);
        bool IsExpired(string key);
        IEnumerable<string> GetKeys();
        void Empty(params string[] key);
        void EmptyExpired();
        void EmptyAll();
    }
}

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        static readonly object Gate = new object();
        static Barrel instance;

        public static string ApplicationId { get; set; }

        public static IBarrel Current => instance ??= new Barrel();

        public static IBarrel Create(string cacheDirectory) => new Barrel(cacheDirectory);

        readonly string fixedDirectory;

        Barrel(string cacheDirectory = null) => fixedDirectory = cacheDirectory;

        sealed class Entry
        {
            public string Key { get; set; }
            public string Contents { get; set; }
            public string ETag { get; set; }
            public DateTime ExpirationDate { get; set; }
        }

        string Directory
        {
            get
            {
                if (fixedDirectory != null)
                {
                    System.IO.Directory.CreateDirectory(fixedDirectory);
                    return fixedDirectory;
                }
                if (string.IsNullOrWhiteSpace(ApplicationId))
                    throw new ArgumentException("You must set a ApplicationId for MonkeyCache by using Barrel.ApplicationId.");
                var dir = Path.Combine(Xamarin.Essentials.StandInData.Folder, ApplicationId, "MonkeyCacheFS");
                System.IO.Directory.CreateDirectory(dir);
                return dir;
            }
        }

        string FileOf(string key)
        {
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return Path.Combine(Directory, string.Concat(hash.Select(b => b.ToString("x2"))) + ".json");
        }

        Entry Read(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            var file = FileOf(key);
            lock (Gate)
            {
                if (!File.Exists(file)) return null;
                try { return JsonConvert.DeserializeObject<Entry>(File.ReadAllText(file)); }
                catch (JsonException) { return null; }
            }
        }

        IEnumerable<Entry> All()
        {
            lock (Gate)
            {
                return System.IO.Directory.GetFiles(Directory, "*.json").Select(f =>
                {
                    try { return JsonConvert.DeserializeObject<Entry>(File.ReadAllText(f)); }
                    catch (JsonException) { return null; }
                }).Where(e => e != null).ToList();
            }
        }

        public void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null, JsonSerializerSettings jsonSerializationSettings = null)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (data == null) return;
            var text = data is string s ? s : JsonConvert.SerializeObject(data, jsonSerializationSettings);
            var entry = new Entry { Key = key, Contents = text, ETag = eTag, ExpirationDate = DateTime.UtcNow.Add(expireIn) };
            var file = FileOf(key);
            lock (Gate) File.WriteAllText(file, JsonConvert.SerializeObject(entry));
        }

        public string Get(string key) => Read(key)?.Contents;

        public T Get<T>(string key, JsonSerializerSettings jsonSettings = null)
        {
            var contents = Get(key);
            if (contents == null) return default;
            if (typeof(T) == typeof(string)) return (T)(object)contents;
            return JsonConvert.DeserializeObject<T>(contents, jsonSettings);
        }

        public string GetETag(string key) => Read(key)?.ETag;
        public DateTime? GetExpiration(string key) => Read(key)?.ExpirationDate;
        public bool Exists(string key) => Read(key) != null;

        public bool IsExpired(string key)
        {
            var entry = Read(key);
            return entry == null || entry.ExpirationDate < DateTime.UtcNow;
        }

        public IEnumerable<string> GetKeys() => All().Select(e => e.Key).ToList();

        public void Empty(params string[] key)
        {
            foreach (var k in key ?? new string[0])
            {
                var file = FileOf(k);
                lock (Gate) if (File.Exists(file)) File.Delete(file);
            }
        }

        public void EmptyExpired() => Empty(All().Where(e => e.ExpirationDate < DateTime.UtcNow).Select(e => e.Key).ToArray());

        public void EmptyAll()
        {
            lock (Gate)
                foreach (var f in System.IO.Directory.GetFiles(Directory, "*.json")) File.Delete(f);
        }
    }
}
