// Stand-in of the game's backend server: achievement definitions and images of a game namespace
// (each answer carries an ETag and a matching If-None-Match gets 304) and the players' progress.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class AchievementsRoutes
{
    private class Definition
    {
        public string Name, AchievedImage, UnachievedImage;
        public Dictionary<string, string> Titles, Descriptions;
        public int ProgressMin, ProgressMax;
        public bool Hidden;
    }

    private class Progress
    {
        public bool IsAchieved;
        public int Value;
        public DateTime Updated;
        public DateTime? Achieved;
    }

    private class GameAchievements
    {
        public readonly Dictionary<string, Definition> Definitions = new();
        public int Version;
    }

    private static readonly ConcurrentDictionary<string, GameAchievements> Games = new();
    // Progress by account id and namespace, then by achievement id.
    private static readonly ConcurrentDictionary<(string, string), ConcurrentDictionary<string, Progress>> UserProgress = new();

    public static void Map(WebApplication app, Store store)
    {
        // Stand-in only: the SDK has no call that defines achievements (they are set up on the
        // server side), so tests add the definitions of a namespace here. Body: {id: {name,
        // titles, descriptions, progress_min, progress_max, hidden, achieved_image,
        // unachieved_image}}, the images as Base64.
        app.MapPut("/standin/achievements/{ns}", async (HttpRequest request, string ns) =>
        {
            var body = await BackendServer.ReadBody(request);
            var game = Games.GetOrAdd(ns, _ => new GameAchievements());
            lock (game)
            {
                foreach (var (id, node) in body)
                {
                    game.Definitions[id] = new Definition
                    {
                        Name = (string)node["name"], Hidden = (bool?)node["hidden"] ?? false,
                        Titles = Strings(node["titles"]), Descriptions = Strings(node["descriptions"]),
                        ProgressMin = (int?)node["progress_min"] ?? 0, ProgressMax = (int?)node["progress_max"] ?? 0,
                        AchievedImage = (string)node["achieved_image"], UnachievedImage = (string)node["unachieved_image"]
                    };
                }
                game.Version++;
            }
            return BackendServer.Ok();
        });

        app.MapGet("/achievements/metadata/{ns}", (HttpContext http, string ns) =>
        {
            var game = Games.GetOrAdd(ns, _ => new GameAchievements());
            lock (game)
            {
                var etag = $"\"metadata-{ns}-{game.Version}\"";
                http.Response.Headers.ETag = etag;
                if (http.Request.Headers.IfNoneMatch.ToString() == etag) return Results.StatusCode(304);
                var achievements = game.Definitions.ToDictionary(d => d.Key, d => new
                {
                    name = d.Value.Name, titles = d.Value.Titles, descriptions = d.Value.Descriptions,
                    progress_min = d.Value.ProgressMin, progress_max = d.Value.ProgressMax, hidden = d.Value.Hidden
                });
                return BackendServer.Ok(new { achievements });
            }
        });

        // One image a line: id, 1 for the achieved image or 0 for the unachieved one, Base64 data.
        app.MapGet("/achievements/imagedata/{ns}", (HttpContext http, string ns) =>
        {
            var game = Games.GetOrAdd(ns, _ => new GameAchievements());
            lock (game)
            {
                var etag = $"\"imagedata-{ns}-{game.Version}\"";
                http.Response.Headers.ETag = etag;
                if (http.Request.Headers.IfNoneMatch.ToString() == etag) return Results.StatusCode(304);
                var text = new StringBuilder();
                foreach (var (id, definition) in game.Definitions)
                {
                    if (definition.AchievedImage != null) text.Append(id).Append("\t1\t").Append(definition.AchievedImage).Append('\n');
                    if (definition.UnachievedImage != null) text.Append(id).Append("\t0\t").Append(definition.UnachievedImage).Append('\n');
                }
                return Results.Text(text.ToString(), "text/plain");
            }
        });

        // Progress of a batch: each id gets "OK", or the reason it was not stored.
        app.MapPut("/achievements/userdata/{ns}", async (HttpRequest request, string ns) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            JsonArray items;
            try { items = await BackendServer.ReadJson(request) as JsonArray; }
            catch (System.Text.Json.JsonException) { items = null; }
            if (items == null || items.Any(i => string.IsNullOrEmpty((string)i?["id"])))
                return BackendServer.Fail(400, "Bad-Input", "Bad-Input", "A JSON array of achievement progress is required");

            var game = Games.GetOrAdd(ns, _ => new GameAchievements());
            var progress = UserProgress.GetOrAdd((account.Id, ns), _ => new ConcurrentDictionary<string, Progress>());
            var data = new Dictionary<string, string>();
            foreach (var item in items)
            {
                var id = (string)item["id"];
                Definition definition;
                lock (game) definition = game.Definitions.GetValueOrDefault(id);
                if (definition == null) { data[id] = "Unknown achievement"; continue; }
                var now = DateTime.UtcNow;
                var isAchieved = (bool?)item["isAchieved"] ?? false;
                var entry = progress.GetOrAdd(id, _ => new Progress());
                lock (entry)
                {
                    entry.Value = (int?)item["progress"] ?? 0;
                    entry.Updated = now;
                    if (isAchieved && !entry.IsAchieved) entry.Achieved = now;
                    entry.IsAchieved |= isAchieved;
                }
                data[id] = "OK";
            }
            return BackendServer.Ok(new { data });
        });

        app.MapGet("/achievements/userdata/{ns}", (HttpRequest request, string ns) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var progress = UserProgress.GetValueOrDefault((account.Id, ns));
            if (progress == null || progress.IsEmpty)
                return BackendServer.Fail(404, "Not-Found", "No-Resource", "No achievement progress");
            var achievements = progress.ToDictionary(p => p.Key, p => new
            {
                isAchieved = p.Value.IsAchieved, achieved = p.Value.Achieved?.ToString("o"),
                updated = p.Value.Updated.ToString("o"), progress = p.Value.Value
            });
            return BackendServer.Ok(new { achievements });
        });
    }

    private static Dictionary<string, string> Strings(JsonNode node) =>
        (node as JsonObject)?.ToDictionary(p => p.Key, p => (string)p.Value);
}
