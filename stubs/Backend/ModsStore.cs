// Stand-in of the game's backend server: the mods it holds, shared by the mods route files. Each
// entry is one version of a mod as a JSON object in the shape the SDK reads (ModDetailsResponse:
// modId as a string, name, modVersion, state, os, repositoryPath, ...).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class ModsStore
{
    private static readonly List<JsonObject> Mods = new();

    // Ratings (0 to 5) by mod id, then by account id.
    public static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, int>> Ratings = new();

    // Reports as received: modId, reason, description and the reporting account.
    public static readonly ConcurrentQueue<JsonObject> Reports = new();

    // The game record of each namespace (name, appId, id, extension, tags, actions).
    public static readonly ConcurrentDictionary<string, JsonObject> Games = new();

    // A copy of every mod version, in the order they were put.
    public static List<JsonObject> All()
    {
        lock (Mods) return Mods.Select(m => (JsonObject)m.DeepClone()).ToList();
    }

    // Adds a mod version, or replaces the one with the same modId and modVersion.
    public static void Put(JsonObject mod)
    {
        lock (Mods)
        {
            Mods.RemoveAll(m => Same(m, (string)mod["modId"], (string)mod["modVersion"]));
            Mods.Add((JsonObject)mod.DeepClone());
        }
    }

    // Every version of a mod, by version number.
    public static List<JsonObject> Versions(string modId)
    {
        return All().Where(m => (string)m["modId"] == modId).OrderBy(m => int.Parse((string)m["modVersion"])).ToList();
    }

    // The version asked for, or the last one put when version is null; null when there is none.
    public static JsonObject Find(string modId, string version = null)
    {
        lock (Mods)
        {
            var found = Mods.LastOrDefault(m => Same(m, modId, version ?? (string)m["modVersion"]));
            return (JsonObject)found?.DeepClone();
        }
    }

    public static void Remove(string modId, string version = null)
    {
        lock (Mods) Mods.RemoveAll(m => Same(m, modId, version ?? (string)m["modVersion"]));
    }

    private static bool Same(JsonObject mod, string modId, string version)
    {
        return (string)mod["modId"] == modId && (string)mod["modVersion"] == version;
    }
}
