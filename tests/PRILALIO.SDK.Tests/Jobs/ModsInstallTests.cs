/*
 * Drives the install side of mods against content that ModsStandIn serves: subscribing,
 * downloading and unpacking, enabling, load order, unsubscribing, cleanup, sync across devices and
 * work-in-progress copies. Installs holds the shared setup. It provides a game in one fixed
 * namespace that accepts loose mod files, a logged-in context with a new "Main" playset, and mods
 * whose content is a known pair of files, so tests can check the bytes that land on disk. Each
 * test starts from Installs.Ready or Installs.PutGame.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events.Download;
using PRILALIO.SDK.Contracts.Events.Mods;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Events;
using Xunit;

namespace PRILALIO.SDK.Tests.Jobs
{
    // A logged-in context on the Local backend in a game that takes loose mod files, with a playset;
    // and mods whose content the stand-in's repository serves.
    internal static class Installs
    {
        /// <summary>
        /// All install tests share this namespace; they stay apart through the new mod ids and the
        /// new logins each one makes.
        /// </summary>
        public const string Ns = "installs";

        /// <summary>
        /// The game record allows loose mod files and has no tags.
        /// </summary>
        public static Task PutGame() => ModsStandIn.PutGame(Ns, new { name = Ns, id = Ns, tags = new object[0], actions = new { looseModFilesSupport = true } });

        /// <summary>
        /// Order matters: the game is put first, then the user logs in under its namespace, then
        /// the playset is created in that context.
        /// </summary>
        public static async Task<(Context Context, int PlaysetId)> Ready()
        {
            await PutGame();
            var context = await StandIn.LoggedIn(Ns);
            return (context, (await context.Mods.CreatePlayset("Main")).PlaysetId);
        }

        // A mod of one version whose content is mod.txt ("<name> <version>") and maps/a.map.
        public static async Task<int> PutMod(string name, object extra = null, int id = 0)
        {
            // Passing 0 takes a new id. A caller can reserve an id ahead of time, as the Castle
            // test does to use it inside its own extra data.
            id = id == 0 ? ModsStandIn.NewId() : id;
            // The content is keyed by relative path. For a name N it is "N 1" plus the 3 bytes of
            // "map"; the size test relies on this.
            await ModsStandIn.PutContent("mods/" + id, "1", new Dictionary<string, string> { ["mod.txt"] = name + " 1", ["maps/a.map"] = "map" });
            // The default extra data marks the mod published under the game with a repository path
            // matching its content. A caller passing its own extra data must supply these fields
            // itself.
            await ModsStandIn.PutMod(id, name, "1", extra ?? new { game = Ns, repositoryPath = "mods/" + id, state = "published" });
            return id;
        }

        /// <summary>
        /// A mod counts as installed only if it is listed and has a local folder. Otherwise the
        /// result is null, and SingleOrDefault throws if two entries match.
        /// </summary>
        public static async Task<Mod> Installed(Context context, int id) =>
            (await context.Mods.List()).Mods.SingleOrDefault(m => m.Id == id && m.LocalData?.FolderAbsolutePath != null);

        /// <summary>
        /// Display names in load order, optionally only the enabled ones.
        /// </summary>
        public static async Task<string[]> InPlayset(Context context, int playsetId, bool enabledOnly = false) =>
            (await context.Mods.ListModsInPlayset(playsetId)).Mods.Where(m => !enabledOnly || m.IsEnabled).OrderBy(m => m.LoadOrder).Select(m => m.DisplayName).ToArray();
    }

    [Collection("Backend")]
    public class ModsInstallTests
    {
        [Fact]
        public async Task SubscribeDownloadsVerifiesAndUnpacksTheModAndTheGameHearsOfItAndOfEnabling()
        {
            var (context, playset) = await Installs.Ready();
            // The playset is activated before subscribing; the expected events include a load
            // change for this mod.
            await context.Mods.ActivatePlayset(playset);
            var id = await Installs.PutMod("Maple");
            var events = new List<string>();
            IEventHub hub = context.Events;
            // Every handler locks the shared list so that adds from events raised at the same time
            // cannot interleave.
            hub.Subscribe<IModDownloadCompleted>(e => { lock (events) events.Add("downloaded " + e.ModId); });
            // Only the final cleanup stage is recorded, so a single "installed" stands for a whole
            // install.
            hub.Subscribe<IInstallProgressEvent>(e => { lock (events) if (e.CurrentStage == InstallStage.CleanupCompleted) events.Add("installed"); });
            hub.Subscribe<IModSubscribed>(e => { lock (events) events.Add("subscribed " + e.ManagedModId); });
            hub.Subscribe<IModLoadStatusChanged>(e => { lock (events) events.Add("load " + e.NewModToLoad?.Id); });

            // The mod is subscribed disabled, then enabled in a separate call.
            var subscribed = await context.Mods.Subscribe(id, playset, enableMod: false);
            Assert.True((await context.Mods.Enable(id, playset)).Success);

            Assert.True(subscribed.Success, subscribed.Error?.ToString());
            var folder = (await Installs.Installed(context, id)).LocalData.FolderAbsolutePath;
            Assert.Equal("Maple 1", File.ReadAllText(Path.Combine(folder, "mod.txt")));
            Assert.Equal("map", File.ReadAllText(Path.Combine(folder, "maps", "a.map")));
            // Distinct and sorting drop repeats and arrival order, so this checks only that each
            // of the four events happened.
            Assert.Equal(new[] { "downloaded " + id, "installed", "load " + id, "subscribed " + id }, events.Distinct().OrderBy(e => e));
            Assert.Equal(new[] { "Maple" }, await Installs.InPlayset(context, playset, enabledOnly: true));
        }

        [Fact]
        public async Task SubscribeByNameAddsALocalModThatRefreshUnmanagedModsFound()
        {
            var (context, playset) = await Installs.Ready();
            // A folder made under the unmanaged mods path is a hand-made local mod;
            // RefreshUnmanagedMods must find it before it can be subscribed by name.
            Directory.CreateDirectory(Path.Combine(context.PathFactory.GetModsPath("Handmade", LocalType.Unmanaged), "maps"));
            Assert.True((await context.Mods.RefreshUnmanagedMods()).Success);

            var subscribed = await context.Mods.Subscribe("Handmade", playset);

            Assert.True(subscribed.Success, subscribed.Error?.ToString());
            Assert.Equal(new[] { "Handmade" }, await Installs.InPlayset(context, playset));
        }

        [Fact]
        public async Task SubscribeBulkInstallsAModWithTheDependenciesTheBackendNames()
        {
            var (context, playset) = await Installs.Ready();
            var library = await Installs.PutMod("Library");
            var id = ModsStandIn.NewId();
            await Installs.PutMod("Castle", new { game = Installs.Ns, repositoryPath = "mods/" + id, requirements = new[] { new { id = library.ToString(), productType = "MOD", name = "Library", version = 1 } } }, id);
            var dependencies = await context.Mods.GetAllDependencies(new List<int> { id });

            // Each mod is passed as a pair with a null second value: the dependencies from
            // GetAllDependencies first, then Castle.
            var subscribed = await context.Mods.SubscribeBulk(dependencies.Dependencies.Select(d => new KeyValuePair<int, string>(d.Id.Value, null)).Append(new KeyValuePair<int, string>(id, null)), playset);

            Assert.True(subscribed.Success, subscribed.Error?.ToString());
            Assert.NotNull(await Installs.Installed(context, library));
            Assert.NotNull(await Installs.Installed(context, id));
            // The "Cast" filter matches Castle but not Library.
            Assert.Equal(new[] { "Castle" }, (await context.Mods.List("Cast")).Mods.Select(m => m.DisplayName));
        }

        [Fact]
        public async Task UnsubscribeTakesTheModOutOfThePlaysetAndRemovesItsFiles()
        {
            var (context, playset) = await Installs.Ready();
            var id = await Installs.PutMod("Birch");
            await context.Mods.Subscribe(id, playset);
            // The folder path is taken before unsubscribing so its removal can be checked
            // afterwards.
            var folder = (await Installs.Installed(context, id)).LocalData.FolderAbsolutePath;

            var unsubscribed = await context.Mods.Unsubscribe(id, playset);

            Assert.True(unsubscribed.Success, unsubscribed.Error?.ToString());
            Assert.Empty(await Installs.InPlayset(context, playset));
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public async Task EnableAndDisableSwitchSubscribedModsByIdAndLocalModsByName()
        {
            var (context, playset) = await Installs.Ready();
            var id = await Installs.PutMod("Elm");
            Directory.CreateDirectory(context.PathFactory.GetModsPath("Handmade", LocalType.Unmanaged));
            await context.Mods.RefreshUnmanagedMods();
            await context.Mods.Subscribe(id, playset, enableMod: false);
            await context.Mods.Subscribe("Handmade", playset, enableMod: false);
            // Only Handmade counts as enabled here, although both mods were subscribed with
            // enableMod false.
            Assert.Equal(new[] { "Handmade" }, await Installs.InPlayset(context, playset, enabledOnly: true));

            Assert.True((await context.Mods.Enable(id, playset)).Success);
            Assert.True((await context.Mods.Enable("Handmade", playset)).Success);
            // The names are sorted because the order of the two enabled mods is not under test.
            Assert.Equal(new[] { "Elm", "Handmade" }, (await Installs.InPlayset(context, playset, enabledOnly: true)).OrderBy(n => n));
            Assert.True((await context.Mods.Disable(id, playset)).Success);
            Assert.True((await context.Mods.Disable("Handmade", playset)).Success);
            Assert.Empty(await Installs.InPlayset(context, playset, enabledOnly: true));
        }

        [Fact]
        public async Task EnableBulkAndDisableBulkSwitchTheModsOnline()
        {
            var (context, playset) = await Installs.Ready();
            int a = await Installs.PutMod("Ash"), b = await Installs.PutMod("Oak");
            await context.Mods.SubscribeBulk(new[] { new KeyValuePair<int, string>(a, null), new KeyValuePair<int, string>(b, null) }, playset, enableMod: false);

            Assert.True((await context.Mods.EnableBulk(new List<int> { a, b }, playset)).Success);
            // includeOnline is passed, and both bulk-enabled mods count as enabled.
            Assert.Equal(2, (await context.Mods.ListModsInPlayset(playset, includeOnline: true)).Mods.Count(m => m.IsEnabled));
            Assert.True((await context.Mods.DisableBulk(new List<int> { a }, playset)).Success);
            // Disabling a alone leaves one of the two enabled.
            Assert.Equal(1, (await context.Mods.ListModsInPlayset(playset, includeOnline: true)).Mods.Count(m => m.IsEnabled));
        }

        [Fact]
        public async Task SetLoadOrderAndResetLoadOrderOrderThePlaysetAndANewModComesLast()
        {
            var (context, playset) = await Installs.Ready();
            int a = await Installs.PutMod("Ash"), b = await Installs.PutMod("Oak"), c = await Installs.PutMod("Fir");
            foreach (var id in new[] { a, b, c }) { var r = await context.Mods.Subscribe(id, playset); Assert.True(r.Success, r.Error?.ToString()); }

            // Alphabetical order puts Ash, Fir, Oak.
            var byName = await context.Mods.SetLoadOrder(SearchOrder.Alphabetical, playset);
            Assert.True(byName.Success, byName.Error?.ToString());
            Assert.Equal(new[] { "Ash", "Fir", "Oak" }, await Installs.InPlayset(context, playset));

            var mods = (await context.Mods.List()).Mods;
            // Worked: b, a, c get load orders 0, 1 and 2, so the playset reads Oak, Ash, Fir.
            var given = await context.Mods.SetLoadOrder(new[] { b, a, c }.Select((id, i) => new ModLoadOrder { Mod = mods.First(m => m.Id == id), LoadOrder = i }).ToList(), playset);
            Assert.True(given.Success, given.Error?.ToString());
            Assert.Equal(new[] { "Oak", "Ash", "Fir" }, await Installs.InPlayset(context, playset));
            await context.Mods.Subscribe(await Installs.PutMod("Elm"), playset);
            // A mod subscribed after an explicit order goes to the end.
            Assert.Equal(new[] { "Oak", "Ash", "Fir", "Elm" }, await Installs.InPlayset(context, playset));

            var reset = await context.Mods.ResetLoadOrder(playset);
            Assert.True(reset.Success, reset.Error?.ToString());
            // Reset gives Ash, Oak, Fir, Elm: the order the mods were subscribed in, not
            // alphabetical.
            Assert.Equal(new[] { "Ash", "Oak", "Fir", "Elm" }, await Installs.InPlayset(context, playset));
        }

        [Fact]
        public async Task CleanupReportedModsRemovesModsTheBackendTookDownAndKeepsPublishedOnes()
        {
            var (context, playset) = await Installs.Ready();
            int id = await Installs.PutMod("Yew"), kept = await Installs.PutMod("Linden");
            await context.Mods.SubscribeBulk(new[] { new KeyValuePair<int, string>(id, null), new KeyValuePair<int, string>(kept, null) }, playset);
            // After both are installed, Yew is put again under the same id with state
            // removedByUser.
            await ModsStandIn.PutMod(id, "Yew", "1", new { game = Installs.Ns, repositoryPath = "mods/" + id, state = "removedByUser" });

            Assert.True((await context.Mods.CleanupReportedMods()).Success);

            // Cleanup removes Yew's install and keeps the still-published Linden.
            Assert.Null(await Installs.Installed(context, id));
            Assert.NotNull(await Installs.Installed(context, kept));
        }

        [Fact]
        public async Task SyncDownloadsAModSubscribedOnAnotherDevice()
        {
            await Installs.PutGame();
            var email = await StandIn.NewAccount();
            // Two contexts logged in as the same account play the part of two devices.
            var (a, _) = await StandIn.Login(email, Installs.Ns);
            var (b, _) = await StandIn.Login(email, Installs.Ns);
            var id = await Installs.PutMod("Spruce");
            // Only device a subscribes, in a playset of its own.
            Assert.True((await a.Mods.Subscribe(id, (await a.Mods.CreatePlayset("Main")).PlaysetId)).Success);

            var synced = await b.Mods.Sync();

            Assert.True(synced.Success, synced.Error?.Details);
            // Device b has the mod installed only through Sync.
            var folder = (await Installs.Installed(b, id)).LocalData.FolderAbsolutePath;
            Assert.Equal("Spruce 1", File.ReadAllText(Path.Combine(folder, "mod.txt")));
        }

        [Fact]
        public async Task CleanupAllPRILALIOModsEmptiesTheSubscribedFolder()
        {
            var (context, playset) = await Installs.Ready();
            var id = await Installs.PutMod("Pine");
            await context.Mods.Subscribe(id, playset);
            var folder = (await Installs.Installed(context, id)).LocalData.FolderAbsolutePath;

            Assert.True((await context.Mods.CleanupAllPRILALIOMods()).Success);

            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public async Task SyncOngoingIsSetWhileASyncRuns()
        {
            var (context, _) = await Installs.Ready();
            var seen = new List<bool>();
            // Records the sync flag from each status change.
            context.Events.Subscribe<IModSyncStatusChanged>(e => { lock (seen) seen.Add(e.IsSyncOngoing); });

            Assert.True((await context.Mods.Sync()).Success);

            // Exactly one change to true, then one back to false, around the single sync.
            Assert.Equal(new[] { true, false }, seen);
            // Once Sync has been awaited, SyncOngoing reads false.
            Assert.False(context.Mods.SyncOngoing());
        }

        [Fact]
        public async Task GetRequiredInstallSizeIsTheReleaseForAFreshInstallAndNothingForTheInstalledVersion()
        {
            var (context, playset) = await Installs.Ready();
            var id = await Installs.PutMod("Hazel");
            var details = (await context.Mods.GetDetails(id)).Mod;

            var fresh = await context.Mods.GetRequiredInstallSize(details, "1");
            Assert.True(fresh.Success, fresh.Error?.ToString());
            // Worked: "Hazel 1" is 7 characters and "map" is 3, so a fresh install needs 10; the
            // content is ASCII, so characters equal bytes.
            Assert.Equal("Hazel 1".Length + "map".Length, fresh.InstallSize);
            await context.Mods.Subscribe(id, playset);
            // After subscribing, asking for version "1" with "1" already installed needs nothing
            // more.
            Assert.Equal(0, (await context.Mods.GetRequiredInstallSize(details, "1", "1")).InstallSize);
        }

        [Fact]
        public async Task SyncWIPModDownloadsAPublishedModIntoAWorkInProgressFolder()
        {
            var (context, _) = await Installs.Ready();
            var id = await Installs.PutMod("Poplar");

            var synced = await context.Mods.SyncWIPMod(id);

            Assert.True(synced.Success, synced.Error?.ToString());
            // The work-in-progress copy is placed in a folder named after the mod's display name.
            var folder = context.PathFactory.GetModsPath("Poplar", LocalType.WorkInProgress);
            Assert.Equal("Poplar 1", File.ReadAllText(Path.Combine(folder, "mod.txt")));
            // The downloaded copy leaves no .cpatch folder inside the work-in-progress folder.
            Assert.False(Directory.Exists(Path.Combine(folder, ".cpatch")));
        }
    }
}
