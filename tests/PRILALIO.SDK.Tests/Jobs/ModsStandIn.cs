using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Tests.Jobs
{
    // Puts mods (one version each call, in the backend's ModDetailsResponse shape), game records and
    // content repository versions into the backend stand-in, and reads its content root key.
    internal static class ModsStandIn
    {
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(PRILALIO.Backend.BackendServer.Url) };

        private static int lastId = new Random().Next(1, 1000) * 100000;

        // A mod id no other test has used in this run.
        public static int NewId() => Interlocked.Increment(ref lastId);

        // extra: any further ModDetailsResponse fields (game, tags, requirements, metadata, ...),
        // as an anonymous object; they override the defaults.
        public static Task PutMod(int id, string name, string version, object extra = null)
        {
            var mod = new JsonObject { ["modId"] = id.ToString(), ["name"] = name, ["displayName"] = name, ["modVersion"] = version };
            if (extra != null)
            {
                foreach (var field in JsonSerializer.SerializeToNode(extra).AsObject())
                {
                    mod[field.Key] = field.Value?.DeepClone();
                }
            }
            return StandIn.Post("standin/mods", mod);
        }

        public static Task PutGame(string ns, object game) => StandIn.Put("standin/game/" + ns, game);

        // Puts one version of a content repository: the files (relative path and text) zipped.
        public static async Task PutContent(string repositoryName, string version, IDictionary<string, string> files)
        {
            using var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    using var entry = new StreamWriter(archive.CreateEntry(file.Key).Open(), new UTF8Encoding(false));
                    entry.Write(file.Value);
                }
            }
            (await Http.PostAsync("standin/repo/" + version + "/" + repositoryName, new ByteArrayContent(zip.ToArray()))).EnsureSuccessStatusCode();
        }

        // The armoured public root key that certifies the stand-in's repository keys.
        public static Task<string> RootKey() => Http.GetStringAsync("standin/platypatch/root.gpg");
    }
}
