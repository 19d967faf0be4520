/*
 * Converts between the mod service's request/response shapes and the app-side mod models, in both
 * directions. Response mappers turn subscribed, detailed and searched mods into ModDetails,
 * ModSearch and PlaysetInMod values, each building tags, third-party profiles and nested lists the
 * same way. Request mappers merge user input (PublishWipData or PublishUpdateData) with the local
 * IMod and, for updates, the server's current ModDetails, to build publish, update, new-version
 * and patch payloads. The small link and dependency helpers at the top are shared by both
 * directions, and a few converters move data between Mod, ModDetails and playset metadata without
 * any service call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.Mods.Request;
using PRILALIO.SDK.Internal.Service.Mods.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK.Internal.Mapper
{
    /// <summary>
    /// Stateless extension methods; every method builds and returns new objects and keeps no state
    /// between calls.
    /// </summary>
    internal static class ModMapper
    {
        /// <summary>
        /// Maps app links to request links one to one; a null input gives an empty list rather than
        /// null, so callers can chain ToArray safely.
        /// </summary>
        internal static List<ExternalLinkRequest> ToExternalLinkRequest(this List<ExternalLink> externalLinks)
        {
            var result = new List<ExternalLinkRequest>();

            // Guards the null case so publish requests send an empty array of links instead of
            // failing.
            if (externalLinks is not null)
            {
                foreach (var link in externalLinks)
                {
                    result.Add(new ExternalLinkRequest
                    {
                        type = link.Type,
                        url = link.URL
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Reverse of ToExternalLinkRequest: maps service link replies to app links, and a null
        /// input also gives an empty list.
        /// </summary>
        internal static List<ExternalLink> ToExternalLink(this List<ExternalLinkResponse> externalLinksRequest)
        {
            var result = new List<ExternalLink>();

            if (externalLinksRequest is not null)
            {
                foreach (var link in externalLinksRequest)
                {
                    result.Add(new ExternalLink
                    {
                        Type = link.type,
                        URL = link.url
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Builds publish dependencies; the value sent depends on the dependency type, and a null
        /// list gives an empty one.
        /// </summary>
        internal static List<PublishDependencyRequest> ToRequestDependencies(this List<ModDependency> dependencies)
        {
            var result = new List<PublishDependencyRequest>();

            if (dependencies is not null)
            {
                foreach (var dependency in dependencies)
                {
                    // Tag dependencies are sent by their display name and every other type by its
                    // numeric Id as text; only Mod dependencies carry a version, so a tag named
                    // "maps" sends value "maps" with a null version, while a mod with Id 42 and
                    // Version "3" sends "42" and "3".
                    result.Add(new PublishDependencyRequest
                    {
                        type = dependency.Type.ToDependencyTypeString(),
                        value = dependency.Type == DependencyType.Tag ? dependency.DisplayName : dependency.Id.ToString(),
                        version = dependency.Type == DependencyType.Mod ? dependency.Version : null
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Builds details for a subscribed mod from the subscription listing; the playset and link
        /// lists start empty and third-party profiles are set only when the reply has some.
        /// </summary>
        internal static ModDetails ToModDetails(this SubscribedModResponse subscribedMod, ILogger logger = null,
            FlowData fd = null)
        {
            // Tags arrive as plain strings, so each becomes a ModTag whose Id and DisplayName are
            // the same text; a null tag array leaves Tags null, not empty.
            var modDetails = new ModDetails
            {
                Id = subscribedMod.modId.ParseIntOrDefault(),
                Name = subscribedMod.name,
                DisplayName = subscribedMod.displayName,
                ShortDescription = subscribedMod.shortDescription,
                RequiredGameVersion = subscribedMod.requiredVersion,
                LatestVersion = subscribedMod.latestVersion,
                Version = subscribedMod.preferredVersion,
                ThumbnailPath = subscribedMod.displayImagePath,
                RepositoryPath = subscribedMod.repositoryPath,
                Tags = subscribedMod.tags?.Select(t => new ModTag
                {
                    Id = t,
                    DisplayName = t
                }).ToList(),
                Size = subscribedMod.metadata.ParseSizeInMemory(subscribedMod.modId.ParseIntOrDefault(), logger, fd),
                LatestUpdate = subscribedMod.latestUpdate.ParseDateTime("ModMapper.SubscribedModResponse.ToModDetails",
                    "latestUpdate", "ModMapper", logger, fd),
                State = subscribedMod.state.GetModState(),
                Playsets = new List<PlaysetInMod>(),
                ExternalLinks = new List<ExternalLink>()
            };

            // The property pattern matches only a non-null array with at least one entry, so a
            // null or empty thirdPartyLinks leaves ThirdPartyProfiles unassigned here.
            if (subscribedMod.thirdPartyLinks is { Length: > 0 })
            {
                modDetails.ThirdPartyProfiles = new List<ThirdPartyProfile>();

                foreach (var tpLink in subscribedMod.thirdPartyLinks)
                {
                    modDetails.ThirdPartyProfiles.Add(new ThirdPartyProfile
                    {
                        Provider = tpLink.platform.GetProvider(),
                        Id = tpLink.thirdPartyId,
                        DisplayName = tpLink.thirdPartyDisplayName
                    });
                }
            }

            return modDetails;
        }

        /// <summary>
        /// Maps the playset part of one subscription reply row: its activation set, enabled flag,
        /// load order, install date and preferred version.
        /// </summary>
        internal static PlaysetInMod ToPlaysetInMod(this SubscribedModResponse subscribedMod, ILogger logger = null,
            FlowData fd = null)
        {
            return new PlaysetInMod
            {
                PlaysetId = subscribedMod.activationSetId,
                Name = subscribedMod.activationSetName,
                ModIsEnabled = subscribedMod.enabled,
                LoadOrder = subscribedMod.activationOrder,
                SubscribedDate = subscribedMod.installed.ParseDateTime("GetAllSubscribed", "installed",
                    "ModsBackendApiService", logger, fd),
                Version = subscribedMod.preferredVersion
            };
        }

        /// <summary>
        /// Builds full mod details from the details reply, including dependencies, changelog,
        /// playsets, screenshots, allowed actions and third-party profiles.
        /// </summary>
        internal static ModDetails ToModDetails(this ModDetailsResponse modDetailsResponse, ILogger logger = null,
            FlowData fd = null)
        {
            var modDetails = new ModDetails
            {
                Id = modDetailsResponse.modId.ParseIntOrDefault(),
                Name = modDetailsResponse.name,
                DisplayName = modDetailsResponse.displayName,
                ShortDescription = modDetailsResponse.shortDescription,
                LongDescription = modDetailsResponse.longDescription,
                RepositoryPath = modDetailsResponse.repositoryPath,
                Author = modDetailsResponse.author,
                RequiredGameVersion = modDetailsResponse.requiredVersion,
                LatestVersion = (modDetailsResponse.changelog.Count() + 1).ToString(),
                Background = modDetailsResponse.background,
                Tags = modDetailsResponse.tags?.Select(t => new ModTag
                {
                    Id = t,
                    DisplayName = t
                }).ToList(),
                Rating = modDetailsResponse.rating,
                RatingsTotal = modDetailsResponse.ratingsTotal,
                ForumLinks = modDetailsResponse.forumLinks ?? new[] { modDetailsResponse.forumLink },
                ExternalLinks = modDetailsResponse.externalLinks is null
                    ? new List<ExternalLink>()
                    : modDetailsResponse.externalLinks.ToExternalLink(),
                Size = modDetailsResponse.metadata.ParseSizeInMemory(modDetailsResponse.modId.ParseIntOrDefault(),
                    logger,
                    fd),
                State = modDetailsResponse.state.GetModState(),
                SubscriptionsTotal = modDetailsResponse.subscriptions,
                Version = modDetailsResponse.modVersion,
                UserModVersion = modDetailsResponse.userModVersion
            };
            // requirements, changelog, installedActivationSets, screenshots and actions are used
            // without null checks, so the reply must carry each of them; a null one throws a
            // NullReferenceException.
            modDetails.Dependencies = new List<ModDependency>();
            foreach (var dependency in modDetailsResponse.requirements)
            {
                modDetails.Dependencies.Add(new ModDependency
                {
                    Id = dependency.id.ParseIntOrDefault(),
                    DisplayName = dependency.name,
                    Type = dependency.productType.GetDependencyType(),
                    Version = dependency.version.ToString()
                });
            }

            modDetails.Changelog = new List<Change>();
            // Each changelog entry keeps its own numeric version as text, its parsed release date,
            // details, size and user-facing version.
            foreach (var change in modDetailsResponse.changelog)
            {
                modDetails.Changelog.Add(new Change
                {
                    Version = change.modVersion.ToString(),
                    ReleasedDate = change.released.ParseDateTime("Mods.Details", "change.released", "ModMapper", logger, fd),
                    Details = change.details,
                    Size = change.size,
                    UserModVersion = change.userModVersion,
                });
            }

            // The list capacity is preset to the number of installed activation sets; each set
            // gives one PlaysetInMod.
            modDetails.Playsets = new List<PlaysetInMod>(modDetailsResponse.installedActivationSets.Count);
            foreach (var set in modDetailsResponse.installedActivationSets)
            {
                modDetails.Playsets.Add(new PlaysetInMod
                {
                    PlaysetId = set.id,
                    SubscribedDate = set.installed.ParseDateTime("Mods.Details", "set.installed", "ModMapper", logger, fd),
                    ModIsEnabled = set.enabled,
                    Version = set.preferredVersion

                });
            }

            // Screenshots keep the image and thumbnail paths exactly as the service returns them;
            // ToPublishUpdateRequest later compares local files against the file names of these
            // images.
            modDetails.ThumbnailPath = modDetailsResponse.displayImagePath;
            modDetails.Screenshots = new List<Screenshot>();
            foreach (var screenshot in modDetailsResponse.screenshots)
            {
                modDetails.Screenshots.Add(new Screenshot
                {
                    Image = screenshot.image,
                    Thumbnail = screenshot.thumbnail
                });
            }

            // ExternalLinks is assigned again here with a fresh list, and this is the list the
            // returned details carry; a null externalLinks gives an empty list.
            modDetails.ExternalLinks = new List<ExternalLink>();
            
            if (modDetailsResponse.externalLinks is not null)
            {
                foreach (var link in modDetailsResponse.externalLinks)
                {
                    modDetails.ExternalLinks.Add(new ExternalLink
                    {
                        Type = link.type,
                        URL = link.url
                    });
                }
            }
            
            // Copies the server's permission flags one for one, so the caller can decide which
            // actions to offer for this mod.
            modDetails.Actions = new ActionsAllowed
            {
                Edit = modDetailsResponse.actions.canEdit,
                Install = modDetailsResponse.actions.canInstall,
                Enable = modDetailsResponse.actions.canEnable,
                Rate = modDetailsResponse.actions.canRate,
                Upload = modDetailsResponse.actions.canUpload,
                Download = modDetailsResponse.actions.canDownload,
                ViewDisabled = modDetailsResponse.actions.canViewDisabled,
                SelectVersion = modDetailsResponse.actions.canSelectVersion,
                Reorder = modDetailsResponse.actions.canReorder,
                Playsets = modDetailsResponse.actions.activationSets
            };

            // Same rule as the subscribed mapper: profiles are created only for a non-empty link
            // array.
            if (modDetailsResponse.thirdPartyLinks is { Length: > 0 })
            {
                modDetails.ThirdPartyProfiles = new List<ThirdPartyProfile>();

                foreach (var tpLink in modDetailsResponse.thirdPartyLinks)
                {
                    modDetails.ThirdPartyProfiles.Add(new ThirdPartyProfile
                    {
                        Provider = tpLink.platform.GetProvider(),
                        Id = tpLink.thirdPartyId,
                        DisplayName = tpLink.thirdPartyDisplayName
                    });
                }
            }
            return modDetails;
        }

        /// <summary>
        /// Maps one search hit into a ModSearch, with subscription status taken from whether an
        /// install date is present.
        /// </summary>
        internal static ModSearch ToModSearch(this SearchModResponse mod, ILogger logger = null, FlowData fd = null)
        {
            var modSearch = new ModSearch
            {
                Name = mod.name,
                DisplayName = mod.displayName,
                Author = mod.author,
                ShortDescription = mod.shortDescription,
                RequiredGameVersion = mod.requiredVersion,
                LatestVersion = mod.modVersion,
                Version = mod.preferredVersion,
                ThumbnailPath = mod.displayImagePath,
                IsEnabled = mod.enabled,
                Rating = mod.rating,
                RatingsTotal = mod.ratingsTotal,
                Tags = mod.tags?.Select(t => new ModTag
                {
                    Id = t,
                    DisplayName = t
                }).ToList(),
                State = mod.state.GetModState(),
                InstalledCount = mod.installedCount,
                UserModVersion = mod.userModVersion,
                Id = mod.modId.ParseIntOrDefault(),
                Size = mod.metadata.ParseSizeInMemory(mod.modId.ParseIntOrDefault(), logger, fd),
                IsSubscribed = mod.installed is not null,
                SubscriptionDate = mod.installed.ParseDateTime("ToModSearch", "installed", "ModMapper", logger, fd)
            };
            // Third-party profiles are built as in the details mappers, only when the link array
            // has entries.
            if (mod.thirdPartyLinks is { Length: > 0 })
            {
                modSearch.ThirdPartyProfiles = new List<ThirdPartyProfile>();

                foreach (var tpLink in mod.thirdPartyLinks)
                {
                    modSearch.ThirdPartyProfiles.Add(new ThirdPartyProfile
                    {
                        Provider = tpLink.platform.GetProvider(),
                        Id = tpLink.thirdPartyId,
                        DisplayName = tpLink.thirdPartyDisplayName
                    });
                }
            }

            return modSearch;
        }

        /// <summary>
        /// Builds a search request for one game and one platform, each sent as a one-element array.
        /// </summary>
        internal static SearchRequest ToSearchRequest(this SearchData searchData, string gameNamespace, string modsPlatform)
        {
            // arch is always "Any", requiredVersion and onlyInstalled are sent as null and
            // includeDependants as false, so only the query, author, tags, paging, sorting,
            // ownership filter and states come from the caller.
            return new SearchRequest
            {
                osList = new[] { modsPlatform },
                arch = "Any",
                gameNames = new[] { gameNamespace },
                searchQuery = searchData.searchQuery,
                author = searchData.author,
                requiredVersion = null,
                tags = searchData.tags?.ToArray(),
                page = searchData.page,
                pageSize = searchData.pageSize,
                sortBy = searchData.sortBy.GetSortString(),
                orderBy = searchData.orderBy.GetSearchOrderString(),
                onlyModsByMe = searchData.onlyModsByMe,
                onlyInstalled = null,
                includeDependants = false,
                states = searchData.states?.Select(s => s.GetModState()).ToArray()
            };
        }

        /// <summary>
        /// Builds the publish request that names the mod by its work-in-progress guid and sends the
        /// content file or folder from local data as is.
        /// </summary>
        internal static PublishV1Request ToPublishV1Request(this PublishWipData inputData, IMod modData,
            string gameNamespace)
        {
            return new PublishV1Request
            {
                modName = inputData.wipGuid,
                displayName = modData.DisplayName,
                gameName = gameNamespace,
                os = inputData.os.ToModsPlatformString(),
                arch = "Any",
                recommendedGameVersion = inputData.recommendedGameVersion,
                shortDescription = modData.ShortDescription,
                longDescription = modData.LongDescription,
                tags = inputData.tags?.ToArray() ??
                       modData.Tags?.Where(t => !string.IsNullOrEmpty(t.Id))
                           .Select(t => t.Id).ToArray(),
                contentFileName = modData.LocalData.ContentFileOrFolder,
                thumbnail = !string.IsNullOrEmpty(modData.LocalData.ThumbnailFilename)
                    ? Path.GetFileName(modData.LocalData.ThumbnailFilename)
                    : null,
                screenshotNames = modData.LocalData.ScreenshotsFilenames?
                                      .Select(s => Path.GetFileName(s))
                                      .ToArray(),
                backgroundColor = inputData.backgroundColor != null ? inputData.backgroundColor : "#000000",
                dependencies = inputData.dependencies.ToRequestDependencies().ToArray(),
                forumLink = inputData.forumLink,
                forumLinks = inputData.forumLinks?.ToArray(),
                externalLinks = inputData.externalLinks.ToExternalLinkRequest().ToArray(),
                userModVersion = inputData.userModVersion
            };
        }
        
        /// <summary>
        /// Same shape as ToPublishV1Request, but the content file name is the caller's zip name and
        /// it sends neither a background color nor a single forum link.
        /// </summary>
        internal static PublishRequest ToPublishRequest(this PublishWipData inputData, IMod modData,
            string gameNamespace, string zipContentFileName)
        {
            return new PublishRequest
            {
                modName = inputData.wipGuid,
                displayName = modData.DisplayName,
                gameName = gameNamespace,
                os = inputData.os.ToModsPlatformString(),
                arch = "Any",
                recommendedGameVersion = inputData.recommendedGameVersion,
                shortDescription = modData.ShortDescription,
                longDescription = modData.LongDescription,
                tags = inputData.tags?.ToArray() ??
                       modData.Tags?.Where(t => !string.IsNullOrEmpty(t.Id))
                           .Select(t => t.Id).ToArray(),
                contentFileName = zipContentFileName,
                thumbnail = !string.IsNullOrEmpty(modData.LocalData.ThumbnailFilename)
                    ? Path.GetFileName(modData.LocalData.ThumbnailFilename)
                    : null,
                screenshotNames = modData.LocalData.ScreenshotsFilenames?
                                      .Select(s => Path.GetFileName(s))
                                      .ToArray(),
                dependencies = inputData.dependencies.ToRequestDependencies().ToArray(),
                forumLinks = inputData.forumLinks?.ToArray(),
                externalLinks = inputData.externalLinks.ToExternalLinkRequest().ToArray(),
                userModVersion = inputData.userModVersion
            };
        }

        /// <summary>
        /// Builds an update request by comparing what the user now has (input plus local files)
        /// with what the server holds in modDetails, and sends screenshot and forum link changes as
        /// add and remove lists.
        /// </summary>
        internal static PublishUpdateRequest ToPublishUpdateRequest(this PublishUpdateData inputData, IMod modData,
            ModDetails modDetails, bool updateContent)
        {
            // Screenshot names given in the input take priority; otherwise the local screenshot
            // paths are reduced to file names. The result is enumerated lazily, each time it is
            // used below.
            var localScreenshotNames = inputData.ScreenshotNames ??
                                       modData.LocalData.ScreenshotsFilenames?
                                           .Select(s => Path.GetFileName(s));
            
            // Input external links, when given, replace the server's list; otherwise the server's
            // current links are sent back unchanged.
            var externalLinks = inputData.ExternalLinks is not null
                ? inputData.ExternalLinks.ToExternalLinkRequest().ToArray()
                : modDetails.ExternalLinks.ToExternalLinkRequest().ToArray();

            return new PublishUpdateRequest
            {
                displayName = inputData.DisplayName,
                modId = modData.Id.ToString(),
                os = inputData.Os.ToModsPlatformString(),
                arch = "Any",
                recommendedGameVersion = inputData.RecommendedGameVersion,
                shortDescription = modData.ShortDescription,
                longDescription = modData.LongDescription,
                contentFileName = updateContent ? modData.LocalData.ContentFileOrFolder : null,
                thumbnail = !string.IsNullOrEmpty(modData.LocalData.ThumbnailFilename)
                    ? Path.GetFileName(modData.LocalData.ThumbnailFilename)
                    : null,
                screenshotsToAdd = modDetails.Screenshots.Count != 0
                    ? localScreenshotNames?.Where(screenshotName =>
                            !modDetails.Screenshots.Any(rm => Path.GetFileName(rm.Image) == screenshotName))
                        .ToArray()
                    : localScreenshotNames?.ToArray(),
                screenshotsToRemove = localScreenshotNames is not null && modData.LocalData.ScreenshotsFilenames?.Count != 0
                    ? modDetails.Screenshots?
                        .Where(s => !localScreenshotNames.Contains(Path.GetFileName(s.Image)))
                        .Select(s => Path.GetFileName(s.Image))
                        .ToArray()
                    : modDetails.Screenshots.Select(s => Path.GetFileName(s.Image)).ToArray(),
                backgroundColor = modDetails.Background == "transparent" ? "#000000" : modDetails.Background,
                dependencies = inputData.Dependencies.ToRequestDependencies().ToArray(),
                changelogEntry = inputData.Changelog,
                forumLink = inputData.ForumLinks?.Count > 0 ? inputData.ForumLinks[0] : null,
                forumLinksToAdd = inputData.ForumLinks?
                    .Where(link => !modDetails.ForumLinks.Contains(link))
                    .ToArray(),
                forumLinksToRemove = inputData.ForumLinks != null ?
                    modDetails.ForumLinks?.Where(link => !inputData.ForumLinks.Contains(link)).ToArray() : null,
                externalLinks = externalLinks,
                userModVersion = inputData.UserModVersion
            };
        }
        
        /// <summary>
        /// Builds a request for a new version of an existing mod; display name and game version
        /// fall back to the local mod when the input has none.
        /// </summary>
        internal static PublishNewModVersionRequest ToPublishNewModVersionRequest(this PublishUpdateData inputData, IMod modData,
            string zipContentFileName)
        {
            return new PublishNewModVersionRequest
            {
                displayName = inputData.DisplayName ?? modData.DisplayName,
                os = inputData.Os.ToModsPlatformString(),
                arch = "Any",
                recommendedGameVersion = inputData.RecommendedGameVersion ?? modData.RequiredGameVersion,
                shortDescription = modData.ShortDescription,
                longDescription = modData.LongDescription,
                tags = inputData.Tags?.ToArray() ??
                       modData.Tags?.Where(t => !string.IsNullOrEmpty(t.Id))
                           .Select(t => t.Id).ToArray(),
                contentFileName = zipContentFileName,
                thumbnail = !string.IsNullOrEmpty(modData.LocalData.ThumbnailFilename)
                    ? Path.GetFileName(modData.LocalData.ThumbnailFilename)
                    : null,
                screenshotNames = inputData.ScreenshotNames?.ToArray() ??
                                  modData.LocalData.ScreenshotsFilenames?.Select(s => Path.GetFileName(s)).ToArray(),
                dependencies = inputData.Dependencies.ToRequestDependencies().ToArray(),
                changelogEntry = inputData.Changelog,
                forumLinks = inputData.ForumLinks?.ToArray(),
                externalLinks = inputData.ExternalLinks?.ToExternalLinkRequest().ToArray(),
                userModVersion = inputData.UserModVersion
            };
        }

        /// <summary>
        /// Builds a patch for version metadata only: it sends no platform, architecture or content
        /// file, and the display name and game version come only from the input, with no fallback.
        /// </summary>
        internal static PatchModVersionRequest ToPatchModVersionRequest(this PublishUpdateData inputData, IMod modData)
        {
            return new PatchModVersionRequest
            {
                displayName = inputData.DisplayName,
                recommendedGameVersion = inputData.RecommendedGameVersion,
                shortDescription = modData.ShortDescription,
                longDescription = modData.LongDescription,
                tags = inputData.Tags?.ToArray() ??
                       modData.Tags?.Where(t => !string.IsNullOrEmpty(t.Id))
                           .Select(t => t.Id).ToArray(),
                thumbnail = !string.IsNullOrEmpty(modData.LocalData.ThumbnailFilename)
                    ? Path.GetFileName(modData.LocalData.ThumbnailFilename)
                    : null,
                screenshotNames = inputData.ScreenshotNames?.ToArray() ??
                                  modData.LocalData.ScreenshotsFilenames?.Select(s => Path.GetFileName(s)).ToArray(),
                dependencies = inputData.Dependencies.ToRequestDependencies().ToArray(),
                changelogEntry = inputData.Changelog,
                forumLinks = inputData.ForumLinks?.ToArray(),
                externalLinks = inputData.ExternalLinks?.ToExternalLinkRequest().ToArray(),
                userModVersion = inputData.UserModVersion
            };
        }

        /// <summary>
        /// Copies the fields a download needs; Screenshots refers to the same collection as the
        /// details rather than a copy.
        /// </summary>
        internal static ModDownloadMetadata ToModDownloadMetadata(this ModDetails modDetails)
        {
            return new ModDownloadMetadata
            {
                Id = modDetails.Id,
                Version = modDetails.Version,
                Name = modDetails.Name,
                RepositoryPath = modDetails.RepositoryPath,
                ThumbnailPath = modDetails.ThumbnailPath,
                Screenshots = modDetails.Screenshots,
                Size = modDetails.Size
            };
        }

        /// <summary>
        /// A subscribe reply carries only an id and a numeric version, so the returned mod has just
        /// those two fields, with the version as text.
        /// </summary>
        internal static IMod ToModSubscribed(this SubscribeModResponse subscribeBulkModResponse)
        {
            return new Mod
            {
                Id = subscribeBulkModResponse.id,
                Version = subscribeBulkModResponse.version.ToString()
            };
        }

        /// <summary>
        /// Flattens details into a Mod; the install date is the earliest subscription date among
        /// its playsets.
        /// </summary>
        internal static Mod ToMod(this ModDetails modDetails)
        {
            return new Mod
            {
                Id = modDetails.Id,
                Name = modDetails.Name,
                Version = modDetails.Version,
                DisplayName = modDetails.DisplayName,
                Author = modDetails.Author,
                ShortDescription = modDetails.ShortDescription,
                LongDescription = modDetails.LongDescription,
                RequiredGameVersion = modDetails.RequiredGameVersion,
                LatestVersion = modDetails.LatestVersion,
                UserModVersion = modDetails.UserModVersion,
                ThumbnailPath = modDetails.ThumbnailPath,
                Size = modDetails.Size,
                Tags = modDetails.Tags,
                Rating = modDetails.Rating,
                RatingsTotal = modDetails.RatingsTotal,
                State = modDetails.State,
                LatestUpdate = modDetails.LatestUpdate,
                InstalledDate = modDetails.Playsets.Min(p => p.SubscribedDate),
                LocalData = modDetails.LocalData,
                Playsets = modDetails.Playsets
            };
        }

        /// <summary>
        /// Reverse of ToMod(ModDetails) for the shared fields; the install date is not carried
        /// back, and Tags, LocalData and Playsets are passed by reference.
        /// </summary>
        internal static ModDetails ToModDetails(this Mod mod)
        {
            return new ModDetails
            {
                Id = mod.Id,
                Name = mod.Name,
                Version = mod.Version,
                DisplayName = mod.DisplayName,
                Author = mod.Author,
                ShortDescription = mod.ShortDescription,
                LongDescription = mod.LongDescription,
                RequiredGameVersion = mod.RequiredGameVersion,
                LatestVersion = mod.LatestVersion,
                ThumbnailPath = mod.ThumbnailPath,
                Size = mod.Size,
                Tags = mod.Tags,
                Rating = mod.Rating,
                RatingsTotal = mod.RatingsTotal,
                State = mod.State,
                LatestUpdate = mod.LatestUpdate,
                LocalData = mod.LocalData,
                UserModVersion = mod.UserModVersion,
                Playsets = mod.Playsets
            };
        }

        /// <summary>
        /// A subscribed playset entry keeps its Id and Version and is marked as subscribed in its
        /// local data.
        /// </summary>
        internal static IMod ToMod(this PlaysetSubscribedModMetaData subscribedModMetaData)
        {
            return new Mod
            {
                Id = subscribedModMetaData.Id,
                Version = subscribedModMetaData.Version,
                LocalData = new LocalData 
                {
                    LocalType = LocalType.Subscribed
                }
            };
        }

        /// <summary>
        /// A work-in-progress entry has no numeric Id, so its metadata Id is stored as the mod Name
        /// and it is marked as work in progress.
        /// </summary>
        internal static IMod ToMod(this PlaysetWipModMetaData wipModMetaData)
        {
            return new Mod
            {
                Name = wipModMetaData.Id,
                LocalData = new LocalData 
                {
                    LocalType = LocalType.WorkInProgress
                }
            };
        }

        /// <summary>
        /// An unmanaged entry is known only by its path, which is stored as the mod Name.
        /// </summary>
        internal static IMod ToMod(this PlaysetUnmanagedModMetaData unmanagedModMetaData)
        {
            return new Mod
            {
                Name = unmanagedModMetaData.Path,
                LocalData = new LocalData 
                {
                    LocalType = LocalType.Unmanaged
                }
            };
        }

        /// <summary>
        /// Wraps a plain dictionary in a change-tracked one tied to the journal manager and returns
        /// it only after its asynchronous initialization has finished.
        /// </summary>
        internal static async Task<ChangeTrackedConcurrentDictionary<TValue>> ToChangeTrackedConcurrentDictionary<TValue>(
            this Dictionary<string, TValue> dictionary, JournalManager journalManager) where TValue : class
        {
            var data = new ChangeTrackedConcurrentDictionary<TValue>(dictionary, journalManager);
            // Initialize must complete before the dictionary is handed out; ConfigureAwait(false)
            // lets the rest of the method run without returning to the caller's synchronization
            // context.
            await data.Initialize().ConfigureAwait(false);
            return data;
        }
    }
}
