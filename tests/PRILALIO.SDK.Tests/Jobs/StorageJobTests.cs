/*
 * End-to-end tests that log a new account in against the backend and then drive the key-value
 * store, cloud saves, achievements and inventory through the SDK context. Player.LogIn creates a
 * fresh files root and account for each test and returns the context, user id and root. Each test
 * therefore starts with empty per-player data, and the cloud-save test can place files under that
 * root. When a test needs server-side data, such as achievement definitions or inventory items, it
 * seeds them with StandIn.Put first and reads them back through the SDK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;
using Xunit;

namespace PRILALIO.SDK.Tests.Jobs
{
    // A context whose new account has logged in through the SDK, with its user id and files folder.
    internal static class Player
    {
        /// <summary>
        /// A failed login stops the test here, and login.Error?.Details becomes the failure
        /// message. The root is returned because cloud-save files are read and written relative to
        /// it.
        /// </summary>
        public static async Task<(Context Context, string UserId, string Root)> LogIn()
        {
            var root = TestContext.NewRoot();
            var (context, login) = await StandIn.Login(await StandIn.NewAccount(), root: root);
            Assert.True(login.Success, login.Error?.Details);
            return (context, login.UserId, root);
        }
    }

    /// <summary>
    /// xUnit does not run tests of one collection in parallel, so every class marked "Backend"
    /// shares the backend one test at a time.
    /// </summary>
    [Collection("Backend")]
    public class StorageJobTests
    {
        [Fact]
        public async Task KeyValueEntriesAreSetReadAndDeleted()
        {
            // A fresh account means the store starts empty, so the GetAll assertions below can
            // expect exact contents.
            var keyValue = (await Player.LogIn()).Context.DataStorage.KeyValue;
            Assert.True((await keyValue.Set(new Dictionary<string, string> { ["saves/slot1"] = "1", ["level"] = "7" })).Success);
            Assert.True((await keyValue.Set("gold", "30")).Success);

            Assert.Equal("7", (await keyValue.Get("level")).Entry.Value);
            // Get with several keys returns values in the order the keys were asked for:
            // "saves/slot1" then "gold" gives "1", "30".
            Assert.Equal(new[] { "1", "30" }, (await keyValue.Get("saves/slot1", "gold")).Entries.Select(e => e.Value));
            // GetAll returns the keys sorted, not in insertion order: "gold", "level",
            // "saves/slot1".
            Assert.Equal(new[] { "gold", "level", "saves/slot1" }, (await keyValue.GetAll()).Entries.Select(e => e.Key));

            // Delete accepts either an Entry that carries only a key or a list of key strings.
            Assert.True((await keyValue.Delete(new Entry("gold"))).Success);
            Assert.True((await keyValue.Delete(new List<string> { "level" })).Success);
            Assert.Equal("saves/slot1", Assert.Single((await keyValue.GetAll()).Entries).Key);
            Assert.True((await keyValue.DeleteAll()).Success);
            // After DeleteAll, GetAll gives a null Entries rather than an empty list, so callers
            // must check for null.
            Assert.Null((await keyValue.GetAll()).Entries);
        }

        [Fact]
        public async Task ACloudSaveIsUploadedListedDownloadedAndDeleted()
        {
            var (context, userId, root) = await Player.LogIn();
            var cloudSave = context.DataStorage.CloudSave;
            // The local name "slot1.sav" given to Upload is resolved under root/cloudsaves, so the
            // folder and file must exist first.
            Directory.CreateDirectory(Path.Combine(root, "cloudsaves"));
            // 100,000 'x' characters plus "end" make 100,003 UTF-8 bytes, the length expected back
            // from the listing and the download.
            var content = Encoding.UTF8.GetBytes(new string('x', 100_000) + "end");
            File.WriteAllBytes(Path.Combine(root, "cloudsaves", "slot1.sav"), content);

            var upload = await cloudSave.Upload("slot1.sav", "saves/slot1");
            Assert.True(upload.Success, upload.Error?.Details);
            Assert.NotNull(upload.Etag);

            var entry = Assert.Single((await cloudSave.ListEntries()).Entries);
            // The listed entry's Hash equals the Etag that Upload returned, and its Owner is the
            // logged-in user id.
            Assert.Equal(("saves/slot1", content.Length, upload.Etag, userId), (entry.Path, entry.ContentLength, entry.Hash, entry.Owner));

            var download = await cloudSave.Download("saves/slot1", "copy.sav");
            Assert.True(download.Success, download.Error?.Details);
            // The download lands beside the source file in root/cloudsaves, which is where the
            // byte comparison below reads it.
            Assert.Equal((content.Length, upload.Etag, "copy.sav"), (download.Size, download.Etag, download.RelativePath));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(root, "cloudsaves", "copy.sav")));

            Assert.True((await cloudSave.Delete(entry)).Success);
            // Unlike key-value GetAll, an empty cloud-save listing is an empty collection, not
            // null.
            Assert.Empty((await cloudSave.ListEntries()).Entries);
        }

        [Fact]
        public async Task AchievementProgressIsRegisteredAndListedWithTheDefinitions()
        {
            var (context, _, _) = await Player.LogIn();
            var image = Convert.ToBase64String(new byte[] { 1, 2, 3 });
            // Seeds definitions for namespace "ns". achieved_image is base64 of bytes 1, 2, 3,
            // which List decodes back to a byte array. "collector" has a maximum of 10 and is
            // hidden.
            await StandIn.Put("/standin/achievements/ns", JsonNode.Parse("{\"first_win\":{\"name\":\"First win\",\"titles\":{\"en\":\"First win\"},\"achieved_image\":\"" + image + "\"}," +
                "\"collector\":{\"name\":\"Collector\",\"progress_max\":10,\"hidden\":true}}"));

            // Progress is registered one id at a time here and as a dictionary batch on the next
            // line.
            Assert.True((await context.Achievements.Register("first_win", new ProgressModel { IsAchieved = true })).Success);
            var batch = await context.Achievements.Register(new Dictionary<string, ProgressModel> { ["collector"] = new ProgressModel { Value = 4 } });
            Assert.True(batch.Success, batch.Error?.Details);

            var list = await context.Achievements.List();
            Assert.True(list.Success, list.Error?.Details);
            var firstWin = list.Achievements["first_win"];
            Assert.Equal(("First win", "First win"), (firstWin.Metadata.Name, firstWin.Metadata.Titles["en"]));
            Assert.Equal(new byte[] { 1, 2, 3 }, firstWin.Metadata.AchievedImage);
            Assert.True(firstWin.Progress.IsAchieved);
            // The registered model carries no date, so the achieved date must come from the
            // service once IsAchieved is set.
            Assert.NotNull(firstWin.Progress.AchievedDate);
            var collector = list.Achievements["collector"];
            // A value of 4 against progress_max 10 leaves collector not achieved.
            Assert.Equal((10, true, 4, false), (collector.Metadata.ProgressMax, collector.Metadata.Hidden, collector.Progress.Value, collector.Progress.IsAchieved));
        }

        [Fact]
        public async Task InventoryItemsAreListed()
        {
            var (context, userId, _) = await Player.LogIn();
            // Inventory is seeded under this user's id. Item counts are strings, and
            // GetInventoryItems returns them unchanged.
            await StandIn.Put($"/standin/inventory/{userId}/ns", JsonNode.Parse("{\"sword\":\"1\",\"potion\":\"5\"}"));

            var items = await context.Inventory.GetInventoryItems();
            Assert.True(items.Success, items.Error?.Details);
            Assert.Equal(new Dictionary<string, string> { ["sword"] = "1", ["potion"] = "5" }, items.InventoryItems);
        }
    }
}
