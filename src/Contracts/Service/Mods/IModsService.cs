/*
 * The mods service: browse, subscribe, install and order mods, playsets, sync, work in progress
 * and publishing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Contracts.Service.Profile.Result;

namespace PRILALIO.SDK.Contracts.Service.Mods
{
    public interface IModsService
    {
        /// <summary>
        /// SyncOngoing and HasLocalChanges answer synchronously with a bool; every other member
        /// returns a Task.
        /// </summary>
        bool SyncOngoing();
        Task<GetModVersionsResult> GetVersions(int modId);
        /// <summary>
        /// Takes page before limit, whereas ListModsInPlayset takes limit before page, so
        /// positional arguments must follow each signature.
        /// </summary>
        Task<ListOfFeaturedModsResult> GetFeaturedModsLists(int? page = null, int? limit = null);
        /// <summary>
        /// A plain call syncs with SyncDirection.Default, while SyncPlayset requires the direction
        /// explicitly.
        /// </summary>
        Task<Contracts.Result> Sync(SyncDirection syncDirection = SyncDirection.Default);
        Task<Contracts.Result> SyncPlayset(int playsetId, SyncDirection syncDirection);
        Task<RegisterResult> SyncWIPMod(int modId, string version = null);
        /// <summary>
        /// The id overload can pin a version and the name overload cannot; both leave the playset
        /// unset by default and enable the mod unless enableMod is false.
        /// </summary>
        Task<SubscribeResult> Subscribe(int modId, int? playsetId = null, string version = null, bool enableMod = true);
        Task<SubscribeResult> Subscribe(string modName, int? playsetId = null, bool enableMod = true);
        /// <summary>
        /// The bulk overloads take int-string pairs or IMod instances and share Subscribe's playset
        /// and enable defaults.
        /// </summary>
        Task<SubscribeResult> SubscribeBulk(IEnumerable<KeyValuePair<int, string>> mods, int? playsetId = null, bool enableMod = true);
        Task<SubscribeResult> SubscribeBulk(IEnumerable<IMod> mods, int? playsetId = null, bool enableMod = true);
        /// <summary>
        /// Unsubscribe comes in four forms: by id or by name, each with or without a playset.
        /// </summary>
        Task<Contracts.Result> Unsubscribe(int modId, int playsetId);
        Task<Contracts.Result> Unsubscribe(int modId);
        Task<Contracts.Result> Unsubscribe(string modName, int playsetId);
        Task<Contracts.Result> Unsubscribe(string modName);
        Task<ModSearchResult> Search(SearchData searchData);
        Task<Contracts.Result> Report(int modId, ReportReason reason, string description = null);
        /// <summary>
        /// Only the display name is required; size is an unsigned 64-bit value that defaults to
        /// zero.
        /// </summary>
        Task<RegisterResult> RegisterWIP(string displayName, string shortDescription = null, string longDescription = null, ulong size = 0);
        Task<RegisterResult> RegisterExistingWIP(UpdateWipData wipData, string path, int? modId = null);
        /// <summary>
        /// Takes a string guid, while the other WIP and mod calls take an int mod id or a data
        /// object.
        /// </summary>
        Task<Contracts.Result> UnregisterWIP(string guid);
        Task<Contracts.Result> UpdateWIP(UpdateWipData updateWipData);
        Task<RateResult> Rate(int modId, int rating);
        Task<GetUserRatingResult> GetUserRating(int modId);
        Task<PublishResult> PublishWIP(PublishWipData publishWipData);
        Task<PublishUpdateResult> PublishNewModVersion(PublishUpdateData publishNewVersionData);
        /// <summary>
        /// Takes the same data type as PublishNewModVersion, plus an optional version string.
        /// </summary>
        Task<PublishUpdateResult> UpdatePublishedModVersion(PublishUpdateData publishUpdateData, string version = null);
        Task<Contracts.Result> Unpublish(int modId);
        /// <summary>
        /// Defaults to RecentFirst order with no search query and no tag filter.
        /// </summary>
        Task<ModListResult> List(string searchQuery = null, InstalledModsSortMethod sortMethod = InstalledModsSortMethod.RecentFirst, List<string> filterTags = null);
        Task<GetGameDataResult> GetGameData();
        /// <summary>
        /// Only this overload has enableOnBackend, which defaults to true; the name overload has no
        /// such flag.
        /// </summary>
        Task<Contracts.Result> Enable(int modId, int playsetId, bool enableOnBackend = true);
        Task<Contracts.Result> Enable(string modName, int playsetId);
        Task<Contracts.Result> Disable(int modId, int playsetId);
        Task<Contracts.Result> Disable(string modName, int playsetId);
        Task<Contracts.Result> EnableBulk(List<int> modIds, int playsetId);
        Task<GetDetailsResult> GetDetails(IMod mod, ModPlatform? os = null);
        Task<GetDetailsResult> GetDetails(int modId, string version = null, ModPlatform? os = null);
        Task<GetDetailsResult> GetDetails(string modName);
        Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string versionToInstall);
        /// <summary>
        /// Adds the currently installed version to the two-argument form, which takes only the
        /// version to install.
        /// </summary>
        Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string currentlyInstalledVersion, string versionToInstall);
        Task<ModDependenciesResult> GetAllDependencies(List<int> mods, int? playsetId = null);
        Task<ModDependenciesResult> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = null);
        /// <summary>
        /// Sets an explicit order from a list or sorts by a SearchOrder; ResetLoadOrder takes only
        /// the playset id.
        /// </summary>
        Task<LoadOrderResult> SetLoadOrder(List<ModLoadOrder> modLoadOrderList, int playsetId);
        Task<LoadOrderResult> SetLoadOrder(SearchOrder orderBy, int playsetId);
        Task<LoadOrderResult> ResetLoadOrder(int playsetId);
        bool HasLocalChanges();
        /// <summary>
        /// Returns a bare array of conflicts rather than a result object.
        /// </summary>
        Task<PlaysetSyncConflict[]> GetSyncConflicts();
        Task<Contracts.Result> DisableBulk(List<int> modIds, int playsetId);
        Task<CreatePlaysetResult> CreatePlayset(string playsetName);
        Task<RenamePlaysetResult> RenamePlayset(int playsetId, string playsetName);
        Task<Contracts.Result> DeletePlayset(int playsetId);
        /// <summary>
        /// Online playsets are left out unless includeOnline is true.
        /// </summary>
        Task<ListAllPlaysetsResult> ListAllPlaysets(bool includeOnline = false);
        Task<ListModsInPlaysetResult> ListModsInPlayset(int playsetId, int? limit = null, int? page = null, bool includeOnline = false);
        /// <summary>
        /// Cloning returns the same result type as CreatePlayset.
        /// </summary>
        Task<CreatePlaysetResult> ClonePlayset(int playsetId);
        Task<Contracts.Result> ActivatePlayset(int playsetId);
        Task<Contracts.Result> DeactivateActivePlayset();
        Task<GetActivePlaysetResult> GetActivePlayset();
        Task<ModListResult> GetActivePlaysetEnabledMods();
        Task<Contracts.Result> RefreshUnmanagedMods();
        Task<Contracts.Result> CleanupReportedMods();
        Task<Contracts.Result> CleanupAllPRILALIOMods();
        Task<GetThirdPartyProfilesResult> GetThirdPartyProfiles(IEnumerable<string> userIds);
    }
}
