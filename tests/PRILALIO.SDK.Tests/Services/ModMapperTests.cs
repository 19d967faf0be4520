/*
 * Unit tests of the extension methods that turn mod backend responses into SDK models and SDK data
 * into requests. Details builds a fully populated ModDetailsResponse, and a test can pass a lambda
 * to change single fields before ToModDetails runs. The tests cover state strings, tag, size and
 * dependency parsing, where nulls are kept, search requests, publish dependencies, screenshot
 * removal, subscription dates, and local and playset mods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Mods.Enums;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.Mods.Response;
using Xunit;

namespace PRILALIO.SDK.Tests.Services
{
    // The mapping rules of ModMapper and PlaysetMapper that the mods jobs rest on.
    public class ModMapperTests
    {
        /// <summary>
        /// change runs after all defaults are set, so a test can null or replace one field without
        /// rebuilding the response.
        /// </summary>
        private static ModDetailsResponse Details(Action<ModDetailsResponse> change = null)
        {
            var response = new ModDetailsResponse
            {
                modId = "12", modVersion = "3", state = "disabledByManager", tags = new List<string> { "maps" },
                metadata = new Dictionary<string, string> { ["size_in_memory"] = "1,500" },
                requirements = new List<RequirementResponse>
                {
                    new RequirementResponse { id = "7", productType = "mod", name = "Base", version = 2 },
                    new RequirementResponse { id = "9", productType = "DLC", name = "Pack", version = 1 },
                    new RequirementResponse { id = "x", productType = "tool", name = "Other", version = 0 },
                },
                changelog = new List<ChangeResponse> { new ChangeResponse { modVersion = 1 }, new ChangeResponse { modVersion = 2 } },
                installedActivationSets = new List<PlaysetResponse>(),
                screenshots = new List<ScreenshotResponse>(),
                actions = new ActionsResponse { canRate = true, activationSets = true },
                forumLink = "https://forum/1",
                thirdPartyLinks = new[] { new ThirdPartyLinksResponse { platform = "XBOX", thirdPartyId = "x1" } },
            };
            change?.Invoke(response);
            return response;
        }

        [Fact]
        public void DetailsMapStateTagsSizeDependenciesAndLinks()
        {
            var mod = Details().ToModDetails();

            // "12" parses to id 12, "disabledByManager" maps to Disabled, the size string "1,500"
            // parses to 1500 with its separator, and LatestVersion is modVersion.
            Assert.Equal((12, ModState.Disabled, 1500UL, "3"), (mod.Id, mod.State, mod.Size, mod.LatestVersion));
            // Each tag string becomes a tag whose Id and DisplayName are both that string.
            Assert.Equal(("maps", "maps"), (Assert.Single(mod.Tags).Id, mod.Tags[0].DisplayName));
            // "mod" and "DLC" map to Mod and Dlc, while "tool" becomes Unknown. The non-numeric id
            // "x" becomes -1, and int versions become strings.
            Assert.Equal(new[] { (7, DependencyType.Mod, "2"), (9, DependencyType.Dlc, "1"), (-1, DependencyType.Unknown, "0") },
                mod.Dependencies.Select(d => (d.Id.Value, d.Type, d.Version)));
            // The single forumLink becomes a one-element ForumLinks.
            Assert.Equal(new[] { "https://forum/1" }, mod.ForumLinks);
            // canRate maps to Rate and activationSets to Playsets. Edit stays false because the
            // reply has no flag for it.
            Assert.Equal((true, true, false), (mod.Actions.Rate, mod.Actions.Playsets, mod.Actions.Edit));
            // The platform string "XBOX" maps to its Provider value.
            Assert.Equal((Provider.XboxLive, "x1"), (Assert.Single(mod.ThirdPartyProfiles).Provider, mod.ThirdPartyProfiles[0].Id));
            // With no external links the list is empty, not null, unlike Tags below.
            Assert.Empty(mod.ExternalLinks);
        }

        [Fact]
        public void DetailsKeepNullsWhereTheReplyHasNone()
        {
            var mod = Details(r => { r.tags = null; r.state = "unheardOf"; r.thirdPartyLinks = new ThirdPartyLinksResponse[0]; r.metadata.Clear(); r.forumLinks = new[] { "a", "b" }; }).ToModDetails();

            Assert.Null(mod.Tags);
            // An empty thirdPartyLinks array gives a null ThirdPartyProfiles, not an empty list.
            Assert.Null(mod.ThirdPartyProfiles);
            Assert.Equal((ModState.Unknown, 0UL), (mod.State, mod.Size));
            // When forumLinks is present it replaces the default forumLink: only "a" and "b"
            // remain.
            Assert.Equal(new[] { "a", "b" }, mod.ForumLinks);
            Assert.Equal(ModState.Unknown, Details(r => r.state = null).ToModDetails().State);
            // The lists the mapper reads without a check must be there.
            Assert.Throws<NullReferenceException>(() => Details(r => r.requirements = null).ToModDetails());
        }

        [Fact]
        public void SearchHitsAndSearchRequests()
        {
            // A non-empty installed timestamp sets IsSubscribed. preferredVersion becomes Version,
            // and modVersion becomes LatestVersion.
            var hit = new SearchModResponse { modId = "4", modVersion = "6", preferredVersion = "5", installed = "2026-03-04T05:06:07Z", state = "published", metadata = new Dictionary<string, string>() }.ToModSearch();
            Assert.Equal((4, "6", "5", true, ModState.Published), (hit.Id, hit.LatestVersion, hit.Version, hit.IsSubscribed, hit.State));
            // The date is compared in UTC because the parsed value may be in local time.
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc), hit.SubscriptionDate?.ToUniversalTime());
            Assert.False(new SearchModResponse { metadata = new Dictionary<string, string>() }.ToModSearch().IsSubscribed);

            // Search fields become strings: Rating becomes "rating", Descending "desc", Removed
            // "removedByUser". The arguments fill gameNames with "ns" and osList with "linux", and
            // arch is "Any".
            var request = new SearchData { searchQuery = "q", sortBy = SortMethod.Rating, orderBy = SearchOrder.Descending, states = new List<ModState> { ModState.Removed } }
                .ToSearchRequest("ns", "linux");
            Assert.Equal(new[] { "linux", "ns", "Any", "rating", "desc", "removedByUser" },
                request.osList.Concat(request.gameNames).Append(request.arch).Append(request.sortBy).Append(request.orderBy).Concat(request.states));
            // Fields the search data does not set stay null, and includeDependants is false.
            Assert.Equal((null, null, false, null), (request.requiredVersion, request.onlyInstalled, request.includeDependants, request.tags));
        }

        [Fact]
        public void PublishDependenciesSendTagsByNameAndVersionsOnlyForMods()
        {
            var sent = new List<ModDependency>
            {
                new ModDependency { Type = DependencyType.Tag, DisplayName = "maps", Id = 1, Version = "9" },
                new ModDependency { Type = DependencyType.Mod, Id = 42, Version = "3" },
                new ModDependency { Type = DependencyType.Dlc, Id = 5, Version = "2" },
            }.ToRequestDependencies();

            // A tag is sent by DisplayName with no version. A mod sends its id and version. A DLC
            // sends its id with the version dropped.
            Assert.Equal(new[] { ("TAG", "maps", (string)null), ("MOD", "42", "3"), ("DLC", "5", null) }, sent.Select(d => (d.type, d.value, d.version)));
            // A null dependency list gives an empty request list rather than null or an exception.
            Assert.Empty(((List<ModDependency>)null).ToRequestDependencies());
        }

        [Fact]
        public void AnUpdateWithNoLocalScreenshotsRemovesTheServersOnes()
        {
            var mod = new Mod { Id = 12, LocalData = new LocalData { ScreenshotsFilenames = null } };
            var details = new ModDetails { Screenshots = new List<Screenshot> { new Screenshot { Image = "https://cdn/12/a.png" } } };
            Assert.Equal(new[] { "a.png" }, new PublishUpdateData().ToPublishUpdateRequest(mod, details, false).screenshotsToRemove);
        }

        [Fact]
        public void ModsTakeTheirEarliestSubscriptionAndLocalKind()
        {
            var details = new ModDetails { Id = 3, Playsets = new List<PlaysetInMod> { new PlaysetInMod { SubscribedDate = new DateTime(2026, 1, 10) }, new PlaysetInMod { SubscribedDate = new DateTime(2026, 1, 3) } } };
            // Of the playset subscription dates January 10 and January 3, the earliest, January 3,
            // becomes InstalledDate.
            Assert.Equal(new DateTime(2026, 1, 3), details.ToMod().InstalledDate);
            // The int version 3 becomes the string "3", and id 8 is kept.
            Assert.Equal(("3", 8), (new SubscribeModResponse { id = 8, version = 3 }.ToModSubscribed().Version, new SubscribeModResponse { id = 8, version = 3 }.ToModSubscribed().Id));

            var wip = new PlaysetWipModMetaData { Id = "guid" }.ToMod();
            var unmanaged = new PlaysetUnmanagedModMetaData { Path = "/mods/x" }.ToMod();
            // A work-in-progress mod is named by its Id and an unmanaged one by its Path, each
            // with the matching LocalType.
            Assert.Equal(("guid", LocalType.WorkInProgress), (wip.Name, wip.LocalData.LocalType));
            Assert.Equal(("/mods/x", LocalType.Unmanaged), (unmanaged.Name, unmanaged.LocalData.LocalType));
        }

        [Fact]
        public void PlaysetModsPreferTheChosenVersion()
        {
            var chosen = new ModInPlaysetResponse { modId = 2, preferredVersion = 3, latestVersion = "5", tags = new[] { "ui" }, state = "rejectedVirus", thirdPartyLinks = new[] { new ThirdPartyLinksResponse { platform = "psn" } } }.ToPlaysetMod();
            // preferredVersion 3 wins over latestVersion "5". "rejectedVirus" maps to Rejected,
            // and lower-case "psn" maps to its Provider value.
            Assert.Equal(("3", ModState.Rejected, "ui", Provider.PSN), (chosen.Version, chosen.State, Assert.Single(chosen.Tags).DisplayName, Assert.Single(chosen.ThirdPartyProfiles).Provider));

            // With no preferredVersion, Version falls back to latestVersion "5". Missing tags and
            // links stay null.
            var latest = new ModInPlaysetResponse { latestVersion = "5" }.ToPlaysetMod();
            Assert.Equal(("5", ModState.Unknown), (latest.Version, latest.State));
            Assert.Null(latest.Tags);
            Assert.Null(latest.ThirdPartyProfiles);

            var unmanaged = new PlaysetUnmanagedModMetaData { Path = "/mods/x", LoadOrder = 2 }.ToPlaysetMod(new Mod { DisplayName = "ignored" });
            // An unmanaged playset mod takes both Id and DisplayName from its Path, ignoring the
            // passed Mod's DisplayName, and keeps LoadOrder 2.
            Assert.Equal(("/mods/x", "/mods/x", 2), (unmanaged.Id, unmanaged.DisplayName, unmanaged.LoadOrder));
        }
    }
}
