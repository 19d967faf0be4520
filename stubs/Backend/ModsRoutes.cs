// Stand-in of the game's backend server: browsing mods. It serves mod details, versions, search,
// featured lists, ratings, reports, dependencies and dependency candidates from ModsStore, and the
// game record of a namespace through the metadata GraphQL endpoint. Test data comes in through
// /standin/mods (a mod version in ModDetailsResponse shape) and /standin/game/{ns}.
using System.Text.Json.Nodes;
using static PRILALIO.Backend.BackendServer;

namespace PRILALIO.Backend;

public static class ModsRoutes
{
    public static void Map(WebApplication app, Store store)
    {
        // A mod version as the real backend would hold it: the lists the SDK reads without a null
        // check are filled in when the test leaves them out.
        app.MapPost("/standin/mods", async (HttpRequest request) =>
        {
            var mod = await ReadBody(request);
            foreach (var list in new[] { "tags", "screenshots", "requirements", "changelog", "installedActivationSets" })
                mod[list] ??= new JsonArray();
            mod["metadata"] ??= new JsonObject();
            mod["actions"] ??= new JsonObject();
            mod["state"] ??= "published";
            mod["created"] ??= DateTime.UtcNow.ToString("o");
            ModsStore.Put(mod);
            return Results.Ok();
        });

        app.MapPut("/standin/game/{ns}", async (HttpRequest request, string ns) =>
        {
            ModsStore.Games[ns] = await ReadBody(request);
            return Results.Ok();
        });

        // Details of one version (the latest when modVersion is left out), for the os asked for.
        app.MapGet("/mods", (HttpRequest request) =>
        {
            // A version that is not stored answers with the latest one.
            var mod = ModsStore.Find(request.Query["modId"], NullIfEmpty(request.Query["modVersion"])) ?? ModsStore.Find(request.Query["modId"]);
            var os = NullIfEmpty(request.Query["os"]);
            if (mod == null || (os != null && !RunsOn(mod, new[] { os })))
                return NoMod();
            return Ok(new { modDetail = WithRating(mod) });
        });

        app.MapGet("/mods/versions", (HttpRequest request) =>
        {
            string modId = request.Query["modId"];
            var versions = ModsStore.Versions(modId)
                .Select(m => new { id = int.Parse((string)m["modVersion"]), created = (string)m["created"], size = Size(m) });
            return Ok(new { modVersions = versions });
        });

        // POST mods?metadata=yes is the search; the SDK's v2 publish posts to the same path,
        // which PublishRoutes takes ahead of routing.
        app.MapPost("/mods", (HttpRequest request) => Search(request, store));

        app.MapGet("/mods/rating", (HttpRequest request) =>
        {
            var account = SessionAccount(request, store);
            if (account == null) return NotAuthorized();
            string modId = request.Query["modId"];
            if (ModsStore.Find(modId) == null) return NoMod();
            var rating = ModsStore.Ratings.TryGetValue(modId, out var byAccount) ? byAccount.GetValueOrDefault(account.Id) : 0;
            return Ok(new { rating });
        });

        // Keeps the account's rating and answers with the mod's new average.
        app.MapPost("/mods/rating", async (HttpRequest request) =>
        {
            var account = SessionAccount(request, store);
            if (account == null) return NotAuthorized();
            string modId = request.Query["modId"];
            var rating = (int?)(await ReadBody(request))["rating"];
            if (ModsStore.Find(modId) == null) return NoMod();
            if (rating is null or < 0 or > 5)
                return Fail(400, "Invalid-Input", "Invalid-Format", "A rating is 0 to 5");
            ModsStore.Ratings.GetOrAdd(modId, _ => new())[account.Id] = rating.Value;
            return Ok(new { rating = (int)WithRating(ModsStore.Find(modId))["rating"] });
        });

        app.MapPost("/mods/report", async (HttpRequest request) =>
        {
            var account = SessionAccount(request, store);
            if (account == null) return NotAuthorized();
            var report = await ReadBody(request);
            if (ModsStore.Find((string)report["modId"]) == null) return NoMod();
            report["accountId"] = account.Id;
            ModsStore.Reports.Enqueue(report);
            return Ok();
        });

        // Every mod the given mods need, followed through the requirements of type MOD, in the
        // order met; the requested mods themselves are left out. installed tells whether the
        // dependency is in the playset named by activationSetId.
        app.MapPost("/mods/dependenciesDetails", async (HttpRequest request) =>
        {
            if (SessionAccount(request, store) == null) return NotAuthorized();
            var requested = (await ReadJson(request) as JsonArray)?
                .Select(n => n.ToString()).ToList() ?? new List<string>();
            var playset = NullIfEmpty(request.Query["activationSetId"]);
            var order = new List<JsonObject>();
            var pending = new Queue<JsonObject>(requested.Select(id => ModsStore.Find(id)).Where(m => m != null));
            while (pending.Count > 0)
            {
                foreach (var requirement in pending.Dequeue()["requirements"].AsArray())
                {
                    var id = requirement["id"]?.ToString();
                    if (((string)requirement["productType"])?.ToUpperInvariant() != "MOD" || requested.Contains(id)
                        || order.Any(m => (string)m["modId"] == id))
                        continue;
                    var dependency = ModsStore.Find(id, requirement["version"]?.ToString()) ?? ModsStore.Find(id);
                    if (dependency == null) continue;
                    order.Add(dependency);
                    pending.Enqueue(dependency);
                }
            }
            var mods = order.Select((m, i) => new
            {
                modId = int.Parse((string)m["modId"]),
                displayName = (string)m["displayName"],
                activationOrder = i + 1,
                size = Size(m),
                installed = playset != null && m["installedActivationSets"].AsArray().Any(s => s["id"]?.ToString() == playset),
                state = (string)m["state"],
            });
            return Ok(new { mods });
        });

        // Mods of the same game that the given mod could depend on: every other mod whose name or
        // display name holds searchString, at most amount of them.
        app.MapPost("/mods/dependencies", async (HttpRequest request) =>
        {
            if (SessionAccount(request, store) == null) return NotAuthorized();
            var body = await ReadBody(request);
            var modId = body["modId"]?.ToString();
            var mod = ModsStore.Find(modId);
            if (mod == null) return NoMod();
            var query = (string)body["searchString"];
            var mods = Latest().Where(m => (string)m["modId"] != modId && (string)m["game"] == (string)mod["game"]
                    && (string.IsNullOrEmpty(query) || Contains(m, "name", query) || Contains(m, "displayName", query)))
                .Take((int?)body["amount"] ?? int.MaxValue)
                .Select(m => new { id = int.Parse((string)m["modId"]), name = (string)m["displayName"] ?? (string)m["name"] });
            return Ok(new { mods });
        });

        // Featured lists of a game. Rule: a mod joins each list named in its "featuredIn" field
        // (an array of list names); lists are ordered by name, numbered from 1 in that order, and
        // paged by page (from 1) and limit (10 by default).
        app.MapGet("/mods/lists/featured", (HttpRequest request) =>
        {
            if (SessionAccount(request, store) == null) return NotAuthorized();
            string game = request.Query["gameName"];
            var mods = Latest().Where(m => (string)m["game"] == game && (string)m["state"] == "published").Select(WithRating).ToList();
            var lists = mods.SelectMany(m => Strings(m["featuredIn"]) ?? Array.Empty<string>()).Distinct()
                .OrderBy(n => n, StringComparer.Ordinal).ToList();
            var limit = Math.Max(int.TryParse(request.Query["limit"], out var l) ? l : 10, 1);
            var page = Math.Max(int.TryParse(request.Query["page"], out var p) ? p : 1, 1);
            var items = lists.Select((name, i) => new
            {
                id = i + 1,
                displayName = name,
                pinned = false,
                mods = mods.Where(m => Strings(m["featuredIn"])?.Contains(name) == true).Select(m => new
                {
                    id = int.Parse((string)m["modId"]),
                    os = (string)m["os"],
                    name = (string)m["name"],
                    size = Size(m),
                    author = (string)m["author"],
                    rating = (int)m["rating"],
                    displayName = (string)m["displayName"],
                    editorTitle = (string)m["displayName"],
                    installedCount = (ulong)Subscriptions(m),
                    shortDescription = (string)m["shortDescription"],
                    editorDescription = (string)m["shortDescription"],
                    cover = (string)m["displayImagePath"],
                }),
            }).Skip((page - 1) * limit).Take(limit);
            return Ok(new { items, count = lists.Count, page, limit });
        });

        // The game query the SDK sends: { game(id: "ns" ) { field sub{ field } ... } }. The game
        // record of the namespace is answered with the fields the selection names.
        app.MapPost("/metadata/graphql", async (HttpRequest request) =>
        {
            var query = (string)(await ReadBody(request))["query"] ?? "";
            var start = query.IndexOf("game(id: \"", StringComparison.Ordinal);
            if (start < 0)
                return Ok(new { data = (object)null, errors = new[] { new { message = "Only the game query is served" } } });
            start += "game(id: \"".Length;
            var ns = query.Substring(start, query.IndexOf('"', start) - start);
            if (!ModsStore.Games.TryGetValue(ns, out var game))
                return Ok(new { data = new { game = (object)null }, errors = new[] { new { message = $"No game {ns}" } } });
            var tokens = query.Substring(query.IndexOf('{', query.IndexOf(')', start))).Replace("{", " { ").Replace("}", " } ")
                .Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var at = 0;
            var selection = ParseSelection(tokens, ref at);
            return Ok(new { data = new JsonObject { ["game"] = Select(game, selection) } });
        });
    }

    // Search over the latest version of each mod: filters, then sort and page as the body says.
    // "By me" means the mod's authorId is the logged-in account (the account that published it);
    // a mod without os (or with "Any") matches every os; tags must all be on the mod; "created"
    // sorts by the date of the mod's first version; pages count from 1.
    public static async Task<IResult> Search(HttpRequest request, Store store)
    {
        var body = await ReadBody(request);
        var account = SessionAccount(request, store);
        if ((bool?)body["onlyModsByMe"] == true && account == null)
            return NotAuthorized();
        var games = Strings(body["gameNames"]);
        var osList = Strings(body["osList"]);
        var tags = Strings(body["tags"]);
        var states = Strings(body["states"]);
        var query = (string)body["searchQuery"];
        var author = (string)body["author"];
        var found = Latest().Where(m =>
            (games == null || games.Contains((string)m["game"]))
            && (osList == null || RunsOn(m, osList))
            && (tags == null || tags.All(t => Strings(m["tags"]).Contains(t)))
            && (states == null || states.Contains((string)m["state"]))
            && (author == null || (string)m["author"] == author)
            && ((bool?)body["onlyModsByMe"] != true || (string)m["authorId"] == account.Id)
            && (string.IsNullOrEmpty(query) || Contains(m, "name", query) || Contains(m, "displayName", query)))
            .Select(WithRating).ToList();
        IEnumerable<JsonObject> sorted = (string)body["sortBy"] switch
        {
            "displayName" => found.OrderBy(m => (string)m["displayName"] ?? (string)m["name"], StringComparer.OrdinalIgnoreCase),
            "created" => found.OrderBy(m => (string)ModsStore.Versions((string)m["modId"])[0]["created"]),
            "updated" => found.OrderBy(m => (string)m["updated"] ?? (string)m["created"]),
            "rating" or "best" => found.OrderBy(m => (int)m["rating"]).ThenBy(m => Subscriptions(m)),
            "popularity" => found.OrderBy(m => Subscriptions(m)),
            _ => found.OrderBy(m => int.Parse((string)m["modId"])),
        };
        if ((string)body["orderBy"] == "desc")
            sorted = sorted.Reverse();
        var pageSize = Math.Max((int?)body["pageSize"] ?? 20, 1);
        var page = Math.Max((int?)body["page"] ?? 1, 1);
        var mods = sorted.Skip((page - 1) * pageSize).Take(pageSize).Select(m =>
        {
            m["installedCount"] = Subscriptions(m);
            return m;
        });
        return Ok(new { mods, totalCount = found.Count });
    }

    private static IResult NoMod() => Fail(404, "Not-Found", "No-Mod", "The mod does not exist");

    private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

    private static string[] Strings(JsonNode node) => node?.AsArray().Select(n => n?.ToString()).ToArray();

    private static bool Contains(JsonObject mod, string field, string text) =>
        ((string)mod[field])?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;

    // A mod with no os, or os "Any", runs everywhere.
    private static bool RunsOn(JsonObject mod, string[] osList) =>
        (string)mod["os"] is null or "Any" || osList.Contains((string)mod["os"]);

    private static int Subscriptions(JsonObject mod) => (int?)mod["subscriptions"] ?? 0;

    internal static ulong Size(JsonObject mod) =>
        ulong.TryParse((string)mod["metadata"]?["size_in_memory"], out var size) ? size : 0;

    // The latest version of each mod.
    private static IEnumerable<JsonObject> Latest() =>
        ModsStore.All().GroupBy(m => (string)m["modId"]).Select(g => g.OrderBy(m => int.Parse((string)m["modVersion"])).Last());

    // The mod with rating (the rounded average) and ratingsTotal from the ratings kept.
    private static JsonObject WithRating(JsonObject mod)
    {
        if (ModsStore.Ratings.TryGetValue((string)mod["modId"], out var byAccount) && !byAccount.IsEmpty)
        {
            mod["rating"] = (int)Math.Round(byAccount.Values.Average(), MidpointRounding.AwayFromZero);
            mod["ratingsTotal"] = byAccount.Count;
        }
        mod["rating"] ??= 0;
        mod["ratingsTotal"] ??= 0;
        return mod;
    }

    // { a b{ c } } as field name to sub-selection (null for a plain field).
    private static Dictionary<string, object> ParseSelection(string[] tokens, ref int at)
    {
        var fields = new Dictionary<string, object>();
        at++; // {
        string last = null;
        while (at < tokens.Length && tokens[at] != "}")
        {
            if (tokens[at] == "{")
                fields[last] = ParseSelection(tokens, ref at);
            else
                fields[last = tokens[at++]] = null;
        }
        at++; // }
        return fields;
    }

    private static JsonNode Select(JsonNode value, Dictionary<string, object> selection)
    {
        if (selection == null || value == null) return value?.DeepClone();
        if (value is JsonArray array) return new JsonArray(array.Select(v => Select(v, selection)).ToArray());
        var selected = new JsonObject();
        // A field the record lacks is left out, so the reader keeps its default.
        foreach (var (name, sub) in selection.Where(f => value[f.Key] != null))
            selected[name] = Select(value[name], (Dictionary<string, object>)sub);
        return selected;
    }
}
