// Stand-in for the Velnobex backend (not the real server): reads the seed file (seed.json beside the assembly by default).
using Newtonsoft.Json;
using Velnobex.Backend.Models;

namespace Velnobex.Backend
{
    public static class Seed
    {
        public static string DefaultPath => Path.Combine(AppContext.BaseDirectory, "seed.json");

        public static SeedData Load(string path)
        {
            path ??= DefaultPath;
            if (!File.Exists(path))
                throw new FileNotFoundException("Seed file for the Velnobex stand-in server not found", path);
            return JsonConvert.DeserializeObject<SeedData>(File.ReadAllText(path), Json.Settings) ?? new SeedData();
        }
    }
}
