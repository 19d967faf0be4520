// Stand-in of the game's backend server: a player's display name per namespace ("social" is the
// social profile).
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class ProfileRoutes
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/profiles", (HttpRequest request, string @namespace) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            lock (account.Profiles)
            {
                if (@namespace == null || !account.Profiles.TryGetValue(@namespace, out var name))
                    return BackendServer.Fail(404, "Not-Found", "No-Profile", "No profile in " + @namespace);
                return BackendServer.Ok(new { guid = account.Id, franchise = @namespace, username = name, isBanned = "false", developer = "false" });
            }
        });

        app.MapPost("/profiles", async (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var body = await BackendServer.ReadBody(request);
            var name = (string)body["username"];
            var @namespace = (string)body["namespace"];
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(@namespace))
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "username and namespace are required");
            lock (account.Profiles) account.Profiles[@namespace] = name;
            return BackendServer.Ok();
        });
    }
}
