// Stand-in of the game's backend server: accounts, sessions, account details and links.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class AccountRoutes
{
    // The salt that the SDK appends to a password before hashing it for the email/password header
    // (Internal/Credential/RequestBuilderEmailPasswordExtensions.cs); this source tree holds a
    // placeholder for it, and the stand-in uses the same text.
    private const string PasswordSalt = "<EMAIL_PASSWORD_SALT>";

    public static void Map(WebApplication app, Store store)
    {
        app.MapPost("/accounts", async (HttpRequest request) =>
        {
            var body = await BackendServer.ReadBody(request);
            var email = (string)body["email"];
            var password = (string)body["password"];
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                return BackendServer.Fail(400, "Bad-User-Input", "Invalid-Email", "Invalid email address");
            if (string.IsNullOrEmpty(password))
                return BackendServer.Fail(400, "Bad-Input", "Bad-Input", "A password is required");
            var account = new Store.Account
            {
                Id = Guid.NewGuid().ToString(), Email = email, Password = password, Created = DateTime.UtcNow,
                Source = (string)body["source"], Referer = (string)body["referer"]
            };
            SetDetails(account, body["details"] as JsonObject);
            if (!store.AccountsByEmail.TryAdd(email, account))
                return BackendServer.Fail(409, "Duplicate-Entry", "Account-Exists", "An account exists for " + email);
            store.AccountsById[account.Id] = account;
            return BackendServer.Ok();
        });

        app.MapPut("/accounts/sessions/{ns}", (HttpRequest request, string ns) =>
        {
            var auth = BackendServer.ReadAuth(request);
            if (auth?["hawk"] is JsonObject hawk)
            {
                var email = (string)hawk["email"];
                if (email == null || !store.AccountsByEmail.TryGetValue(email, out var account) ||
                    (string)hawk["sha256(password+salt)"] != Hash(account.Password))
                    return BackendServer.NotAuthorized("Wrong email or password");
                return SessionReply(store.OpenSession(account, ns, "Maximum"));
            }
            if ((string)auth?["renewal"]?["token"] is string refresh)
            {
                if (!store.SessionsByRefresh.TryRemove(refresh, out var old))
                    return BackendServer.Fail(401, "Not-Authorized", "Expired-Refresh-Token", "Unknown refresh token");
                store.Sessions.TryRemove(old.Token, out _);
                return SessionReply(store.OpenSession(store.AccountsById[old.UserId], ns, "Maximum"));
            }
            var (universe, linked) = ThirdPartyRoutes.SignedIn(request, store);
            if (universe != null)
                return linked == null
                    ? BackendServer.NotAuthorized("No account is linked to this " + universe + " user")
                    : SessionReply(store.OpenSession(linked, ns, "ThirdParty"));
            return FetchSession(auth, store);
        });

        app.MapGet("/accounts/sessions/{ns}", (HttpRequest request) => FetchSession(BackendServer.ReadAuth(request), store));

        app.MapDelete("/accounts/sessions/{ns}", (HttpRequest request) =>
        {
            var token = (string)BackendServer.ReadAuth(request)?["session"]?["token"];
            if (token == null || !store.Sessions.TryRemove(token, out var session)) return BackendServer.NotAuthorized();
            store.SessionsByRefresh.TryRemove(session.RefreshToken, out _);
            return BackendServer.Ok();
        });

        app.MapGet("/accountdetails", (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            return BackendServer.Ok(new
            {
                account = new
                {
                    email = account.Email, isEmailVerified = false, creationDate = account.Created.ToString("o"),
                    referer = account.Referer, source = account.Source
                },
                accountDetails = account.Details
            });
        });

        app.MapPut("/accountdetails", async (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            SetDetails(account, await BackendServer.ReadBody(request));
            return BackendServer.Ok();
        });

        app.MapPost("/accounts/password-reset", async (HttpRequest request) =>
        {
            var email = (string)(await BackendServer.ReadBody(request))["email"];
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                return BackendServer.Fail(400, "Bad-User-Input", "Invalid-Email", "Invalid email address");
            return BackendServer.Ok();
        });

        app.MapGet("/accounts/connections/u", (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store) ?? ThirdPartyRoutes.SignedIn(request, store).Account;
            if (account == null) return BackendServer.NotAuthorized();
            return BackendServer.Ok(new
            {
                connections = account.Links.Select(l => new { accountId = account.Id, userid = l.Value, universe = l.Key })
            });
        });
    }

    internal static string Hash(string password) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password + PasswordSalt)));

    // Only the members that are sent are changed.
    private static void SetDetails(Store.Account account, JsonObject details)
    {
        if (details == null) return;
        foreach (var (key, value) in details)
            if (value != null && key != "result") account.Details[key] = value.ToString();
    }

    private static IResult FetchSession(JsonObject auth, Store store)
    {
        var token = (string)auth?["session"]?["token"];
        if (token == null || !store.Sessions.TryGetValue(token, out var session))
            return BackendServer.Fail(401, "Not-Authorized", "Expired-Session-Token", "Unknown session token");
        return SessionReply(session);
    }

    private static IResult SessionReply(Store.Session session) => BackendServer.Ok(new
    {
        session = new
        {
            userid = session.UserId, @namespace = session.Namespace, token = session.Token,
            timestamp = DateTime.UtcNow.ToString("o"), trustLevel = new { name = session.TrustLevel },
            refresh_token = session.RefreshToken
        }
    });
}
