using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.Backend;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Jobs
{
    // The work-in-progress mod and publishing jobs through context.Mods on the stand-in.
    [Collection("Backend")]
    public class PublishTests
    {
        [Fact]
        public async Task RegisterWIP()
        {
            var context = await StandIn.LoggedIn();
            var registered = await context.Mods.RegisterWIP("Forest", "Trees");
            Assert.True(registered.Success, registered.Error?.ToString());
            // The returned path is the WIP folder under the namespace's mods root, named by the
            // new guid.
            Assert.Equal(Wips.Folder(context, registered.Guid), registered.Path);
            // Registering writes the metadata file into a .metadata folder inside the WIP folder.
            Assert.True(File.Exists(Path.Combine(registered.Path, ".metadata", "metadata.json")));
        }

        [Fact]
        public async Task RegisterExistingWIP()
        {
            var context = await StandIn.LoggedIn();
            var folder = Wips.Folder(context, "lake");
            Directory.CreateDirectory(Path.Combine(folder, "content"));
            // Here the folder and its content directory exist first and are then registered under
            // the chosen guid "lake".
            var registered = await context.Mods.RegisterExistingWIP(new UpdateWipData { guid = "lake", displayName = "Lake", contentFileOrFolderName = "content" }, folder, 7);
            Assert.True(registered.Success, registered.Error?.ToString());
            // The display name is stored as a quoted JSON string value in metadata.json.
            Assert.Contains("\"Lake\"", File.ReadAllText(Path.Combine(folder, ".metadata", "metadata.json")));
        }

        [Fact]
        public async Task UpdateWIP()
        {
            var context = await StandIn.LoggedIn();
            var guid = (await context.Mods.RegisterWIP("Forest")).Guid;
            var updated = await context.Mods.UpdateWIP(new UpdateWipData { guid = guid, displayName = "Pine Forest", contentFileOrFolderName = "content" });
            Assert.True(updated.Success, updated.Error?.ToString());
            var metadata = File.ReadAllText(Path.Combine(Wips.Folder(context, guid), ".metadata", "metadata.json"));
            Assert.Contains("Pine Forest", metadata);
            // Both the new display name and the content folder name end up in metadata.json.
            Assert.Contains("\"content\"", metadata);
        }

        [Fact]
        public async Task UnregisterWIP()
        {
            var context = await StandIn.LoggedIn();
            var registered = await context.Mods.RegisterWIP("Forest");
            Assert.True((await context.Mods.UnregisterWIP(registered.Guid)).Success);
            // Unregistering deletes the WIP folder from disk as well.
            Assert.False(Directory.Exists(registered.Path));
        }

        [Fact]
        public async Task PublishWIP()
        {
            var context = await StandIn.LoggedIn();
            var guid = await Wips.Ready(context, "Forest");
            var soil = ModsStandIn.NewId();
            await ModsStandIn.PutMod(soil, "Soil", "1");
            var dependencies = new List<ModDependency> { new ModDependency { Id = soil, Type = DependencyType.Mod, Version = "1" } };
            var published = await context.Mods.PublishWIP(new PublishWipData { wipGuid = guid, userModVersion = "1.0", dependencies = dependencies });
            Assert.True(published.Success, published.Error?.ToString());
            var stored = ModsStore.Find(published.ModId.ToString());
            // The stored name is the WIP guid and the backend version is "1", while "Forest" is
            // kept as the display name.
            Assert.Equal((guid, "1", "published", "Forest"), ((string)stored["name"], (string)stored["modVersion"], (string)stored["state"], (string)stored["displayName"]));
            // The screenshot is stored under the guid as a folder, as guid + "/shot.png".
            Assert.Equal(guid + "/shot.png", (string)stored["screenshots"][0]["image"]);
            Assert.True(DateTime.TryParse((string)stored["created"], out _));
            // The size is the content unpacked ("name=Forest" and "map"); the dependency is a requirement.
            var details = (await context.Mods.GetDetails(published.ModId)).Mod;
            // 14 is the 11 bytes of "name=Forest" plus the 3 of "map". The dependency's display
            // name "Soil" comes from the stored mod.
            Assert.Equal((14UL, soil, "Soil", DependencyType.Mod), (details.Size, Assert.Single(details.Dependencies).Id.Value, details.Dependencies[0].DisplayName, details.Dependencies[0].Type));
            Assert.Equal(soil, Assert.Single((await context.Mods.GetAllDependencies(new List<int> { published.ModId })).Dependencies).Id);
            // onlyModsByMe finds only this account's mod, and Single shows it is the one just
            // published.
            Assert.Equal(published.ModId, Assert.Single((await context.Mods.Search(new SearchData { onlyModsByMe = true })).Mods).Id);
            // No guid.zip is left in the WIP folder after publishing.
            Assert.False(File.Exists(Path.Combine(Wips.Folder(context, guid), guid + ".zip")));
        }

        [Fact]
        public async Task PublishNewModVersion()
        {
            var context = await StandIn.LoggedIn();
            var (guid, modId) = await Wips.Published(context);
            var version = await context.Mods.PublishNewModVersion(new PublishUpdateData { WipGuid = guid, UserModVersion = "1.1", Changelog = "More trees" });
            Assert.True(version.Success, version.Error?.ToString());
            // The backend version counts up from 1 to 2, while the user version is the given
            // "1.1".
            Assert.Equal((modId, 2, "1.1"), (version.ModId, version.ModVersion, version.UserModVersion));
            // Find with a version reads that version's record; the changelog text is in its first
            // entry's details.
            Assert.Equal("More trees", (string)ModsStore.Find(modId.ToString(), "2")["changelog"][0]["details"]);
            // Each version has its date and content size, and the changelog entry keeps them.
            var versions = (await context.Mods.GetVersions(modId)).Versions;
            // Both versions are 14 bytes because the content did not change between them.
            Assert.Equal(new[] { ("1", 14UL), ("2", 14UL) }, versions.Select(v => (v.Id, v.Size)));
            Assert.All(versions, v => Assert.NotNull(v.CreatedDate));
            var change = Assert.Single((await context.Mods.GetDetails(modId)).Mod.Changelog);
            // The one changelog entry belongs to version 2, so its release date and size match
            // versions[1].
            Assert.Equal((versions[1].CreatedDate, 14UL), (change.ReleasedDate, change.Size));
        }

        [Fact]
        public async Task UpdatePublishedModVersion()
        {
            var context = await StandIn.LoggedIn();
            var (guid, modId) = await Wips.Published(context);
            // Only DisplayName is set, and "1" names the backend version that is changed in place.
            var updated = await context.Mods.UpdatePublishedModVersion(new PublishUpdateData { WipGuid = guid, DisplayName = "Old Forest" }, "1");
            Assert.True(updated.Success, updated.Error?.ToString());
            Assert.Equal("Old Forest", (string)ModsStore.Find(modId.ToString(), "1")["displayName"]);
        }

        [Fact]
        public async Task Unpublish()
        {
            var context = await StandIn.LoggedIn();
            var (_, modId) = await Wips.Published(context);
            // Another newly logged-in account is refused with ForbiddenAccess before the owner
            // unpublishes.
            Assert.True((await (await StandIn.LoggedIn()).Mods.Unpublish(modId)).Error == NotAuthorized.ForbiddenAccess);
            Assert.True((await context.Mods.Unpublish(modId)).Success);
            // When the owner unpublishes, the record stays but its state becomes removedByUser.
            Assert.Equal("removedByUser", (string)ModsStore.Find(modId.ToString())["state"]);
        }
    }

    // WIP mods made the way a game makes them: registered through the context, with the content
    // folder and images written under the mods root PathFactory gives (<root>/<ns>/mods/WorkInProgress).
    internal static class Wips
    {
        /// <summary>
        /// Combines the context's DiskIORoot and Namespace with the fixed mods path, so a test can
        /// reach a WIP folder knowing only its guid.
        /// </summary>
        public static string Folder(Context context, string guid) =>
            Path.Combine(context.Config.DiskIORoot, context.Namespace, "mods", "WorkInProgress", guid);

        // A registered WIP mod with a content folder of two files, a thumbnail of the given size, a
        // screenshot and a social display name for its author, for a game with ".mod" mod files.
        public static async Task<string> Ready(Context context, string name, int thumbnailBytes = 64, bool looseModFilesSupport = true)
        {
            // The game record sets the ".mod" extension and the looseModFilesSupport flag, with an
            // empty tag list.
            await ModsStandIn.PutGame(context.Namespace, new { name = context.Namespace, id = context.Namespace, extension = ".mod", tags = new object[0], actions = new { looseModFilesSupport } });
            await context.Profile.CreateSocialDisplayName("Author");
            var guid = (await context.Mods.RegisterWIP(name, "Short", "Long")).Guid;
            var folder = Folder(context, guid);
            // The two content files are 11 and 3 bytes; the size of 14 checked after publishing
            // depends on these texts.
            Directory.CreateDirectory(Path.Combine(folder, "content", "maps"));
            File.WriteAllText(Path.Combine(folder, "content", "mod.txt"), "name=" + name);
            File.WriteAllText(Path.Combine(folder, "content", "maps", "a.map"), "map");
            // The thumbnail is zero bytes of the requested length, while the screenshot is always
            // 64 bytes.
            File.WriteAllBytes(Path.Combine(folder, "thumb.png"), new byte[thumbnailBytes]);
            File.WriteAllBytes(Path.Combine(folder, "shot.png"), new byte[64]);
            // UpdateWIP links the content folder and images by the names of the files just written
            // into the WIP folder.
            var updated = await context.Mods.UpdateWIP(new UpdateWipData { guid = guid, contentFileOrFolderName = "content", thumbnailFilename = "thumb.png", screenshotsFilenames = new() { "shot.png" } });
            Assert.True(updated.Success, updated.Error?.ToString());
            return guid;
        }

        public static async Task<(string Guid, int ModId)> Published(Context context)
        {
            var guid = await Ready(context, "Forest");
            // Published with no dependencies and user version "1.0", which the tests see as
            // backend version 1.
            var published = await context.Mods.PublishWIP(new PublishWipData { wipGuid = guid, userModVersion = "1.0" });
            Assert.True(published.Success, published.Error?.ToString());
            return (guid, published.ModId);
        }
    }
}
