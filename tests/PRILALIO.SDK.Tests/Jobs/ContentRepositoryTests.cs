using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using Xunit;

namespace PRILALIO.SDK.Tests.Jobs
{
    [Collection("Backend")]
    public class ContentRepositoryTests
    {
        [Fact]
        public async Task ARepositoryPutOnTheStandInIsReadAndDownloadedThroughItsSignatures()
        {
            var name = "game/mod" + Guid.NewGuid().ToString("N") + "/content.zip";
            await ModsStandIn.PutContent(name, "1", new Dictionary<string, string> { ["a.txt"] = "old" });
            await ModsStandIn.PutContent(name, "2", new Dictionary<string, string> { ["a.txt"] = "alpha", ["sub/b.txt"] = "beta" });
            var context = await StandIn.LoggedIn();
            var requests = new RequestBuilderAndResponseParserFactory(context);
            var validator = new MessageValidator();
            var pgp = new RepoPgpContext(BackendEnvironment.Local, validator);
            pgp.KeyRing.Add((PgpKeyMessage)AsciiArmourParser.GetMessage(await ModsStandIn.RootKey()), true);
            var repository = new RemoteRepository(name, requests, pgp, new FileDownloader(requests, context.FileIO, context.Config.ChunkSize.Value),
                context.PathFactory, new FileIntegrityVerifier(), validator);

            await repository.Initialize();
            var metaData = await repository.GetRepositoryMetaData();
            Assert.Equal(new[] { "1", "2" }, metaData.Content.VersionOrder);
            Assert.Equal(9, metaData.Content.Versions["2"].CompleteSize);
            var complete = await repository.GetCompleteManifest("2");
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, complete.FileEntries.Select(e => e.RelativePath));
            var patch = await repository.GetPatchManifest("2", "-1");
            Assert.Equal("patch.zip", patch.FileEntries.Single().RelativePath);

            var root = TestContext.NewRoot();
            var downloaded = await repository.DownloadFilesInManifest(patch, root);
            Assert.True(downloaded.Success, downloaded.Error?.Details);
            using var zip = ZipFile.OpenRead(Path.Combine(root, "patch.zip"));
            Assert.Equal("n: a.txt\nn: sub/b.txt\n", new StreamReader(zip.GetEntry("operations").Open()).ReadToEnd());
            Assert.Equal("beta", new StreamReader(zip.GetEntry("files/sub/b.txt").Open()).ReadToEnd());
        }
    }
}
