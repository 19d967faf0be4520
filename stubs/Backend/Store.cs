// Stand-in of the game's backend server: its in-memory state.
using System.Collections.Concurrent;

namespace PRILALIO.Backend;

public class Store
{
    public class Account
    {
        public string Id, Email, Password, Source, Referer;
        public DateTime Created;
        public Dictionary<string, string> Details = new();
        public Dictionary<string, string> Profiles = new();
        // Third-party links: universe (psn, xbox, ...) to the user id there.
        public Dictionary<string, string> Links = new();
    }

    public class Session
    {
        public string UserId, Namespace, Token, RefreshToken, TrustLevel;
    }

    public class Document
    {
        public string Title, Type, Text, Language, Url;
        public bool Required, ShowOncePerInstall;
    }

    public readonly ConcurrentDictionary<string, Account> AccountsByEmail = new(StringComparer.OrdinalIgnoreCase);
    public readonly ConcurrentDictionary<string, Account> AccountsById = new();
    public readonly ConcurrentDictionary<string, Session> Sessions = new();
    public readonly ConcurrentDictionary<string, Session> SessionsByRefresh = new();
    public readonly List<Document> Documents = new();
    public readonly ConcurrentDictionary<string, HashSet<string>> Viewed = new();

    public Session OpenSession(Account account, string @namespace, string trustLevel)
    {
        var session = new Session
        {
            UserId = account.Id, Namespace = @namespace, TrustLevel = trustLevel,
            Token = Guid.NewGuid().ToString("N"), RefreshToken = Guid.NewGuid().ToString("N")
        };
        Sessions[session.Token] = session;
        SessionsByRefresh[session.RefreshToken] = session;
        return session;
    }
}
