using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using PRILALIO.Backend;

namespace PRILALIO.SDK.Tests.Jobs
{
    // Calls the stand-in-only routes that publish what the real backend gets from elsewhere
    // (documents, campaigns, collected event names), and logs a new account in through a context.
    internal static class StandIn
    {
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(BackendServer.Url) };

        public static async Task Post(string path, object body) =>
            (await Http.PostAsJsonAsync(path, body)).EnsureSuccessStatusCode();

        public static async Task Put(string path, object body) =>
            (await Http.PutAsJsonAsync(path, body)).EnsureSuccessStatusCode();

        public static async Task Delete(string path) => (await Http.DeleteAsync(path)).EnsureSuccessStatusCode();

        public static async Task<JsonArray> ReceivedEvents(string ns) =>
            (JsonNode.Parse(await Http.GetStringAsync("standin/telemetry/v3/" + ns)))["events"].AsArray();

        public static async Task<string> NewAccount()
        {
            // A random guid in the address keeps each account separate. The password "secret" is
            // the one Login uses.
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            var created = await (await TestContext.Create()).Account.Create(new EmailAndPasswordCredential(email, "secret"), Language.en, Country.SE, new DateTime(1990, 1, 2));
            if (!created.Success) throw new InvalidOperationException(created.Error?.Details);
            return email;
        }

        // A context of the namespace on the Local backend, logged in through context.Account.
        public static async Task<(Context Context, LoginResult Login)> Login(string email, string ns = "ns", string root = null, Config config = null)
        {
            // The config is changed in place, so a Config passed in comes back set to Local with
            // the chosen root.
            config ??= new Config();
            config.Environment = BackendEnvironment.Local;
            // Without a root, each context gets a new folder, so two logins to one account do not
            // share files.
            config.DiskIORoot = root ?? TestContext.NewRoot();
            var context = await Context.Create(Platform.Linux, ns, config);
            return (context, await context.Account.Login(new EmailAndPasswordCredential(email, "secret")));
        }

        public static async Task<Context> LoggedIn(string ns = "ns", Config config = null)
        {
            var (context, login) = await Login(await NewAccount(), ns, null, config);
            if (!login.Success) throw new InvalidOperationException(login.Error?.Details);
            return context;
        }
    }
}
