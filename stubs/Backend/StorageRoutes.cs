// Stand-in of the game's backend server: the player's key-value entries (storage/u) and cloud save
// files (storage/blob/v2), kept in memory per account and namespace.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace PRILALIO.Backend;

public static class StorageRoutes
{
    private class KeyValueEntry
    {
        public string Value;
        public DateTime Timestamp;
    }

    private class Blob
    {
        public string Id, Etag, UserAgent;
        public byte[] Data;
        public bool Public;
        public DateTime Created, Modified;
    }

    // Entries and files by account id and namespace, then by key or path.
    private static readonly ConcurrentDictionary<(string, string), ConcurrentDictionary<string, KeyValueEntry>> Entries = new();
    private static readonly ConcurrentDictionary<(string, string), ConcurrentDictionary<string, Blob>> Blobs = new();

    public static void Map(WebApplication app, Store store)
    {
        // Key-value: one key, all keys, a batch write, deletes.
        app.MapGet("/storage/u/{ns}/{**key}", (HttpRequest request, string ns, string key) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            if (!UserEntries(account, ns).TryGetValue(key, out var entry))
                return BackendServer.Fail(404, "Not-Found", "No-Resource", "No entry for key " + key);
            return BackendServer.Ok(new { entries = new[] { EntryReply(key, entry) } });
        });

        app.MapGet("/storage/u/{ns}", (HttpRequest request, string ns) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var entries = UserEntries(account, ns).OrderBy(e => e.Key, StringComparer.Ordinal).Select(e => EntryReply(e.Key, e.Value));
            return BackendServer.Ok(new { entries = entries.ToArray() });
        });

        app.MapPut("/storage/u/{ns}", async (HttpRequest request, string ns) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            JsonArray items;
            try { items = await BackendServer.ReadJson(request) as JsonArray; }
            catch (System.Text.Json.JsonException) { items = null; }
            if (items == null || items.Any(i => string.IsNullOrWhiteSpace((string)i?["path"])))
                return BackendServer.Fail(400, "Bad-Input", "Bad-Input", "A JSON array of path/value pairs is required");
            var entries = UserEntries(account, ns);
            foreach (var item in items)
                entries[(string)item["path"]] = new KeyValueEntry { Value = (string)item["value"], Timestamp = DateTime.UtcNow };
            return BackendServer.Ok();
        });

        app.MapDelete("/storage/u/{ns}/{**key}", (HttpRequest request, string ns, string key) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            if (!UserEntries(account, ns).TryRemove(key, out _))
                return BackendServer.Fail(404, "Not-Found", "No-Resource", "No entry for key " + key);
            return BackendServer.Ok();
        });

        app.MapDelete("/storage/u/{ns}", (HttpRequest request, string ns) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            UserEntries(account, ns).Clear();
            return BackendServer.Ok();
        });

        // Cloud save: the list, then upload, download and delete of one file.
        app.MapGet("/storage/blob/v2/list/{ns}", (HttpRequest request, string ns) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var list = UserBlobs(account, ns).OrderBy(b => b.Key, StringComparer.Ordinal).Select(b => new
            {
                etag = b.Value.Etag, private_edit = false, path = b.Key, @public = b.Value.Public,
                user_agent = b.Value.UserAgent, modified = b.Value.Modified.ToString("o"), id = b.Value.Id,
                official = false, owner = account.Id, content_length = b.Value.Data.Length, game = ns,
                created = b.Value.Created.ToString("o")
            });
            return BackendServer.Ok(new { list = list.ToArray() });
        });

        app.MapPut("/storage/blob/v2/{ns}/{**path}", async (HttpContext http, string ns, string path) =>
        {
            var account = BackendServer.SessionAccount(http.Request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var data = await BackendServer.ReadBytes(http.Request);
            var now = DateTime.UtcNow;
            var blobs = UserBlobs(account, ns);
            var blob = blobs.GetOrAdd(path, _ => new Blob { Id = Guid.NewGuid().ToString(), Created = now });
            lock (blob)
            {
                blob.Data = data;
                blob.Etag = "\"" + Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant() + "\"";
                blob.Public = string.Equals(http.Request.Query["public"], "true", StringComparison.OrdinalIgnoreCase);
                blob.UserAgent = http.Request.Headers.UserAgent.ToString();
                blob.Modified = now;
            }
            http.Response.Headers.ETag = blob.Etag;
            return BackendServer.Ok(new { uri = $"{http.Request.Scheme}://{http.Request.Host}/storage/blob/v2/{ns}/{path}" });
        });

        app.MapGet("/storage/blob/v2/{ns}/{**path}", (HttpContext http, string ns, string path) =>
        {
            var account = BackendServer.SessionAccount(http.Request, store);
            if (account == null) return BackendServer.NotAuthorized();
            if (!UserBlobs(account, ns).TryGetValue(path, out var blob))
                return BackendServer.Fail(404, "Not-Found", "No-Resource", "No cloud save at " + path);
            http.Response.Headers.ETag = blob.Etag;
            if (http.Request.Headers.IfNoneMatch.ToString() == blob.Etag) return Results.StatusCode(304);
            return Results.Bytes(blob.Data, "application/octet-stream");
        });

        app.MapDelete("/storage/blob/v2/{ns}/{**path}", (HttpRequest request, string ns, string path) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            if (!UserBlobs(account, ns).TryRemove(path, out _))
                return BackendServer.Fail(404, "Not-Found", "No-Resource", "No cloud save at " + path);
            return BackendServer.Ok();
        });
    }

    private static ConcurrentDictionary<string, KeyValueEntry> UserEntries(Store.Account account, string ns) =>
        Entries.GetOrAdd((account.Id, ns), _ => new ConcurrentDictionary<string, KeyValueEntry>());

    private static ConcurrentDictionary<string, Blob> UserBlobs(Store.Account account, string ns) =>
        Blobs.GetOrAdd((account.Id, ns), _ => new ConcurrentDictionary<string, Blob>());

    private static object EntryReply(string key, KeyValueEntry entry) =>
        new { path = key, value = entry.Value, timestamp = entry.Timestamp.ToString("o") };
}
