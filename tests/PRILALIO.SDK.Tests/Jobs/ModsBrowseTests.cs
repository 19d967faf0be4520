using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.Backend;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.Mods;
using PRILALIO.SDK.Internal.Service.Mods.Enums;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Jobs
{
    [Collection("Backend")]
    public class ModsBrowseTests
    {
        /// <summary>
        /// Gives a game namespace unique to the call.
        /// </summary>
        private static string NewNamespace() => "mods-" + Guid.NewGuid().ToString("N");

        [Fact]
        public async Task SearchFiltersSortsAndPages()
        {
            var ns = NewNamespace();
            int a = ModsStandIn.NewId(), b = ModsStandIn.NewId(), c = ModsStandIn.NewId();
            await ModsStandIn.PutMod(a, "Cedar", "1", new { game = ns, tags = new[] { "maps" } });
            await ModsStandIn.PutMod(b, "Alder", "1", new { game = ns, tags = new[] { "maps", "ui" } });
            await ModsStandIn.PutMod(c, "Birch", "1", new { game = ns, tags = new[] { "ui" } });
            var mods = (await StandIn.LoggedIn(ns)).Mods;

            // Worked: tag "maps" matches Cedar (a) and Alder (b), but not Birch (c). Ascending by
            // display name gives Alder, then Cedar, so page 2 of size 1 is Cedar.
            var found = await mods.Search(new SearchData { tags = new List<string> { "maps" }, sortBy = SortMethod.DisplayName, orderBy = SearchOrder.Ascending, page = 2, pageSize = 1 });

            Assert.True(found.Success, found.Error?.Details);
            // TotalCount counts every match, 2, not just the one mod on the page.
            Assert.Equal(2, found.TotalCount);
            Assert.Equal((a, "Cedar"), (Assert.Single(found.Mods).Id, found.Mods[0].Name));
        }

        [Fact]
        public async Task GetDetailsByIdVersionModAndName()
        {
            var id = ModsStandIn.NewId();
            await ModsStandIn.PutMod(id, "Oak", "1");
            // Version 2 carries a changelog whose single entry describes version 1.
            await ModsStandIn.PutMod(id, "Oak", "2", new { changelog = new[] { new { modVersion = 1, released = "2026-01-02T00:00:00Z", details = "first" } } });
            var mods = (await StandIn.LoggedIn()).Mods;

            var latest = await mods.GetDetails(id);
            Assert.True(latest.Success, latest.Error?.Details);
            // With no version asked for, the latest is returned: version "2", latest "2", and the
            // changelog entry "first".
            Assert.Equal(("2", "2", "first"), (latest.Mod.Version, latest.Mod.LatestVersion, Assert.Single(latest.Mod.Changelog).Details));
            Assert.Equal("1", (await mods.GetDetails(id, "1")).Mod.Version);
            // A Mod carrying an id and a version is looked up like the id-and-version overload.
            Assert.Equal("1", (await mods.GetDetails(new Mod { Id = id, Version = "1" })).Mod.Version);
            // By name (or by a mod without id) only the local cache is asked.
            Assert.Equal(NotFound.NoMod, (await mods.GetDetails(new Mod { Name = "Oak" })).Error.SubCategory);
        }

        [Fact]
        public async Task GetVersionsListsEveryVersionWithItsSize()
        {
            var id = ModsStandIn.NewId();
            // The size string with a thousands comma is added first, under version 2.
            await ModsStandIn.PutMod(id, "Elm", "2", new { metadata = new { size_in_memory = "2,048" } });
            await ModsStandIn.PutMod(id, "Elm", "1", new { metadata = new { size_in_memory = "1024" } });

            var versions = await (await StandIn.LoggedIn()).Mods.GetVersions(id);

            Assert.True(versions.Success, versions.Error?.Details);
            // Versions come back in ascending order whichever order they were added. "1024" reads
            // as 1024, while "2,048" comes back as 0.
            Assert.Equal(new[] { ("1", 1024UL), ("2", 0UL) }, versions.Versions.Select(v => (v.Id, v.Size)));
        }

        [Fact]
        public async Task FeaturedListsGroupTheGamesMods()
        {
            var ns = NewNamespace();
            int a = ModsStandIn.NewId(), b = ModsStandIn.NewId();
            // Ash sits in two featured lists, Picks and New, and Yew only in Picks.
            await ModsStandIn.PutMod(a, "Ash", "1", new { game = ns, featuredIn = new[] { "Picks", "New" } });
            await ModsStandIn.PutMod(b, "Yew", "1", new { game = ns, featuredIn = new[] { "Picks" } });

            // Worked: the game has two lists, so with limit 1 page 2 holds a single list, Picks,
            // and Count still reports 2.
            var featured = await (await StandIn.LoggedIn(ns)).Mods.GetFeaturedModsLists(page: 2, limit: 1);

            Assert.True(featured.Success, featured.Error?.Details);
            Assert.Equal((2, 2, 1), (featured.Count, featured.Page, featured.Limit));
            var list = Assert.Single(featured.Lists);
            Assert.Equal("Picks", list.DisplayName);
            // The Picks list must hold both mods, Ash before Yew.
            Assert.Equal(new[] { "Ash", "Yew" }, list.Mods.Select(m => m.Name));
        }

        [Fact]
        public async Task GetGameDataReadsTheNamespacesGame()
        {
            var ns = NewNamespace();
            // The game record carries a secret field as well as the ones the test checks.
            await ModsStandIn.PutGame(ns, new
            {
                name = "Forest", id = ns, extension = ".zip", secret = "unasked",
                tags = new[] { new { id = "maps", displayName = "Maps" } },
                actions = new { rate = true, looseModFilesSupport = true }
            });

            var game = await (await StandIn.LoggedIn(ns)).Mods.GetGameData();

            Assert.True(game.Success, game.Error?.Details);
            // Tags are keyed by tag id, and each holds its display name.
            Assert.Equal(("Forest", ".zip", "Maps"), (game.Name, game.Extension, game.Tags["maps"].DisplayName));
            // Publish is absent from the seeded actions and reads as false.
            Assert.Equal((true, true, false), (game.Actions.Rate, game.Actions.LooseModFilesSupport, game.Actions.Publish));
        }

        [Fact]
        public async Task RatingsAreKeptPerAccountAndAveraged()
        {
            var id = ModsStandIn.NewId();
            await ModsStandIn.PutMod(id, "Pine", "1");
            // Two separate logins, so the two ratings come from different accounts.
            var first = (await StandIn.LoggedIn()).Mods;
            var second = (await StandIn.LoggedIn()).Mods;

            // Worked: first rating 4 gives an average of 4. The second account's 1 gives (4 + 1) /
            // 2 = 2.5, which the reply reports as 3.
            Assert.Equal(4, (await first.Rate(id, 4)).AverageRating);
            Assert.Equal(3, (await second.Rate(id, 1)).AverageRating);

            // Each account's own rating is kept: the first still reads 4.
            Assert.Equal(4, (await first.GetUserRating(id)).Rating);
            var details = (await first.GetDetails(id)).Mod;
            // The details show the same average, 3, over 2 ratings.
            Assert.Equal((3, 2), (details.Rating, details.RatingsTotal));
            // A rating of 6 is refused as invalid format.
            Assert.True((await first.Rate(id, 6)).Error == InvalidInput.InvalidFormat);
        }

        [Fact]
        public async Task ReportReachesTheBackend()
        {
            var id = ModsStandIn.NewId();
            await ModsStandIn.PutMod(id, "Fir", "1");

            Assert.True((await (await StandIn.LoggedIn()).Mods.Report(id, ReportReason.Spam, "ads")).Success);

            // The report is read back from ModsStore.Reports on the backend side: mod id as a
            // string, reason as lowercase "spam", and the description.
            Assert.Contains(ModsStore.Reports, r => (string)r["modId"] == id.ToString() && (string)r["reason"] == "spam" && (string)r["description"] == "ads");
        }

        [Fact]
        public async Task GetAllDependenciesFollowsRequirements()
        {
            // Chain of requirements: a needs b, and b needs c.
            int a = ModsStandIn.NewId(), b = ModsStandIn.NewId(), c = ModsStandIn.NewId();
            await ModsStandIn.PutMod(c, "Root", "1", new { metadata = new { size_in_memory = "7" } });
            await ModsStandIn.PutMod(b, "Trunk", "1", new { requirements = new[] { new { id = c.ToString(), productType = "MOD", name = "Root", version = 1 } } });
            await ModsStandIn.PutMod(a, "Leaf", "1", new { requirements = new[] { new { id = b.ToString(), productType = "MOD", name = "Trunk", version = 1 } } });

            // Worked: asking for a alone gives b with load order 1 and size 0 (no size metadata),
            // then c with load order 2 and size 7. The requested mod itself is not in the result.
            var dependencies = await (await StandIn.LoggedIn()).Mods.GetAllDependencies(new List<int> { a });

            Assert.True(dependencies.Success, dependencies.Error?.Details);
            Assert.Equal(new[] { (b, "Trunk", 1, 0UL), (c, "Root", 2, 7UL) },
                dependencies.Dependencies.Select(d => (d.Id.Value, d.DisplayName, d.LoadOrder, d.Size)));
        }

        [Fact]
        public async Task GetDependencyCandidatesSearchesTheGamesOtherMods()
        {
            var ns = NewNamespace();
            int a = ModsStandIn.NewId(), b = ModsStandIn.NewId(), c = ModsStandIn.NewId();
            await ModsStandIn.PutMod(a, "Lib Core", "1", new { game = ns });
            await ModsStandIn.PutMod(b, "Lib Extra", "1", new { game = ns });
            await ModsStandIn.PutMod(c, "Textures", "1", new { game = ns });

            // Of the game's other mods, Lib Core and Lib Extra match "lib"; with 1 as the last
            // argument only Lib Core comes back.
            var candidates = await (await StandIn.LoggedIn(ns)).Mods.GetDependencyCandidates(c, "lib", 1);

            Assert.True(candidates.Success, candidates.Error?.Details);
            Assert.Equal((a, "Lib Core"), (Assert.Single(candidates.Dependencies).Id, candidates.Dependencies[0].DisplayName));
        }

        [Fact]
        public async Task GetThirdPartyProfilesHasNoProviderOnThisPlatform()
        {
            var mods = (await StandIn.LoggedIn()).Mods;

            // A numeric id finds no profile provider and returns NoProfile.
            Assert.Equal(NotFound.NoProfile, (await mods.GetThirdPartyProfiles(new[] { "76561198000000000" })).Error.SubCategory);
            // A non-numeric id throws FormatException instead of returning an error, so the ids
            // are parsed as numbers.
            await Assert.ThrowsAsync<FormatException>(() => mods.GetThirdPartyProfiles(new[] { "abc" }));
        }

        [Fact]
        public async Task BrowseJobsRefuseWhatTheyCannotServe()
        {
            // This context never logs in.
            var context = await TestContext.Create();
            var mods = context.Mods;
            Assert.Equal(InvalidState.NotLoggedIn, (await mods.Rate(1, 5)).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await mods.GetUserRating(1)).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await mods.Report(1, ReportReason.Other)).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await mods.GetFeaturedModsLists()).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await mods.GetDependencyCandidates(1)).Error.SubCategory);
            // Search fails with NotLoggedIn only because onlyModsByMe is set.
            Assert.Equal(InvalidState.NotLoggedIn, (await mods.Search(new SearchData { onlyModsByMe = true })).Error.SubCategory);

            // A mod the backend names with an id that is no number (-1 once parsed); the context's
            // GetDetails then falls back to the local cache, which has no such mod.
            await ModsStandIn.PutMod(-1, "Broken", "1");
            // The backend service is called directly, without the context's fallback, so the
            // unusable id surfaces as UnexpectedResponseError.
            Assert.Equal(InvalidNetworkResponse.UnexpectedResponseError, (await new ModsBackendApiService(context).GetDetails(-1)).Error.SubCategory);
            Assert.Equal(NotFound.NoMod, (await mods.GetDetails(-1)).Error.SubCategory);
            // No version at all means no such mod.
            Assert.Equal(NotFound.NoMod, (await mods.GetVersions(ModsStandIn.NewId())).Error.SubCategory);
            // No game record: the GraphQL errors become the message.
            var ns = NewNamespace();
            // The context is built directly for Linux on the Local backend, with a new namespace
            // that has no game record put for it.
            var game = await (await Context.Create(Platform.Linux, ns, new Config { Environment = BackendEnvironment.Local, DiskIORoot = TestContext.NewRoot() })).Mods.GetGameData();
            // The error details name the namespace that has no game.
            Assert.Equal((InternalError.InternalError, "No game " + ns), (game.Error.SubCategory, game.Error.Details));
        }
    }
}
