// Stand-in of the game's backend server: each account's mod state, kept in memory. It serves the
// playsets (the backend calls them activation sets: mods/sets...) and the subscriptions in them
// (mods/installed, mods/enable, mods/disable, mods/enableBulk, mods/disableBulk, mods/setOrder,
// mods/resetOrder). The details of a subscribed mod come from ModsStore; its state in these lists
// is "final" once it is published and its content is ready.
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class PlaysetRoutes
{
    private class Playset
    {
        public int Id;
        public string AccountId, Game, Name, DisplayImagePath;
        public DateTime Updated;
        public List<Subscription> Mods = new();
    }

    private class Subscription
    {
        public string ModId, Version;
        public bool Enabled;
        public int Order;
        public DateTime Installed;
    }

    private static readonly List<Playset> Playsets = new();
    private static int lastId;

    public static void Map(WebApplication app, Store store)
    {
        // Playsets: create, rename, delete, list the account's sets of a game, list a set's mods.
        app.MapPost("/mods/sets", async (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var body = await BackendServer.ReadBody(request);
            string game = (string)body["game"], name = (string)body["name"];
            if (string.IsNullOrWhiteSpace(game) || string.IsNullOrWhiteSpace(name)) return BadInput("game and name are required");
            var set = new Playset { AccountId = account.Id, Game = game, Name = name, Updated = DateTime.UtcNow };
            lock (Playsets)
            {
                set.Id = ++lastId;
                Playsets.Add(set);
            }
            return BackendServer.Ok(new { id = set.Id, name = set.Name, game = set.Game });
        });

        app.MapPut("/mods/sets/{id:int}", async (HttpRequest request, int id) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var name = (string)(await BackendServer.ReadBody(request))["name"];
            if (string.IsNullOrWhiteSpace(name)) return BadInput("name is required");
            lock (Playsets)
            {
                var set = Find(account, id);
                if (set == null) return NoSet(id);
                set.Name = name;
                set.Updated = DateTime.UtcNow;
                return BackendServer.Ok(new { id = set.Id, name = set.Name, game = set.Game });
            }
        });

        app.MapDelete("/mods/sets/{id:int}", (HttpRequest request, int id) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            lock (Playsets)
            {
                var set = Find(account, id);
                if (set == null) return NoSet(id);
                Playsets.Remove(set);
                return BackendServer.Ok();
            }
        });

        app.MapGet("/mods/sets/list/{game}", (HttpRequest request, string game) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            lock (Playsets)
            {
                var sets = new JsonArray();
                foreach (var set in Playsets.Where(s => s.AccountId == account.Id && s.Game == game))
                {
                    var mods = set.Mods.Select(m => ModsStore.Find(m.ModId, m.Version)).ToList();
                    sets.Add(new JsonObject
                    {
                        ["id"] = set.Id,
                        ["name"] = set.Name,
                        ["gameName"] = set.Game,
                        ["displayImagePath"] = set.DisplayImagePath,
                        ["modsCount"] = set.Mods.Count,
                        ["modsSize"] = mods.Aggregate(0UL, (sum, m) => sum + Size(m)),
                        ["updated"] = Time(set.Updated),
                        ["latestModUpdate"] = set.Mods.Count == 0 ? null : Time(set.Mods.Max(m => m.Installed))
                    });
                }
                return BackendServer.Ok(new JsonObject { ["sets"] = sets });
            }
        });

        // One page of the set's mods in load order; page from 1, limit 10 unless asked.
        app.MapGet("/mods/sets/{id:int}/mods", (HttpRequest request, int id) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            int limit = int.TryParse(request.Query["limit"], out var l) ? l : 10, page = int.TryParse(request.Query["page"], out var p) ? p : 1;
            if (limit < 1 || page < 1) return BadInput("limit and page must be positive");
            lock (Playsets)
            {
                var set = Find(account, id);
                if (set == null) return NoSet(id);
                var mods = new JsonArray();
                foreach (var sub in set.Mods.OrderBy(m => m.Order).Skip((page - 1) * limit).Take(limit))
                {
                    var mod = ModsStore.Find(sub.ModId, sub.Version) ?? new JsonObject();
                    mods.Add(new JsonObject
                    {
                        ["modId"] = int.Parse(sub.ModId),
                        ["shortDescription"] = mod["shortDescription"]?.DeepClone(),
                        ["requiredVersion"] = mod["requiredVersion"]?.DeepClone(),
                        ["state"] = SubscribedState(mod),
                        ["enabled"] = sub.Enabled,
                        ["displayName"] = mod["displayName"]?.DeepClone(),
                        ["preferredVersion"] = int.TryParse(sub.Version, out var v) ? v : null,
                        ["latestVersion"] = LatestVersion(sub.ModId),
                        ["loadOrder"] = sub.Order,
                        ["size"] = Size(mod),
                        ["installed"] = Time(sub.Installed),
                        ["updated"] = mod["latestUpdate"]?.DeepClone(),
                        ["tags"] = mod["tags"]?.DeepClone(),
                        ["displayImagePath"] = mod["displayImagePath"]?.DeepClone(),
                        ["thirdPartyLinks"] = mod["thirdPartyLinks"]?.DeepClone()
                    });
                }
                return BackendServer.Ok(new JsonObject { ["mods"] = mods, ["limit"] = limit, ["page"] = page, ["count"] = set.Mods.Count });
            }
        });

        // Subscriptions: every mod in every set of the game, one row per set, less the mods built
        // for another os than the one asked (when both are named).
        app.MapGet("/mods/installed", (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            string game = request.Query["game"], os = request.Query["os"];
            if (string.IsNullOrEmpty(game)) return BadInput("game is required");
            lock (Playsets)
            {
                var rows = new JsonArray();
                string latest = null;
                foreach (var set in Playsets.Where(s => s.AccountId == account.Id && s.Game == game))
                    foreach (var sub in set.Mods.OrderBy(m => m.Order))
                    {
                        var mod = ModsStore.Find(sub.ModId, sub.Version) ?? new JsonObject();
                        var modOs = (string)mod["os"];
                        if (!string.IsNullOrEmpty(os) && !string.IsNullOrEmpty(modOs) && modOs != "Any" && !string.Equals(os, modOs, StringComparison.OrdinalIgnoreCase)) continue;
                        var updated = (string)mod["latestUpdate"];
                        if (updated != null && (latest == null || DateTime.Parse(updated) > DateTime.Parse(latest))) latest = updated;
                        rows.Add(new JsonObject
                        {
                            ["modId"] = sub.ModId,
                            ["state"] = SubscribedState(mod),
                            ["enabled"] = sub.Enabled,
                            ["installed"] = Time(sub.Installed),
                            ["displayName"] = mod["displayName"]?.DeepClone(),
                            ["displayImagePath"] = mod["displayImagePath"]?.DeepClone(),
                            ["repositoryPath"] = mod["repositoryPath"]?.DeepClone(),
                            ["name"] = mod["name"]?.DeepClone(),
                            ["shortDescription"] = mod["shortDescription"]?.DeepClone(),
                            ["latestVersion"] = LatestVersion(sub.ModId),
                            ["requiredVersion"] = mod["requiredVersion"]?.DeepClone(),
                            ["activationSetId"] = set.Id,
                            ["activationSetName"] = set.Name,
                            ["metadata"] = mod["metadata"]?.DeepClone() ?? new JsonObject(),
                            ["tags"] = mod["tags"]?.DeepClone(),
                            ["activationOrder"] = sub.Order,
                            ["preferredVersion"] = sub.Version,
                            ["latestUpdate"] = updated,
                            ["thirdPartyLinks"] = mod["thirdPartyLinks"]?.DeepClone()
                        });
                    }
                return BackendServer.Ok(new JsonObject { ["mods"] = rows, ["latestUpdate"] = latest });
            }
        });

        // Subscribes mods to a set, each at the version asked or the latest one. A mod already in
        // the set moves to that version and keeps its place; a new one is added disabled, last.
        app.MapPost("/mods/installed", async (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var body = await BackendServer.ReadBody(request);
            var id = (int?)body["activationSetId"] ?? 0;
            if (body["mods"] is not JsonArray asked || asked.Count == 0) return BadInput("mods are required");
            lock (Playsets)
            {
                var set = Find(account, id);
                if (set == null) return NoSet(id);
                var found = new List<JsonObject>();
                foreach (var item in asked)
                {
                    var modId = item?["id"]?.ToString();
                    var mod = modId == null ? null : ModsStore.Find(modId, item["version"]?.ToString());
                    if (mod == null) return BackendServer.Fail(404, "Not-Found", "No-Resource", $"No mod {modId} at version {item?["version"]}");
                    found.Add(mod);
                }
                var replied = new JsonArray();
                foreach (var mod in found)
                {
                    string modId = (string)mod["modId"], version = (string)mod["modVersion"];
                    var sub = set.Mods.FirstOrDefault(m => m.ModId == modId);
                    if (sub == null) set.Mods.Add(sub = new Subscription { ModId = modId, Order = set.Mods.Count, Installed = DateTime.UtcNow });
                    sub.Version = version;
                    replied.Add(new JsonObject { ["id"] = int.Parse(modId), ["version"] = int.TryParse(version, out var v) ? v : 0 });
                }
                set.Updated = DateTime.UtcNow;
                return BackendServer.Ok(new JsonObject { ["mods"] = replied, ["activationSetId"] = set.Id });
            }
        });

        app.MapDelete("/mods/installed", (HttpRequest request) => Change(request, store, Query(request, "activationSetId"),
            new[] { request.Query["modId"].ToString() }, (set, sub) => set.Mods.Remove(sub)));

        app.MapPut("/mods/enable", (HttpRequest request) => Change(request, store, Query(request, "activationSetId"),
            new[] { request.Query["modId"].ToString() }, (_, sub) => sub.Enabled = true));

        app.MapPut("/mods/disable", (HttpRequest request) => Change(request, store, Query(request, "activationSetId"),
            new[] { request.Query["modId"].ToString() }, (_, sub) => sub.Enabled = false));

        app.MapPost("/mods/enableBulk", async (HttpRequest request) => Change(request, store, Query(request, "activationSetId"),
            await ReadIds(request), (_, sub) => sub.Enabled = true));

        app.MapPost("/mods/disableBulk", async (HttpRequest request) => Change(request, store, Query(request, "activationSetId"),
            await ReadIds(request), (_, sub) => sub.Enabled = false));

        // Load order: set the orders given, or reset to the order the mods were subscribed in.
        app.MapPost("/mods/setOrder", async (HttpRequest request) =>
        {
            var body = await BackendServer.ReadBody(request);
            var pairs = (body["mods"] as JsonArray ?? new JsonArray())
                .GroupBy(m => m?["id"]?.ToString() ?? "").ToDictionary(g => g.Key, g => (int?)g.Last()?["order"] ?? 0);
            return Change(request, store, (int?)body["activationSetId"] ?? 0, pairs.Keys.ToArray(), (_, sub) => sub.Order = pairs[sub.ModId]);
        });

        app.MapPost("/mods/resetOrder", async (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var body = await BackendServer.ReadBody(request);
            var id = (int?)body["activationSetId"] ?? 0;
            lock (Playsets)
            {
                var set = Find(account, id);
                if (set == null || (string)body["gameName"] != set.Game) return NoSet(id);
                var order = 0;
                foreach (var sub in set.Mods.OrderBy(m => m.Installed)) sub.Order = order++;
                set.Updated = DateTime.UtcNow;
                var pairs = new JsonArray(set.Mods.OrderBy(m => m.Order).Select(m => (JsonNode)new JsonObject { ["id"] = int.Parse(m.ModId), ["order"] = m.Order }).ToArray());
                return BackendServer.Ok(new JsonObject { ["activationSetId"] = set.Id, ["gameName"] = set.Game, ["mods"] = pairs });
            }
        });
    }

    // Applies a change to the named mods of one of the account's sets; nothing changes when the
    // set or any of the mods is not there.
    private static IResult Change(HttpRequest request, Store store, int setId, string[] modIds, Action<Playset, Subscription> change)
    {
        var account = BackendServer.SessionAccount(request, store);
        if (account == null) return BackendServer.NotAuthorized();
        lock (Playsets)
        {
            var set = Find(account, setId);
            if (set == null) return NoSet(setId);
            var subs = modIds.Select(id => set.Mods.FirstOrDefault(m => m.ModId == id)).ToList();
            if (subs.Contains(null)) return BackendServer.Fail(404, "Not-Found", "No-Resource", $"Not all of the mods {string.Join(",", modIds)} are in set {setId}");
            foreach (var sub in subs) change(set, sub);
            set.Updated = DateTime.UtcNow;
            return BackendServer.Ok();
        }
    }

    private static Playset Find(Store.Account account, int id) =>
        Playsets.FirstOrDefault(s => s.Id == id && s.AccountId == account.Id);

    private static int Query(HttpRequest request, string name) => int.TryParse(request.Query[name], out var value) ? value : 0;

    private static async Task<string[]> ReadIds(HttpRequest request) =>
        (await BackendServer.ReadJson(request) as JsonArray ?? new JsonArray()).Select(i => i?.ToString()).ToArray();

    private static string LatestVersion(string modId) => (string)ModsStore.Find(modId)?["modVersion"];

    // A subscribed version is "final" while the mod is published and its content is in its
    // repository; otherwise it keeps the mod's own state (removedByUser, disabledByManager, ...).
    private static JsonNode SubscribedState(JsonObject mod) =>
        (string)mod["state"] == "published" && PlatypatchRoutes.Has((string)mod["repositoryPath"], (string)mod["modVersion"]) ? "final" : mod["state"]?.DeepClone();

    private static ulong Size(JsonObject mod) =>
        ulong.TryParse(((string)mod?["metadata"]?["size_in_memory"])?.Replace(",", ""), out var size) ? size : 0;

    private static string Time(DateTime time) => time.ToString("o");

    private static IResult BadInput(string detail) => BackendServer.Fail(400, "Bad-Input", "Bad-Input", detail);

    private static IResult NoSet(int id) => BackendServer.Fail(404, "Not-Found", "No-Resource", "No activation set " + id);
}
