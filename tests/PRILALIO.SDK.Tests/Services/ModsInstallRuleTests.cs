using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Exceptions;
using PRILALIO.SDK.Internal.Events.Internal.Mods;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Tests.Jobs;
using Xunit;

namespace PRILALIO.SDK.Tests.Services
{
    [Collection("Backend")]
    public class ModsInstallRuleTests
    {
        [Fact]
        public async Task AModInSeveralPlaysetsIsDownloadedOnceAndItsFilesStayUntilTheLastUnsubscribe()
        {
            var (context, first) = await Installs.Ready();
            var second = (await context.Mods.CreatePlayset("Second")).PlaysetId;
            var id = await Installs.PutMod("Cedar");
            var downloads = 0;
            // Counts download starts across both subscriptions, so the test can show that the
            // second playset reuses the first download.
            context.Events.Subscribe<ModDownloadStarted>(e => downloads++);

            Assert.True((await context.Mods.Subscribe(id, first)).Success);
            Assert.True((await context.Mods.Subscribe(id, second)).Success);
            // The install folder is read once both subscriptions exist, and it is checked again
            // after each unsubscribe.
            var folder = (await Installs.Installed(context, id)).LocalData.FolderAbsolutePath;
            Assert.Equal(1, downloads);

            // Leaving one playset while another still holds the mod must keep its files on disk.
            Assert.True((await context.Mods.Unsubscribe(id, first)).Success);
            Assert.True(File.Exists(Path.Combine(folder, "mod.txt")));
            // With no playset given, the last subscription goes, and the install folder is deleted
            // with it.
            Assert.True((await context.Mods.Unsubscribe(id)).Success);
            Assert.False(Directory.Exists(folder));
            // Once the mod is gone, leaving the first playset again fails because nothing is
            // subscribed any more.
            Assert.False((await context.Mods.Unsubscribe(id, first)).Success);
        }

        [Fact]
        public async Task UnknownModsAndAMissingPlaysetAreRefused()
        {
            var (context, playset) = await Installs.Ready();

            var unknown = await context.Mods.Subscribe(ModsStandIn.NewId(), playset);
            Assert.False(unknown.Success);
            Assert.Equal(Errors.NotFound.NoMod, (await context.Mods.Subscribe("Nowhere", playset)).Error.SubCategory);
            // Leaving out the playset is refused as a missing parameter even for a mod that
            // exists.
            Assert.Equal(Errors.InvalidInput.MissingParameter, (await context.Mods.Subscribe(await Installs.PutMod("Lime"))).Error.SubCategory);
            // None of the refused calls may leave an entry in the playset.
            Assert.Empty(await Installs.InPlayset(context, playset));
        }

        [Fact]
        public async Task ARepositoryWhoseKeyNoTrustedRootCertifiedIsRefused()
        {
            var (context, _) = await Installs.Ready();
            var repository = "rules/" + ModsStandIn.NewId();
            await ModsStandIn.PutContent(repository, "1", new Dictionary<string, string> { ["mod.txt"] = "one" });
            var executor = await CheckingExecutor(context, trustStandInRoot: false);

            var metaData = await executor.GetRepositoryMetaData(repository);

            Assert.False(metaData.Success);
            Assert.Contains("that is not in keyring", metaData.Error.Details);
        }

        [Fact]
        public async Task ExecutorInstallsOnceReplacesAnInstallWithoutADirectPatchAndRefusesUnknownVersions()
        {
            var (context, _) = await Installs.Ready();
            var repository = "rules/" + ModsStandIn.NewId();
            await ModsStandIn.PutContent(repository, "1", new Dictionary<string, string> { ["mod.txt"] = "one", ["maps/a.map"] = "map" });
            var executor = await CheckingExecutor(context, trustStandInRoot: true);
            // The install folder does not exist yet, so the first install has to create it.
            var folder = Path.Combine(TestContext.NewRoot(), "app");

            var metaData = (await executor.GetRepositoryMetaData(repository)).RepositoryMetaData;
            Assert.True((await executor.InstallToFolder(metaData, repository, "app", folder)).Success);
            // The installed version is recorded under .cpatch/app/version, and the later install
            // and size calls compare against it.
            Assert.Equal("1", File.ReadAllText(Path.Combine(folder, ".cpatch", "app", "version")));
            File.Delete(Path.Combine(folder, "mod.txt"));
            // Asking again for version "1", which is already installed, does not repair the
            // deleted mod.txt, so an install of the current version changes nothing on disk.
            Assert.True((await executor.InstallToFolder(metaData, repository, "app", folder, "1")).Success);
            Assert.False(File.Exists(Path.Combine(folder, "mod.txt")));
            // From version 1 to version 1 there is nothing to fetch, so the patch size is 0.
            Assert.Equal(0, (await executor.CalculateSizeOfPatch(metaData, "app", folder, "1")).PatchSize);

            await ModsStandIn.PutContent(repository, "2", new Dictionary<string, string> { ["mod.txt"] = "two" });
            metaData = (await executor.GetRepositoryMetaData(repository)).RepositoryMetaData;
            // From version 1 to version 2 only mod.txt changes, to "two"; the expected 3 matches
            // those three bytes, and the deleted maps/a.map adds nothing.
            Assert.Equal(3, (await executor.CalculateSizeOfPatch(metaData, "app", folder, "2")).PatchSize);
            // With no version given the install goes to the latest one, 2, and the old install is
            // replaced, which is why maps/a.map, present only in version 1, disappears.
            Assert.True((await executor.InstallToFolder(metaData, repository, "app", folder)).Success);
            Assert.Equal("two", File.ReadAllText(Path.Combine(folder, "mod.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "maps", "a.map")));

            // Version 9 was never published, so both installing it and sizing a patch to it fail.
            var unknown = await executor.InstallToFolder(metaData, repository, "app", folder, "9");
            Assert.Equal("Going from version 2 to version 9 is not supported", unknown.Error.Details);
            Assert.Equal(Errors.InternalError.PlatypatchError, (await executor.CalculateSizeOfPatch(metaData, "app", folder, "9")).Error.SubCategory);
            // A clean uninstall removes the whole folder, not just the files the install tracked.
            Assert.True((await executor.Uninstall(folder, "app", clean: true)).Success);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public async Task PatchOperationsRunInOrderAndABinaryPatchIsRefused()
        {
            var root = TestContext.NewRoot();
            var zipPath = Path.Combine(root, "patch.zip");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // One operation per line, each a letter and a path; the files/ entries carry the
                // content for the "n" lines.
                Write(zip, "operations", "c: maps\nn: maps/b.map\nd: old.txt\np: big.bin\nn: late.txt\n");
                Write(zip, "files/maps/b.map", "b");
            }
            var folder = Path.Combine(root, "app");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "old.txt"), "old");
            var context = await TestContext.Create(root);

            // The factory reads the zip from zipPath, and disposing patch releases it when the
            // test ends.
            using var patch = new PatchManagerFactory(context.FileIO).Create(zipPath);
            var operations = await patch.GetOperations();
            // c, n, d and p map to CreateDirectory, New, Delete and Patch, and the list keeps the
            // order of the lines.
            Assert.Equal(new[] { PatchOperationType.CreateDirectory, PatchOperationType.New, PatchOperationType.Delete, PatchOperationType.Patch, PatchOperationType.New },
                operations.Select(o => o.Type));
            // The binary patch step throws, but the three steps before it have already been
            // applied and late.txt, listed after it, is not created.
            await Assert.ThrowsAsync<PlatypatchException>(() => patch.ApplyOperations(operations, null, folder));
            Assert.Equal("b", File.ReadAllText(Path.Combine(folder, "maps", "b.map")));
            Assert.False(File.Exists(Path.Combine(folder, "old.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "late.txt")));
        }

        // An executor that checks every signature with MessageValidator, against a key ring of the
        // Sandbox root key and, when trusted, the stand-in's root key.
        private static async Task<Executor> CheckingExecutor(Context context, bool trustStandInRoot)
        {
            // The same MessageValidator goes to both the PGP context and the remote repository
            // factory, so every signature check uses one validator.
            var requests = new RequestBuilderAndResponseParserFactory(context);
            var validator = new MessageValidator();
            var pgp = new RepoPgpContext(BackendEnvironment.Sandbox, validator);
            if (trustStandInRoot)
                pgp.KeyRing.Add((PgpKeyMessage)AsciiArmourParser.GetMessage(await ModsStandIn.RootKey()), true);
            // Downloads go in chunks of the context's configured ChunkSize, and the same FileIO
            // serves the downloader, the local repository manager and the patch manager.
            return new Executor(new RemoteRepositoryFactory(requests, pgp, new FileDownloader(requests, context.FileIO, context.Config.ChunkSize.Value),
                context.PathFactory, new FileIntegrityVerifier(), validator), new LocalRepoManagerFactory(context.FileIO), context.FileIO, new PatchManagerFactory(context.FileIO), context.PathFactory);
        }

        /// <summary>
        /// Writes text as a UTF-8 zip entry; the entry stream is disposed before the next entry is
        /// created, which ZipArchive needs in create mode.
        /// </summary>
        private static void Write(ZipArchive zip, string name, string text)
        {
            using var entry = zip.CreateEntry(name).Open();
            entry.Write(Encoding.UTF8.GetBytes(text));
        }
    }
}
