// Stand-in of the game's backend server: loyalty campaigns of a namespace, the events players
// register against their rules, the points those give and the thresholds reached.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class LoyaltyRoutes
{
    private class Campaign
    {
        public int Id;
        public string Name, Description;
        public DateTime Start, End;
        public List<Rule> Rules = new();
        public List<Threshold> Thresholds = new();
    }

    // A rule gives Points of PointType each time its event (and type) is registered.
    private class Rule
    {
        public int Id, Points;
        public string Event, Type, Metadata, Description, PointType;
    }

    private class Threshold
    {
        public int Id, Limit;
        public string PointType, RewardType;
    }

    // What one account holds in one namespace.
    private class Holder
    {
        public readonly Dictionary<string, int> Points = new();
        public readonly Dictionary<int, int> Received = new();
    }

    private static int lastId;
    private static readonly ConcurrentDictionary<string, List<Campaign>> Campaigns = new();
    private static readonly ConcurrentDictionary<(string Account, string Namespace), Holder> Holders = new();

    public static void Map(WebApplication app, Store store)
    {
        // Stand-in only (no such route on the real server): sets up a campaign of a namespace, e.g.
        // for the tests: {name, description, startDate, endDate,
        // rules: [{event, type, metadata, description, pointType, points}], thresholds: [{pointType, limit, rewardType}]}.
        app.MapPost("/standin/loyalty/campaigns/{ns}", async (HttpRequest request, string ns) =>
        {
            var body = await BackendServer.ReadBody(request);
            var campaign = new Campaign
            {
                Id = Interlocked.Increment(ref lastId), Name = (string)body["name"], Description = (string)body["description"],
                Start = DateTime.Parse((string)body["startDate"] ?? DateTime.MinValue.ToString("o")).ToUniversalTime(),
                End = DateTime.Parse((string)body["endDate"] ?? DateTime.MaxValue.ToString("o")).ToUniversalTime()
            };
            foreach (var rule in body["rules"]?.AsArray() ?? new JsonArray())
                campaign.Rules.Add(new Rule
                {
                    Id = Interlocked.Increment(ref lastId), Event = (string)rule["event"], Type = (string)rule["type"],
                    Metadata = (string)rule["metadata"], Description = (string)rule["description"],
                    PointType = (string)rule["pointType"], Points = (int?)rule["points"] ?? 0
                });
            foreach (var threshold in body["thresholds"]?.AsArray() ?? new JsonArray())
                campaign.Thresholds.Add(new Threshold
                {
                    Id = Interlocked.Increment(ref lastId), PointType = (string)threshold["pointType"],
                    Limit = (int?)threshold["limit"] ?? 0, RewardType = (string)threshold["rewardType"]
                });
            var list = Campaigns.GetOrAdd(ns, _ => new List<Campaign>());
            lock (list) list.Add(campaign);
            return BackendServer.Ok(new { id = campaign.Id });
        });

        app.MapPut("/loyalty/event", async (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var body = await BackendServer.ReadBody(request);
            string ns = (string)body["namespace"], @event = (string)body["event"], type = (string)body["type"];
            if (string.IsNullOrEmpty(ns) || string.IsNullOrEmpty(@event))
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "namespace and event are required");
            var campaigns = CampaignsOf(ns);
            var matching = campaigns.SelectMany(c => c.Rules.Where(r => r.Event == @event && (r.Type == null || r.Type == type)).Select(r => (c, r))).ToList();
            if (matching.Count == 0)
                return BackendServer.Fail(404, "Not-Found", "No-Resource", $"No loyalty rule for event '{@event}' in {ns}");
            var now = DateTime.UtcNow;
            var active = matching.Where(m => m.c.Start <= now && now <= m.c.End).ToList();
            if (active.Count == 0)
                return BackendServer.Fail(403, "Forbidden", "Inactive-Campaign", $"No running campaign counts '{@event}'");
            var holder = Holders.GetOrAdd((account.Id, ns), _ => new Holder());
            lock (holder)
                foreach (var (_, rule) in active)
                {
                    holder.Points[rule.PointType] = holder.Points.GetValueOrDefault(rule.PointType) + rule.Points;
                    holder.Received[rule.Id] = holder.Received.GetValueOrDefault(rule.Id) + 1;
                }
            return BackendServer.Ok();
        });

        app.MapGet("/loyalty/points/v2/{ns}", (HttpRequest request, string ns) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var holder = Holders.GetOrAdd((account.Id, ns), _ => new Holder());
            lock (holder)
                return BackendServer.Ok(new
                {
                    accountId = account.Id, @namespace = ns,
                    points = holder.Points.Select(p => new { pointType = p.Key, sum = p.Value }).ToList()
                });
        });

        app.MapGet("/loyalty/points/v2/{ns}/{pointType}", (HttpRequest request, string ns, string pointType) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var holder = Holders.GetOrAdd((account.Id, ns), _ => new Holder());
            lock (holder)
                return BackendServer.Ok(new { accountId = account.Id, @namespace = ns, pointType, sum = holder.Points.GetValueOrDefault(pointType) });
        });

        // The campaigns of the namespace with the rules that match the optional event and type
        // filters, and the thresholds the account's points reach.
        app.MapGet("/loyalty/user", (HttpRequest request, string @namespace, string @event, string type) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            if (string.IsNullOrEmpty(@namespace))
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "namespace is required");
            var holder = Holders.GetOrAdd((account.Id, @namespace), _ => new Holder());
            var campaigns = CampaignsOf(@namespace);
            lock (holder)
            {
                var campaignReplies = campaigns
                    .Select(c => (c, rules: c.Rules.Where(r => (@event == null || r.Event == @event) && (type == null || r.Type == type)).ToList()))
                    .Where(x => x.rules.Count > 0 || (@event == null && type == null))
                    .Select(x => new
                    {
                        id = x.c.Id, name = x.c.Name, description = x.c.Description,
                        startDate = x.c.Start.ToString("o"), endDate = x.c.End.ToString("o"),
                        rules = x.rules.Select(r => new
                        {
                            id = r.Id, @event = r.Event, type = r.Type, metadata = r.Metadata, description = r.Description,
                            rewards = new[] { new { id = r.Id, type = "Point", received = holder.Received.GetValueOrDefault(r.Id) } }
                        }).ToList()
                    }).ToList();
                var reached = campaigns.SelectMany(c => c.Thresholds)
                    .Where(t => holder.Points.GetValueOrDefault(t.PointType) >= t.Limit)
                    .GroupBy(t => t.PointType)
                    .Select(g => new
                    {
                        pointType = g.Key,
                        thresholds = g.Select(t => new { id = t.Id, limit = t.Limit, rewards = new[] { new { id = t.Id, type = t.RewardType, received = 1 } } }).ToList()
                    }).ToList();
                return BackendServer.Ok(new { campaigns = campaignReplies, userThresholdsReached = reached });
            }
        });
    }

    private static List<Campaign> CampaignsOf(string ns)
    {
        var list = Campaigns.GetOrAdd(ns, _ => new List<Campaign>());
        lock (list) return list.ToList();
    }
}
