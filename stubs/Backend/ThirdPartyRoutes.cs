// Stand-in of the game's backend server: third-party account links and sign-in. No provider is
// asked: the token string a game sends stands for the player's id at that provider.
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class ThirdPartyRoutes
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapPut("/accounts/{universe}/connect/{version?}", async (HttpRequest request, string universe) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var body = await BackendServer.ReadBody(request);
            var id = (string)(body["id_token"] ?? body["token"] ?? body["code"] ?? body["xsts_token"]);
            if (string.IsNullOrEmpty(id)) return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "No " + universe + " token");
            var owner = LinkedAccount(store, universe, id);
            if (owner != null && owner != account)
                return BackendServer.Fail(403, "Forbidden", "Duplicate-Third-Party-Connection", "Linked to another account");
            lock (account.Links) account.Links[universe] = id;
            return BackendServer.Ok();
        });

        app.MapPut("/accounts/{universe}/disconnect", (HttpRequest request, string universe) =>
        {
            var account = BackendServer.SessionAccount(request, store) ?? SignedIn(request, store).Account;
            if (account == null) return BackendServer.NotAuthorized();
            lock (account.Links)
                if (!account.Links.Remove(universe))
                    return BackendServer.Fail(403, "Forbidden", "Missing-Third-Party-Connection", "No " + universe + " link");
            return BackendServer.Ok();
        });
    }

    // The account linked to the third-party credential of the Authorization header; the universe
    // is null when the header is no third-party credential.
    internal static (string Universe, Store.Account Account) SignedIn(HttpRequest request, Store store)
    {
        var auth = BackendServer.ReadAuth(request);
        if (auth == null) return (null, null);
        (string universe, string id) = auth switch
        {
            _ when auth["raw"] != null && request.Headers.ContainsKey("Signature") => ("xbox", (string)auth["raw"]),
            _ when auth["apple"] is JsonObject o => ("apple", (string)o["id_token"]),
            _ when auth["google"] is JsonObject o => ("google", (string)o["id_token"]),
            _ when auth["stadia"] is JsonObject o => ("stadia", (string)o["id_token"]),
            _ when auth["nintendo"] is JsonObject o => ("nintendo", (string)o["token"]),
            _ when auth["psn"] is JsonObject o => ("psn", (string)o["code"]),
            _ => (null, null)
        };
        return (universe, universe == null ? null : LinkedAccount(store, universe, id));
    }

    private static Store.Account LinkedAccount(Store store, string universe, string id) =>
        store.AccountsById.Values.FirstOrDefault(a => { lock (a.Links) return a.Links.TryGetValue(universe, out var linked) && linked == id; });
}
