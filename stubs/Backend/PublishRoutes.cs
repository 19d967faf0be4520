// Stand-in of the game's backend server: publishing mods. It hands out presigned upload URLs that
// point back at itself (an upload route that keeps the bytes under gameName/modName/fileName, like
// a storage bucket), takes the older direct content uploads, publishes mods and new versions into
// ModsStore (version numbers follow what is stored), patches versions, and marks unpublished mods
// as removed. Each version keeps the date it was published (created), the mod's last change
// (updated), the publishing account (authorId), its dependencies as requirements and the unpacked
// size of its content. The game data and mod details these jobs read come from ModsRoutes.
using System.IO.Compression;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace PRILALIO.Backend;

public static class PublishRoutes
{
    // Largest thumbnail or screenshot the upload route takes.
    public const int MaxImageBytes = 512 * 1024;

    // Uploaded bytes by game/mod/file; the changelog text of each modId/version.
    private static readonly Dictionary<string, byte[]> Uploads = new();
    private static readonly Dictionary<string, string> Entries = new();

    public static void Map(WebApplication app, Store store)
    {
        app.MapPost("/mods/presigned-urls", async (HttpRequest request) =>
        {
            if (BackendServer.SessionAccount(request, store) == null) return BackendServer.NotAuthorized();
            var body = await BackendServer.ReadBody(request);
            var (game, mod, file) = ((string)body["gameName"], (string)body["modName"], (string)body["fileName"]);
            if (string.IsNullOrEmpty(game) || string.IsNullOrEmpty(mod) || string.IsNullOrEmpty(file))
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "gameName, modName and fileName are required");
            var url = $"{request.Scheme}://{request.Host}/uploads/{Uri.EscapeDataString(game)}/{Uri.EscapeDataString(mod)}/{Uri.EscapeDataString(file)}";
            return BackendServer.Ok(new { modName = mod, fileName = file, presignedUrl = url, contentType = ContentTypeOf(file) });
        });

        // The presigned URL: a zip must be a zip archive, an image must not pass MaxImageBytes, and
        // the content type must be the one handed out with the URL.
        app.MapPut("/uploads/{game}/{mod}/{file}", async (HttpRequest request, string game, string mod, string file) =>
        {
            var bytes = await BackendServer.ReadBytes(request);
            if (request.ContentType?.Split(';')[0] != ContentTypeOf(file))
                return BackendServer.Fail(415, "Invalid-Input", "Invalid-Format", "Content type " + request.ContentType + " does not match " + file);
            if (file.EndsWith(".zip") && !(bytes.Length >= 4 && bytes[0] == 'P' && bytes[1] == 'K'))
                return BackendServer.Fail(400, "Invalid-Input", "Invalid-Format", file + " is not a zip archive");
            if (ContentTypeOf(file).StartsWith("image/") && bytes.Length > MaxImageBytes)
                return BackendServer.Fail(413, "Invalid-Input", "Too-Large", file + " is larger than " + MaxImageBytes + " bytes");
            lock (Uploads) Uploads[game + "/" + mod + "/" + file] = bytes;
            return Results.Ok();
        });

        app.MapPut("/mods/content/{ns}/{uuid}/{type}/{file}", async (HttpRequest request, string ns, string uuid, string file) =>
        {
            if (BackendServer.SessionAccount(request, store) == null) return BackendServer.NotAuthorized();
            var bytes = await BackendServer.ReadBytes(request);
            if (bytes.Length == 0) return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", file + " is empty");
            lock (Uploads) Uploads[ns + "/" + uuid + "/" + file] = bytes;
            return BackendServer.Ok();
        });

        app.MapDelete("/mods/content/{ns}/{uuid}/{type}/{file}", (HttpRequest request, string ns, string uuid, string file) =>
        {
            if (BackendServer.SessionAccount(request, store) == null) return BackendServer.NotAuthorized();
            lock (Uploads) return Uploads.Remove(ns + "/" + uuid + "/" + file) ? BackendServer.Ok() : BackendServer.Fail(404, "Not-Found", "No-File", file);
        });

        app.MapPost("/mods/publish", async (HttpRequest request) => await Publish(request, store));

        // POST /mods with the second API version is the publish; without it the path is the mods
        // search, so this runs ahead of routing instead of taking the path.
        app.Use(async (http, next) =>
        {
            if (http.Request.Method == "POST" && http.Request.Path == "/mods" && http.Request.Headers["X-Accept-Version"] == "2")
                await (await Publish(http.Request, store)).ExecuteAsync(http);
            else
                await next();
        });

        app.MapPut("/mods/{modId}/versions", async (HttpRequest request, string modId) =>
        {
            var (latest, error) = Owned(request, store, modId);
            if (error != null) return error;
            var body = await BackendServer.ReadBody(request);
            var user = (string)body["userModVersion"];
            if (user != null && ModsStore.Versions(modId).Any(v => (string)v["userModVersion"] == user))
                return BackendServer.Fail(409, "Duplicate-Entry", "Document-Exists", "Version " + user + " of mod " + modId + " exists");
            if (!Uploaded((string)latest["game"], (string)latest["name"], (string)body["contentFileName"]))
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Content", "The content file was not uploaded");
            var version = Next(modId);
            var mod = Apply(latest, body);
            mod["modVersion"] = version.ToString();
            mod["created"] = DateTime.UtcNow.ToString("o");
            mod["userModVersion"] = user;
            mod["state"] = "published";
            Put(mod, (string)body["changelogEntry"]);
            return BackendServer.Ok(new { modId = int.Parse(modId), version, userNamedVersion = user, state = "published" });
        });

        app.MapMethods("/mods/{modId}/versions/{version}", new[] { "PATCH" }, async (HttpRequest request, string modId, string version) =>
        {
            var (_, error) = Owned(request, store, modId);
            if (error != null) return error;
            var found = ModsStore.Find(modId, version);
            if (found == null) return BackendServer.Fail(404, "Not-Found", "No-Mod", "No version " + version + " of mod " + modId);
            var body = await BackendServer.ReadBody(request);
            var mod = Apply(found, body);
            mod["userModVersion"] = (string)body["userModVersion"] ?? (string)found["userModVersion"];
            Put(mod, (string)body["changelogEntry"]);
            return BackendServer.Ok(new { modId = int.Parse(modId), version = int.Parse(version) });
        });

        // The older update: with a content file it makes a new version, without one it changes the
        // latest version in place.
        app.MapPost("/mods/publishUpdate", async (HttpRequest request) =>
        {
            var body = await BackendServer.ReadBody(request);
            var modId = (string)body["modId"];
            var (latest, error) = Owned(request, store, modId);
            if (error != null) return error;
            var content = (string)body["contentFileName"];
            if (content != null && !Uploaded((string)latest["game"], (string)latest["name"], content))
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Content", "The content file was not uploaded");
            var mod = Apply(latest, body);
            if (content != null)
            {
                mod["modVersion"] = Next(modId).ToString();
                mod["created"] = DateTime.UtcNow.ToString("o");
            }
            mod["userModVersion"] = (string)body["userModVersion"] ?? (string)latest["userModVersion"];
            Put(mod, (string)body["changelogEntry"]);
            return BackendServer.Ok(new { modVersion = int.Parse((string)mod["modVersion"]), state = (string)mod["state"] });
        });

        app.MapPost("/mods/delete", async (HttpRequest request) =>
        {
            var modId = (string)(await BackendServer.ReadBody(request))["modId"];
            var (_, error) = Owned(request, store, modId);
            if (error != null) return error;
            foreach (var version in ModsStore.Versions(modId))
            {
                version["state"] = "removedByUser";
                ModsStore.Put(version);
            }
            return BackendServer.Ok();
        });
    }

    private static async Task<IResult> Publish(HttpRequest request, Store store)
    {
        var account = BackendServer.SessionAccount(request, store);
        if (account == null) return BackendServer.NotAuthorized();
        var body = await BackendServer.ReadBody(request);
        var (game, name) = ((string)body["gameName"], (string)body["modName"]);
        if (string.IsNullOrEmpty(game) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty((string)body["displayName"]))
            return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "gameName, modName and displayName are required");
        if (ModsStore.All().Any(m => (string)m["name"] == name && (string)m["state"] != "removedByUser"))
            return BackendServer.Fail(409, "Duplicate-Entry", "Mod-Exists", "A mod named " + name + " exists");
        if (!Uploaded(game, name, (string)body["contentFileName"]))
            return BackendServer.Fail(400, "Invalid-Input", "Missing-Content", "The content file was not uploaded");
        var modId = ModsStore.All().Select(m => int.TryParse((string)m["modId"], out var id) ? id : 0).DefaultIfEmpty(0).Max() + 1;
        var mod = Apply(new JsonObject
        {
            ["modId"] = modId.ToString(), ["name"] = name, ["game"] = game, ["os"] = (string)body["os"], ["arch"] = (string)body["arch"],
            ["author"] = account.Profiles.GetValueOrDefault("social") ?? account.Id, ["authorId"] = account.Id,
            ["created"] = DateTime.UtcNow.ToString("o"), ["modVersion"] = "1",
            ["userModVersion"] = (string)body["userModVersion"], ["state"] = "published", ["rating"] = 0, ["ratingsTotal"] = 0,
            ["subscriptions"] = 0, ["metadata"] = new JsonObject(), ["requirements"] = new JsonArray(), ["changelog"] = new JsonArray(),
            ["installedActivationSets"] = new JsonArray(), ["screenshots"] = new JsonArray(), ["actions"] = new JsonObject { ["canEdit"] = true }
        }, body);
        Put(mod, null);
        return BackendServer.Ok(new { modId, state = "published" });
    }

    // The latest version of a mod the caller published, or the refusal to answer with.
    private static (JsonObject Latest, IResult Error) Owned(HttpRequest request, Store store, string modId)
    {
        var account = BackendServer.SessionAccount(request, store);
        if (account == null) return (null, BackendServer.NotAuthorized());
        var latest = ModsStore.Versions(modId).LastOrDefault(v => (string)v["state"] != "removedByUser");
        if (latest == null) return (null, BackendServer.Fail(404, "Not-Found", "No-Mod", "No mod " + modId));
        if ((string)latest["authorId"] != account.Id)
            return (null, BackendServer.Fail(403, "Not-Authorized", "Forbidden-Access", "Mod " + modId + " is not yours"));
        return (latest, null);
    }

    private static int Next(string modId) => ModsStore.Versions(modId).Select(v => int.Parse((string)v["modVersion"])).DefaultIfEmpty(0).Max() + 1;

    // The version with the fields the request carries.
    private static JsonObject Apply(JsonObject mod, JsonObject body)
    {
        mod = (JsonObject)mod.DeepClone();
        foreach (var field in new[] { "displayName", "shortDescription", "longDescription" })
            if (body[field] != null) mod[field] = (string)body[field];
        if (body["recommendedGameVersion"] != null) mod["requiredVersion"] = (string)body["recommendedGameVersion"];
        if (body["tags"] is JsonArray tags) mod["tags"] = tags.DeepClone();
        if (body["forumLinks"] is JsonArray links) mod["forumLinks"] = links.DeepClone();
        if (body["thumbnail"] != null) mod["displayImagePath"] = Path.Combine((string)mod["name"], (string)body["thumbnail"]);
        if (body["screenshotNames"] is JsonArray shots)
            mod["screenshots"] = new JsonArray(shots.Select(s => (JsonNode)new JsonObject { ["image"] = (string)mod["name"] + "/" + (string)s, ["thumbnail"] = (string)mod["name"] + "/" + (string)s }).ToArray());
        if (body["dependencies"] is JsonArray dependencies)
            mod["requirements"] = new JsonArray(dependencies.Select(d => (JsonNode)Requirement(d)).ToArray());
        if (body["contentFileName"] != null)
        {
            mod["repositoryPath"] = (string)mod["game"] + "/" + (string)mod["name"] + "/" + (string)body["contentFileName"];
            mod["metadata"]["size_in_memory"] = ContentSize((string)mod["repositoryPath"]).ToString();
        }
        return mod;
    }

    // A dependency as sent (type, value, version) in the requirement shape the details route serves
    // (id, productType, name, version); a mod dependency is named by the mod's display name.
    private static JsonObject Requirement(JsonNode dependency)
    {
        var (type, value) = ((string)dependency["type"], (string)dependency["value"]);
        var name = type?.ToUpperInvariant() == "MOD" ? (string)ModsStore.Find(value)?["displayName"] : null;
        return new JsonObject
        {
            ["id"] = value, ["productType"] = type, ["name"] = name ?? value,
            ["version"] = int.TryParse((string)dependency["version"], out var version) ? version : 0
        };
    }

    // The size of uploaded content once unpacked: the entries of a zip, the bytes of any other file;
    // 0 when nothing was uploaded under the path.
    private static long ContentSize(string path)
    {
        byte[] bytes;
        lock (Uploads) if (!Uploads.TryGetValue(path, out bytes)) return 0;
        if (!path.EndsWith(".zip")) return bytes.Length;
        using var archive = new ZipArchive(new MemoryStream(bytes));
        return archive.Entries.Sum(e => e.Length);
    }

    // Stores the version and gives every version of the mod the changelog of the versions after
    // the first, with the entry text each was published or patched with, its own date and size,
    // and the time of this change as the mod's updated date.
    private static void Put(JsonObject mod, string entry)
    {
        var modId = (string)mod["modId"];
        var now = DateTime.UtcNow.ToString("o");
        lock (Entries) if (entry != null) Entries[modId + "/" + (string)mod["modVersion"]] = entry;
        var versions = ModsStore.Versions(modId).Where(v => (string)v["modVersion"] != (string)mod["modVersion"]).Append(mod)
            .OrderBy(v => int.Parse((string)v["modVersion"])).ToList();
        JsonNode[] changes;
        lock (Entries)
            changes = versions.Skip(1).Select(v => (JsonNode)new JsonObject
            {
                ["modVersion"] = int.Parse((string)v["modVersion"]), ["released"] = (string)v["created"], ["size"] = ModsRoutes.Size(v),
                ["details"] = Entries.GetValueOrDefault(modId + "/" + (string)v["modVersion"]), ["userModVersion"] = (string)v["userModVersion"]
            }).ToArray();
        foreach (var version in versions)
        {
            version["changelog"] = new JsonArray(changes.Select(c => c.DeepClone()).ToArray());
            version["updated"] = now;
            ModsStore.Put(version);
        }
        // An uploaded content zip becomes this version of the repository the mod names.
        lock (Uploads) if ((string)mod["repositoryPath"] is string path && path.EndsWith(".zip") && Uploads.TryGetValue(path, out var zip)) PlatypatchRoutes.Put(path, (string)mod["modVersion"], zip);
    }

    private static bool Uploaded(string game, string name, string file)
    {
        lock (Uploads) return file != null && Uploads.ContainsKey(game + "/" + name + "/" + file);
    }

    private static string ContentTypeOf(string file) => Path.GetExtension(file).ToLowerInvariant() switch
    {
        ".zip" => "application/zip",
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        _ => "application/octet-stream"
    };
}
