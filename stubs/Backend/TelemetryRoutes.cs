// Stand-in of the game's telemetry host (the Local environment names the same address as the
// API): pseudonymous ids, the event names a namespace collects, and the events received.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class TelemetryRoutes
{
    // The event names each namespace collects; a namespace nobody set up collects none.
    private static readonly ConcurrentDictionary<string, string[]> Whitelists = new();
    private static readonly ConcurrentDictionary<string, List<JsonObject>> Received = new();

    public static void Map(WebApplication app, Store store)
    {
        app.MapPost("/pseudonymise/single", async (HttpRequest request) =>
        {
            var body = await BackendServer.ReadBody(request);
            string idType = (string)body["idType"], id = (string)body["thirdPartyId"];
            if (string.IsNullOrEmpty(idType) || string.IsNullOrEmpty(id))
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "idType and thirdPartyId are required");
            var pseudonym = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(idType + ":" + id)))[..32];
            return BackendServer.Ok(new { pseudonymId = pseudonym });
        });

        app.MapGet("/list/{ns}", (string ns) => BackendServer.Ok(new { events = Whitelists.GetValueOrDefault(ns) ?? Array.Empty<string>() }));

        // Stand-in only (no such route on the real server): the data team's list of the event
        // names a namespace collects, set e.g. by the tests as {events: [...]}.
        app.MapPut("/standin/telemetry/list/{ns}", async (HttpRequest request, string ns) =>
        {
            var events = (await BackendServer.ReadBody(request))["events"]?.AsArray().Select(e => (string)e).ToArray();
            if (events == null) return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "events is required");
            Whitelists[ns] = events;
            return BackendServer.Ok();
        });

        // Each event needs a name and an object payload with non-empty keys; the others are
        // rejected one by one, and the accepted ones are kept.
        app.MapPost("/v3/{ns}", async (HttpRequest request, string ns) =>
        {
            var body = await BackendServer.ReadBody(request);
            if (string.IsNullOrEmpty((string)body["user_id"]) || string.IsNullOrEmpty((string)body["user_id_type"]))
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "user_id and user_id_type are required");
            if (body["events"] is not JsonArray events || events.Count == 0)
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "events are required");
            var rejected = new List<object>();
            var accepted = new List<JsonObject>();
            for (var i = 0; i < events.Count; i++)
            {
                var name = (string)events[i]?["event_name"];
                var payload = events[i]?["event_payload"];
                if (string.IsNullOrEmpty(name))
                    rejected.Add(new { field = $"events[{i}].event_name", value = "An event name is required" });
                else if (payload is not JsonObject fields)
                    rejected.Add(new { field = $"events[{i}].event_payload", value = $"The payload of {name} is not an object" });
                else if (fields.Any(f => string.IsNullOrEmpty(f.Key)))
                    rejected.Add(new { field = $"events[{i}].event_payload", value = $"The payload of {name} has an empty key" });
                else
                    accepted.Add(new JsonObject
                    {
                        ["event_name"] = name, ["event_payload"] = fields.DeepClone(),
                        ["user_id"] = (string)body["user_id"], ["app_session_id"] = (string)body["app_session_id"]
                    });
            }
            var list = Received.GetOrAdd(ns, _ => new List<JsonObject>());
            lock (list) list.AddRange(accepted);
            return BackendServer.Ok(new { accepted = accepted.Count, rejected });
        });

        // Stand-in only: the events received for a namespace, in arrival order.
        app.MapGet("/standin/telemetry/v3/{ns}", (string ns) =>
        {
            var list = Received.GetOrAdd(ns, _ => new List<JsonObject>());
            lock (list) return BackendServer.Ok(new { events = list.Select(e => e.DeepClone()).ToList() });
        });
    }
}
