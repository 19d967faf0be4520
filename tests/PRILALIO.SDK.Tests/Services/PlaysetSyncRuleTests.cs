using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Tests.Jobs;
using Xunit;

namespace PRILALIO.SDK.Tests.Services
{
    [Collection("Backend")]
    public class PlaysetSyncRuleTests
    {
        [Fact]
        public async Task AConflictNeedsALocalEditAndAnOnlineChangeSinceTheLastSync()
        {
            var (a, b) = await Devices.OfOneAccount();
            var id = (await a.Mods.CreatePlayset("Main")).PlaysetId;
            await b.Mods.Sync();

            // Changed online only: nothing to choose between.
            await a.Mods.RenamePlayset(id, "From A");
            Assert.Empty(await b.Mods.GetSyncConflicts());

            // Edited locally too: the automatic push stops and the online name stays.
            await b.Mods.RenamePlayset(id, "From B");
            Assert.Single(await b.Mods.GetSyncConflicts());
            Assert.Equal(new[] { "From A" }, await Devices.OnlineNames(a));

            // Once pushed, that edit is the last sync: a new local edit goes up without a conflict.
            await b.Mods.SyncPlayset(id, SyncDirection.Upstream);
            await b.Mods.RenamePlayset(id, "Again B");
            Assert.Empty(await b.Mods.GetSyncConflicts());
            Assert.Equal(new[] { "Again B" }, await Devices.OnlineNames(a));
        }

        [Fact]
        public async Task TheActivePlaysetStaysActiveThroughRenames()
        {
            var context = await StandIn.LoggedIn();
            var id = (await context.Mods.CreatePlayset("Main")).PlaysetId;
            await context.Mods.ActivatePlayset(id);
            Assert.True((await context.Mods.RenamePlayset(id, "Renamed")).Success);
            Assert.Equal(id, (await context.Mods.GetActivePlayset()).PlaysetId);
        }

        [Fact]
        public async Task LocalChangesAreFlaggedUntilASyncTakesASide()
        {
            var email = await StandIn.NewAccount();
            var context = await TestContext.Create();
            await context.Mods.ActivatePlayset((await context.Mods.CreatePlayset("Offline")).PlaysetId);
            Assert.True(context.Mods.HasLocalChanges());
            Assert.True((await context.Account.Login(new EmailAndPasswordCredential(email, "secret"))).Success);

            Assert.Equal(Errors.Mods.PromptNeeded, (await context.Mods.Sync()).Error.SubCategory);
            Assert.True(context.Mods.HasLocalChanges());
            // Another player's playset takes a backend id, so this one gets an id other than its local one.
            await (await StandIn.LoggedIn()).Mods.CreatePlayset("Other");
            var synced = await context.Mods.Sync(SyncDirection.Upstream);
            Assert.True(synced.Success, synced.Error?.Details);
            Assert.False(context.Mods.HasLocalChanges());
            // The active playset follows the id the backend gave it.
            var active = await context.Mods.GetActivePlayset();
            Assert.True(active.Success, active.Error?.Details);
            Assert.Equal(new[] { "Offline" }, await Devices.OnlineNames((await StandIn.Login(email)).Context));
        }
    }
}
