// Stand-in of the game's backend server (not the real server): an ASP.NET Core minimal app on
// 127.0.0.1:8080, the address that BackendEnvironment.Local names, for both the API and the
// telemetry host. It keeps its state in memory and computes each answer from the request.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class BackendServer
{
    public const string Url = "http://127.0.0.1:8080";

    public static WebApplication Create(string[] args = null, string url = Url)
    {
        var builder = WebApplication.CreateSlimBuilder(args ?? Array.Empty<string>());
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var store = new Store();
        AccountRoutes.Map(app, store);
        LegalRoutes.Map(app, store);
        ProfileRoutes.Map(app, store);
        ThirdPartyRoutes.Map(app, store);
        LoyaltyRoutes.Map(app, store);
        TelemetryRoutes.Map(app, store);
        StorageRoutes.Map(app, store);
        AchievementsRoutes.Map(app, store);
        InventoryRoutes.Map(app, store);
        PublishRoutes.Map(app, store);
        PlaysetRoutes.Map(app, store);
        ModsRoutes.Map(app, store);
        PlatypatchRoutes.Map(app, store);
        return app;
    }

    // The SDK's reply shape: result "OK" plus the fields, or result "Failure" with an error.
    internal static IResult Ok(object fields = null)
    {
        var body = fields == null ? new JsonObject() : JsonSerializer.SerializeToNode(fields).AsObject();
        body["result"] = "OK";
        body["requestId"] = Guid.NewGuid().ToString();
        return Results.Text(body.ToJsonString(), "application/json");
    }

    internal static IResult Fail(int status, string category, string subCategory, string detail)
    {
        var body = new JsonObject
        {
            ["result"] = "Failure",
            ["requestId"] = Guid.NewGuid().ToString(),
            ["error"] = new JsonObject { ["category"] = category, ["subCategory"] = subCategory, ["detail"] = detail }
        };
        return Results.Text(body.ToJsonString(), "application/json", statusCode: status);
    }

    internal static IResult NotAuthorized(string detail = "Invalid authentication") =>
        Fail(401, "Not-Authorized", "Invalid-Authentication", detail);

    internal static async Task<JsonObject> ReadBody(HttpRequest request) =>
        await ReadJson(request) as JsonObject ?? new JsonObject();

    internal static async Task<byte[]> ReadBytes(HttpRequest request)
    {
        using var memory = new MemoryStream();
        await request.Body.CopyToAsync(memory);
        return memory.ToArray();
    }

    // The body as JSON (an object or an array); null when it is empty.
    internal static async Task<JsonNode> ReadJson(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }

    // The Authorization header is a JSON object naming its kind (hawk, session, renewal, ...),
    // or a raw token for the providers that send one.
    internal static JsonObject ReadAuth(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        try { return JsonNode.Parse(header) as JsonObject; }
        catch (JsonException) { return string.IsNullOrEmpty(header) ? null : new JsonObject { ["raw"] = header }; }
    }

    // The account of a valid session token in the Authorization header, or null.
    internal static Store.Account SessionAccount(HttpRequest request, Store store)
    {
        var token = (string)ReadAuth(request)?["session"]?["token"];
        return token != null && store.Sessions.TryGetValue(token, out var session) ? store.AccountsById.GetValueOrDefault(session.UserId) : null;
    }
}
