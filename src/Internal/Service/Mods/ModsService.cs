/*
 * Routes each mods call either straight to a collaborator or through a coordinator that either
 * holds a sync lock around it or runs it only when no sync is ongoing. Public methods forward to
 * internal overloads that take a FlowData logging object, and those overloads do the work by
 * combining the local ModsCache with the online ModsBackendApiService. Listings fetch online data,
 * match it to cached records by key and append cache-only entries. Most playset edits change the
 * cache first and then reach the backend. Publishing checks login, the cached WIP entry and game
 * data before picking a V1 or V2 path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Exceptions;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Contracts.Service.Profile.Result;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.ThirdParty;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Util;
using Error = PRILALIO.SDK.Contracts.Error;
using Result = PRILALIO.SDK.Contracts.Result;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    using Errors = PRILALIO.SDK.Contracts.Enums.Errors;

    /// <summary>
    /// Internal mods service
    /// </summary>
    [Preserve]
    internal class ModsService
        : InternalService, IModsService
    {
        /// <summary>
        /// Collaborators that do the heavy work: downloads and install sizes; subscribe,
        /// unsubscribe, enable and disable; full and per-playset sync; and publishing. Around them
        /// this class adds coordinator gating, logging and the merging of their results with cached
        /// data.
        /// </summary>
        internal IModsDownloaderService ModsDownloader { get; }
        internal IModsSubscriptionService ModsSubscriptionService { get; }
        internal IPlaysetAndModsSyncService PlaysetAndModSyncService { get; }
        internal IModsPublishService ModPublishService { get; }
        /// <summary>
        /// Mods client
        /// </summary>
        internal IModsBackendApiService ModsBackendApiService { get; }
        /// <summary>
        /// Mods cache
        /// </summary>
        internal IModsCache ModsCache { get; }

        /// <summary>
        /// Builds on-disk mod folder paths per LocalType. It gives the Subscribed folder for full
        /// cleanup and the WorkInProgress folders, including the temporary one, when a WIP mod is
        /// synced from the backend.
        /// </summary>
        private readonly IPathFactory _pathFactory;
        /// <summary>
        /// Gates calls in two ways. ExecuteWithSyncLock wraps sync, enable and disable, load-order
        /// and playset edits. ExecuteIfNotSyncing wraps subscription, WIP, publish and listing
        /// calls. What either returns while a sync is in progress is decided by the coordinator.
        /// </summary>
        private readonly IPlaysetsAndModsOperationCoordinator _syncCoordinator;

        /// <summary>
        /// Receives every collaborator by injection and names the service "Mods" for the base
        /// class, which supplies the _context and Log members used throughout.
        /// </summary>
        [Preserve]
        internal ModsService(
            IContext context, IPathFactory pathFactory,
            IModsDownloaderService modsDownloader,
            IModsSubscriptionService modSubscriptionService,
            IPlaysetAndModsSyncService playsetAndModSyncService,
            IModsPublishService modPublishService,
            IModsCache modsCache,
            IModsBackendApiService modsBackendApiService,
            IPlaysetsAndModsOperationCoordinator syncCoordinator)
            : base("Mods", context as Context)
        {
            ModsDownloader = modsDownloader;
            _pathFactory = pathFactory;
            _syncCoordinator = syncCoordinator;
            ModsSubscriptionService = modSubscriptionService;
            PlaysetAndModSyncService = playsetAndModSyncService;
            ModPublishService = modPublishService;
            ModsBackendApiService = modsBackendApiService;
            ModsCache = modsCache;
        }

        /// <summary>
        /// Checks if the synchronization operation is ongoing.
        /// </summary>
        public bool SyncOngoing()
        {
            // Reads the coordinator's flag only and takes no lock, so the answer describes the
            // moment of the call.
            return _syncCoordinator.IsSyncOngoing;
        }

        /// </<inheritdoc />
        public async Task<GetModVersionsResult> GetVersions(int modId)
        {
            // Read-only backend queries like this one call the internal overload directly, without
            // the coordinator, so they are never held back by its gates.
            return await GetVersions(modId, null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ListOfFeaturedModsResult> GetFeaturedModsLists(int? page = null, int? limit = null)
        {
            return await GetFeaturedModsLists(page, limit, null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Sync(SyncDirection syncDirection = SyncDirection.Default)
        {
            // The whole sync runs inside the same coordinator lock that wraps enable, disable,
            // load-order and playset edits, so all of these share one gate.
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => PlaysetAndModSyncService.Sync(syncDirection)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> SyncPlayset(int playsetId, SyncDirection syncDirection)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => PlaysetAndModSyncService.SyncPlayset(playsetId, syncDirection)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<RegisterResult> SyncWIPMod(int modId, string version = null)
        {
            // Downloads backend content into a local WIP folder through the internal overload. It
            // goes through the not-syncing gate rather than the lock, like the subscription, WIP
            // and publish calls.
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => SyncWIPMod(modId, version, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<SubscribeResult> Subscribe(int modId, int? playsetId = null, string version = null, bool enableMod = true)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => Subscribe(modId, playsetId, version, enableMod, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<SubscribeResult> Subscribe(string modName, int? playsetId = null, bool enableMod = true)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => Subscribe(modName, playsetId, enableMod, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<SubscribeResult> SubscribeBulk(IEnumerable<KeyValuePair<int, string>> mods, int? playsetId = null, bool enableMod = true)
        {
            // Each pair becomes a Mod whose Key is the ID and whose Value is the version, marked
            // Subscribed. For example, {42, "3"} becomes Id 42, Version "3". The Select is
            // deferred, so the conversion happens only when the subscription code enumerates it,
            // inside the gate.
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => SubscribeBulk(mods.Select(m => new Mod
                {
                    Id = m.Key,
                    Version = m.Value,
                    LocalData = new LocalData
                    {
                        LocalType = LocalType.Subscribed
                    }
                }), playsetId, enableMod, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<SubscribeResult> SubscribeBulk(IEnumerable<IMod> mods, int? playsetId = null, bool enableMod = true)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => SubscribeBulk(mods, playsetId, enableMod, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Unsubscribe(int modId, int playsetId)
        {
            // Unsubscribe overloads go straight to the subscription service. Unlike Subscribe,
            // they have no internal overload here and receive no FlowData.
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ModsSubscriptionService.Unsubscribe(modId, playsetId)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Unsubscribe(int modId)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ModsSubscriptionService.Unsubscribe(modId)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Unsubscribe(string modName, int playsetId)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ModsSubscriptionService.Unsubscribe(modName, playsetId)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Unsubscribe(string modName)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ModsSubscriptionService.Unsubscribe(modName)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ModSearchResult> Search(SearchData searchData)
        {
            return await Search(searchData, null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Report(int modId, ReportReason reason, string description = null)
        {
            return await Report(modId, reason, description, null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<RegisterResult> RegisterWIP(string displayName, string shortDescription = null, string longDescription = null, ulong size = 0)
        {
            // WIP registration and edits are handled entirely by the cache, and this class only
            // adds the not-syncing gate around them.
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ModsCache.RegisterWIP(displayName, shortDescription, longDescription, size)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<RegisterResult> RegisterExistingWIP(UpdateWipData wipData, string path, int? modId = null)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ModsCache.RegisterExistingWIP(wipData, path, modId)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> UnregisterWIP(string guid)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ModsCache.UnregisterWIP(guid)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> UpdateWIP(UpdateWipData updateWipData)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ModsCache.UpdateWIP(updateWipData)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<RateResult> Rate(int modId, int rating)
        {
            return await Rate(modId, rating, null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<GetUserRatingResult> GetUserRating(int modId)
        {
            return await GetUserRating(modId, null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<PublishResult> PublishWIP(PublishWipData publishWipData)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => PublishWIP(publishWipData, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<PublishUpdateResult> PublishNewModVersion(PublishUpdateData publishNewVersionData)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => PublishNewModVersion(publishNewVersionData, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<PublishUpdateResult> UpdatePublishedModVersion(PublishUpdateData publishUpdateData, string version = null)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => UpdatePublishedModVersion(publishUpdateData, version, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Unpublish(int modId)
        {
            // Unpublish goes straight to the publish service, without the login and cached-WIP
            // checks that the publish paths below perform.
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ModPublishService.Unpublish(modId)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ModListResult> List(string searchQuery = null, InstalledModsSortMethod sortMethod = InstalledModsSortMethod.RecentFirst, List<string> filterTags = null)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => List(searchQuery, sortMethod, filterTags, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<GetGameDataResult> GetGameData()
        {
            // Fetched without the coordinator. The publish paths also call it to read
            // Actions.LooseModFilesSupport, which picks between the V1 and V2 publish calls.
            return await ModsBackendApiService.GetGameData().ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Enable(int modId, int playsetId, bool enableOnBackend = true)
        {
            // enableOnBackend is passed through unchanged. The name-based overload has no such
            // flag, so its backend handling is left to the subscription service.
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => ModsSubscriptionService.Enable(modId, playsetId, enableOnBackend)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Enable(string modName, int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => ModsSubscriptionService.Enable(modName, playsetId)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Disable(int modId, int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => ModsSubscriptionService.Disable(modId, playsetId)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> Disable(string modName, int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => ModsSubscriptionService.Disable(modName, playsetId)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> EnableBulk(List<int> modIds, int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => EnableBulk(modIds, playsetId, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<GetDetailsResult> GetDetails(IMod mod, ModPlatform? os = null)
        {
            // An ID of zero or below makes the lookup go by Name through the cache only. For
            // example, a mod with Id 0 and Name "x" never reaches the backend. Otherwise the ID,
            // version and platform go to the online lookup, which has its own cache fallback.
            if (mod.Id <= 0)
            {
                return await GetDetails(mod.Name).ConfigureAwait(false);
            }
            return await GetDetails(mod.Id, mod.Version, os).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<GetDetailsResult> GetDetails(int modId, string version = null, ModPlatform? os = null)
        {
            return await GetDetails(modId, version, os, null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<GetDetailsResult> GetDetails(string modName)
        {
            return await GetDetails(modName, null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string versionToInstall)
        {
            // Size calculation is left entirely to the downloader. The two overloads differ only
            // in whether a currently installed version is passed along.
            return await ModsDownloader.GetRequiredInstallSize(modDetails, versionToInstall).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string currentlyInstalledVersion, string versionToInstall)
        {
            return await ModsDownloader.GetRequiredInstallSize(modDetails, currentlyInstalledVersion, versionToInstall).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ModDependenciesResult> GetAllDependencies(List<int> mods, int? playsetId = null)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => GetAllDependencies(mods, playsetId, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ModDependenciesResult> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = null)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => GetDependencyCandidates(modId, searchQuery, amount, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<LoadOrderResult> SetLoadOrder(List<ModLoadOrder> modLoadOrderList, int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => SetLoadOrder(modLoadOrderList, playsetId, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<LoadOrderResult> SetLoadOrder(SearchOrder orderBy, int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => SetLoadOrder(orderBy, playsetId, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<LoadOrderResult> ResetLoadOrder(int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => ResetLoadOrder(playsetId, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public bool HasLocalChanges()
        {
            // Synchronous because it only reads the cache's dirty state, and it does not pass
            // through the coordinator.
            return HasLocalChanges(null);
        }

        /// </<inheritdoc />
        public async Task<PlaysetSyncConflict[]> GetSyncConflicts()
        {
            return await GetSyncConflicts(null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> DisableBulk(List<int> modIds, int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => DisableBulk(modIds, playsetId, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<CreatePlaysetResult> CreatePlayset(string playsetName)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => CreatePlayset(playsetName, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<RenamePlaysetResult> RenamePlayset(int playsetId, string playsetName)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => RenamePlayset(playsetId, playsetName, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> DeletePlayset(int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => DeletePlayset(playsetId, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ListAllPlaysetsResult> ListAllPlaysets(bool includeOnline = false)
        {
            // Listing playsets and their mods goes through the not-syncing gate, whereas creating,
            // renaming, cloning and deleting take the sync lock.
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ListAllPlaysets(includeOnline, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ListModsInPlaysetResult> ListModsInPlayset(int playsetId, int? limit = null, int? page = null, bool includeOnline = false)
        {
            return await _syncCoordinator.ExecuteIfNotSyncing(
                () => ListModsInPlayset(playsetId, limit, page, includeOnline, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<CreatePlaysetResult> ClonePlayset(int playsetId)
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => ClonePlayset(playsetId, null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> ActivatePlayset(int playsetId)
        {
            // Activating a playset, deactivating it and reading the active one skip the
            // coordinator entirely, while listing the active playset's enabled mods takes the sync
            // lock.
            return await ActivatePlayset(playsetId, null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> DeactivateActivePlayset()
        {
            return await DeactivateActivePlayset(null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<GetActivePlaysetResult> GetActivePlayset()
        {
            return await GetActivePlayset(null).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<ModListResult> GetActivePlaysetEnabledMods()
        {
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => GetActivePlaysetEnabledMods(null)
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        /// <remarks>
        /// This method performs a full coordinated cache refresh with comprehensive validation.
        /// 
        /// DIFFERENCES FROM indexUnmanagedMods:
        /// - RefreshUnmanagedMods (this method): Complete cache validation, restores UnmanagedMods folder, 
        ///   adds missing unmanaged mods from newly discovered directories. Use when: after migration, 
        ///   corruption suspected, or cache might be out of sync with actual state.
        /// - indexUnmanagedMods (called on ModsCache initialization): Quick cache state restoration 
        ///   only during initialization. Does not handle new directories or perform full validation.
        /// </remarks>
        public async Task<Result> RefreshUnmanagedMods()
        {
            // The FlowData is created only for this log entry. The cache refresh receives none,
            // and the call bypasses the coordinator.
            var fd = new FlowData();
            Log("ModsService.RefreshUnmanagedMods", LogLevel.L1_Debug, fd);
            // Complete cache refresh: includes restoration + new unmanaged mods discovery + comprehensive validation
            return await ModsCache.RefreshUnmanagedModsCache().ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<Result> CleanupReportedMods()
        {
            // Reported-mod cleanup is delegated to the sync service and held under the sync lock.
            return await _syncCoordinator.ExecuteWithSyncLock(
                () => PlaysetAndModSyncService.CleanupReportedMods()
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        /// <remarks>
        /// This method is discouraged as the mods will not be reconstructed after it's executed. 
        /// However, in some cases it may be the last resource. This method can be used on a 
        /// non-initialized environment and will recreate the necessary folder structure.
        /// </remarks>
        public async Task<Result> CleanupAllPRILALIOMods()
        {
            // Subscribed folder cleanup runs first, and a failure there is only logged as a
            // warning. The returned result is that of the cache cleanup, which keeps the playsets.
            return await _syncCoordinator.ExecuteWithSyncLock(
                async () =>
                {
                    var fd = new FlowData();
                    Log("Mods.CleanupAllPRILALIOMods", LogLevel.L1_Debug, fd);
                    var subscribedFolderPath = _pathFactory.GetModsPath(string.Empty, LocalType.Subscribed);
                    // Preserve the news folder when cleaning up the Subscribed mods
                    var subscribedCleanupResult = await CleanupSubscribed.CleanupSubscribedModsFolder(_context, subscribedFolderPath, fd);
                    if (!subscribedCleanupResult.Success)
                    {
                        // The error code is converted only to give the warning a readable value.
                        // It does not change what is returned.
                        var error = subscribedCleanupResult.ErrorCode.ToInternalError();
                        Log($"Cleaning up the Subscribed mods folder failed with error: {error}", LogLevel.L2_Warning, fd);
                    }
                    return await ModsCache.CleanUpSyncedModState(hardClean: false);
                }
            ).ConfigureAwait(false);
        }

        /// </<inheritdoc />
        public async Task<GetThirdPartyProfilesResult> GetThirdPartyProfiles(IEnumerable<string> userIds)
        {
            return await GetThirdPartyProfiles(userIds, null).ConfigureAwait(false);
        }

        #region Internal tooling

        /// <summary>
        /// Checks for any mods that have changed since the last synchronization.
        /// </summary>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal bool HasLocalChanges(FlowData flowData = null)
        {
            // Wraps the caller's FlowData, which is null when called from the public overload, in
            // a new object. That object is handed to Log and to onward calls.
            var fd = new FlowData(flowData);
            Log("Mods.HasLocalChanges", LogLevel.L1_Debug, fd);
            // Reports only the cache's dirty state. PerformSetLoadOrder clears a playset's flags
            // after a successful backend push, so a change that reached the backend no longer
            // counts.
            return ModsCache.HasAnyDirty();
        }

        /// <summary>
        /// Gets the list of detected sync conflicts.
        /// </summary>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<PlaysetSyncConflict[]> GetSyncConflicts(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetSyncConflicts", LogLevel.L1_Debug, fd);
            // The backend listing is passed to conflict detection exactly as returned, success or
            // not. The detector therefore decides how a failed listing is treated.
            var listAllPlaysetsResult = await ModsBackendApiService.ListAllPlaysets(fd).ConfigureAwait(false);

            return await PlaysetAndModSyncService.DetectSyncConflicts(listAllPlaysetsResult).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets available versions of a given mod.
        /// </summary>
        /// <param name="modId">Mod ID.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success, Error and Versions</returns>
        internal async Task<GetModVersionsResult> GetVersions(int modId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetVersions", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.GetVersions(modId, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a lis of featured mods divided in categories, with pagination support.
        /// </summary>
        /// <param name="page">Page number for pagination</param>
        /// <param name="limit">Number of items per page</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success, Error and ModCategories</returns>
        private async Task<ListOfFeaturedModsResult> GetFeaturedModsLists(int? page, int? limit, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetFeaturedModsLists", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.GetFeaturedModsLists(page, limit, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Search for mods on the Mods backend.
        /// </summary>
        /// <param name="searchData">Search criteria</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success, Error and ModSearchResults</returns>
        internal async Task<ModSearchResult> Search(SearchData searchData, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.Search", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.Search(searchData, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Report a mod to HQ.
        /// </summary>
        /// <param name="modId">Mod ID to report.</param>
        /// <param name="reason">Reason ID to report.</param>
        /// <param name="description">Optional description</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success and Error</returns>
        internal async Task<Result> Report(int modId, ReportReason reason, string description, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.Report", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.Report(modId, reason, description, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Rate a mod (0 to 5-stars)
        /// </summary>
        /// <param name="modId">ModID to rate.</param>
        /// <param name="rating">Rating between 0 to 5-stars rating.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success and Error</returns>
        internal async Task<RateResult> Rate(int modId, int rating, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.Rate", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.Rate(modId, rating, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the user rating on a mod
        /// </summary>
        /// <param name="modId">ModID to check rating on.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success, Error and Rating</returns>
        internal async Task<GetUserRatingResult> GetUserRating(int modId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetUserRating", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.GetUserRating(modId, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets all dependencies of a mod given its IDs.
        /// </summary>
        /// <param name="mods">List of mods.</param>
        /// <param name="playsetId">Playset to filter already included mods.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<ModDependenciesResult> GetAllDependencies(List<int> mods, int? playsetId = null, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetDependencies", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.GetAllDependencies(mods, playsetId, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Bulk activation operation for a list of mods in a playset.
        /// </summary>
        /// <param name="modIds">List of mods ID.</param>
        /// <param name="playsetId">Playset ID to target.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<Result> EnableBulk(List<int> modIds, int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.EnableBulk", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.EnableBulk(modIds, playsetId, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Bulk disable operation for a list of mods in a playset.
        /// </summary>
        /// <param name="modIds">List of mods ID.</param>
        /// <param name="playsetId">Playset ID to target.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<Result> DisableBulk(List<int> modIds, int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.DisableBulk", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.DisableBulk(modIds, playsetId, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Search for a mod to include as a dependency
        /// </summary>
        /// <param name="modId">Compatibility version of the mod.</param>
        /// <param name="searchQuery">Full text search about mods.</param>
        /// <param name="amount">Amount of results expected.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>The dependency candidates.</returns>
        internal async Task<ModDependenciesResult> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = null, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetDependencyCandidates", LogLevel.L1_Debug, fd);
            return await ModsBackendApiService.GetDependencyCandidates(modId, searchQuery, amount, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the details of a mod.
        /// </summary>
        /// <param name="modId">Mod ID to check.</param>
        /// <param name="version">The latest version if not specified.</param>
        /// <param name="os">Specify os to narrow search.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<GetDetailsResult> GetDetails(int modId, string version = null, ModPlatform? os = null, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetDetails", LogLevel.L1_Debug, fd);

            // The online lookup comes first. The platform is turned into the backend's string only
            // when one is given; otherwise null is sent.
            var onlineDetails = await ModsBackendApiService.GetDetails(modId, version, os?.ToModsPlatformString()).ConfigureAwait(false);
            if (onlineDetails.Success)
            {
                // When no version was requested, the backend's LatestVersion picks which local
                // subscription to match. The cached playsets holding the mod are then appended to
                // the online Playsets list.
                var subscribedModLocalPlaysets = await GetSubscribedModLocalPlaysets(modId, version ?? onlineDetails.Mod.LatestVersion).ConfigureAwait(false);
                onlineDetails.Mod.Playsets.AddRange(subscribedModLocalPlaysets);
                return onlineDetails;
            }

            // fallback to local mod in cache
            if (string.IsNullOrEmpty(version))
            {
                // Offline fallback without a version: every cached mod with this ID is collected,
                // and the last one after ordering by Version is used. With no match at all, the
                // NoMod error is returned before any key is built.
                var modsWithSameId = (await ModsCache.GetAllMods().ConfigureAwait(false))
                                     .Where(m => m.Id == modId)
                                     .ToList();
                if (modsWithSameId.Count == 0)
                {
                    return new GetDetailsResult
                    {
                        Success = false,
                        Error = new Error(Errors.NotFound.NoMod, $"Details for the mod {modId} could not be retrieved")
                    };
                }

                version = modsWithSameId
                    .OrderBy(m => m.Version)
                    .Last().Version;
            }
            // Both fallback cases end in a cache lookup by the ID-and-version key: the caller's
            // version, or the one chosen above.
            return await GetLocalModDetails(PlaysetAndModExtensions.GetKey(modId, version)).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the details of a local mod using its name.
        /// </summary>
        /// <param name="modName">Mod name to check.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<GetDetailsResult> GetDetails(string modName, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetDetails", LogLevel.L1_Debug, fd);
            return await GetLocalModDetails(modName).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds PlaysetInMod entries from cached playsets that subscribe the given mod and
        /// version. When logged out, all of them are returned. When logged in, only those whose key
        /// contains "local_" are returned, so GetDetails appends just these to the online list.
        /// First throws if a playset lacks the mod ID in its subscribed list, so the cache query
        /// must return only playsets that contain it.
        /// </summary>
        private async Task<List<PlaysetInMod>> GetSubscribedModLocalPlaysets(int modId, string version)
        {
            var allModPlaysets = await ModsCache.GetSubscribedModPlaysets(modId, version).ConfigureAwait(false);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return allModPlaysets.Select(p => new PlaysetInMod
                {
                    PlaysetId = p.GeneralDataTracked.TrackedObject.Id,
                    Name = p.GeneralDataTracked.TrackedObject.Name,
                    Version = version,
                    ModIsEnabled = p.SubscribedModsTracked.First(m => m.Id == modId).IsEnabled,
                    LoadOrder = p.SubscribedModsTracked.First(m => m.Id == modId).LoadOrder,
                }).ToList();
            }
            return allModPlaysets.Where(p => PlaysetAndModExtensions.GetKey(p).Contains("local_"))
                .Select(p => new PlaysetInMod
                {
                    PlaysetId = p.GeneralDataTracked.TrackedObject.Id,
                    Name = p.GeneralDataTracked.TrackedObject.Name,
                    Version = version,
                    ModIsEnabled = p.SubscribedModsTracked.First(m => m.Id == modId).IsEnabled,
                    LoadOrder = p.SubscribedModsTracked.First(m => m.Id == modId).LoadOrder,
                }).ToList();
        }

        /// <summary>
        /// Shared by both GetDetails paths. A missing cache entry becomes a NoMod error; otherwise
        /// the cached mod is mapped to ModDetails.
        /// </summary>
        private async Task<GetDetailsResult> GetLocalModDetails(string modKey)
        {
            var mod = await ModsCache.GetModOrNull(modKey).ConfigureAwait(false);
            if (mod == null)
            {
                return new GetDetailsResult
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, $"Details for the mod {modKey} could not be found")
                };
            }

            return new GetDetailsResult
            {
                Success = true,
                Mod = ModMapper.ToModDetails(mod),
            };
        }

        /// <summary>
        /// Sets load order for the selected mods in a playset.
        /// </summary>
        /// <param name="modLoadOrderList">List of mods with their corresponding load order.</param>
        /// <param name="playsetId">Playset ID to target.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<LoadOrderResult> SetLoadOrder(List<ModLoadOrder> modLoadOrderList, int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.SetLoadOrder", LogLevel.L1_Debug, fd);

            // Validation is all-or-nothing and happens before any cache or backend change. Orders
            // 0, 1, 2 pass, while a single -1 anywhere rejects the whole list. Zero is allowed,
            // and gaps or duplicates are not checked here.
            if (modLoadOrderList.Any(x => x.LoadOrder < 0))
            {
                return new LoadOrderResult
                {
                    Success = false,
                    Error = new Error(Errors.InvalidInput.InvalidFormat, "The load order is invalid"),
                };
            }

            var loadOrderResult = await PerformSetLoadOrder(modLoadOrderList, playsetId).ConfigureAwait(false);
            if (!loadOrderResult.Success)
            {
                return loadOrderResult.CastTo<LoadOrderResult>();
            }

            // On success the caller's list is echoed back unchanged as OrderList.
            return new LoadOrderResult
            {
                Success = true,
                OrderList = modLoadOrderList,
            };
        }

        /// <summary>
        /// Sets load order for the selected mods in a playset using a predefined order list.
        /// </summary>
        /// <param name="orderBy">Sorting type to use.</param>
        /// <param name="playsetId">Playset ID to target.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<LoadOrderResult> SetLoadOrder(SearchOrder orderBy, int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.SetLoadOrder", LogLevel.L1_Debug, fd);

            // A null list from the cache means the playset is unknown, so no order is computed.
            var mods = await ModsCache.GetModsInPlayset(playsetId).ConfigureAwait(false);
            if (mods == null)
            {
                return new LoadOrderResult
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, "The playset id is invalid"),
                };
            }

            // The sorted list gets contiguous orders from 0 and then takes the same apply path as
            // an explicit list.
            var modLoadOrderList = SetLoadOrderFromPredefinedOrder(mods, orderBy);
            var loadOrderResult = await PerformSetLoadOrder(modLoadOrderList, playsetId).ConfigureAwait(false);
            if (!loadOrderResult.Success)
            {
                return loadOrderResult.CastTo<LoadOrderResult>();
            }

            return new LoadOrderResult
            {
                Success = true,
                OrderList = modLoadOrderList,
            };
        }

        /// <summary>
        /// Applies a load order in three steps: store all entries in the cached playset, send only
        /// the Subscribed entries to the backend, then save the playset. A backend failure is not
        /// returned to the caller. It only skips the sync timestamp and the dirty reset, so
        /// HasLocalChanges keeps reporting the edit. A missing cached playset is the only failure
        /// result this method produces.
        /// </summary>
        private async Task<Result> PerformSetLoadOrder(List<ModLoadOrder> modLoadOrderList, int playsetId)
        {
            CachedPlaysetMetaData cachedPlayset = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (cachedPlayset == null)
            {
                return new Result
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, $"The playset id {playsetId} is invalid"),
                };
            }

            await ModsCache.UpdateModsLoadOrderInPlayset(cachedPlayset, modLoadOrderList).ConfigureAwait(false);
            // WIP and unmanaged entries, and entries whose LocalData is null, are left out of the
            // backend call, so their order lives only in the cache.
            var subscribedMods = modLoadOrderList
                .Where(m => m.Mod.LocalData?.LocalType == LocalType.Subscribed)
                .ToList();
            var setActivationOrderResult = await ModsBackendApiService.SetLoadOrder(subscribedMods, playsetId).ConfigureAwait(false);
            if (setActivationOrderResult.Success)
            {
                // Local clock time, set on the cached object before it is saved below, so the save
                // stores it.
                cachedPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
            }

            // Saved whether or not the backend call worked, so the local order and any new
            // timestamp persist. Dirty flags are reset afterwards only on backend success.
            await ModsCache.UpdatePlayset(cachedPlayset.GetKey(), cachedPlayset).ConfigureAwait(false);
            if (setActivationOrderResult.Success)
            {
                await ModsCache.ResetAllDirtyInPlayset(cachedPlayset.GetKey()).ConfigureAwait(false);
            }
            return new Result
            {
                Success = true
            };
        }

        /// <summary>
        /// Prepares a loadOrder object from a predefined sorting method.
        /// </summary>
        /// <param name="mods">List of mods.</param>
        /// <param name="orderBy">Sorting type to use.</param>
        /// <returns></returns>
        internal List<ModLoadOrder> SetLoadOrderFromPredefinedOrder(List<IMod> mods, SearchOrder orderBy)
        {
            // Alphabetical sorts ascending by DisplayName, and any other SearchOrder value sorts
            // descending. For example, "Beta" and "Alpha" become Alpha then Beta for Alphabetical,
            // and Beta then Alpha otherwise.
            var sortedMods = orderBy == SearchOrder.Alphabetical
                ? mods.OrderBy(m => m.DisplayName)
                : mods.OrderByDescending(m => m.DisplayName);

            // The counter is captured by the lambda and advanced as ToList enumerates, so the
            // example above yields Alpha 0 and Beta 1. ToList runs the Select exactly once, fixing
            // those numbers in the returned list.
            int loadOrder = 0;
            return sortedMods.Select(m => new ModLoadOrder()
            {
                Mod = m,
                LoadOrder = loadOrder++
            }).ToList();
        }

        /// <summary>
        /// Resets load order to the default one for a playset.
        /// </summary>
        /// <param name="playsetId">Playset ID to target.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<LoadOrderResult> ResetLoadOrder(int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.ResetLoadOrder", LogLevel.L1_Debug, fd);

            // Backend first. A backend failure is returned as is without touching the cache; on
            // success, the backend's order is written to the cache.
            var result = await ModsBackendApiService.ResetLoadOrder(playsetId, fd).ConfigureAwait(false);
            if (!result.Success) { return result; }

            // The cache takes the backend's OrderList. False means the local playset could not be
            // updated, which is reported as LocalError.
            var resetResult = await ModsCache.ResetLoadOrderInPlayset(playsetId, result.OrderList).ConfigureAwait(false);
            if (!resetResult)
            {
                return new LoadOrderResult
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, "The load order could not be set locally"),
                };
            }

            // The returned order is rebuilt from the cache, so it covers all three tracked lists
            // rather than only what the backend returned.
            var cachedPlayset = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            var loadOrder = await GetCompleteLoadOrder(cachedPlayset).ConfigureAwait(false);

            // resetResult is always true at this point, because the false case returned earlier.
            return new LoadOrderResult
            {
                Success = resetResult,
                OrderList = loadOrder,
            };
        }

        /// <summary>
        /// Merges a playset's three tracked lists into one order, resolving each entry's mod from
        /// the cache. An entry missing from the cache yields a ModLoadOrder with a null Mod.
        /// OrderBy is stable, so equal orders keep the subscribed, WIP, unmanaged sequence:
        /// subscribed A at 1, WIP B at 0 and unmanaged C at 1 give B, A, C.
        /// </summary>
        internal async Task<List<ModLoadOrder>> GetCompleteLoadOrder(CachedPlaysetMetaData playset)
        {
            var modLoadOrderList = new List<ModLoadOrder>();
            foreach (var mod in playset.SubscribedModsTracked)
            {
                var modDetails = await ModsCache.GetModOrNull(mod.GetKey()).ConfigureAwait(false);
                modLoadOrderList.Add(new ModLoadOrder
                {
                    Mod = modDetails,
                    LoadOrder = mod.LoadOrder,
                });
            }
            foreach (var mod in playset.WipModsTracked)
            {
                var modDetails = await ModsCache.GetModOrNull(mod.GetKey()).ConfigureAwait(false);
                modLoadOrderList.Add(new ModLoadOrder
                {
                    Mod = modDetails,
                    LoadOrder = mod.LoadOrder,
                });
            }
            foreach (var mod in playset.UnmanagedModsTracked)
            {
                var modDetails = await ModsCache.GetModOrNull(mod.GetKey()).ConfigureAwait(false);
                modLoadOrderList.Add(new ModLoadOrder
                {
                    Mod = modDetails,
                    LoadOrder = mod.LoadOrder,
                });
            }

            return modLoadOrderList.OrderBy(m => m.LoadOrder).ToList();
        }

        /// <summary>
        /// Creates a playset with the chosen name.
        /// </summary>
        /// <param name="playsetName">Playset to create.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<CreatePlaysetResult> CreatePlayset(string playsetName, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.CreatePlayset", LogLevel.L1_Debug, fd);

            // The playset is created in the cache, then an automatic upstream sync runs with its
            // result ignored. Creation therefore reports success even when that push does not
            // succeed.
            var isCreated = await ModsCache.CreateLocalPlayset(playsetName, fd).ConfigureAwait(false);
            if (!isCreated)
            {
                return new CreatePlaysetResult
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, "The playset could not be created locally"),
                };
            }

            await PlaysetAndModSyncService.AutomaticUpstreamSync(fd).ConfigureAwait(false);

            // The new ID is found by name after the sync, and the first cached playset whose name
            // matches is the one reported.
            var allPlaysets = await ModsCache.GetAllPlaysets().ConfigureAwait(false);
            var createdPlayset = allPlaysets.FirstOrDefault(p => p.GeneralDataTracked.TrackedObject.Name == playsetName);

            return new CreatePlaysetResult
            {
                Success = true,
                Name = playsetName,
                PlaysetId = createdPlayset.GeneralDataTracked.TrackedObject.Id
            };
        }

        /// <summary>
        /// Creates a copy of an already existing playset.
        /// </summary>
        /// <param name="playsetId">ID of playset to clone.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<CreatePlaysetResult> ClonePlayset(int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.ClonePlayset", LogLevel.L1_Debug, fd);

            var playset = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return new CreatePlaysetResult
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, $"The playset {playsetId} does not exist"),
                };
            }

            // The copy is named after the source: a playset "Main" is cloned as "Clone - Main".
            var clonedPlaysetName = $"Clone - {playset.GeneralDataTracked.TrackedObject.Name}";
            var createResult = await CreatePlayset(clonedPlaysetName, fd).ConfigureAwait(false);
            if (!createResult.Success)
            {
                return createResult;
            }

            // Mods are copied after creation. If copying fails, the new playset is kept as it
            // stands and the copy error is returned in the CreatePlaysetResult shape.
            var copyResult = await CopyPlaysetModsList(playset, createResult.PlaysetId, fd).ConfigureAwait(false);
            if (!copyResult.Success)
            {
                return copyResult.CastTo<CreatePlaysetResult>();
            }
            return createResult;
        }

        /// <summary>
        /// Clones the list of mods in a playset to another one.
        /// </summary>
        /// <param name="playsetToClone">Playset ID with mods to copy</param>
        /// <param name="clonedPlaysetId">Playset ID with mods to paste to</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<Result> CopyPlaysetModsList(CachedPlaysetMetaData playsetToClone, int clonedPlaysetId, FlowData flowData = null)
        {
            // Copies contents in order. First it subscribes all of the source's mods to the clone,
            // disabled. Then it replays each source mod's enabled state list by list. Finally it
            // applies the full load order through SetLoadOrder, whose result is returned. The
            // results of the individual Enable and Disable calls are not checked.
            var fd = new FlowData(flowData);
            Log("Mods.CopyPlaysetModsList", LogLevel.L0_Info, fd);

            var clonedPlayset = await ModsCache.GetPlaysetOrNull(clonedPlaysetId).ConfigureAwait(false);
            var allModsInPlayset = await ModsCache.GetModsInPlayset(playsetToClone.GeneralDataTracked.TrackedObject.Id).ConfigureAwait(false);

            // enableMod is false, so nothing is enabled during subscription, and the loops below
            // set each mod's state from the source.
            var subscribeResult = await ModsSubscriptionService.Subscribe(allModsInPlayset, clonedPlaysetId, false, fd);
            if (!subscribeResult.Success)
            {
                return subscribeResult;
            }

            foreach (var subscribedMod in playsetToClone.SubscribedModsTracked)
            {
                var clonedMod = clonedPlayset.SubscribedModsTracked.FirstOrDefault(m => m.GetKey() == subscribedMod.GetKey());
                if (subscribedMod.IsEnabled)
                {
                    // Subscribed mods use the ID overload with enableOnBackend set to true. WIP
                    // mods use the ID overload without that flag, and unmanaged mods are addressed
                    // by path.
                    await ModsSubscriptionService.Enable(subscribedMod.Id, clonedPlaysetId, true, fd).ConfigureAwait(false);
                }
                else
                {
                    await ModsSubscriptionService.Disable(subscribedMod.Id, clonedPlaysetId, fd).ConfigureAwait(false);
                }
            }

            foreach (var wipMod in playsetToClone.WipModsTracked)
            {
                var clonedMod = clonedPlayset.WipModsTracked.FirstOrDefault(m => m.GetKey() == wipMod.GetKey());
                if (wipMod.IsEnabled)
                {
                    await ModsSubscriptionService.Enable(wipMod.Id, clonedPlaysetId, fd).ConfigureAwait(false);
                }
                else
                {
                    await ModsSubscriptionService.Disable(wipMod.Id, clonedPlaysetId, fd).ConfigureAwait(false);
                }
            }

            foreach (var unmanagedMod in playsetToClone.UnmanagedModsTracked)
            {
                var clonedMod = clonedPlayset.UnmanagedModsTracked.FirstOrDefault(m => m.GetKey() == unmanagedMod.GetKey());
                if (unmanagedMod.IsEnabled)
                {
                    await ModsSubscriptionService.Enable(clonedMod.Path, clonedPlaysetId, fd).ConfigureAwait(false);
                }
                else
                {
                    await ModsSubscriptionService.Disable(clonedMod.Path, clonedPlaysetId, fd).ConfigureAwait(false);
                }
            }

            // The source's complete order across all three lists is applied to the clone.
            // SetLoadOrder rejects negative orders and pushes the subscribed entries to the
            // backend.
            var loadOrder = await GetCompleteLoadOrder(playsetToClone).ConfigureAwait(false);
            return await SetLoadOrder(loadOrder, clonedPlaysetId, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Renames an existing playset.
        /// </summary>
        /// <param name="playsetId">Playset ID to rename.</param>
        /// <param name="playsetName">New playset name.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<RenamePlaysetResult> RenamePlayset(int playsetId, string playsetName, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.RenamePlayset", LogLevel.L1_Debug, fd);

            // Renamed in the cache first. The upstream sync's result is ignored, and the requested
            // name is echoed back with the unchanged ID.
            var isRenamed = await ModsCache.RenameLocalPlayset(playsetId, playsetName, fd).ConfigureAwait(false);
            if (!isRenamed)
            {
                return new RenamePlaysetResult
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, "The playset could not be renamed locally"),
                };
            }

            await PlaysetAndModSyncService.AutomaticUpstreamSync(fd).ConfigureAwait(false);

            return new RenamePlaysetResult
            {
                Success = true,
                Name = playsetName,
                PlaysetId = playsetId
            };
        }

        /// <summary>
        /// Deletes an existing playset.
        /// </summary>
        /// <param name="playsetId">Playset ID to delete.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<Result> DeletePlayset(int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.DeletePlayset", LogLevel.L1_Debug, fd);

            // Local deletion decides the outcome, and its failure is returned. The backend delete
            // is awaited but its result is ignored, so a playset removed locally reports success
            // even if the backend call fails.
            var deleteLocalResult = await ModsCache.DeleteLocalPlayset(playsetId, fd).ConfigureAwait(false);
            if (!deleteLocalResult.Success)
            {
                return deleteLocalResult;
            }

            await ModsBackendApiService.DeletePlayset(playsetId).ConfigureAwait(false);

            return new Result { Success = true };
        }

        /// <summary>
        /// List the existing playsets.
        /// </summary>
        /// <param name="includeOnline">Whether found online results are included or not.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<ListAllPlaysetsResult> ListAllPlaysets(bool includeOnline = false, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.ListAllPlaysets", LogLevel.L1_Debug, fd);

            // Stays null when online results are not requested or the fetch fails, which sends the
            // merge straight to the local-only append.
            List<Playset> onlinePlaysets = null;
            var allPlaysets = new ListAllPlaysetsResult
            {
                Success = true,
                AllPlaysets = new List<Playset>(),
            };

            // A failed online fetch is logged and recorded as Error, but Success stays true, so
            // callers get the local playsets together with a non-null Error.
            if (includeOnline)
            {
                var backendResults = await ModsBackendApiService.ListAllPlaysets(fd).ConfigureAwait(false);
                if (!backendResults.Success)
                {
                    var errorMessage = $"Unable to include online results";
                    Log(errorMessage, LogLevel.L2_Warning, fd);
                    allPlaysets.Error = new Error(Errors.Mods.UnableToComplete, errorMessage, backendResults.Error.Raw);
                }
                else
                {
                    onlinePlaysets = backendResults.AllPlaysets;
                }
            }

            var localPlaysetsResults = await ModsCache.GetAllPlaysets().ConfigureAwait(false);
            var localPlaysets = localPlaysetsResults.Select(p => p.ToPlayset()).ToList();
            // Online playsets come first. Each is matched to a local one by PlaysetId, and a
            // matched local entry is removed so it is not appended again. For example, online 3
            // mods and local 5 mods of the same playset give one entry with 5 mods and the local
            // size.
            if (onlinePlaysets != null && onlinePlaysets.Count > 0)
            {
                allPlaysets.AllPlaysets.AddRange(onlinePlaysets.Select(op =>
                {
                    var lp = localPlaysets.FirstOrDefault(p => p.PlaysetId == op.PlaysetId);
                    if (lp != null)
                    {
                        // Size must be picked before the count is overwritten. With counts of 3
                        // online and 5 local, updating ModsCount first would make both 5, and the
                        // size comparison would then keep the online size.
                        op.ModsSize = lp.ModsCount > op.ModsCount ? lp.ModsSize : op.ModsSize;
                        op.ModsCount = lp.ModsCount > op.ModsCount ? lp.ModsCount : op.ModsCount;
                        localPlaysets.Remove(lp);
                    }

                    return op;
                }));
            }
            // Local playsets with no online match follow the online ones; when online data is
            // absent, that is all of them.
            allPlaysets.AllPlaysets.AddRange(localPlaysets);

            return allPlaysets;
        }

        /// <summary>
        /// List the mods of a playset.
        /// </summary>
        /// <param name="playsetId">Playset ID to check.</param>
        /// <param name="limit">Paginated limit.</param>
        /// <param name="page">Paginated page.</param>
        /// <param name="includeOnline">Whether found online results are included or not.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<ListModsInPlaysetResult> ListModsInPlayset(int playsetId, int? limit = null, int? page = null, bool includeOnline = false, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetModsInPlayset", LogLevel.L1_Debug, fd);

            var mods = new List<IPlaysetMod>();
            // Starts with Success equal to includeOnline. When online is not requested, Success is
            // false, which skips the merge and makes a missing local playset an error. When online
            // is requested, the backend result replaces it.
            var onlineModsResult = new ListSubscribedModsInPlaysetResult { Success = includeOnline };

            if (includeOnline)
            {
                onlineModsResult = await ModsBackendApiService.ListModsInPlayset(playsetId, limit, page, fd).ConfigureAwait(false);
            }

            var offlineModsPlayset = await ModsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);

            // If there's no cache, there's full return of only online results
            if (offlineModsPlayset == null)
            {
                if (onlineModsResult.Success)
                {
                    return new ListModsInPlaysetResult
                    {
                        Success = onlineModsResult.Success,
                        Page = onlineModsResult.Page,
                        Limit = onlineModsResult.Limit,
                        TotalCount = onlineModsResult.TotalCount,
                        Mods = new List<IPlaysetMod>(onlineModsResult.Mods)
                    };
                }

                return new ListModsInPlaysetResult
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, "The playset does not exist locally")
                };
            }

            // Cache lookups for all subscribed entries start together and are awaited with
            // Task.WhenAll. Entries whose mod is not in the cache are dropped rather than failing
            // the list.
            var playsetSubscribedModsTasks = offlineModsPlayset.SubscribedModsTracked.Select(async sm =>
            {
                var mod = await ModsCache.GetModOrNull(sm.GetKey()).ConfigureAwait(false);
                return new
                {
                    playsetSubscribedModMetaData = sm,
                    iMod = mod
                };
            });

            var playsetModsWithDetails = await Task.WhenAll(playsetSubscribedModsTasks).ConfigureAwait(false);

            var subscribedMods = playsetModsWithDetails
                .Where(x => x.iMod != null)
                .Select(x => PlaysetMapper.ToPlaysetMod(x.playsetSubscribedModMetaData, x.iMod))
                .ToList();

            // Online entries matched by key take the local LocalData and LoadOrder. The match is
            // removed, so only local-only subscribed mods are appended after them.
            if (onlineModsResult.Success && onlineModsResult.Mods.Count > 0)
            {
                mods.AddRange(onlineModsResult.Mods.Select(om => {
                    var lm = subscribedMods.FirstOrDefault(sm => sm.GetKey() == om.GetKey());
                    if (lm != null)
                    {
                        om.LocalData = lm.LocalData;
                        om.LoadOrder = lm.LoadOrder;
                        subscribedMods.Remove(lm);
                    }

                    return om;
                }));
            }
            mods.AddRange(subscribedMods);

            // WIP and unmanaged mods come only from the cache. They are resolved the same
            // concurrent way, and entries missing from the cache are dropped.
            var playsetWipModsTasks = offlineModsPlayset.WipModsTracked.Select(async wip =>
            {
                var mod = await ModsCache.GetModOrNull(wip.GetKey()).ConfigureAwait(false);
                return new
                {
                    playsetWipModMetaData = wip,
                    iMod = mod
                };
            });

            var wipModsWithDetails = await Task.WhenAll(playsetWipModsTasks).ConfigureAwait(false);
            var wipMods = wipModsWithDetails
                .Where(x => x.iMod != null)
                .Select(x => PlaysetMapper.ToPlaysetMod(x.playsetWipModMetaData, x.iMod));
            mods.AddRange(wipMods);

            var playsetUnmanagedModsTasks = offlineModsPlayset.UnmanagedModsTracked.Select(async unmanaged =>
            {
                var mod = await ModsCache.GetModOrNull(unmanaged.GetKey()).ConfigureAwait(false);
                return new
                {
                    playsetUnmanagedModMetaData = unmanaged,
                    iMod = mod
                };
            });
            var unmanagedModsWithDetails = await Task.WhenAll(playsetUnmanagedModsTasks).ConfigureAwait(false);

            var unmanagedMods = unmanagedModsWithDetails
                .Where(x => x.iMod != null)
                .Select(x => PlaysetMapper.ToPlaysetMod(x.playsetUnmanagedModMetaData, x.iMod));
            mods.AddRange(unmanagedMods);

            // All merged mods are sorted by LoadOrder and then paged here, with page 1 and limit
            // 10 when these are not given. TotalCount counts the merged list before paging, so 23
            // merged mods report 23 on every page.
            return new ListModsInPlaysetResult
            {
                Success = true,
                Limit = limit ?? 10,
                Page = page ?? 1,
                TotalCount = mods.Count,
                Mods = mods.OrderBy(m => m.LoadOrder).ToList().GetPage(page ?? 1, limit ?? 10).ToList(),
            };
        }

        /// <summary>
        /// Lists the installed mods, merging online subscriptions with the local cache.
        /// </summary>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<ModListResult> List(string searchQuery = null, InstalledModsSortMethod sortMethod = InstalledModsSortMethod.RecentFirst, List<string> filterTags = null, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.List", LogLevel.L1_Debug, fd);

            var mods = new List<Mod>();
            // The online count is logged before Success is checked. The null-conditional keeps the
            // log line working when Mods is null.
            var onlineModsResult = await ModsBackendApiService.GetAllSubscribed().ConfigureAwait(false);
            Log($"Mods.List -> ModsBackendApiService.GetAllSubscribed() count: {onlineModsResult.Mods?.Count ?? 0}", LogLevel.L0_Info, fd);
            var localMods = await ModsCache.GetAllModsWithPlaysetData().ConfigureAwait(false);
            // Online subscribed mods are converted with ToMod and matched to local records by key.
            // A match supplies LocalData and is removed from the local list, so local-only mods
            // are appended after the online ones without duplicates.
            if (onlineModsResult.Success && onlineModsResult.Mods.Count > 0)
            {
                mods.AddRange(onlineModsResult.Mods.Select(om =>
                {
                    var mod = om.ToMod();
                    var lm = localMods.FirstOrDefault(m => m.GetKey() == om.GetKey());
                    if (lm != null)
                    {
                        mod.LocalData = lm.LocalData;

                        // If the local record has more playsets than the online record, add them to the list
                        if (lm.Playsets.Count > mod.Playsets.Count)
                        {
                            // Only playsets whose ID is missing online are added. For example,
                            // online playsets 1 and 2 with local playsets 1, 2 and 3 add playset
                            // 3.
                            var missingPlaysets = lm.Playsets.Where(lp => !mod.Playsets.Any(op => op.PlaysetId == lp.PlaysetId));
                            mod.Playsets.AddRange(missingPlaysets);
                        }

                        localMods.Remove(lm);
                    }

                    return mod;
                }));
            }
            mods.AddRange(localMods);

            // string.Contains is ordinal and case-sensitive, so the query "Tree" keeps "Big Trees"
            // but not "big trees".
            if (!string.IsNullOrEmpty(searchQuery))
            {
                mods = mods.Where(m => m.DisplayName.Contains(searchQuery)).ToList();
            }
            if (filterTags?.Count > 0)
            {
                // Keeps mods with at least one tag ID in filterTags. For a mod with null Tags the
                // expression is null, and null > 0 is false, so such mods are removed whenever a
                // filter is given.
                mods = mods.Where(m => m.Tags?.Select(t => t.Id).Intersect(filterTags).Count() > 0).ToList();
            }

            mods = await SortInstalledModsList(mods, sortMethod).ConfigureAwait(false);
            return new ModListResult
            {
                Success = true,
                Mods = mods,
            };
        }

        /// <summary>
        /// Sorts a list of mods by a sorting criteria.
        /// </summary>
        /// <param name="modsList">List of mods.</param>
        /// <param name="sortMethod">How the list shall be sorted.</param>
        /// <returns></returns>
        internal async Task<List<Mod>> SortInstalledModsList(List<Mod> modsList, InstalledModsSortMethod sortMethod)
        {
            // Each case builds a new list. A sortMethod value not handled by the switch returns
            // the empty list created here. Playsets are loaded up front even for the date and name
            // sorts.
            List<Mod> sortedMods = new List<Mod>();
            var allPlaysets = await ModsCache.GetAllPlaysets().ConfigureAwait(false);

            switch (sortMethod)
            {
                case InstalledModsSortMethod.RecentFirst:
                    // Equal InstalledDate values keep their merged order, because OrderBy is
                    // stable.
                    sortedMods = modsList.OrderByDescending(m => m.InstalledDate).ToList();
                    break;
                case InstalledModsSortMethod.OldestFirst:
                    sortedMods = modsList.OrderBy(m => m.InstalledDate).ToList();
                    break;
                case InstalledModsSortMethod.AscendingName:
                    sortedMods = modsList.OrderBy(m => m.DisplayName).ToList();
                    break;
                case InstalledModsSortMethod.DescendingName:
                    sortedMods = modsList.OrderByDescending(m => m.DisplayName).ToList();
                    break;
                case InstalledModsSortMethod.MostPlaysets:
                    // For each mod, counts the cached playsets whose contents include its key, so
                    // a mod in 3 playsets goes before one in 1. The count is recomputed per mod
                    // over all playsets, so the cost grows with mods times playsets.
                    sortedMods = modsList
                        .OrderByDescending(mod => allPlaysets
                            .Count(p => ModsCache.IsModInPlayset(p, mod.GetKey())))
                        .ToList();
                    break;
                case InstalledModsSortMethod.LeastPlaysets:
                    sortedMods = modsList
                        .OrderBy(mod => allPlaysets
                            .Count(p => ModsCache.IsModInPlayset(p, mod.GetKey())))
                        .ToList();
                    break;
            }

            return sortedMods;
        }

        /// <summary>
        /// Subscribes to a specific mod.
        /// </summary>
        /// <param name="modId">Mod ID to subscribe to.</param>
        /// <param name="playsetId">Playset to subscribe the mod to</param>
        /// <param name="version">Mod version to subscribe to</param>
        /// <param name="enableMod">Whether to enable the mod at the start or not.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<SubscribeResult> Subscribe(int modId, int? playsetId = null, string version = null, bool enableMod = true, FlowData flowData = null)
        {
            // A single ID becomes a one-item bulk request marked Subscribed. A null version is
            // passed along unchanged.
            return await SubscribeBulk(new List<IMod>
            {
                new Mod
                {
                    Id = modId,
                    Version = version,
                    LocalData = new LocalData
                    {
                        LocalType = LocalType.Subscribed
                    }
                }
            }, playsetId, enableMod, flowData).ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribes to a local mod.
        /// </summary>
        /// <param name="modName">Mod name to subscribe to.</param>
        /// <param name="playsetId">Playset to subscribe the mod to</param>
        /// <param name="enableMod">Whether to enable the mod at the start or not.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<SubscribeResult> Subscribe(string modName, int? playsetId = null, bool enableMod = true, FlowData flowData = null)
        {
            // A name-only Mod with no ID and no LocalData. How the name is matched is left to the
            // subscription service.
            return await SubscribeBulk(new List<IMod>
            {
                new Mod
                {
                    Name = modName
                }
            }, playsetId, enableMod, flowData).ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribe to a list of mods.
        /// </summary>
        /// <param name="mods">List of mods to subscribe to.</param>
        /// <param name="playsetId">Playset to subscribe the mod to</param>
        /// <param name="enableMod">Whether to enable the mod at the start or not.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<SubscribeResult> SubscribeBulk(IEnumerable<IMod> mods, int? playsetId = null, bool enableMod = true, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.SubscribeBulk", LogLevel.L1_Debug, fd);

            // With an explicit playset, the mods go straight to the subscription service. Without
            // one, subscribing is allowed only when the cache has no playsets at all, and then
            // "Initial playset" is created and used. For example, a fresh cache with zero playsets
            // and Subscribe(42) creates that playset and subscribes 42 to it, while a cache with
            // one playset returns MissingParameter.
            if (playsetId.HasValue)
            {
                return await ModsSubscriptionService.Subscribe(mods, playsetId.Value, enableMod, fd).ConfigureAwait(false);
            }

            var localPlaysets = await ModsCache.GetAllPlaysets().ConfigureAwait(false);
            if (localPlaysets.Count() > 0)
            {
                return new SubscribeResult
                {
                    Success = false,
                    Error = new Error(Errors.InvalidInput.MissingParameter, "Specify a playset id to add the mod to")
                };
            }

            // CreatePlayset also runs the automatic upstream sync, so this first subscription
            // triggers a backend push before the mods are added.
            var createPlaysetResult = await CreatePlayset("Initial playset", fd).ConfigureAwait(false);
            if (!createPlaysetResult.Success)
            {
                return createPlaysetResult.CastTo<SubscribeResult>();
            }

            return await ModsSubscriptionService.Subscribe(mods, createPlaysetResult.PlaysetId, enableMod, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Activate a playset.
        /// </summary>
        /// <param name="playsetId">Playset ID to activate.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<Result> ActivatePlayset(int playsetId, FlowData flowData)
        {
            var fd = new FlowData(flowData);
            Log("Mods.ActivatePlayset", LogLevel.L1_Debug, fd);

            // The event is published only when the cache accepted the ID. An unknown ID returns
            // LocalError and publishes no event.
            var isActivated = await ModsCache.SetActivePlayset(playsetId).ConfigureAwait(false);
            if (!isActivated)
            {
                return new Result
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, $"The active playset {playsetId} does not exist locally", string.Empty)
                };
            }

            (_context.Events as Events.InternalEventHub).Publish(new Events.Internal.Mods.ModLoadStatusChanged
            {
                EventId = Guid.NewGuid(),
                IsActivePlaysetUpdated = true
            });

            return new Result { Success = true };
        }

        /// <summary>
        /// Deactivate the active playset.
        /// </summary>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<Result> DeactivateActivePlayset(FlowData flowData)
        {
            var fd = new FlowData(flowData);
            Log("Mods.DeactivateActivePlayset", LogLevel.L1_Debug, fd);

            // The event is published whatever the cache returns, and Success mirrors the cache's
            // answer.
            var isDeactivated = await ModsCache.SetActivePlayset(null).ConfigureAwait(false);
            (_context.Events as Events.InternalEventHub).Publish(new Events.Internal.Mods.ModLoadStatusChanged
            {
                EventId = Guid.NewGuid(),
                IsActivePlaysetUpdated = true
            });
            return new Result { Success = isDeactivated };
        }

        /// <summary>
        /// Gets the id of the current active playset.
        /// </summary>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns></returns>
        internal async Task<GetActivePlaysetResult> GetActivePlayset(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetActivePlayset", LogLevel.L1_Debug, fd);

            // The returned ID is read from the cached active playset's tracked general data. A
            // missing active playset is reported as LocalError rather than as a null ID.
            var currentActivePlayset = await ModsCache.GetActivePlayset().ConfigureAwait(false);
            if (currentActivePlayset == null)
            {
                return new GetActivePlaysetResult
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, "There is no active playset", string.Empty)
                };
            }

            return new GetActivePlaysetResult
            {
                Success = true,
                PlaysetId = currentActivePlayset.GeneralDataTracked.TrackedObject.Id
            };
        }

        /// <summary>
        /// Gets the list of enabled mods in the currently active playset.
        /// </summary>
        /// <returns></returns>
        internal async Task<ModListResult> GetActivePlaysetEnabledMods(FlowData flowData)
        {
            var fd = new FlowData(flowData);
            Log("Mods.GetActivePlaysetEnabledMods", LogLevel.L1_Debug, fd);

            var activePlayset = await ModsCache.GetActivePlayset().ConfigureAwait(false);
            if (activePlayset == null)
            {
                return new ModListResult
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, "There is no active playset", string.Empty)
                };
            }

            // Enabled entries from all three tracked lists are collected as keys, which then
            // filter the cached mods of the playset. The complete load order sorts the result, so
            // it holds only enabled mods, in load order, each cast to Mod.
            var enabledModsIds = new List<string>();
            enabledModsIds.AddRange(activePlayset.SubscribedModsTracked.Where(m => m.IsEnabled).Select(m => m.GetKey()));
            enabledModsIds.AddRange(activePlayset.WipModsTracked.Where(m => m.IsEnabled).Select(m => m.GetKey()));
            enabledModsIds.AddRange(activePlayset.UnmanagedModsTracked.Where(m => m.IsEnabled).Select(m => m.GetKey()));

            var mods = await ModsCache.GetModsInPlayset(activePlayset.GeneralDataTracked.TrackedObject.Id);
            var enabledMods = mods.Where(m => enabledModsIds.Contains(m.GetKey()));
            var loadOrder = await GetCompleteLoadOrder(activePlayset).ConfigureAwait(false);
            var orderedMods = enabledMods.OrderBy(mod => 
                loadOrder.Find(order => order.Mod.GetKey() == mod.GetKey()).LoadOrder
            ).Select(m => m as Mod);

            return new ModListResult
            {
                Success = true,
                Mods = orderedMods.ToList()
            };
        }

        /// <summary>
        /// Gets the list of third party profiles, mapped by user id.
        /// </summary>
        /// <returns></returns>
        private async Task<GetThirdPartyProfilesResult> GetThirdPartyProfiles(IEnumerable<string> userIds, FlowData flowData = null)
        {
            // Each user ID must parse as an unsigned 64-bit decimal. ulong.Parse throws on
            // anything else, such as "-1" or "abc", before any request is made.
            return await (_context.ThirdParty as ThirdPartyService).GetGamerDisplayNames(userIds.Select(id => ulong.Parse(id)).ToList(), flowData).ConfigureAwait(false);
        }

        #endregion

        #region Publish

        /// <summary>
        /// Publish a wip mod.
        /// </summary>
        /// <param name="publishWipData">Publish wip data object.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success and Error</returns>
        internal async Task<PublishResult> PublishWIP(PublishWipData publishWipData, FlowData flowData = null)
        {
            // Checks run in a fixed order, and each failure returns before the later calls: login,
            // a cached WIP entry with LocalData and a folder path, a profile with a social display
            // name, then game data. Only after all pass does LooseModFilesSupport choose
            // PublishV2WIP over PublishWIP.
            var fd = new FlowData(flowData);
            Log("Mods.PublishWIP", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishResult>("publish a WIP mod");
            }

            // The WIP entry is looked up by its GUID. A missing entry, missing LocalData or an
            // empty FolderAbsolutePath are all reported as the same NoMod error.
            var modWipIdentifier = await ModsCache.GetWipMod(publishWipData.wipGuid).ConfigureAwait(false);
            if (modWipIdentifier == null || modWipIdentifier.LocalData == null || string.IsNullOrEmpty(modWipIdentifier.LocalData.FolderAbsolutePath))
            {
                return new PublishResult
                {
                    Success = false,
                    Error = new Error(
                        Errors.NotFound.NoMod,
                        "The wip Guid " + publishWipData.wipGuid + " does not exist in the cache")
                };
            }

            GetProfileResult getProfileResult = await _context.Profile.Get().ConfigureAwait(false);
            if (!getProfileResult.Success)
            {
                return getProfileResult.CastTo<PublishResult>();
            }
            if (string.IsNullOrEmpty(getProfileResult.Social.DisplayName))
            {
                return new PublishResult
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoProfile, "No social profile exists for the account")
                };
            }

            var getEnabledActionsResult = await GetGameData().ConfigureAwait(false);
            if (!getEnabledActionsResult.Success)
            {
                return new PublishResult
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.InternalError, "Could not retrieve game's enabled actions", string.Empty)
                };
            }
            if (getEnabledActionsResult.Actions.LooseModFilesSupport)
            {
                return await ModPublishService.PublishV2WIP(publishWipData, fd).ConfigureAwait(false);
            }

            return await ModPublishService.PublishWIP(publishWipData, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Publishes the new version of a mod.
        /// </summary>
        /// <param name="publishNewModVersionData">Publish wip data object.</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success, Error and Mod data.</returns>
        internal async Task<PublishUpdateResult> PublishNewModVersion(PublishUpdateData publishNewModVersionData, FlowData flowData = null)
        {
            // Follows the same gate sequence as PublishWIP without the profile check, and adds a
            // requirement that the WIP carry a positive ID.
            var fd = new FlowData(flowData);
            Log("Mods.PublishNewVersion", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishUpdateResult>("create a new mod version");
            }

            var modWipIdentifier = await ModsCache.GetWipMod(publishNewModVersionData.WipGuid).ConfigureAwait(false);
            if (modWipIdentifier == null || modWipIdentifier.LocalData == null || string.IsNullOrEmpty(modWipIdentifier.LocalData.FolderAbsolutePath))
            {
                return new PublishUpdateResult
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, "The wip Guid " + publishNewModVersionData.WipGuid + " does not exist")
                };
            }
            // An ID of zero or below is treated as never published, and the call stops here with
            // LocalError.
            if (modWipIdentifier.Id <= 0)
            {
                return new PublishUpdateResult
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, "The wip mod " + publishNewModVersionData.WipGuid + " has never been published")
                };
            }

            var getEnabledActionsResult = await GetGameData().ConfigureAwait(false);
            if (!getEnabledActionsResult.Success)
            {
                return new PublishUpdateResult
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.InternalError, "Could not retrieve game's enabled actions", string.Empty)
                };
            }
            if (getEnabledActionsResult.Actions.LooseModFilesSupport)
            {
                return await ModPublishService.PublishNewModVersionV2(publishNewModVersionData, fd).ConfigureAwait(false);
            }

            // The V1 path calls PublishUpdateV1 with true, while UpdatePublishedModVersion passes
            // false to the same call.
            return await ModPublishService.PublishUpdateV1(publishNewModVersionData, true, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Publish an update to a given mod.
        /// </summary>
        /// <param name="publishUpdateData">Publish data object.</param>
        /// <param name="version">Mod version to update</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success, Error and Mod data.</returns>
        internal async Task<PublishUpdateResult> UpdatePublishedModVersion(PublishUpdateData publishUpdateData, string version = null, FlowData flowData = null)
        {
            // Unlike the other two publish paths, a WIP entry without FolderAbsolutePath passes
            // the first check here. Only a null entry or null LocalData is rejected.
            var fd = new FlowData(flowData);
            Log("Mods.UpdatePublishedModVersion", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishUpdateResult>("update a mod version");
            }

            var modWipIdentifier = await ModsCache.GetWipMod(publishUpdateData.WipGuid).ConfigureAwait(false);
            if (modWipIdentifier == null || modWipIdentifier.LocalData == null)
            {
                return new PublishUpdateResult
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, "The wip Guid " + publishUpdateData.WipGuid + " does not exist")
                };
            }
            if (modWipIdentifier.Id <= 0)
            {
                return new PublishUpdateResult
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, "The wip mod " + publishUpdateData.WipGuid + " has never been published")
                };
            }

            // Backend details for the requested version supply LatestVersion, which is used both
            // for the range check and as the V2 default version.
            var getDetails = await ModsBackendApiService.GetDetails(modWipIdentifier.Id, version, publishUpdateData.Os.ToModsPlatformString(), fd);
            // Both versions are parsed as integers, with -1 on failure. Asking for "4" when the
            // latest is "3" is rejected and "2" passes. A non-numeric request parses to -1 and so
            // passes the check.
            if (!string.IsNullOrEmpty(version) && version.ParseIntOrDefault(-1) > getDetails.Mod.LatestVersion.ParseIntOrDefault(-1))
            {
                return new PublishUpdateResult
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, "The version " + version + " of wip mod " + publishUpdateData.WipGuid + " does not exist")
                };
            }

            var getEnabledActionsResult = await GetGameData().ConfigureAwait(false);
            if (!getEnabledActionsResult.Success)
            {
                return new PublishUpdateResult
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.InternalError, "Could not retrieve game's enabled actions", string.Empty)
                };
            }
            if (getEnabledActionsResult.Actions.LooseModFilesSupport)
            {
                // V2 receives the requested version or, if none was given, LatestVersion. V1 gets
                // no version at all.
                return await ModPublishService.UpdatePublishedModVersionV2(publishUpdateData, version ?? getDetails.Mod.LatestVersion, fd).ConfigureAwait(false);
            }

            return await ModPublishService.PublishUpdateV1(publishUpdateData, false, fd).ConfigureAwait(false);
        }

        #endregion Publish

        #region Sync Wip Mod 

        /// <summary>
        /// Downloads the mod content provided by the backend to the local WIP mod folder.
        /// </summary>
        /// <param name="modId">Mod ID to sync.</param>
        /// <param name="version">Mod version, latest version if not specified</param>
        /// <param name="flowData">Logging metadata object.</param>
        /// <returns>Object with Success and Error</returns>
        internal async Task<RegisterResult> SyncWIPMod(int modId, string version = null, FlowData flowData = null)
        {
            // Mirrors a published mod into a local WIP folder. The backend details give the mod,
            // and its Name serves as the WIP GUID, both to find an existing cached WIP and to name
            // the folder. A new WIP is downloaded straight into its folder and added to the cache.
            // An existing one is refreshed through a temporary folder and updated in the cache.
            // The result returns that GUID and the folder path.
            var fd = new FlowData(flowData);
            Log("Mods.SyncWipMod", LogLevel.L1_Debug, fd);

            var getModDetails = await ModsBackendApiService.GetDetails(modId, version, null, fd).ConfigureAwait(false);
            if (!getModDetails.Success)
            {
                return getModDetails.CastTo<RegisterResult>();
            }
            var mod = getModDetails.Mod.ToMod();
            var cachedWipMod = await ModsCache.GetWipMod(mod.Name).ConfigureAwait(false);
            // Any tracked Mods download transfer for this mod ID is removed from the HTTP transfer
            // list before the download starts, whether the WIP is new or existing.
            _context.HTTP.RemoveOngoingTransfer(ETransferType.Download, ETransferServiceType.Mods, modId.ToString());
            if (cachedWipMod == null)
            {
                // Wip mod is new
                var downloadResult = await ModsDownloader.DownloadToWip(mod.Name, getModDetails.Mod.ToModDownloadMetadata(), true, fd).ConfigureAwait(false);
                if (!downloadResult.Success)
                {
                    return downloadResult.CastTo<RegisterResult>();
                }

                // LocalData is rebuilt from the download result, with the folder path computed
                // from the Name for the WorkInProgress type, so the cache entry points at the
                // folder just filled.
                mod.LocalData = new LocalData
                {
                    LocalType = LocalType.WorkInProgress,
                    FolderAbsolutePath = _pathFactory.GetModsPath(mod.Name, LocalType.WorkInProgress),
                    ContentFileOrFolder = downloadResult.ContentFileOrFolder,
                    ThumbnailFilename = downloadResult.ThumbnailFilename,
                    ScreenshotsFilenames = downloadResult.ScreenshotsFilenames,
                };
                mod.LatestUpdate = DateTime.Now;
                var addWipModError = await ModsCache.AddMod(mod).ConfigureAwait(false);
                if (!addWipModError.Success)
                {
                    return new RegisterResult
                    {
                        Success = false,
                        Error = addWipModError.Error
                    };
                }
            }
            else
            {
                // An existing WIP keeps its current folder path, and OverwriteWipModFolder
                // replaces the contents at that path.
                var downloadResult = await OverwriteWipModFolder(mod.Name, getModDetails.Mod.ToModDownloadMetadata(), cachedWipMod.LocalData.FolderAbsolutePath, fd).ConfigureAwait(false);
                if (!downloadResult.Success)
                {
                    return downloadResult.CastTo<RegisterResult>();
                }
                mod.LocalData = new LocalData
                {
                    LocalType = LocalType.WorkInProgress,
                    FolderAbsolutePath = cachedWipMod.LocalData.FolderAbsolutePath,
                    ContentFileOrFolder = downloadResult.ContentFileOrFolder,
                    ThumbnailFilename = downloadResult.ThumbnailFilename,
                    ScreenshotsFilenames = downloadResult.ScreenshotsFilenames,
                };
                mod.LatestUpdate = DateTime.Now;
                // UpdateMod replaces the cached record. Its failure is returned as the
                // RegisterResult error after the folder has already been replaced.
                var updateWipModError = await ModsCache.UpdateMod(mod).ConfigureAwait(false);
                if (!updateWipModError.Success)
                {
                    return new RegisterResult
                    {
                        Success = false,
                        Error = updateWipModError.Error
                    };
                }
            }

            return new RegisterResult
            {
                Success = true,
                Guid = mod.Name,
                Path = mod.LocalData.FolderAbsolutePath
            };
        }

        /// <summary>
        /// Downloads into a WorkInProgress folder named "Temp_" plus the GUID, so a failed download
        /// leaves the current WIP folder untouched; for the GUID abc, the temporary folder is
        /// Temp_abc. Only after success is the old folder deleted recursively and the temporary one
        /// moved into its place. The download result, with its content and image file names, is
        /// returned.
        /// </summary>
        private async Task<DownloadResult> OverwriteWipModFolder(string modGuid, ModDownloadMetadata modDownloadMetadata, string pathToOverwrite, FlowData flowData = null)
        {
            var tempModFolder = "Temp_" + modGuid;
            var downloadResult = await ModsDownloader.DownloadToWip(tempModFolder, modDownloadMetadata, true, flowData).ConfigureAwait(false);
            if (!downloadResult.Success)
            {
                return downloadResult;
            }

            // Delete old folder and move new one...
            var deleteDirResult = await _context.FileIO.DeleteDirectory(pathToOverwrite, true).ConfigureAwait(false);
            // Deletion and move failures are logged as errors and converted to a DownloadResult,
            // which SyncWIPMod then returns as its error.
            if (!deleteDirResult.Success)
            {
                Log("The previous version of the WIP mod could not be deleted", LogLevel.L3_Error, flowData);
                return deleteDirResult.ToResult<DownloadResult>();
            }

            // The move source is computed from the same temporary name and the WorkInProgress type
            // that were handed to DownloadToWip.
            var tempModPath = _pathFactory.GetModsPath(tempModFolder, LocalType.WorkInProgress);
            var moveDirResult = await _context.FileIO.Move(tempModPath, pathToOverwrite).ConfigureAwait(false);
            if (!moveDirResult.Success)
            {
                Log("The WIP mod was successfully downloaded, but there are issues renaming the folder name", LogLevel.L3_Error, flowData);
                return moveDirResult.ToResult<DownloadResult>();
            }
            return downloadResult;
        }
        #endregion Sync Wip Mod
    }
}
