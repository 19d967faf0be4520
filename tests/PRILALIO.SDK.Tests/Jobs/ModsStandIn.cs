using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Tests.Jobs
{
    // Puts mods (one version each call, in the backend's ModDetailsResponse shape) and game records
    // into the backend stand-in.
    internal static class ModsStandIn
    {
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
    }
}
