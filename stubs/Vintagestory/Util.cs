// Stand-in for the game host (not the game itself): mesh helpers and translations, as the Seamarks
// mod calls them.
namespace Vintagestory.API.Util
{
    using Vintagestory.API.Client;

    public static class QuadMeshUtil
    {
        /// <summary>A square from -1 to 1 in x and y, as two triangles.</summary>
        public static MeshData GetQuad() => new()
        {
            xyz = [-1, -1, 0, 1, -1, 0, 1, 1, 0, -1, 1, 0],
            Indices = [0, 1, 2, 0, 2, 3],
        };
    }
}

namespace Vintagestory.API.Config
{
    using System.Text.Json;

    /// <summary>Translations from each domain's lang/en.json; the key itself where one is missing.</summary>
    public static class Lang
    {
        private static readonly Dictionary<string, string> Strings = new();

        public static void Load(string assetsFolder)
        {
            foreach (var file in Directory.GetFiles(assetsFolder, "en.json", SearchOption.AllDirectories))
            {
                var domain = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(file)));
                var entries = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))!;
                foreach (var (key, value) in entries) Strings[$"{domain}:{key}"] = value;
            }
        }

        public static string Get(string key) => Strings.GetValueOrDefault(key.Contains(':') ? key : "game:" + key, key);
    }
}
