using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using Xunit;

namespace PRILALIO.SDK.Tests.Jobs
{
    // Two contexts of one account, each with its own files: what one pushes, the other reads online.
    internal static class Devices
    {
        /// <summary>
        /// Both logins use the same email, so the two contexts share an account. Login gives each
        /// one a new root when none is passed, so they do not share files.
        /// </summary>
        public static async Task<(Context A, Context B)> OfOneAccount()
        {
            var email = await StandIn.NewAccount();
            var (a, loginA) = await StandIn.Login(email);
            var (b, loginB) = await StandIn.Login(email);
            // Both logins are checked before returning, so later assertions only ever run on
            // logged-in contexts.
            Assert.True(loginA.Success && loginB.Success);
            return (a, b);
        }

        /// <summary>
        /// Passing true makes ListAllPlaysets add the online playsets to the local ones. Called on
        /// the other device, this shows what reached the backend.
        /// </summary>
        public static async Task<string[]> OnlineNames(Context context) =>
            (await context.Mods.ListAllPlaysets(true)).AllPlaysets.Select(p => p.Name).ToArray();

        /// <summary>
        /// Without the flag, only playsets in the context's own files are listed.
        /// </summary>
        public static async Task<string[]> LocalNames(Context context) =>
            (await context.Mods.ListAllPlaysets()).AllPlaysets.Select(p => p.Name).ToArray();
    }

    [Collection("Backend")]
    public class PlaysetTests
    {
        [Fact]
        public async Task CreatePlaysetKeepsItLocallyAndOnline()
        {
            var (a, b) = await Devices.OfOneAccount();
            var created = await a.Mods.CreatePlayset("Main");
            Assert.True(created.Success, created.Error?.Details);
            Assert.Equal("Main", created.Name);
            Assert.Equal(new[] { "Main" }, await Devices.LocalNames(a));
            // B has no local copy, so an online listing with exactly one playset carrying A's id
            // shows that the create was pushed.
            Assert.Equal(created.PlaysetId, Assert.Single((await b.Mods.ListAllPlaysets(true)).AllPlaysets).PlaysetId);
        }

        [Fact]
        public async Task RenamePlaysetRenamesItLocallyAndOnline()
        {
            var (a, b) = await Devices.OfOneAccount();
            var id = (await a.Mods.CreatePlayset("Main")).PlaysetId;
            var renamed = await a.Mods.RenamePlayset(id, "Modded");
            Assert.True(renamed.Success);
            Assert.Equal((id, "Modded"), (renamed.PlaysetId, renamed.Name));
            Assert.Equal(new[] { "Modded" }, await Devices.LocalNames(a));
            // The name is read through B's online listing, so the rename must have reached the
            // backend and not only A's files.
            Assert.Equal(new[] { "Modded" }, await Devices.OnlineNames(b));
        }

        [Fact]
        public async Task DeletePlaysetRemovesItLocallyAndOnline()
        {
            var (a, b) = await Devices.OfOneAccount();
            var id = (await a.Mods.CreatePlayset("Main")).PlaysetId;
            Assert.True((await a.Mods.DeletePlayset(id)).Success);
            Assert.Empty(await Devices.LocalNames(a));
            Assert.Empty(await Devices.OnlineNames(b));
            // A second delete of the same id fails with NoModPlayset, which shows the first delete
            // really removed it.
            Assert.Equal(Errors.NotFound.NoModPlayset, (await a.Mods.DeletePlayset(id)).Error.SubCategory);
        }

        [Fact]
        public async Task ClonePlaysetCopiesItUnderANewName()
        {
            var (a, b) = await Devices.OfOneAccount();
            var id = (await a.Mods.CreatePlayset("Main")).PlaysetId;
            var clone = await a.Mods.ClonePlayset(id);
            Assert.True(clone.Success, clone.Error?.Details);
            // The clone keeps the source name behind a "Clone - " prefix and gets an id of its
            // own.
            Assert.Equal("Clone - Main", clone.Name);
            Assert.NotEqual(id, clone.PlaysetId);
            // The online names are sorted before comparing, so the test does not depend on listing
            // order.
            Assert.Equal(new[] { "Clone - Main", "Main" }, (await Devices.OnlineNames(b)).OrderBy(n => n));
        }

        [Fact]
        public async Task ListAllPlaysetsAddsOnlineOnesWhenAsked()
        {
            var (a, b) = await Devices.OfOneAccount();
            await a.Mods.CreatePlayset("Main");
            await b.Mods.CreatePlayset("Other");
            // Locally B sees only its own playset, because A's "Main" is not in B's files.
            Assert.Equal(new[] { "Other" }, await Devices.LocalNames(b));
            var all = await b.Mods.ListAllPlaysets(true);
            Assert.Null(all.Error);
            // With the online flag, A's playset is added to B's local one; sorting gives a fixed
            // order to compare.
            Assert.Equal(new[] { "Main", "Other" }, all.AllPlaysets.Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task ListModsInPlaysetAnswersLocallyOrOnline()
        {
            var (a, b) = await Devices.OfOneAccount();
            var id = (await a.Mods.CreatePlayset("Main")).PlaysetId;
            var local = await a.Mods.ListModsInPlayset(id);
            Assert.True(local.Success);
            // An empty playset queried with no paging arguments reports 0 mods, page 1 and a limit
            // of 10.
            Assert.Equal((0, 1, 10), (local.TotalCount, local.Page, local.Limit));
            // B has no local copy of A's playset, so a local-only query fails with LocalError.
            Assert.Equal(Errors.Mods.LocalError, (await b.Mods.ListModsInPlayset(id)).Error.SubCategory);
            // Called with 5, 2 and true, the result echoes Limit 5 and Page 2, so the limit comes
            // before the page in the arguments.
            var online = await b.Mods.ListModsInPlayset(id, 5, 2, true);
            Assert.True(online.Success);
            Assert.Equal((0, 2, 5), (online.TotalCount, online.Page, online.Limit));
            Assert.Empty(online.Mods);
        }

        [Fact]
        public async Task ActivatePlaysetIsKeptAcrossRestarts()
        {
            // A fixed root lets a second context open the same files later, to check that the
            // activation was saved.
            var root = TestContext.NewRoot();
            var (context, _) = await StandIn.Login(await StandIn.NewAccount(), root: root);
            var id = (await context.Mods.CreatePlayset("Main")).PlaysetId;
            Assert.True((await context.Mods.ActivatePlayset(id)).Success);
            // Activating id + 1000, a playset this test never created, fails with LocalError.
            Assert.Equal(Errors.Mods.LocalError, (await context.Mods.ActivatePlayset(id + 1000)).Error.SubCategory);
            var restarted = await TestContext.Create(root);
            // The new context over the same root reads back the active playset that the first
            // context wrote.
            Assert.Equal(id, (await restarted.Mods.GetActivePlayset()).PlaysetId);
        }

        [Fact]
        public async Task DeactivateActivePlaysetLeavesNoneActive()
        {
            var context = await StandIn.LoggedIn();
            await context.Mods.ActivatePlayset((await context.Mods.CreatePlayset("Main")).PlaysetId);
            Assert.True((await context.Mods.DeactivateActivePlayset()).Success);
            // With no playset active, GetActivePlayset reports LocalError rather than an empty
            // result.
            Assert.Equal(Errors.Mods.LocalError, (await context.Mods.GetActivePlayset()).Error.SubCategory);
        }

        [Fact]
        public async Task GetActivePlaysetNamesTheActiveOne()
        {
            var context = await StandIn.LoggedIn();
            // A new account has no active playset yet.
            Assert.False((await context.Mods.GetActivePlayset()).Success);
            await context.Mods.CreatePlayset("Main");
            var second = (await context.Mods.CreatePlayset("Second")).PlaysetId;
            await context.Mods.ActivatePlayset(second);
            var active = await context.Mods.GetActivePlayset();
            Assert.True(active.Success);
            // The second of two playsets was activated, so a matching id shows the active one is
            // tracked by id, not by creation order.
            Assert.Equal(second, active.PlaysetId);
        }

        [Fact]
        public async Task GetActivePlaysetEnabledModsListsThoseOfTheActivePlayset()
        {
            var context = await StandIn.LoggedIn();
            // Before any playset is activated, the enabled-mods query fails with LocalError.
            Assert.Equal(Errors.Mods.LocalError, (await context.Mods.GetActivePlaysetEnabledMods()).Error.SubCategory);
            await context.Mods.ActivatePlayset((await context.Mods.CreatePlayset("Main")).PlaysetId);
            var enabled = await context.Mods.GetActivePlaysetEnabledMods();
            Assert.True(enabled.Success);
            Assert.Empty(enabled.Mods);
        }

        [Fact]
        public async Task SyncBringsOnlinePlaysetsHome()
        {
            var (a, b) = await Devices.OfOneAccount();
            var id = (await a.Mods.CreatePlayset("Main")).PlaysetId;
            // Sync pulls A's online playset into B's files.
            var synced = await b.Mods.Sync();
            Assert.True(synced.Success, synced.Error?.Details);
            // The list is read without the online flag, so the playset must now be in B's local
            // files.
            Assert.Equal(id, Assert.Single((await b.Mods.ListAllPlaysets()).AllPlaysets).PlaysetId);
            // After the sync, B has nothing left to push.
            Assert.False(b.Mods.HasLocalChanges());
        }

        [Fact]
        public async Task SyncPlaysetTakesTheSideNamed()
        {
            var (a, b) = await Devices.OfOneAccount();
            var id = (await a.Mods.CreatePlayset("Main")).PlaysetId;
            // Downstream copies the online playset into B's local files.
            Assert.True((await b.Mods.SyncPlayset(id, SyncDirection.Downstream)).Success);
            Assert.Equal(new[] { "Main" }, await Devices.LocalNames(b));

            await a.Mods.RenamePlayset(id, "From A");
            await b.Mods.RenamePlayset(id, "From B");
            // Both sides renamed the same playset differently, so the Default direction cannot
            // choose and answers PromptNeeded.
            Assert.Equal(Errors.Mods.PromptNeeded, (await b.Mods.SyncPlayset(id, SyncDirection.Default)).Error.SubCategory);
            // Upstream makes B's local name replace the online one.
            Assert.True((await b.Mods.SyncPlayset(id, SyncDirection.Upstream)).Success);
            Assert.Equal(new[] { "From B" }, await Devices.OnlineNames(a));
            // Downstream makes A take the online name, overwriting A's own rename.
            Assert.True((await a.Mods.SyncPlayset(id, SyncDirection.Downstream)).Success);
            Assert.Equal(new[] { "From B" }, await Devices.LocalNames(a));
        }

        [Fact]
        public async Task HasLocalChangesTellsOfEditsNotOnline()
        {
            var context = await TestContext.Create();
            // A new context has no edits; creating a playset leaves a change that is not yet
            // online.
            Assert.False(context.Mods.HasLocalChanges());
            await context.Mods.CreatePlayset("Offline");
            Assert.True(context.Mods.HasLocalChanges());
        }

        [Fact]
        public async Task GetSyncConflictsPairsBothSides()
        {
            var (a, b) = await Devices.OfOneAccount();
            var id = (await a.Mods.CreatePlayset("Main")).PlaysetId;
            // B syncs first, so both sides hold the same playset before their names diverge.
            await b.Mods.Sync();
            await a.Mods.RenamePlayset(id, "From A");
            await b.Mods.RenamePlayset(id, "From B");
            var conflict = Assert.Single(await b.Mods.GetSyncConflicts());
            // A's rename reached the backend, so the online side carries "From A" while B's local
            // copy keeps "From B".
            Assert.Equal((id, "From A"), (conflict.OnlinePlayset.Id, conflict.OnlinePlayset.Name));
            Assert.Equal((id, "From B"), (conflict.LocalPlayset.Id, conflict.LocalPlayset.Name));
        }
    }
}
