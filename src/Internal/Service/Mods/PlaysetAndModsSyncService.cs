/*
 * Sync and SyncPlayset are the entry points. Each needs a logged-in context, then runs one of two
 * playset passes: upstream pushes dirty cached playsets to the backend, and downstream rewrites
 * cached playsets from the backend's list. After the playset pass, Sync reconciles single
 * subscribed mods with the backend's subscription list: changed mods are refreshed through a
 * temp-folder download and move, and subscriptions with no cached copy are downloaded. The cache's
 * dirty flags are the state that links the passes. Upstream code reads them to choose what to
 * push, and successful syncs in either direction reset them. AutomaticUpstreamSync uses
 * DetectSyncConflicts to push only when the backend has not changed a dirty playset since its last
 * sync, and CleanupReportedMods drops cached mods whose backend state is neither Final nor
 * Publishing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Internal.Events.Internal.Mods;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    using Errors = PRILALIO.SDK.Contracts.Enums.Errors;

    [Preserve]
    internal class PlaysetAndModsSyncService : InternalService, IPlaysetAndModsSyncService
    {
        /// <summary>
        /// Collaborators set by the constructor; file IO, platform, events and the logger are
        /// reached through _context instead.
        /// </summary>
        private readonly IPathFactory _pathFactory;
        private readonly IModsDownloaderService _modsDownloader;
        private readonly IModsSubscriptionService _modSubscriptionService;
        private readonly IModsCache _modsCache;
        private readonly IModsBackendApiService _modsBackendApiService;

        /// <summary>
        /// The context reaches the base through an as-cast to Context, so an IContext of any other
        /// class is passed to the base as null.
        /// </summary>
        [Preserve]
        public PlaysetAndModsSyncService(IContext context, IPathFactory pathFactory, IModsDownloaderService modsDownloader,
            IModsSubscriptionService modSubscriptionService, IModsCache modsCache, IModsBackendApiService modsBackendApiService) :
            base("PlaysetAndModsSyncService", context as Context)
        {
            _pathFactory = pathFactory;
            _modsDownloader = modsDownloader;
            _modSubscriptionService = modSubscriptionService;
            _modsCache = modsCache;
            _modsBackendApiService = modsBackendApiService;
        }

        /// <summary>
        /// Runs a full sync in this order: login check, conflict gate, one playset pass chosen by
        /// direction, then the mod-metadata pass, the subscribed-folder cleanup and the
        /// unmanaged-mods refresh. Any direction other than Upstream, Default included, runs the
        /// downstream pass.
        /// </summary>
        public async Task<Result> Sync(SyncDirection syncDirection = SyncDirection.Default, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.Sync", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("sync mods");
            }

            // Default goes ahead only when the cache reports no local changes; otherwise the
            // caller gets PromptNeeded and must call again with Upstream or Downstream to pick
            // which side wins. An explicit direction skips this check.
            if (SyncDirection.Default == syncDirection && _context.Mods.HasLocalChanges())
            {
                return new Result
                {
                    Success = false,
                    Error = new Error(
                        Errors.Mods.PromptNeeded,
                        $"There has been local changes while the user was offline, prompt the user to decide which state to keep for conflicting playsets",
                        string.Empty
                    )
                };
            }

            Result syncResult;
            if (syncDirection == SyncDirection.Upstream)
            {
                syncResult = await UpstreamSync(fd).ConfigureAwait(false);
            }
            else
            {
                syncResult = await DownstreamSync(fd).ConfigureAwait(false);
            }

            // These three steps run after either playset pass, whether or not it succeeded,
            // because the pass's result is held until the end.
            var modsSyncResult = await SyncModsMetadata(fd).ConfigureAwait(false);
            var cleanResult = await Helpers.CleanupSubscribed.CleanupSubscribedModsFolder(_context, _pathFactory.GetModsPath("", PRILALIO.SDK.Contracts.Service.Mods.Enums.LocalType.Subscribed), fd).ConfigureAwait(false);
            var unmanagedModsResult = await _modsCache.RefreshUnmanagedModsCache().ConfigureAwait(false);

            // Order of results: a failed mod-metadata sync is returned ahead of the playset
            // result, cleanup and unmanaged-cache failures are only logged, and otherwise the
            // caller gets the playset pass's result. Example: playset pass fails and the mods pass
            // succeeds → the playset failure is returned.
            if (!modsSyncResult.Success)
            {
                return modsSyncResult;
            }

            if (!cleanResult.Success)
            {
                var s = cleanResult.ErrorCode.ToInternalError();
                Log($"Cleaning up the Subscribed mods folder failed with error: {s}", LogLevel.L2_Warning, fd);
            }

            if (!unmanagedModsResult.Success)
            {
                Log($"Loading unmanaged mods failed", LogLevel.L2_Warning, fd);
            }

            return syncResult;
        }

        /// <summary>
        /// Syncs one playset in the given direction and leaves out the mod-metadata and cleanup
        /// steps that Sync adds. After the login check, Default and any other value return
        /// PromptNeeded, because the caller has to name a side.
        /// </summary>
        public async Task<Result> SyncPlayset(int playsetId, SyncDirection syncDirection, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.SyncPlayset", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("sync mods");
            }

            switch (syncDirection)
            {
                case SyncDirection.Downstream:
                    // The full remote list is fetched and searched by id; an id that the backend
                    // does not list is reported as UnableToComplete.
                    var playsetsResult = await _modsBackendApiService.ListAllPlaysets(fd).ConfigureAwait(false);

                    if (!playsetsResult.Success)
                    {
                        return playsetsResult;
                    }

                    var playset = playsetsResult.AllPlaysets.Find((p) => p.PlaysetId == playsetId);

                    if (playset == null)
                    {
                        return new Result
                        {
                            Success = false,
                            Error = new Error(
                                Errors.Mods.UnableToComplete,
                                $"An error occured while syncing the remote state of playset {playsetId} to the local state",
                                string.Empty
                            )
                        };
                    }

                    return await DownstreamSyncPlayset(playset, fd).ConfigureAwait(false);

                case SyncDirection.Upstream:
                    // Upstream reads only the cache; an id that the cache does not hold is a
                    // LocalError, and nothing is sent.
                    var cachedPlaysetMetaData = await _modsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);

                    if (cachedPlaysetMetaData == null)
                    {
                        return new Result
                        {
                            Success = false,
                            Error = new Error(
                                Errors.Mods.LocalError,
                                $"An error occured while syncing the local state of playset {playsetId} to the backend",
                                string.Empty
                            )
                        };
                    }

                    return await UpstreamSyncPlayset(cachedPlaysetMetaData, fd).ConfigureAwait(false);

                default:
                    return new Result
                    {
                        Success = false,
                        Error = new Error(
                            Errors.Mods.PromptNeeded,
                            $"Prompt the user to decide which state to keep for the playset {playsetId}",
                            string.Empty
                        )
                    };
            }
        }

        #region DownstreamSync

        /// <summary>
        /// Makes the cache match the backend's playset list. Each remote playset is created or
        /// refreshed, then cached playsets the backend no longer lists are deleted. A failure in
        /// one playset is gathered in an AggregateResult and does not stop the others; only a
        /// failed list call returns early.
        /// </summary>
        internal async Task<Result> DownstreamSync(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.DownstreamSync", LogLevel.L0_Info, fd);

            var syncSuccess = new AggregateResult();

            var remotePlaysets = await _modsBackendApiService.ListAllPlaysets(fd).ConfigureAwait(false);
            if (!remotePlaysets.Success)
            {
                return remotePlaysets;
            }

            foreach (var remotePlayset in remotePlaysets.AllPlaysets)
            {
                var result = await DownstreamSyncPlayset(remotePlayset, fd).ConfigureAwait(false);
                syncSuccess.Add(result);
            }

            var remoteCheckPlaysetsResult = await _modsCache.GetAllPlaysets().ConfigureAwait(false);
            // Keys containing "local_" are kept even though the backend cannot list them. Every
            // other cached key is compared as a string with each remote PlaysetId. Example: cached
            // keys "12" and "local_3", remote ids 12 and 15 → nothing is deleted; with only 15
            // remote, "12" is deleted.
            var cachedPlaysetsCopy = remoteCheckPlaysetsResult.Where(p => !p.GetKey().Contains("local_") && !remotePlaysets.AllPlaysets.Exists(rp => rp.PlaysetId.ToString() == p.GetKey()));
            foreach (var deletedRemoteCachedPlayset in cachedPlaysetsCopy)
            {
                // The playset is deleted by the tracked object's Id, not by the key matched above.
                var deletedResult = await _modsCache.DeleteLocalPlayset(deletedRemoteCachedPlayset.GeneralDataTracked.TrackedObject.Id, fd);
                syncSuccess.Add(deletedResult);
            }

            // Errors from single playsets are not passed on; any failure becomes one
            // UnableToComplete error.
            return new Result
            {
                Success = syncSuccess.Success,
                Error = syncSuccess.Success switch
                {
                    false => new Error(
                        Errors.Mods.UnableToComplete,
                        "Failed to complete syncing the remote state to the local state, please retry at a later time",
                        string.Empty
                    ),
                    true => default(Error)
                }
            };
        }

        /// <summary>
        /// Picks one of three outcomes. With no cached copy, a new entry is built. If the remote
        /// Updated is later than the cache's last backend sync, the entry is overwritten from
        /// remote. Otherwise nothing changes. Example: remote Updated 10:05 and
        /// UpdatedSyncedWithBackend 10:00 → refresh; remote 09:55 → skip.
        /// </summary>
        internal async Task<Result> DownstreamSyncPlayset(Playset remotePlayset, FlowData flowData = null)
        {
            var cachedPlayset = await _modsCache.GetPlaysetOrNull(remotePlayset.PlaysetId).ConfigureAwait(false);

            if (cachedPlayset == null)
            {
                return await SyncNewRemotePlayset(remotePlayset, flowData).ConfigureAwait(false);
            }

            // UpdatedSyncedWithBackend is tested against null elsewhere, so it is nullable. A
            // lifted > with a null side is false, so a cached playset without that stamp is not
            // refreshed here.
            if (remotePlayset.Updated > cachedPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend)
            {
                return await SyncExistingRemotePlayset(remotePlayset, cachedPlayset, flowData).ConfigureAwait(false);
            }

            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Builds a cache entry from a remote playset: general metadata from the remote object,
        /// then each mod the backend lists for it, with sizes summed and mods counted before the
        /// entry is stored. A failed TryAdd returns before AddPlayset, so nothing is stored for
        /// that playset.
        /// </summary>
        internal async Task<Result> SyncNewRemotePlayset(Playset remotePlayset, FlowData flowData = null)
        {
            var newPlayset = await CachedPlaysetMetaData.Create(remotePlayset.ToPlaysetGeneralMetadata(), _context.PathFactory, _context.FileIO, _context.Logger).ConfigureAwait(false);
            // When the first page of the listing fails, this is an empty list and the playset is
            // stored with zero mods.
            var remotePlaysetMods = await PerformListAllModsInPlayset(remotePlayset.PlaysetId, flowData).ConfigureAwait(false);
            foreach (var remotePlaysetMod in remotePlaysetMods)
            {
                if (!await newPlayset.SubscribedModsTracked.TryAdd(remotePlaysetMod.GetKey(), remotePlaysetMod.ToPlaysetSubscribedModMetaData()).ConfigureAwait(false))
                {
                    return new Result
                    {
                        Success = false,
                        Error = new Error(
                            Errors.Mods.LocalError,
                            $"Could not sync the playset to local state",
                            string.Empty
                        )
                    };
                }

                // ModsSize grows by each mod's Size on top of whatever Create set; example: mods
                // of size 40 and 60 add 100.
                newPlayset.GeneralDataTracked.TrackedObject.ModsSize += remotePlaysetMod.Size;
            }

            // Both timestamps take the local clock, so a later downstream pass skips this playset
            // until the backend's Updated is later than this moment.
            newPlayset.GeneralDataTracked.TrackedObject.ModsCount = remotePlaysetMods.Count();
            newPlayset.GeneralDataTracked.TrackedObject.PlaysetModsLatestUpdated = remotePlayset.LatestModUpdate;
            newPlayset.GeneralDataTracked.TrackedObject.Updated = DateTime.Now;
            newPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
            if (!await _modsCache.AddPlayset(newPlayset.GetKey(), newPlayset).ConfigureAwait(false))
            {
                return new Result
                {
                    Success = false,
                    Error = new Error(
                            Errors.Mods.LocalError,
                            $"Could not sync the playset to local state",
                            string.Empty
                        )
                };
            }

            // Clears the dirty flags raised while the entry was filled. The upstream passes push
            // only dirty playsets and mods, so this keeps them from sending the backend's own data
            // back.
            await _modsCache.ResetAllDirtyInPlayset(newPlayset.GetKey()).ConfigureAwait(false);
            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Overwrites a cached playset with remote state. It copies the name and image, then diffs
        /// the mods three ways: add what is missing, replace what differs, remove what the remote
        /// lacks. Last it stamps and stores the playset. It also tracks whether the diff touched
        /// what the active playset loads, and if so publishes one ModLoadStatusChanged at the end.
        /// </summary>
        internal async Task<Result> SyncExistingRemotePlayset(Playset remotePlayset, CachedPlaysetMetaData cachedPlayset, FlowData flowData = null)
        {
            // activePlaysetUpdated turns true when an enabled mod is added, any existing mod
            // changes, or an enabled mod is removed; adding or removing a disabled mod does not
            // set it.
            bool isActivePlayset = cachedPlayset == await _modsCache.GetActivePlayset();
            bool activePlaysetUpdated = false;
            
            cachedPlayset.GeneralDataTracked.TrackedObject.Name = remotePlayset.Name;
            cachedPlayset.GeneralDataTracked.TrackedObject.DisplayImagePath = remotePlayset.DisplayImagePath;
            var remotePlaysetMods = await PerformListAllModsInPlayset(remotePlayset.PlaysetId, flowData).ConfigureAwait(false);
            foreach (var remoteMod in remotePlaysetMods)
            {
                // Cached and remote mods are matched by comparing GetKey on both sides.
                var matchingMod = cachedPlayset.SubscribedModsTracked.FirstOrDefault(m => m.GetKey() == remoteMod.GetKey());
                if (matchingMod == null)
                {
                    if (!await cachedPlayset.SubscribedModsTracked.TryAdd(remoteMod.GetKey(), remoteMod.ToPlaysetSubscribedModMetaData()).ConfigureAwait(false))
                    {
                        return new Result
                        {
                            Success = false,
                            Error = new Error(
                                Errors.Mods.LocalError,
                                $"Could not sync the playset to local state",
                                string.Empty
                            )
                        };
                    }
                    
                    if (isActivePlayset && remoteMod.ToPlaysetSubscribedModMetaData().IsEnabled)
                    {
                        activePlaysetUpdated = true;
                    }
                }
                else if (!matchingMod.Equals(remoteMod.ToPlaysetSubscribedModMetaData()))
                {
                    // A mod that differs by Equals is replaced with the remote version. A failed
                    // TryUpdate is only logged and the loop goes on, while a failed add or remove
                    // returns an error.
                    if (!await cachedPlayset.SubscribedModsTracked.TryUpdate(remoteMod.GetKey(), remoteMod.ToPlaysetSubscribedModMetaData()).ConfigureAwait(false))
                    {
                        Log($"The mod {remoteMod.Id} could not be updated", LogLevel.L2_Warning);
                    }
                    
                    if (isActivePlayset)
                    {
                        activePlaysetUpdated = true;
                    }
                }
            }

            // Cached mods whose key is absent from the remote list are removed.
            var deletedRemoteCachedMods = cachedPlayset.SubscribedModsTracked.Where((cm) => !remotePlaysetMods.Exists((rm) => rm.GetKey() == cm.GetKey()));
            foreach (var cachedMod in deletedRemoteCachedMods)
            {
                if (!await cachedPlayset.SubscribedModsTracked.TryRemove(cachedMod.GetKey()).ConfigureAwait(false))
                {
                    return new Result
                    {
                        Success = false,
                        Error = new Error(
                            Errors.Mods.LocalError,
                            $"Could not sync the playset to local state",
                            string.Empty
                        )
                    };
                }
                
                if (isActivePlayset && cachedMod.IsEnabled)
                {
                    activePlaysetUpdated = true;
                }
            }

            // The stamps and the remote LatestModUpdate are written only after the whole diff
            // succeeded; an early return above skips them and UpdatePlayset.
            cachedPlayset.GeneralDataTracked.TrackedObject.Updated = DateTime.Now;
            cachedPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
            cachedPlayset.GeneralDataTracked.TrackedObject.PlaysetModsLatestUpdated = remotePlayset.LatestModUpdate;
            if (!await _modsCache.UpdatePlayset(cachedPlayset.GetKey(), cachedPlayset).ConfigureAwait(false))
            {
                return new Result
                {
                    Success = false,
                    Error = new Error(
                        Errors.Mods.LocalError,
                        $"Could not sync the playset to local state",
                        string.Empty
                    )
                };
            }

            // As with a new playset, the dirty flags raised by this write from remote are cleared.
            await _modsCache.ResetAllDirtyInPlayset(cachedPlayset.GetKey()).ConfigureAwait(false);
            
            // The event is published only after the cache write succeeded.
            if (isActivePlayset && activePlaysetUpdated)
            {
                (_context.Events as Events.InternalEventHub).Publish(new ModLoadStatusChanged
                {
                    EventId = Guid.NewGuid(),
                    IsActivePlaysetUpdated = true
                });
            }
            
            return Result.ResultSuccessful();
        }

        #endregion DownstreamSync

        #region DownstreamModsOnly

        /// <summary>
        /// Reconciles cached subscribed mods with the backend's subscription list in two passes.
        /// The first walks cached mods of LocalType Subscribed: it drops mods the backend no longer
        /// lists, refreshes stale ones, and removes each handled entry from remoteMods.Mods. The
        /// second downloads whatever is left in that list, which are subscriptions that have no
        /// cached copy.
        /// </summary>
        internal async Task<Result> SyncModsMetadata(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.SyncModsMetadata", LogLevel.L0_Info, fd);

            var remoteMods = await _modsBackendApiService.GetAllSubscribed(fd).ConfigureAwait(false);
            if (!remoteMods.Success)
            {
                return remoteMods;
            }

            var syncResult = new AggregateResult();

            var localMods = (await _modsCache.GetAllMods().ConfigureAwait(false)).Where((m) => m.LocalData != null && m.LocalData.LocalType == LocalType.Subscribed);
            foreach (var cachedMod in localMods)
            {
                var remoteMod = remoteMods.Mods.Find((x) => PlaysetAndModExtensions.GetModKey(x.Id, x.Version) == cachedMod.GetKey());

                // A cached mod the backend no longer lists as subscribed is cleaned up locally;
                // the cleanup result is not checked.
                if (remoteMod == null)
                {
                    await _modsCache.CleanUpSubscribedMod(cachedMod.Id, cachedMod.Version).ConfigureAwait(false);
                    continue;
                }

                // On a valid mods console platform, a mod whose state is neither Final nor
                // Publishing is also removed locally and taken out of the list, so the download
                // pass does not fetch it again. Other platforms keep such mods here.
                if (remoteMod.State != ModState.Final && remoteMod.State != ModState.Publishing && _context.Platform.IsValidModsConsolePlatform())
                {
                    await _modsCache.CleanUpSubscribedMod(cachedMod.Id, cachedMod.Version).ConfigureAwait(false);
                    remoteMods.Mods.Remove(remoteMod);
                    continue;
                }

                // A refresh happens only when the backend has a LatestUpdate and the cached one is
                // null or earlier. Example: cached 10:00, remote 11:00 → refresh; cached null,
                // remote 11:00 → refresh; equal values or a null remote value → skip.
                if (remoteMod.LatestUpdate.HasValue &&
                    (!cachedMod.LatestUpdate.HasValue || cachedMod.LatestUpdate.Value < remoteMod.LatestUpdate.Value))
                {
                    var result = await DownstreamSyncMod(cachedMod, fd).ConfigureAwait(false);
                    syncResult.Add(result);
                }

                // Removing the match leaves only uncached subscriptions for the download pass
                // below.
                remoteMods.Mods.Remove(remoteMod);
            }

            // Download missing mods
            foreach (var remoteMod in remoteMods.Mods)
            {
                // Only Final mods are downloaded, so a Publishing mod stays uncached until a later
                // sync finds it Final.
                if (remoteMod.State != ModState.Final) continue;

                var getDetails = await _modsBackendApiService.GetDetails(remoteMod.Id, remoteMod.Version, _context.Platform.GetModsPlatform().ToModsPlatformString(), flowData).ConfigureAwait(false);
                if (!getDetails.Success)
                {
                    // A failed detail lookup returns at once with that result; the results
                    // gathered so far are dropped and the remaining mods are not downloaded.
                    return getDetails;
                }

                // A failed download does not stop the loop. It publishes ModDownloadFailed for the
                // mod, and its result joins the aggregate returned at the end.
                var downloadResult = await _modsDownloader.Download(ModMapper.ToModDownloadMetadata(getDetails.Mod), true, fd).ConfigureAwait(false);
                if (downloadResult.Success)
                {
                    await _modsCache.CacheNewSubscribedMod(getDetails.Mod.ToMod(), downloadResult).ConfigureAwait(false);
                }
                else
                {
                    (_context.Events as Events.InternalEventHub).Publish(new ModDownloadFailed
                    {
                        EventId = Guid.NewGuid(),
                        ModId = remoteMod.Id
                    });
                }

                syncResult.Add(downloadResult);
            }

            return syncResult;
        }

        /// <summary>
        /// Refreshes one cached mod. It copies display fields from the backend, downloads images
        /// into the temp folder, moves them into the mod's final .metadata folder, deletes files no
        /// longer referenced, then saves the mod. A failure in any step returns before the later
        /// ones, except DeleteOldFiles, whose failure is only logged.
        /// </summary>
        internal async Task<Result> DownstreamSyncMod(IMod cachedMod, FlowData flowData = null)
        {
            var getDetails = await _modsBackendApiService.GetDetails(cachedMod.Id, cachedMod.Version, _context.Platform.GetModsPlatform().ToModsPlatformString(), flowData).ConfigureAwait(false);
            if (!getDetails.Success)
            {
                return getDetails;
            }

            cachedMod.DisplayName = getDetails.Mod.DisplayName;
            cachedMod.ShortDescription = getDetails.Mod.ShortDescription;
            cachedMod.LongDescription = getDetails.Mod.LongDescription;
            cachedMod.Size = getDetails.Mod.Size;
            cachedMod.Tags = getDetails.Mod.Tags;
            // LatestUpdate is set to the local time of this refresh, not to the backend's value;
            // on later runs SyncModsMetadata compares it with the backend's LatestUpdate.
            cachedMod.LatestUpdate = DateTime.Now;

            // Images go to the temp folder first, so a failed download leaves the final folder as
            // it was. This call also writes the new thumbnail and screenshot names into
            // cachedMod.LocalData, and DeleteOldFiles then keeps exactly those files.
            var downloadResult = await DownloadModToTempFolder(getDetails.Mod.ToModDownloadMetadata(), cachedMod, flowData).ConfigureAwait(false);
            if (!downloadResult.Success)
            {
                return downloadResult;
            }

            var moveResult = await MoveTempFilesToFinalFolder(cachedMod.Id, cachedMod.Version).ConfigureAwait(false);
            if (!moveResult.Success)
            {
                return moveResult.ToResult();
            }

            var deleteOldFilesResult = await DeleteOldFiles(cachedMod.LocalData).ConfigureAwait(false);
            if (!deleteOldFilesResult.Success)
            {
                Log(deleteOldFilesResult.Message, LogLevel.L2_Warning);
            }

            // The mod's dirty flag is cleared only if the cache accepted the update.
            var updated = await _modsCache.UpdateMod(cachedMod).ConfigureAwait(false);

            if (updated.Success)
            {
                await _modsCache.ResetDirtyMod(cachedMod.GetKey()).ConfigureAwait(false);
            }
            
            return updated;
        }

        /// <summary>
        /// Downloads every image of the mod into the folder named by GetModFolderName with true,
        /// which is the folder that MoveTempFilesToFinalFolder moves from. On success, the returned
        /// file names replace the image names in the mod's LocalData.
        /// </summary>
        internal async Task<Result> DownloadModToTempFolder(ModDownloadMetadata modDownloadMetadata, IMod cachedMod, FlowData flowData = null)
        {
            string tempMetaFilesDirectory = _pathFactory.GetModsPath(ModPath.GetModFolderName(modDownloadMetadata.Id, modDownloadMetadata.Version, true, _context.Logger), LocalType.Subscribed);

            var downloadImagesResult = await _modsDownloader.DownloadAllImages(
                modDownloadMetadata,
                tempMetaFilesDirectory,
                null,
                flowData
            ).ConfigureAwait(false);

            if (downloadImagesResult.Success)
            {
                cachedMod.LocalData.ThumbnailFilename = downloadImagesResult.ThumbnailFilename;
                cachedMod.LocalData.ScreenshotsFilenames = downloadImagesResult.ScreenshotsFilenames;
            }

            return downloadImagesResult;
        }

        /// <summary>
        /// Moves each file from the temp folder's .metadata subfolder into the final mod folder's
        /// .metadata, and creates the final folder and its .metadata when the folder does not
        /// exist. If listing the temp folder fails, nothing moves and that status is returned. A
        /// failed create, delete or move returns at once, and files moved before it stay moved.
        /// </summary>
        internal async Task<FileIOStatus> MoveTempFilesToFinalFolder(int modId, string version)
        {
            string tempMetaFilesDirectory = Path.Combine(_pathFactory.GetModsPath(ModPath.GetModFolderName(modId, version, true, _context.Logger), LocalType.Subscribed), ".metadata");
            var listTempFilesResult = await _context.FileIO.ListFiles(tempMetaFilesDirectory).ConfigureAwait(false);
            if (listTempFilesResult.Status.Success)
            {
                var modFolderName = ModPath.GetModFolderName(modId, version, false, _context.Logger);
                var finalModBaseDir = _pathFactory.GetModsPath(modFolderName, LocalType.Subscribed);
                if (!_context.FileIO.PathExists(finalModBaseDir))
                {
                    var resultB = await _context.FileIO.CreateDirectory(finalModBaseDir).ConfigureAwait(false);

                    if (!resultB.Success)
                        return resultB;


                    // The .metadata subfolder is created only together with a new mod folder, and
                    // its result is not checked.
                    await _context.FileIO.CreateDirectory(Path.Combine(finalModBaseDir, ".metadata")).ConfigureAwait(false);
                }

                foreach (var filePath in listTempFilesResult.Result)
                {
                    var finalMetadataFilePath = _pathFactory.GetModsPath(Path.Combine(modFolderName, ".metadata", Path.GetFileName(filePath)), LocalType.Subscribed);
                    // A file of the same name already at the target is deleted first, so the move
                    // goes to a free path.
                    if (_context.FileIO.PathExists(finalMetadataFilePath))
                    {
                        var resultB = await _context.FileIO.Delete(finalMetadataFilePath).ConfigureAwait(false);

                        if (!resultB.Success)
                            return resultB;
                    }

                    {
                        // The bare block gives this resultB its own scope; declaring it straight
                        // in the loop body would clash with the resultB declared in the nested if
                        // above.
                        var resultB = await _context.FileIO.Move(filePath, finalMetadataFilePath).ConfigureAwait(false);

                        if (!resultB.Success)
                            return resultB;
                    }
                }
            }

            return listTempFilesResult.Status;
        }

        /// <summary>
        /// Deletes each file in the mod's .metadata folder that LocalData no longer names, meaning
        /// any file other than ContentFileOrFolder, the thumbnail or a screenshot, compared by file
        /// name only. Example: files a.png, b.png and t.png, with thumbnail t.png and screenshots
        /// [a.png] → only b.png is deleted. A failed delete is logged and skipped; the returned
        /// status covers only the listing.
        /// </summary>
        internal async Task<FileIOStatus> DeleteOldFiles(LocalData modLocalData)
        {
            string metadataFolderPath = Path.Combine(modLocalData.FolderAbsolutePath, ".metadata");
            var listFiles = await _context.FileIO.ListFiles(metadataFolderPath).ConfigureAwait(false);
            if (listFiles.Status.Success)
            {
                foreach (var filePath in listFiles.Result)
                {
                    string filename = Path.GetFileName(filePath);
                    if (filename != modLocalData.ContentFileOrFolder &&
                        filename != Path.GetFileName(modLocalData.ThumbnailFilename) &&
                        !modLocalData.ScreenshotsFilenames.Any((f) => filename == Path.GetFileName(f)))
                    {
                        var deleteResult = await _context.FileIO.Delete(filePath).ConfigureAwait(false);

                        if (!deleteResult.Success)
                        {
                            Log(deleteResult.Message, LogLevel.L2_Warning);
                        }
                    }
                }
            }

            return listFiles.Status;
        }

        /// <summary>
        /// Removes the cached copies of subscribed mods whose backend state is neither Final nor
        /// Publishing. This runs on any platform, unlike the console-only check in
        /// SyncModsMetadata.
        /// </summary>
        public async Task<Result> CleanupReportedMods(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.CleanupReportedMods", LogLevel.L1_Debug, fd);

            var remoteMods = await _modsBackendApiService.GetAllSubscribed(fd).ConfigureAwait(false);
            if (!remoteMods.Success)
            {
                return remoteMods;
            }

            var modsToDelete = remoteMods.Mods?.Where(
                (m) => m.State != ModState.Final
                && m.State != ModState.Publishing
            );

            // With nothing to delete, the call succeeds without touching the cache.
            if (modsToDelete.Count() == 0)
            {
                return Result.ResultSuccessful();
            }

            var deleteTasks = new List<Task<ModsCacheError>>();
            foreach (var remoteMod in modsToDelete)
            {
                // Only mods found in the cache get a cleanup task. The lookups are awaited one at
                // a time, while the cleanup tasks are collected here and awaited together below.
                var mod = await _modsCache.GetSubscribedMod(remoteMod.Id, remoteMod.Version).ConfigureAwait(false);

                if (mod != null)
                {
                    deleteTasks.Add(_modsCache.CleanUpSubscribedMod(mod.Id, mod.Version));
                }
            }

            // Success needs every cleanup to succeed, and Error comes from the first failure in
            // list order. With no cached matches, WhenAll gets an empty list and the result is a
            // success with a null Error.
            var results = await Task.WhenAll(deleteTasks).ConfigureAwait(false);
            return new Result
            {
                Success = results.All(r => r.Success),
                Error = results.FirstOrDefault(r => r.Success == false)?.Error
            };
        }

        #endregion DownstreamModsOnly

        #region UpstreamSync

        /// <summary>
        /// Pushes the cache's state to the backend. It first deletes online playsets that the cache
        /// does not hold, then creates or updates each dirty cached playset. If the online list
        /// cannot be fetched, the delete step is skipped but the push still runs. Each playset's
        /// flags are cleared only when all of its own steps succeeded.
        /// </summary>
        internal async Task<Result> UpstreamSync(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.UpstreamSync", LogLevel.L0_Info, fd);

            var syncSuccess = new AggregateResult();

            var onlinePlaysets = await _modsBackendApiService.ListAllPlaysets(fd).ConfigureAwait(false);
            if (onlinePlaysets.Success)
            {
                // Delete online playsets that are not in offlinePlaysets
                foreach (var onlinePlayset in onlinePlaysets.AllPlaysets)
                {
                    // A backend playset whose id has no cached entry counts as deleted offline, so
                    // it is deleted online.
                    var offlinePlayset = await _modsCache.GetPlaysetOrNull(onlinePlayset.PlaysetId).ConfigureAwait(false);
                    if (offlinePlayset == null)
                    {
                        var deleteResult = await _modsBackendApiService.DeletePlayset(onlinePlayset.PlaysetId, fd).ConfigureAwait(false);
                        syncSuccess.Add(deleteResult);
                    }
                }
            }

            var allUpdatedOfflinePlaysets = (await _modsCache.GetAllPlaysets().ConfigureAwait(false)).GetAllDirtyWithoutTracking();
            // Create new playsets or update existing online playsets from offline
            foreach (var localPlayset in allUpdatedOfflinePlaysets.Values)
            {
                AggregateResult playsetSynced = new AggregateResult();

                // A null UpdatedSyncedWithBackend marks a playset that has never reached the
                // backend. It is created there and all its dirty mods are subscribed to the new
                // id; enabled state and load order are not sent on this path.
                if (localPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend == null)
                {
                    var createdPlaysetResult = await PerformCreatePlayset(localPlayset, fd).ConfigureAwait(false);
                    playsetSynced.Add(createdPlaysetResult);

                    if (createdPlaysetResult.Success)
                    {
                        var dirtyMods = localPlayset.SubscribedModsTracked.GetAllDirtyWithTracking();
                        var subscribeModsResult = await PerformSubscribeMods(createdPlaysetResult.PlaysetId, dirtyMods, fd).ConfigureAwait(false);
                        playsetSynced.Add(subscribeModsResult);
                    }
                }
                else
                {
                    var upstreamResult = await UpstreamSyncPlayset(localPlayset, fd).ConfigureAwait(false);
                    playsetSynced.Add(upstreamResult);
                }

                if (playsetSynced.Success)
                {
                    await _modsCache.ResetAllDirtyInPlayset(localPlayset.GetKey()).ConfigureAwait(false);
                }

                syncSuccess.Add(playsetSynced);
            }

            // As in the downstream pass, the errors of single playsets are folded into one
            // UnableToComplete error.
            return new Result
            {
                Success = syncSuccess.Success,
                Error = syncSuccess.Success switch
                {
                    false => new Error(
                        Errors.Mods.UnableToComplete,
                        "Failed to complete syncing the local state to the backend, please retry at a later time",
                        string.Empty
                    ),
                    true => default(Error)
                }
            };
        }

        /// <summary>
        /// A push that asks the user only when needed. If DetectSyncConflicts finds any conflicts,
        /// it stops and returns them. Otherwise it pushes dirty playsets that exist online, then
        /// creates the dirty playsets whose key contains "local_". Unlike UpstreamSync, it deletes
        /// nothing online and returns on the first failure rather than gathering results.
        /// </summary>
        public async Task<PlaysetSyncResult> AutomaticUpstreamSync(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.AutomaticUpstreamSync", LogLevel.L1_Debug, fd);

            var onlinePlaysets = await _modsBackendApiService.ListAllPlaysets(fd).ConfigureAwait(false);
            if (!onlinePlaysets.Success)
            {
                // A failed listing returns Success false with no error and no conflicts set.
                return new PlaysetSyncResult
                {
                    Success = false
                };
            }

            var conflicts = await DetectSyncConflicts(onlinePlaysets).ConfigureAwait(false);
            if (conflicts.Length > 0)
            {
                return new PlaysetSyncResult
                {
                    Success = false,
                    PlaysetSyncConflicts = conflicts
                };
            }

            foreach (var onlinePlayset in onlinePlaysets.AllPlaysets)
            {
                // The cache is read again on each pass of the loop, and the match is by key
                // against the online id as a string. Dirty playsets without an
                // UpdatedSyncedWithBackend stamp are skipped here.
                var localPlayset = (await _modsCache.GetAllPlaysets().ConfigureAwait(false)).GetAllDirtyWithoutTracking().FirstOrDefault(p => p.Value.GetKey() == onlinePlayset.PlaysetId.ToString()).Value;
                if (localPlayset != null)
                {
                    if (localPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend != null)
                    {
                        var result = await UpstreamSyncPlayset(localPlayset, fd).ConfigureAwait(false);
                        if (!result.Success)
                        {
                            return result.CastTo<PlaysetSyncResult>();
                        }
                    }
                }
            }

            // Sync new playsets from offline
            var allNewOfflinePlaysets = (await _modsCache.GetAllPlaysets().ConfigureAwait(false)).GetAllDirtyWithoutTracking().Where((np) => np.Key.Contains("local_")).Select((np) => np.Value);
            // New playsets are the dirty ones whose key contains "local_"; each is created online,
            // then its dirty mods are subscribed to the returned id.
            foreach (var newPlayset in allNewOfflinePlaysets)
            {
                var createResult = await PerformCreatePlayset(newPlayset, fd).ConfigureAwait(false);
                if (!createResult.Success)
                {
                    return createResult.CastTo<PlaysetSyncResult>();
                }

                var subscribeResult = await PerformSubscribeMods(createResult.PlaysetId, newPlayset.SubscribedModsTracked.GetAllDirtyWithTracking(), fd).ConfigureAwait(false);
                if (!subscribeResult.Success)
                {
                    return subscribeResult.CastTo<PlaysetSyncResult>();
                }

                // Flags are reset only after both the create and the subscribe succeeded.
                await _modsCache.ResetAllDirtyInPlayset(newPlayset.GetKey()).ConfigureAwait(false);
            }

            return new PlaysetSyncResult
            {
                Success = true
            };
        }

        /// <summary>
        /// Pushes one cached playset whose tracked Id is its backend id. It renames the playset
        /// online and unsubscribes online mods the cache no longer holds. Then, if any mods are
        /// dirty, it subscribes new ones and sends enabled-state and load-order changes. A failing
        /// step returns at once, skipping the later steps and the stamp.
        /// </summary>
        internal async Task<Result> UpstreamSyncPlayset(CachedPlaysetMetaData localPlayset, FlowData flowData = null)
        {
            int onlinePlaysetId = localPlayset.GeneralDataTracked.TrackedObject.Id;

            // The rename is sent whether or not the name changed, and it also stamps and stores
            // the playset.
            var renameResult = await PerformRenamePlayset(onlinePlaysetId, localPlayset, flowData).ConfigureAwait(false);
            if (!renameResult.Success)
            {
                return renameResult;
            }

            // This listing is taken before subscribing, so it lacks the mods subscribed in this
            // call. PerformEnableMods and PerformChangeLoadOrder compare only dirty mods found in
            // it, so they skip the newly added ones.
            var onlineModsInPlayset = await PerformListAllModsInPlayset(onlinePlaysetId).ConfigureAwait(false);
            var unsubscribeResult = await PerformUnsubscribeMods(localPlayset, onlineModsInPlayset, flowData).ConfigureAwait(false);
            if (!unsubscribeResult.Success)
            {
                return unsubscribeResult;
            }

            var dirtyMods = localPlayset.SubscribedModsTracked.GetAllDirtyWithTracking();
            if (dirtyMods.Count > 0)
            {
                var subscribeResult = await PerformSubscribeMods(onlinePlaysetId, dirtyMods, onlineModsInPlayset, flowData).ConfigureAwait(false);

                if (!subscribeResult.Success)
                {
                    return subscribeResult;
                }

                var enableResult = await PerformEnableMods(onlinePlaysetId, onlineModsInPlayset, dirtyMods, flowData).ConfigureAwait(false);
                if (!enableResult.Success)
                {
                    return enableResult;
                }

                var loadOrderResult = await PerformChangeLoadOrder(onlinePlaysetId, onlineModsInPlayset, dirtyMods, flowData).ConfigureAwait(false);
                if (!loadOrderResult.Success)
                {
                    return loadOrderResult;
                }

                // Mark synced mods
                foreach (var mod in dirtyMods)
                {
                    await mod.Value.ResetIsDirty().ConfigureAwait(false);
                }
            }

            // The result of the final UpdatePlayset is not checked; the method reports success
            // once the backend steps have passed.
            localPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
            await _modsCache.UpdatePlayset(localPlayset.GetKey(), localPlayset).ConfigureAwait(false);
            await _modsCache.ResetAllDirtyInPlayset(localPlayset.GetKey()).ConfigureAwait(false);

            return new Result
            {
                Success = true
            };
        }

        /// <summary>
        /// Subscribes every dirty mod to the playset in one MarkAsSubscribed call, without checking
        /// what is online; both callers use it right after creating a playset. An empty set returns
        /// success without a call, and the mods' flags are reset only on success.
        /// </summary>
        internal async Task<Result> PerformSubscribeMods(int playsetId, Dictionary<string, ChangeTracked<PlaysetSubscribedModMetaData>> dirtyMods, FlowData flowData)
        {
            var modsToSubscribe = dirtyMods.Select(m => new KeyValuePair<int, string>(m.Value.TrackedObject.Id, m.Value.TrackedObject.Version));

            if (modsToSubscribe.Count() == 0)
            {
                return Result.ResultSuccessful();
            }

            var subscribeResult = await _modsBackendApiService.MarkAsSubscribed(modsToSubscribe, playsetId, flowData).ConfigureAwait(false);
            if (subscribeResult.Success)
            {
                // Mark synced mods
                foreach (var mod in dirtyMods)
                {
                    await mod.Value.ResetIsDirty().ConfigureAwait(false);
                }
            }
            return subscribeResult;
        }

        /// <summary>
        /// Creates the playset online by name only, then stamps it and re-keys the cache entry from
        /// its local key to the returned backend id. The local key is built from the tracked Id
        /// before UpdatePlaysetId runs. Only the general data's dirty flag is cleared here, and mod
        /// flags are left to the caller.
        /// </summary>
        internal async Task<CreatePlaysetResult> PerformCreatePlayset(CachedPlaysetMetaData newPlayset, FlowData flowData = null)
        {
            var createResult = await _modsBackendApiService.CreatePlayset(newPlayset.GeneralDataTracked.TrackedObject.Name, flowData).ConfigureAwait(false);
            if (!createResult.Success)
            {
                return createResult;
            }

            newPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
            var renamePlaysetKey = LocalPlaysetKeyExtensions.GetLocalPlaysetKey(newPlayset.GeneralDataTracked.TrackedObject.Id);
            await _modsCache.UpdatePlaysetId(renamePlaysetKey, createResult.PlaysetId).ConfigureAwait(false);
            await newPlayset.GeneralDataTracked.ResetIsDirty().ConfigureAwait(false);

            return createResult;
        }

        /// <summary>
        /// Sends the cached name to the backend. On success it stamps the playset, stores it and
        /// clears the general data's dirty flag; on failure the cache is left untouched.
        /// </summary>
        internal async Task<Result> PerformRenamePlayset(int onlinePlaysetId, CachedPlaysetMetaData offlinePlayset, FlowData flowData = null)
        {
            var renameResult = await _modsBackendApiService.RenamePlayset(onlinePlaysetId, offlinePlayset.GeneralDataTracked.TrackedObject.Name, flowData).ConfigureAwait(false);
            if (!renameResult.Success)
            {
                return renameResult;
            }

            offlinePlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
            await _modsCache.UpdatePlayset(offlinePlayset.GetKey(), offlinePlayset).ConfigureAwait(false);
            await offlinePlayset.GeneralDataTracked.ResetIsDirty().ConfigureAwait(false);

            return new Result()
            {
                Success = true
            };
        }

        /// <summary>
        /// Sends load orders only for dirty mods that are already online with a different
        /// LoadOrder, all in one SetLoadOrder call. Example: online 3 and cached 5 → sent as 5; a
        /// dirty mod that is not online is skipped.
        /// </summary>
        internal async Task<Result> PerformChangeLoadOrder(int onlinePlaysetId, IEnumerable<PlaysetSubscribedMod> onlineSubscribedMods, Dictionary<string, ChangeTracked<PlaysetSubscribedModMetaData>> dirtyMods, FlowData flowData = null)
        {
            var modsLoadOrderToChange = dirtyMods.Where((dm) => onlineSubscribedMods.Any((om) => om.GetKey() == dm.Key && om.LoadOrder != dm.Value.TrackedObject.LoadOrder));

            if (modsLoadOrderToChange.Count() == 0)
            {
                return Result.ResultSuccessful();
            }

            var changedLoadOrderMods = modsLoadOrderToChange.Select(mod => new ModLoadOrder
            {
                Mod = mod.Value.TrackedObject.ToMod(),
                LoadOrder = mod.Value.TrackedObject.LoadOrder
            }).ToList();

            return await _modsBackendApiService.SetLoadOrder(changedLoadOrderMods, onlinePlaysetId, flowData).ConfigureAwait(false);
        }

        /// <summary>
        /// Makes one enable or disable call for each dirty online mod whose IsEnabled differs. A
        /// failure does not stop later calls, and the result is the AND of all of them, with no
        /// Error set.
        /// </summary>
        internal async Task<Result> PerformEnableMods(int onlinePlaysetId, IEnumerable<PlaysetSubscribedMod> onlineSubscribedMods, Dictionary<string, ChangeTracked<PlaysetSubscribedModMetaData>> dirtyMods, FlowData flowData = null)
        {
            var enabledStateModsToChange = dirtyMods.Where((dm) => onlineSubscribedMods.Any((om) => om.GetKey() == dm.Key && om.IsEnabled != dm.Value.TrackedObject.IsEnabled));
            if (enabledStateModsToChange.Count() == 0)
            {
                return Result.ResultSuccessful();
            }

            bool success = true;
            foreach (var mod in enabledStateModsToChange)
            {
                Result result;
                if (mod.Value.TrackedObject.IsEnabled)
                {
                    result = await _modsBackendApiService.MarkAsEnabled(mod.Value.TrackedObject.Id, onlinePlaysetId, flowData).ConfigureAwait(false);
                }
                else
                {
                    result = await _modsBackendApiService.MarkAsDisabled(mod.Value.TrackedObject.Id, onlinePlaysetId, flowData).ConfigureAwait(false);
                }
                success &= result.Success;
            }

            return new Result { Success = success };
        }

        /// <summary>
        /// Subscribes, in one call, only the dirty mods whose key is not online. Unlike the
        /// three-argument overload, it leaves the mods' dirty flags to the caller.
        /// </summary>
        internal async Task<Result> PerformSubscribeMods(int onlinePlaysetId, Dictionary<string, ChangeTracked<PlaysetSubscribedModMetaData>> dirtyMods, IEnumerable<PlaysetSubscribedMod> onlineSubscribedMods, FlowData flowData)
        {
            var modsToAdd = dirtyMods.Where((dm) => !onlineSubscribedMods.Any((om) => om.GetKey() == dm.Key));
            if (modsToAdd.Count() == 0)
            {
                return Result.ResultSuccessful();
            }

            return await _modsBackendApiService.MarkAsSubscribed(modsToAdd.Select(m => new KeyValuePair<int, string>(m.Value.TrackedObject.Id, m.Value.TrackedObject.Version)), onlinePlaysetId, flowData).ConfigureAwait(false);
        }

        /// <summary>
        /// Unsubscribes, in parallel, each online mod whose key has no entry in the cached playset,
        /// sending the cached tracked Id as the playset id. With no such mods, the array is empty
        /// and Success is true.
        /// </summary>
        internal async Task<Result> PerformUnsubscribeMods(CachedPlaysetMetaData localPlayset, IEnumerable<PlaysetSubscribedMod> onlineSubscribedMods, FlowData flowData = null)
        {
            var results = await Task.WhenAll(onlineSubscribedMods.Where((osm) => localPlayset.SubscribedModsTracked.GetValueOrNull(osm.GetKey()) == null).Select(async (m) => await _modsBackendApiService.MarkAsUnsubscribed(m.Id, localPlayset.GeneralDataTracked.TrackedObject.Id, flowData).ConfigureAwait(false))).ConfigureAwait(false);

            return new Result
            {
                Success = !results.Any((r) => !r.Success)
            };
        }

        /// <summary>
        /// Fetches the playset's mods in pages of 100, from page 1, until the count reaches the
        /// first response's TotalCount. Example: TotalCount 250 → pages 1, 2 and 3 bring the count
        /// to 100, 200 and 250. A failed first page gives an empty list, and a later failed page
        /// ends with what was gathered, so callers see either as a shorter list.
        /// </summary>
        internal async Task<List<PlaysetSubscribedMod>> PerformListAllModsInPlayset(int onlinePlaysetId, FlowData flowData = null)
        {
            var page = 1;
            var onlineMods = new List<PlaysetSubscribedMod>();

            var getMods = await _modsBackendApiService.ListModsInPlayset(onlinePlaysetId, 100, page, flowData).ConfigureAwait(false);
            if (!getMods.Success)
            {
                return onlineMods;
            }

            onlineMods.AddRange(getMods.Mods);

            while (onlineMods.Count < getMods.TotalCount)
            {
                var res = await _modsBackendApiService.ListModsInPlayset(onlinePlaysetId, 100, ++page, flowData).ConfigureAwait(false);
                if (!res.Success)
                {
                    break;
                }
                onlineMods.AddRange(res.Mods);
            }

            return onlineMods;
        }

        /// <summary>
        /// Checks each online playset, in parallel, against the cached dirty playset with the same
        /// key. A conflict is an online Updated later than the cache's UpdatedSyncedWithBackend;
        /// clean cached playsets and unmatched ones never conflict. Example: online Updated 10:05,
        /// last sync 10:00, local edits pending → conflict.
        /// </summary>
        public async Task<PlaysetSyncConflict[]> DetectSyncConflicts(ListAllPlaysetsResult onlinePlaysets, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.DetectSyncConflicts", LogLevel.L1_Debug, fd);
            return (await Task.WhenAll(
                onlinePlaysets.AllPlaysets.Select(async (op) =>
                {
                    var localPlayset = (await _modsCache.GetAllPlaysets().ConfigureAwait(false)).GetAllDirtyWithoutTracking().FirstOrDefault(p => p.Key == op.PlaysetId.ToString());
                    Log("Inside SyncConflicts -> LocalPlayset: "+TinyJson.JSONWriter.ToJson(localPlayset), LogLevel.L0_Info, fd);

                    // When nothing matches, FirstOrDefault returns a default KeyValuePair whose
                    // Key is null. For the local side, the conflict reports the cached Updated
                    // time, not the last-sync stamp.
                    if (localPlayset.Key != null &&
                        op.Updated > localPlayset.Value.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend)
                    {
                        Log("Inside If localPlayset.Key not null AND onlinePlayset.Updated > localPlayset.UpdatedSyncedWithBackend: "+localPlayset.Key+" | "+TinyJson.JSONWriter.ToJson(op.Updated)+" | "+TinyJson.JSONWriter.ToJson(localPlayset.Value.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend), LogLevel.L0_Info, fd);
                        return new PlaysetSyncConflict
                        {
                            OnlinePlayset = new PlaysetSyncConflictMetadata
                            {
                                Id = op.PlaysetId,
                                Name = op.Name,
                                UpdatedDate = (DateTime)op.Updated
                            },
                            LocalPlayset = new PlaysetSyncConflictMetadata
                            {
                                Id = localPlayset.Value.GeneralDataTracked.TrackedObject.Id,
                                Name = localPlayset.Value.GeneralDataTracked.TrackedObject.Name,
                                UpdatedDate = localPlayset.Value.GeneralDataTracked.TrackedObject.Updated
                            }
                        };
                    }
                    return null;
                })
            ).ConfigureAwait(false)).Where((psc) => psc != null).ToArray();
        }

        #endregion UpstreamSync
    }
}
