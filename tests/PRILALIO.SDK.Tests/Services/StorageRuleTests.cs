/*
 * Checks the shared rules of the storage services: cloud save, achievements and inventory refuse
 * calls without a login, cloud save checks its local file before the remote path, and batch calls
 * report the first failure in input order. Cloud save files are read from a cloudsaves folder
 * under the context's root, so tests write their save there first. ETags are also tested: a
 * download given the current ETag returns no bytes, and a new context on the same root lists
 * achievements from its cache after a 304.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Tests.Jobs;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Services
{
    // Rules that the cloud save, achievements, inventory and key-value jobs rest on.
    [Collection("Backend")]
    public class StorageRuleTests
    {
        [Fact]
        public async Task CloudSaveAchievementsAndInventoryNeedALogin()
        {
            var context = await TestContext.Create();
            var cloudSave = context.DataStorage.CloudSave;
            // The login check comes first, so even a well-formed path gets NotLoggedIn.
            Assert.Equal(InvalidState.NotLoggedIn, (await cloudSave.Upload("slot1.sav", "saves/slot1")).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await cloudSave.Download("saves/slot1", "slot1.sav")).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await cloudSave.ListEntries()).Error.SubCategory);
            // "a b" is a malformed path, yet the missing login is what gets reported.
            Assert.Equal(InvalidState.NotLoggedIn, (await cloudSave.Delete("a b")).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await context.Achievements.Register("first_win", new ProgressModel())).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await context.Inventory.GetInventoryItems()).Error.SubCategory);
        }

        [Fact]
        public async Task CloudSaveRefusesAMissingLocalFileThenMalformedRemotePaths()
        {
            var root = TestContext.NewRoot();
            var context = await TestContext.Create(root);
            // A session set directly, with placeholder tokens, passes the login check without a
            // backend login.
            await context.SetLoggedIn("user-1", "session", "refresh", TrustLevel.Full, "ns");
            var cloudSave = context.DataStorage.CloudSave;

            // The local file is checked before the remote path.
            Assert.Equal(NotFound.NoDocument, (await cloudSave.Upload("missing.sav", "a b")).Error.SubCategory);
            // Upload names the local file relative to root/cloudsaves, so the save is written
            // there.
            Directory.CreateDirectory(Path.Combine(root, "cloudsaves"));
            File.WriteAllText(Path.Combine(root, "cloudsaves", "slot1.sav"), "save");
            // Spaces inside a path, a blank path and an empty path are all refused as invalid
            // format, for upload, download and delete alike.
            Assert.Equal(InvalidInput.InvalidFormat, (await cloudSave.Upload("slot1.sav", "a b")).Error.SubCategory);
            Assert.Equal(InvalidInput.InvalidFormat, (await cloudSave.Upload("slot1.sav", " ")).Error.SubCategory);
            Assert.Equal(InvalidInput.InvalidFormat, (await cloudSave.Download("a b", "slot1.sav")).Error.SubCategory);
            Assert.Equal(InvalidInput.InvalidFormat, (await cloudSave.Delete("")).Error.SubCategory);
        }

        [Fact]
        public async Task BatchCallsReturnTheFirstFailureInInputOrder()
        {
            var (context, _, root) = await Player.LogIn();
            Directory.CreateDirectory(Path.Combine(root, "cloudsaves"));
            File.WriteAllText(Path.Combine(root, "cloudsaves", "slot1.sav"), "save");
            Assert.True((await context.DataStorage.CloudSave.Upload("slot1.sav", "saves/a")).Success);

            // Every delete runs: saves/a is gone although saves/b and saves/c fail, and the failure
            // of saves/b comes back.
            var delete = await context.DataStorage.CloudSave.Delete("saves/a", "saves/b", "saves/c");
            // saves/b is the first path that fails, so its error is the one returned even though
            // saves/c fails too.
            Assert.Equal(NotFound.NoResource, delete.Error.SubCategory);
            Assert.Contains("saves/b", delete.Error.Details);
            // The list is empty, showing that saves/a was deleted although the call failed as a
            // whole.
            Assert.Empty((await context.DataStorage.CloudSave.ListEntries()).Entries);

            var keyValue = context.DataStorage.KeyValue;
            Assert.True((await keyValue.Set("level", "7")).Success);
            // One missing key fails the whole Get, and the error names the first missing one,
            // "gold".
            var get = await keyValue.Get("level", "gold", "score");
            Assert.False(get.Success);
            Assert.Contains("gold", get.Error.Details);
        }

        [Fact]
        public async Task ADownloadOfAnUnchangedSaveReportsNoNewBytes()
        {
            var (context, _, root) = await Player.LogIn();
            Directory.CreateDirectory(Path.Combine(root, "cloudsaves"));
            File.WriteAllText(Path.Combine(root, "cloudsaves", "slot1.sav"), "save");
            var upload = await context.DataStorage.CloudSave.Upload("slot1.sav", "saves/slot1");

            // Passing the ETag from the upload asks for the save only if it has changed.
            var download = await context.DataStorage.CloudSave.Download("saves/slot1", "slot1.sav", upload.Etag);
            Assert.True(download.Success, download.Error?.Details);
            // An unchanged save gives size 0 and the same ETag.
            Assert.Equal((0, upload.Etag), (download.Size, download.Etag));
        }

        [Fact]
        public async Task AchievementsRefuseUnknownIdsAndListFromTheCacheOnNotModified()
        {
            var (context, _, root) = await Player.LogIn();
            await StandIn.Put("/standin/achievements/ns", JsonNode.Parse("{\"first_win\":{\"name\":\"First win\"}}"));

            // Before any progress the list still succeeds, with no progress on the definitions.
            var list = await context.Achievements.List();
            Assert.True(list.Success, list.Error?.Details);
            Assert.Null(list.Achievements["first_win"].Progress);

            var register = await context.Achievements.Register(new Dictionary<string, ProgressModel>
            {
                ["unknown_a"] = new ProgressModel(), ["first_win"] = new ProgressModel { IsAchieved = true }, ["unknown_c"] = new ProgressModel()
            });
            // Known ids are registered, but any unknown id turns the call into an internal error.
            Assert.Equal(InternalError.InternalError, register.Error.SubCategory);
            // The details end with the unknown ids in the order they were given, joined by commas.
            Assert.EndsWith("unknown_a,unknown_c", register.Error.Details);

            // A new context on the same root sends the cached ETag, gets 304 and lists the cached
            // definitions.
            var cached = await (await TestContext.Create(root)).Achievements.List();
            Assert.True(cached.Success, cached.Error?.Details);
            Assert.Equal("First win", cached.Achievements["first_win"].Metadata.Name);
        }
    }
}
