// Stand-in of the game's backend server: the signed content (Platypatch) repositories the SDK
// downloads mod content from. A session asks for the address of a repository's files, which point
// back at this stand-in: the repository key (certified by the stand-in root key served under
// /standin/platypatch/root.gpg), repository.json, and per version a complete manifest and a full
// release from -1 (manifest and patch.zip), each text signed by the repository key. Keys are made once per process; versions are put with a zip or by publishing a mod.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace PRILALIO.Backend;

public static class PlatypatchRoutes
{
    public record Key(PgpPublicKey Public, PgpPrivateKey Private);

    // One version of a repository: its files by relative path and the patch.zip of its full release.
    private record Release(string Version, SortedDictionary<string, byte[]> Files, byte[] Patch, DateTime Time);

    private static readonly Lazy<Key> Root = new(() => NewKey("Stand-in Platypatch root", null));
    private static readonly Lazy<Key> RepoKey = new(() => NewKey("Stand-in Platypatch repository", Root.Value));

    // Releases of each repository name, oldest first.
    private static readonly Dictionary<string, List<Release>> Repositories = new();

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/patch/repo/{**name}", (HttpRequest request, string name) =>
        {
            name = name.TrimEnd('/');
            if (BackendServer.SessionAccount(request, store) == null) return BackendServer.NotAuthorized();
            lock (Repositories)
                if (!Repositories.ContainsKey(name)) return BackendServer.Fail(404, "Not-Found", "No-Repository", "No repository " + name);
            var ttl = DateTimeOffset.UtcNow.AddMinutes(10).ToUnixTimeSeconds().ToString();
            return BackendServer.Ok(new { ttl, prepend = $"{request.Scheme}://{request.Host}/standin/cdn/{Uri.EscapeDataString(name)}", append = "" });
        });

        app.MapGet("/standin/cdn/{name}/{**path}", (string name, string path) =>
        {
            var file = FileAt(Uri.UnescapeDataString(name), path);
            return file == null ? Results.NotFound() : Results.Bytes(file, "application/octet-stream");
        });

        app.MapGet("/standin/platypatch/root.gpg", () => Results.Text(Armour(Root.Value.Public.Encode)));

        app.MapPost("/standin/repo/{version}/{**name}", async (HttpRequest request, string version, string name) =>
        {
            Put(name, version, await BackendServer.ReadBytes(request));
            return BackendServer.Ok();
        });
    }

    // Registers (or replaces) a version of a repository with the files of a zip.
    public static void Put(string name, string version, byte[] zip)
    {
        var files = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
        using (var archive = new ZipArchive(new MemoryStream(zip)))
            foreach (var entry in archive.Entries.Where(e => !e.FullName.EndsWith("/")))
            {
                using var memory = new MemoryStream();
                using (var stream = entry.Open()) stream.CopyTo(memory);
                files[entry.FullName.Replace('\\', '/')] = memory.ToArray();
            }
        using var patch = new MemoryStream();
        using (var archive = new ZipArchive(patch, ZipArchiveMode.Create, true))
        {
            Entry(archive, "operations", Encoding.UTF8.GetBytes(string.Concat(files.Keys.Select(path => "n: " + path + "\n"))));
            foreach (var (path, bytes) in files) Entry(archive, "files/" + path, bytes);
        }
        var release = new Release(version, files, patch.ToArray(), DateTime.UtcNow);
        lock (Repositories)
        {
            var releases = Repositories.TryGetValue(name, out var list) ? list : Repositories[name] = new List<Release>();
            var at = releases.FindIndex(r => r.Version == version);
            if (at < 0) releases.Add(release); else releases[at] = release;
        }
    }

    // Whether a repository holds the version, so its content can be installed.
    public static bool Has(string name, string version)
    {
        lock (Repositories) return name != null && Repositories.TryGetValue(name, out var releases) && releases.Any(r => r.Version == version);
    }

    // The bytes at a path of a repository, or null.
    private static byte[] FileAt(string name, string path)
    {
        List<Release> releases;
        lock (Repositories)
            if (Repositories.TryGetValue(name, out var list)) releases = list.ToList(); else return null;
        if (path == "_keys/public.gpg") return Encoding.ASCII.GetBytes(Armour(RepoKey.Value.Public.Encode));
        var signed = path.EndsWith(".asc");
        var text = Text(name, releases, signed ? path[..^4] : path);
        if (text != null) return Encoding.UTF8.GetBytes(signed ? Sign(Encoding.UTF8.GetBytes(text), RepoKey.Value.Private) : text);
        return releases.FirstOrDefault(r => path == r.Version + "/-1_to_" + r.Version + "/patch.zip")?.Patch;
    }

    // repository.json and the manifests, made from the releases; null for any other path.
    private static string Text(string name, List<Release> releases, string path)
    {
        if (path == "repository.json")
        {
            var versions = new JsonObject();
            foreach (var r in releases)
                versions[r.Version] = new JsonObject
                {
                    ["completeSize"] = r.Files.Values.Sum(f => (long)f.Length),
                    ["patches"] = new JsonObject { ["-1"] = new JsonObject { ["timestamp"] = r.Time.ToString("o"), ["sizeUnpacked"] = r.Files.Values.Sum(f => (long)f.Length), ["sizePacked"] = r.Patch.Length } }
                };
            return new JsonObject
            {
                ["content"] = new JsonObject
                {
                    ["lastUpdated"] = releases.Select(r => r.Time).DefaultIfEmpty(DateTime.UtcNow).Max().ToString("o"),
                    ["versionOrder"] = new JsonArray(releases.Select(r => (JsonNode)r.Version).ToArray()),
                    ["versions"] = versions
                },
                ["version"] = "1"
            }.ToJsonString();
        }
        var release = releases.FirstOrDefault(r => path == r.Version + "/complete/manifest" || path == r.Version + "/-1_to_" + r.Version + "/manifest");
        if (release == null) return null;
        var entries = path.EndsWith("/complete/manifest")
            ? release.Files.Select(f => Line(f.Key, f.Value, "rw"))
            : new[] { Line("patch.zip", release.Patch, "r") };
        return $"Name: {name}\nHash: SHA256\n" + string.Concat(entries);
    }

    private static string Line(string path, byte[] bytes, string flags) => $"{path},{bytes.Length},{Convert.ToBase64String(SHA256.HashData(bytes))},{flags}\n";

    private static void Entry(ZipArchive archive, string path, byte[] bytes)
    {
        using var stream = archive.CreateEntry(path).Open();
        stream.Write(bytes);
    }

    // An RSA key with a user id and its self-signature, certified by the given key when there is one
    // (the tests make their keys with it too).
    public static Key NewKey(string userId, Key certifier)
    {
        var generator = new RsaKeyPairGenerator();
        generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), new SecureRandom(), 2048, 80));
        var pair = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, generator.GenerateKeyPair(), DateTime.UtcNow);
        var key = PgpPublicKey.AddCertification(pair.PublicKey, userId, Certify(pair.PublicKey, userId, pair.PrivateKey));
        if (certifier != null) key = PgpPublicKey.AddCertification(key, userId, Certify(key, userId, certifier.Private));
        return new Key(key, pair.PrivateKey);
    }

    private static PgpSignature Certify(PgpPublicKey key, string userId, PgpPrivateKey by)
    {
        var generator = new PgpSignatureGenerator(PublicKeyAlgorithmTag.RsaGeneral, HashAlgorithmTag.Sha256);
        generator.InitSign(PgpSignature.PositiveCertification, by);
        return generator.GenerateCertification(userId, key);
    }

    // The armoured detached signature of the data by the key.
    public static string Sign(byte[] data, PgpPrivateKey key)
    {
        var generator = new PgpSignatureGenerator(PublicKeyAlgorithmTag.RsaGeneral, HashAlgorithmTag.Sha256);
        generator.InitSign(PgpSignature.BinaryDocument, key);
        generator.Update(data);
        return Armour(generator.Generate().Encode);
    }

    // Armour without the line break after the end line, as the SDK's parser reads it.
    public static string Armour(Action<Stream> encode)
    {
        using var memory = new MemoryStream();
        using (var armoured = new ArmoredOutputStream(memory)) encode(armoured);
        return Encoding.ASCII.GetString(memory.ToArray()).TrimEnd();
    }
}
