using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.Backend;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Internal.Events.Upload;
using PRILALIO.SDK.Internal.Service.Mods;
using PRILALIO.SDK.Tests.Jobs;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Services
{
    // Rules the publishing jobs rest on: WIP content checks, version rules, upload refusals and
    // the packaging progress events.
    [Collection("Backend")]
    public class PublishRuleTests
    {
        [Fact]
        public async Task MissingOrEmptyWipContentIsRefused()
        {
            var context = await StandIn.LoggedIn();
            await context.Profile.CreateSocialDisplayName("Author");
            // A WIP guid that was never registered is refused as an unknown mod.
            Assert.True((await context.Mods.PublishWIP(new PublishWipData { wipGuid = "nowhere" })).Error == NotFound.NoMod);

            var guid = (await context.Mods.RegisterWIP("Bare")).Guid;
            // A registered WIP with no content named is refused as a missing parameter.
            Assert.True((await context.Mods.PublishWIP(new PublishWipData { wipGuid = guid })).Error == InvalidInput.MissingParameter);

            // An empty content folder gets past the parameter check but fails locally, and nothing
            // reaches ModsStore under the WIP's guid.
            Directory.CreateDirectory(Path.Combine(Wips.Folder(context, guid), "content"));
            await context.Mods.UpdateWIP(new UpdateWipData { guid = guid, contentFileOrFolderName = "content" });
            Assert.True((await context.Mods.PublishWIP(new PublishWipData { wipGuid = guid })).Error == Errors.Mods.LocalError);
            Assert.DoesNotContain(ModsStore.All(), m => (string)m["name"] == guid);
        }

        [Fact]
        public async Task VersionRulesOnUpdate()
        {
            var context = await StandIn.LoggedIn();
            var never = await Wips.Ready(context, "Never");
            // A WIP that was never published has no mod to add a version to, so the refusal is
            // local.
            Assert.True((await context.Mods.PublishNewModVersion(new PublishUpdateData { WipGuid = never })).Error == Errors.Mods.LocalError);

            var (guid, modId) = await Wips.Published(context);
            // Wips.Published publishes user version "1.0", so reusing it is a duplicate on the
            // backend.
            var taken = await context.Mods.PublishNewModVersion(new PublishUpdateData { WipGuid = guid, UserModVersion = "1.0" });
            Assert.True(taken.Error == DuplicateEntry.DocumentExists);
            // A new user version gives the next mod version number, here 2.
            Assert.Equal(2, (await context.Mods.PublishNewModVersion(new PublishUpdateData { WipGuid = guid, UserModVersion = "1.1" })).ModVersion);

            // Patching mod version "3", which does not exist, is refused locally.
            Assert.True((await context.Mods.UpdatePublishedModVersion(new PublishUpdateData { WipGuid = guid }, "3")).Error == Errors.Mods.LocalError);
            // Without a version the latest one the backend holds is patched.
            Assert.True((await context.Mods.UpdatePublishedModVersion(new PublishUpdateData { WipGuid = guid, DisplayName = "Tall Forest" })).Success);
            // Only version 2 takes the new display name; version 1 keeps "Forest", which
            // Wips.Published gave it.
            Assert.Equal(("Forest", "Tall Forest"), ((string)ModsStore.Find(modId.ToString(), "1")["displayName"], (string)ModsStore.Find(modId.ToString(), "2")["displayName"]));
        }

        [Fact]
        public async Task RefusedUploadFailsThePublish()
        {
            var context = await StandIn.LoggedIn();
            var guid = await Wips.Ready(context, "Heavy", PublishRoutes.MaxImageBytes + 1);
            var published = await context.Mods.PublishWIP(new PublishWipData { wipGuid = guid });
            Assert.True(published.Error == Errors.InternalError.InternalError);
            Assert.Contains("Too-Large", published.Error.Raw);
            Assert.DoesNotContain(ModsStore.All(), m => (string)m["name"] == guid);
            // The zip the SDK packed, named after the guid, is removed after the failed publish.
            Assert.False(File.Exists(Path.Combine(Wips.Folder(context, guid), guid + ".zip")));

            // Content that is already a zip is the user's own file and stays.
            var packed = await Wips.Ready(context, "Packed", PublishRoutes.MaxImageBytes + 1);
            var archive = Path.Combine(Wips.Folder(context, packed), "pack.zip");
            // The archive is built from the folder Wips.Ready filled, so it is just as oversized
            // and is refused the same way.
            ZipFile.CreateFromDirectory(Path.Combine(Wips.Folder(context, packed), "content"), archive);
            await context.Mods.UpdateWIP(new UpdateWipData { guid = packed, contentFileOrFolderName = "pack.zip" });
            Assert.True((await context.Mods.PublishWIP(new PublishWipData { wipGuid = packed })).Error == Errors.InternalError.InternalError);
            Assert.True(File.Exists(archive));
        }

        [Fact]
        public async Task AStreamWithoutAFilePathIsUploaded()
        {
            var context = await StandIn.LoggedIn();
            var mods = new ModsBackendApiService(context);
            var url = await mods.GetPresignedUrl("Streamed", "content.zip");
            // A null file path with a MemoryStream makes the upload read the stream, four bytes
            // here, in place of a file.
            var uploaded = await mods.UploadFileToPresignedUrl(url.PresignedUrl, null, url.ContentType, null, new MemoryStream(new byte[] { (byte)'P', (byte)'K', 3, 4 }));
            Assert.True(uploaded.Success, uploaded.Error?.ToString());
        }

        [Fact]
        public async Task PackagingRaisesProgressEvents()
        {
            var context = await StandIn.LoggedIn();
            var events = new List<PackagingProgressEvent>();
            // The lock keeps concurrent handler calls from corrupting the list.
            context.Events.Subscribe<PackagingProgressEvent>(e => { lock (events) events.Add(e); });

            var guid = await Wips.Ready(context, "Forest");
            Assert.True((await context.Mods.PublishWIP(new PublishWipData { wipGuid = guid })).Success);
            var content = Path.Combine(Wips.Folder(context, guid), "content");
            // Every event names the WIP's guid and the content folder that was packed.
            Assert.All(events, e => Assert.Equal((guid, content), (e.Reference, e.SourceFolder)));
            // Distinct keeps the first appearance of each stage, so this checks that the three
            // stages appear in this order and that no other stage does.
            Assert.Equal(new[] { PackagingStage.PackagingStarted, PackagingStage.ZipFileCreated, PackagingStage.PackagingCompleted }, events.Select(e => e.CurrentStage).Distinct());
            // Comparing with the sorted sequence shows that progress never goes down from one
            // event to the next.
            Assert.Equal(events.Select(e => e.Progress).OrderBy(p => p), events.Select(e => e.Progress));

            // Content that is already a zip is not packed again: one completed event, and the
            // archive is the user's and stays.
            events.Clear();
            var zipped = await context.Mods.RegisterWIP("Zipped");
            var archive = Path.Combine(zipped.Path, "pack.zip");
            ZipFile.CreateFromDirectory(content, archive);
            await context.Mods.UpdateWIP(new UpdateWipData { guid = zipped.Guid, contentFileOrFolderName = "pack.zip" });
            Assert.True((await context.Mods.PublishWIP(new PublishWipData { wipGuid = zipped.Guid })).Success);
            // With no packing to do, the single event reports completion at progress 1 and names
            // the archive in place of a folder.
            Assert.Equal((PackagingStage.PackagingCompleted, 1f, archive), (Assert.Single(events).CurrentStage, events[0].Progress, events[0].SourceFolder));
            Assert.True(File.Exists(archive));
        }

        [Fact]
        public async Task GamesWithoutLooseFilesTakeOneContentFile()
        {
            // The "packed" namespace stands for a game without loose-file support; the repository
            // path asserted below starts with it.
            var context = await StandIn.LoggedIn("packed");
            var guid = await Wips.Ready(context, "Forest", looseModFilesSupport: false);
            // A folder as content is refused as the wrong type for such a game.
            Assert.True((await context.Mods.PublishWIP(new PublishWipData { wipGuid = guid })).Error == InvalidInput.InvalidType);

            File.WriteAllText(Path.Combine(Wips.Folder(context, guid), "forest.mod"), "trees");
            await context.Mods.UpdateWIP(new UpdateWipData { guid = guid, contentFileOrFolderName = "forest.mod" });
            var published = await context.Mods.PublishWIP(new PublishWipData { wipGuid = guid });
            Assert.True(published.Success, published.Error?.ToString());
            Assert.Equal(2, (await context.Mods.PublishNewModVersion(new PublishUpdateData { WipGuid = guid, UserModVersion = "2.0" })).ModVersion);
            var updated = await context.Mods.UpdatePublishedModVersion(new PublishUpdateData { WipGuid = guid, DisplayName = "Dark Forest" });
            Assert.Equal(2, updated.ModVersion);
            // Find with only a mod id returns the latest version's record, which holds both the
            // new version and the new display name.
            var latest = ModsStore.Find(published.ModId.ToString());
            Assert.Equal(("2", "Dark Forest", "packed/" + guid + "/forest.mod"), ((string)latest["modVersion"], (string)latest["displayName"], (string)latest["repositoryPath"]));
        }
    }
}
