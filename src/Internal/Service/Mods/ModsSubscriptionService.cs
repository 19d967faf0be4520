/*
 * Keeps a player's mod playsets in the local cache in step with the backend, and tells the game
 * what to load. Mods with server ids go to the backend first and then to the cache.
 * Work-in-progress and unmanaged mods are matched by name and handled only in the cache. After a
 * playset entry changes, the code compares the playset with the cache's active playset by
 * reference. If they match, it publishes ModLoadStatusChanged so the game loads or unloads that
 * mod. Every public path finishes through UpdateAndPersistPlaysetMetadata, which writes the
 * playset back and clears its dirty flags only when the change counts as synced. Failures come
 * back as Result objects with an error code and are not thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Events;
using PRILALIO.SDK.Internal.Events.Internal.Mods;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    using Errors = PRILALIO.SDK.Contracts.Enums.Errors;

    /// <summary>
    /// Stateless apart from the injected services. Every public call fetches the playset from the
    /// cache and writes it back itself, so callers need no particular call order.
    /// </summary>
    [Preserve]
    internal class ModsSubscriptionService : InternalService, IModsSubscriptionService
    {
        /// <summary>
        /// Source of truth for playsets, subscribed mod entries, dirty flags and the active
        /// playset. Every method here reads and writes playsets only through this cache.
        /// </summary>
        private readonly IModsCache _modsCache;
        private readonly IPathFactory _pathFactory;
        /// <summary>
        /// Backend calls that mark mods subscribed, unsubscribed, enabled and disabled, and that
        /// fetch versions and details. Their failures are absorbed and do not abort the local
        /// change.
        /// </summary>
        private readonly IModsBackendApiService _modsBackendApiService;
        /// <summary>
        /// Used only by DownloadNewPrilalioMod, to fetch a subscribed mod that has no cached copy.
        /// </summary>
        private readonly IModsDownloaderService _modsDownloaderService;

        [Preserve]
        public ModsSubscriptionService(IContext context, IModsCache modsCache, IPathFactory pathFactory,
            IModsBackendApiService modsBackendApiService, IModsDownloaderService modsDownloaderService) : base(
            "ModsSubscriptionService", context as Context)
        {
            _modsCache = modsCache;
            _pathFactory = pathFactory;
            _modsBackendApiService = modsBackendApiService;
            _modsDownloaderService = modsDownloaderService;
        }
        
        /// <summary>
        /// Subscribes a batch of mods to one playset and optionally enables each one. A mod counts
        /// as online when its local type is Subscribed, or when its Id is positive and it is not
        /// work in progress. Example: Id 12 with null LocalData is online, because the null local
        /// type is not WorkInProgress. Id 0 with null LocalData is local. Online mods are first
        /// marked in the backend in a single bulk call. After that, every mod is stored locally one
        /// at a time. Returns a per-mod status list, with Success true only if every mod succeeded.
        /// </summary>
        public async Task<SubscribeResult> Subscribe(System.Collections.Generic.IEnumerable<IMod> mods, int playsetId, bool enableMod, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.SubscribeBulk", LogLevel.L1_Debug, fd);

            // Stays true when the batch has no online mods. An all-local batch is therefore passed
            // on as synced, and the playset's dirty flags are cleared at the end.
            var syncedOnline = true;

            var cachedPlayset = await _modsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (cachedPlayset == null)
            {
                return new SubscribeResult()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, $"The playset id {playsetId} is invalid")
                };
            }

            // Stays null unless the bulk backend call succeeds. It is then used to take each mod's
            // version from the server's reply.
            IMod[] onlineSubscribedMods = null;
            
            // First, mark mods as subscribed online within the playset
            var onlineMods = mods?.Where(m => m.LocalData?.LocalType == LocalType.Subscribed || (m.Id > 0 && m.LocalData?.LocalType != LocalType.WorkInProgress));

            // Count() runs the lazy query again, so the predicate is evaluated once here and again
            // when the pairs are built.
            if (onlineMods?.Count() > 0)
            {
                // Sends (id, version) pairs. The version may be null or empty, in which case
                // SubscribePrilalioMod later resolves the newest one.
                var markAsSubscribedOnBackend = await _modsBackendApiService.MarkAsSubscribed(
                    onlineMods.Select(m => new System.Collections.Generic.KeyValuePair<int, string>(m.Id, m.Version)),
                    playsetId,
                    fd);

                // A backend failure does not stop the batch. Each mod is still added locally, but
                // UpdatedSyncedWithBackend is left alone and the final persist is not treated as
                // synced.
                if (!markAsSubscribedOnBackend.Success)
                {
                    syncedOnline = false;
                    _context.Log($"The list of mods could not be subscribed to in the backend. They will be subscribed to locally if on disk.", LogLevel.L0_Info, fd);
                }
                else
                {
                    onlineSubscribedMods = markAsSubscribedOnBackend.ModsSubscribed;
                }
            }

            // Starts as success and is ANDed with each mod's result. A failure in the middle does
            // not stop the remaining mods from being processed.
            var finalSubscribeResult = new SubscribeResult()
            {
                Success = true,
                ModsSubscribedStatus = new System.Collections.Generic.List<ModSubscribeStatus>(),
                PlaysetId = playsetId
            };
            
            // Then do the operation locally, storing the data and trying to download it if not on disk
            foreach (var mod in mods)
            {
                var isLocal = false;
                var subscribeResult = Result.ResultSuccessful();
                // Must use the same predicate as the onlineMods filter above. Otherwise a mod
                // could be sent to the backend and then stored as a local mod, or the reverse.
                if (mod.LocalData?.LocalType == LocalType.Subscribed || (mod.Id > 0 && mod.LocalData?.LocalType != LocalType.WorkInProgress))
                {
                    // Prefers the version the backend reports for this Id, and falls back to the
                    // mod's own version. Example: the caller passes version null and the backend
                    // returns "v3", so mod.Version becomes "v3". This assignment changes the
                    // caller's mod object.
                    mod.Version = onlineSubscribedMods?.FirstOrDefault(m => m.Id == mod.Id)?.Version ?? mod.Version;
                    subscribeResult = await SubscribePrilalioMod(mod.Id, cachedPlayset, mod.Version, fd).ConfigureAwait(false);
                    // The sync timestamp moves only when the backend bulk call and this mod's
                    // local subscription both succeeded.
                    if (syncedOnline && subscribeResult.Success)
                    {
                        cachedPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
                    }
                }
                else
                {
                    subscribeResult = await SubscribeLocalMod(mod.Name, cachedPlayset, fd).ConfigureAwait(false);
                    isLocal = true;
                }

                finalSubscribeResult.Success &= subscribeResult.Success;
                finalSubscribeResult.ModsSubscribedStatus.Add(new ModSubscribeStatus()
                {
                    Mod = mod,
                    IsSubscribed = subscribeResult.Success
                });

                // Error is overwritten on every failure, so only the last failing mod's error is
                // kept.
                if (!subscribeResult.Success)
                {
                    finalSubscribeResult.Error = subscribeResult.Error;
                }
                else if (enableMod)
                {
                    // Enable's result is not checked, so an enable failure does not change this
                    // mod's subscribed status. Each Enable call also persists the playset on its
                    // own.
                    if (isLocal)
                    {
                        await Enable(mod.Name, playsetId);
                    }
                    else
                    {
                        // Passes enableOnBackend false so no separate backend enable call is made.
                        // The enable state for online mods is therefore only set locally here.
                        await Enable(mod.Id, playsetId, false);
                    }
                }
            }

            // Persists once after the loop. If this write fails, its error replaces the whole
            // batch result, including the per-mod status list.
            var updatePlaysetData = await UpdateAndPersistPlaysetMetadata(cachedPlayset, syncedOnline).ConfigureAwait(false);
            if (!updatePlaysetData.Success)
            {
                return updatePlaysetData.CastTo<SubscribeResult>();
            }

            return finalSubscribeResult;
        }

        /// <summary>
        /// Adds one server mod at a given version to the playset and downloads it if no cached copy
        /// exists. When no version is given, it picks the newest by CreatedDate. Example: versions
        /// created at t1 "a", t3 "b" and t2 "c" sort as a, c, b, so "b" is chosen. If fetching
        /// versions fails, the version stays empty and the steps continue with it.
        /// </summary>
        internal async Task<Result> SubscribePrilalioMod(int modId, CachedPlaysetMetaData playset, string version = null,
            FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.SubscribePrilalioMod", LogLevel.L0_Info, fd);
            
            if (string.IsNullOrEmpty(version))
            {
                var versions = await _modsBackendApiService.GetVersions(modId, fd).ConfigureAwait(false);
                if (versions.Success)
                {
                    version = versions.Versions.OrderBy(v => v.CreatedDate).Last().Id;
                }
            }

            var cachedModResult = await _modsCache.GetSubscribedMod(modId, version).ConfigureAwait(false);
            // The size comes from the cached copy when there is one. Otherwise it stays 0 until
            // the backend details supply it.
            ulong size = cachedModResult?.Size ?? 0;

            // Filled only when no cached copy exists. It is then passed to DownloadNewPrilalioMod
            // as the download's metadata.
            var modDetails = new GetDetailsResult();
            if (cachedModResult == null)
            {
                // If there is no local version, get the mod details and download it
                modDetails = await _modsBackendApiService.GetDetails(modId, version, _context.Platform.GetModsPlatform().ToModsPlatformString(), flowData).ConfigureAwait(false);
                if (!modDetails.Success)
                {
                    return modDetails;
                }

                size = modDetails.Mod.Size;
            }
            // The mod is added to the playset and ModSubscribed is published before any download
            // starts. A later download failure returns that failure, but the playset entry stays.
            var cachedSubscribeModResult = await _modsCache.AddSubscribedModToPlayset(modId, version, size, playset).ConfigureAwait(false);
            if (!cachedSubscribeModResult)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError,
                        $"The mod {modId} could not be subscribed to the playset {playset.GeneralDataTracked.TrackedObject.Id}")
                };
            }
            
            // Notify subscription
            ((IInternalEventHub) _context.Events).Publish(new ModSubscribed()
            {
                EventId = Guid.NewGuid(),
                ManagedModId = modId
            });
            
            // Downloads only when the lookup at the start found no cached copy. An already-cached
            // version just gets its playset entry and returns success.
            if (cachedModResult == null)
            {
                return await DownloadNewPrilalioMod(modDetails, modId, version, fd).ConfigureAwait(false);
            }

            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Adds a mod that already exists in the cache, found by name, to the playset. The cached
        /// entry's local type decides whether it goes into the work-in-progress list or the
        /// unmanaged list, using the cached size. Fails with NoMod when the name is unknown to the
        /// cache.
        /// </summary>
        internal async Task<Result> SubscribeLocalMod(string modName, CachedPlaysetMetaData cachedPlayset,
            FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.SubscribeLocalMod", LogLevel.L0_Info, fd);
            
            var cachedModResult = await _modsCache.GetModOrNull(modName).ConfigureAwait(false);

            if (cachedModResult == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, $"The mod {modName} does not exist")
                };
            }

            bool cachedSubscribeModResult;
            if (cachedModResult.LocalData.LocalType == LocalType.WorkInProgress)
            {
                cachedSubscribeModResult = await _modsCache
                    .AddWipModToPlayset(modName, cachedModResult.Size, cachedPlayset).ConfigureAwait(false);
            }
            else
            {
                cachedSubscribeModResult = await _modsCache
                    .AddUnmanagedModToPlayset(modName, cachedModResult.Size, cachedPlayset).ConfigureAwait(false);
            }

            if (!cachedSubscribeModResult)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError,
                        $"The mod {modName} could not be subscribed to the playset {cachedPlayset.GeneralDataTracked.TrackedObject.Id}")
                };
            }
            
            // Notify subscription
            ((IInternalEventHub) _context.Events).Publish(new ModSubscribed()
            {
                EventId = Guid.NewGuid(),
                UnmanagedOrWipModName = modName
            });
            
            // It is unknown if working with this released app version created a wip mod, so make sure it has an installed date
            if (!cachedModResult.InstalledDate.HasValue)
            {
                // Stamps the install date on the cached mod. ResetDirtyMod then clears the flag,
                // so this bookkeeping edit alone does not leave the mod marked as changed.
                cachedModResult.InstalledDate = DateTime.Now;
                await _modsCache.UpdateMod(cachedModResult).ConfigureAwait(false);
                await _modsCache.ResetDirtyMod(cachedModResult.GetKey()).ConfigureAwait(false);
            }
            
            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Removes a server mod, found by Id, from one playset. The backend is told first, then the
        /// local entry is removed. The method fails only when both steps fail. Example: if the
        /// backend call fails but the local removal succeeds, processing continues with synced
        /// false. The cached mod data is cleaned up only after no playset refers to the entry any
        /// more.
        /// </summary>
        public async Task<Result> Unsubscribe(int modId, int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.Unsubscribe", LogLevel.L1_Debug, fd);

            var cachedPlayset = await _modsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (cachedPlayset == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, $"The playset id {playsetId} is invalid")
                };
            }
            
            // Check if the mod to unsubscribe is in the active playset
            var modInPlayset = cachedPlayset.SubscribedModsTracked.GetAllWithoutTracking()
                .FirstOrDefault(m => m.Value.Id == modId);
            
            // FirstOrDefault over key/value pairs returns the default pair when nothing matches,
            // so a null Key means the Id is not in this playset.
            if (modInPlayset.Key == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError,
                        $"The mod {modId} is not in the playset {playsetId}")
                };
            }
            
            // First, mark mod as unsubscribed online within the playset
            var markAsUnsubscribedResult = await _modsBackendApiService.MarkAsUnsubscribed(modId, playsetId, fd).ConfigureAwait(false);
            
            // Then do operation locally, clean up state of the mod if no longer in any playsets
            var modRemovedFromPlayset = await _modsCache.RemoveModFromPlayset(modInPlayset.Key, cachedPlayset).ConfigureAwait(false);
            if (!markAsUnsubscribedResult.Success && !modRemovedFromPlayset)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError,
                        $"The mod {modId} could not be unsubscribed from the playset {playsetId}")
                };
            }

            // Runs only when this playset is the active one. The mod is looked up by Id plus the
            // version stored in the removed entry, and the game is told to unload it. The mod may
            // be null if it was never cached.
            if (ReferenceEquals(cachedPlayset, await _modsCache.GetActivePlayset()))
            {
                var mod = await _modsCache.GetModOrNull(modId.GetKey(modInPlayset.Value.Version));
                ((IInternalEventHub)_context.Events).Publish(new ModLoadStatusChanged()
                {
                    EventId = Guid.NewGuid(),
                    ModToUnload = mod
                });
            }

            var synced = markAsUnsubscribedResult.Success && modRemovedFromPlayset;
            if (synced)
            {
                cachedPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
            }
            
            // Checks every playset for the same subscription key. The mod's cached data is cleaned
            // up only when none still holds it, so a mod shared by two playsets keeps its data.
            if (!(await _modsCache.GetAllPlaysets().ConfigureAwait(false)).Any(p => p.SubscribedModsTracked.GetAllWithoutTracking().Any(sm => sm.Key == modInPlayset.Key)))
            {
                await _modsCache.CleanUpSubscribedMod(modId,
                    modInPlayset.Value.Version).ConfigureAwait(false);
            }
            
            // Notify unsubscription
            ((IInternalEventHub) _context.Events).Publish(new ModUnsubscribed()
            {
                EventId = Guid.NewGuid(),
                ManagedModId = modId
            });
            
            return await UpdateAndPersistPlaysetMetadata(cachedPlayset, synced).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Unsubscribes a server mod from every playset that holds its Id. Each per-playset
        /// Unsubscribe runs concurrently. Returns NoMod when no playset holds the Id.
        /// </summary>
        public async Task<Result> Unsubscribe(int modId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.Unsubscribe, mod {modId} from all playsets", LogLevel.L1_Debug, fd);

            var allPlaysets = await _modsCache.GetAllPlaysets().ConfigureAwait(false);

            var modPlaysets = allPlaysets.GetAllWithoutTracking()
                .Where(x => x.Value.SubscribedModsTracked.Any(m => m.Id == modId)).ToList();

            if (modPlaysets.Count == 0)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, $"The mod with id:{modId} is not present in any playsets")
                };
            }

            // After all tasks finish, the first failing result in playset order gives the error.
            // Success means every playset call succeeded.
            var result = (await Task.WhenAll(modPlaysets.Select(p => Unsubscribe(modId, p.Value.GeneralDataTracked.TrackedObject.Id, fd)).ToArray()).ConfigureAwait(false)).FirstOrDefault(r => !r.Success);
            return new Result()
            {
                Success = result == null,
                Error = result?.Error
            };
        }
        
        /// <summary>
        /// Removes a work-in-progress or unmanaged mod, found by name, from one playset. This is
        /// local only, with no backend call. The change is persisted as a local change, so dirty
        /// flags are cleared only if the playset was not already dirty.
        /// </summary>
        public async Task<Result> Unsubscribe(string modName, int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.Unsubscribe", LogLevel.L1_Debug, fd);
            
            if (string.IsNullOrEmpty(modName))
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.InvalidInput.MissingParameter, "Specify a mod to unsubscribe from")
                };
            }

            var cachedPlayset = await _modsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (cachedPlayset == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, $"The playset id {playsetId} is invalid")
                };
            }

            // Then do operation locally, clean up state of the mod if no longer in any playsets
            var removedLocalMod = await _modsCache.RemoveModFromPlayset(modName, cachedPlayset).ConfigureAwait(false);
            // Unlike the server-mod overload, a failed local removal is final, because there is no
            // backend step that could have succeeded.
            if (!removedLocalMod)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError,
                        $"The mod {modName} could not be unsubscribed from the playset {playsetId}")
                };
            }

            if (ReferenceEquals(cachedPlayset, await _modsCache.GetActivePlayset()))
            {
                // If unsubscribing a local mod from the active playset unload it
                var mod = await _modsCache.GetModOrNull(modName);
                ((IInternalEventHub)_context.Events).Publish(new ModLoadStatusChanged()
                {
                    EventId = Guid.NewGuid(),
                    ModToUnload = mod
                });
            }

            ((IInternalEventHub) _context.Events).Publish(new ModUnsubscribed()
            {
                EventId = Guid.NewGuid(),
                UnmanagedOrWipModName = modName
            });

            return await UpdateAndPersistPlaysetMetadata(cachedPlayset, localChange: true).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Unsubscribes a local mod from every playset that holds it. A playset matches when an
        /// unmanaged entry's Path equals the name, or a work-in-progress entry's Id does. Returns
        /// NoMod when none match, and otherwise the first failure among the concurrent calls.
        /// </summary>
        public async Task<Result> Unsubscribe(string modName, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.Unsubscribe, mod {modName} from all playsets", LogLevel.L1_Debug, fd);

            var allPlaysets = await _modsCache.GetAllPlaysets().ConfigureAwait(false);

            var modPlaysets = allPlaysets.GetAllWithoutTracking()
                .Where(x => x.Value.UnmanagedModsTracked.Any(m => m.Path == modName) || x.Value.WipModsTracked.Any(m => m.Id == modName)).ToList();

            if (modPlaysets.Count == 0)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, $"The mod {modName} is not present in any playsets")
                };
            }

            var result = (await Task.WhenAll(modPlaysets.Select(p => Unsubscribe(modName, p.Value.GeneralDataTracked.TrackedObject.Id, fd)).ToArray()).ConfigureAwait(false)).FirstOrDefault(r => !r.Success);
            return new Result()
            {
                Success = result == null,
                Error = result?.Error
            };
        }
        
        /// <summary>
        /// Sets a server mod's entry to enabled in the cache, optionally marks it enabled in the
        /// backend, then persists. The backend step is skipped when enableOnBackend is false, and
        /// enableResult then stays successful. In that case the persist is treated as a local change,
        /// so the dirty flags are cleared only if the playset was not already dirty.
        /// </summary>
        public async Task<Result> Enable(int modId, int playsetId, bool enableOnBackend = true, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.Enable", LogLevel.L1_Debug, fd);

            var playset = await _modsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, $"The playset id {playsetId} is invalid")
                };
            }

            // The local state changes first. If the mod is not in the playset, the method returns
            // before any backend call or load event.
            var updatedMod = await SetSubscribedModEnabledStateInPlayset(modId, playset, true).ConfigureAwait(false);
            if (!updatedMod)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, $"The mod {modId} could not be updated in the playset {playsetId}")
                };
            }
            
            var enableResult = Result.ResultSuccessful();
            if (enableOnBackend)
            {
                // Then mark as enabled on the backend
                enableResult = await _modsBackendApiService.MarkAsEnabled(modId, playsetId, fd).ConfigureAwait(false);
                if (enableResult.Success)
                {
                    playset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
                }
            }
            
            
            if (ReferenceEquals(playset, await _modsCache.GetActivePlayset()))
            {
                // The version comes from the playset's first entry with this Id. If no entry is
                // found, a null version goes into the key.
                var mod = await _modsCache.GetModOrNull(modId.GetKey(playset.SubscribedModsTracked.FirstOrDefault(m => m.Id == modId)?.Version));
                ((InternalEventHub)_context.Events).Publish(new ModLoadStatusChanged()
                {
                    EventId = Guid.NewGuid(),
                    NewModToLoad = mod
                });
            }

            return await UpdateAndPersistPlaysetMetadata(playset, enableOnBackend && enableResult.Success, !enableOnBackend).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Enables a local mod in one playset. The cached mod's local type chooses between the
        /// work-in-progress list and the unmanaged list, and both are looked up by this name. Fails
        /// with NoMod if the cache does not know the name. If the playset is active, the game is
        /// told to load the mod.
        /// </summary>
        public async Task<Result> Enable(string modName, int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.Enable", LogLevel.L1_Debug, fd);

            var playset = await _modsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, $"The playset id {playsetId} is invalid")
                };
            }

            var mod = await _modsCache.GetModOrNull(modName).ConfigureAwait(false);
            if (mod == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, $"The mod {modName} could not be found locally")
                };
            }

            var updatedMod = false;
            if (mod.LocalData.LocalType == LocalType.WorkInProgress)
            {
                updatedMod = await SetWipModEnabledStateInPlayset(modName, playset, true).ConfigureAwait(false);
            }
            else
            {
                updatedMod = await SetUnmanagedModEnabledStateInPlayset(modName, playset, true).ConfigureAwait(false);
            }
            
            if (!updatedMod)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, $"The mod {modName} could not be updated in the playset {playsetId}")
                };
            }

            // The mod object published here is the cached mod found earlier by name, not the
            // playset entry.
            if (ReferenceEquals(playset, await _modsCache.GetActivePlayset()))
            {
                // Load the loaded mods into the game
                ((InternalEventHub)_context.Events).Publish(new ModLoadStatusChanged()
                {
                    EventId = Guid.NewGuid(),
                    NewModToLoad = mod
                });
            }

            return await UpdateAndPersistPlaysetMetadata(playset, localChange: true).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Mirrors the server-mod Enable, but the backend disable call is always made. The backend
        /// result alone decides whether the sync timestamp moves and whether the persist counts as
        /// synced.
        /// </summary>
        public async Task<Result> Disable(int modId, int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.Disable", LogLevel.L1_Debug, fd);

            var playset = await _modsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, $"The playset id {playsetId} is invalid")
                };
            }

            var updatedMod = await SetSubscribedModEnabledStateInPlayset(modId, playset, false).ConfigureAwait(false);
            if (!updatedMod)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, $"The mod {modId} could not be updated in the playset {playsetId}")
                };
            }

            // Then mark as disabled on the backend
            var disableResult = await _modsBackendApiService.MarkAsDisabled(modId, playsetId, fd).ConfigureAwait(false);
            if (disableResult.Success)
            {
                playset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
            }
            
            if (ReferenceEquals(playset, await _modsCache.GetActivePlayset()))
            {
                // Unload the mod(s) since they are no longer loaded
                var mod = await _modsCache.GetModOrNull(modId.GetKey(
                        playset.SubscribedModsTracked.FirstOrDefault(m => m.Id == modId)?.Version));
                ((InternalEventHub) _context.Events).Publish(new ModLoadStatusChanged()
                {
                    EventId = Guid.NewGuid(),
                    ModToUnload = mod
                });
            }

            return await UpdateAndPersistPlaysetMetadata(playset, disableResult.Success).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Disables a local mod in one playset. The cached local type chooses the work-in-progress
        /// or unmanaged list. If the playset is active, the game is told to unload the mod. The
        /// playset is then persisted as a local change.
        /// </summary>
        public async Task<Result> Disable(string modName, int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log("Mods.Disable", LogLevel.L1_Debug, fd);

            var playset = await _modsCache.GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoModPlayset, $"The playset id {playsetId} is invalid")
                };
            }

            var mod = await _modsCache.GetModOrNull(modName).ConfigureAwait(false);
            if (mod == null)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, $"The mod {modName} could not be found locally")
                };
            }
            
            var updatedMod = false;
            if (mod.LocalData.LocalType == LocalType.WorkInProgress)
            {
                updatedMod = await SetWipModEnabledStateInPlayset(modName, playset, false).ConfigureAwait(false);
            }
            else
            {
                updatedMod = await SetUnmanagedModEnabledStateInPlayset(modName, playset, false).ConfigureAwait(false);
            }
            
            if (!updatedMod)
            {
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.Mods.LocalError, $"The mod {modName} could not be updated in the playset {playsetId}")
                };
            }
            
            if (ReferenceEquals(playset, await _modsCache.GetActivePlayset()))
            {
                // Unload the mod(s) since they are no longer loaded
                ((InternalEventHub) _context.Events).Publish(new ModLoadStatusChanged()
                {
                    EventId = Guid.NewGuid(),
                    ModToUnload = mod
                });
            }

            return await UpdateAndPersistPlaysetMetadata(playset, localChange: true).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads a subscribed server mod described by the fetched details, then caches it. Any
        /// ongoing download transfer registered under this mod's Id is removed before the new
        /// download starts. On failure it publishes ModDownloadFailed and returns the downloader's
        /// result unchanged.
        /// </summary>
        internal async Task<Result> DownloadNewPrilalioMod(GetDetailsResult modDetails, int modId, string version,
            FlowData flowData = null)
        {
            _context.HTTP.RemoveOngoingTransfer(ETransferType.Download, ETransferServiceType.Mods, modId.ToString());
            
            // Download
            var downloadResult = await _modsDownloaderService.Download(ModMapper.ToModDownloadMetadata(modDetails.Mod),
                true, flowData).ConfigureAwait(false);

            if (!downloadResult.Success)
            {
                _context.Log($"The mod {modId} could not be downloaded to disk", LogLevel.L1_Debug, flowData);
                
                ((InternalEventHub) _context.Events).Publish(new ModDownloadFailed()
                {
                    EventId = Guid.NewGuid(),
                    ModId = modId
                });
                
                return downloadResult;
            }

            // Cache new mod and descriptor
            var newMod = ModMapper.ToMod(modDetails.Mod);
            // Overwrites whatever version the mapper produced with the version that was resolved
            // and subscribed, so the cache key matches the playset entry.
            newMod.Version = version;
            newMod.InstalledDate = DateTime.Now;
            var cacheModResult = await _modsCache.CacheNewSubscribedMod(newMod, downloadResult).ConfigureAwait(false);
            // A caching failure is rewrapped as a plain Result with the same error, so the caller
            // sees Result and not the cache's result type.
            if (!cacheModResult.Success)
            {
                return new Result()
                {
                    Success = false,
                    Error = cacheModResult.Error
                };
            }

            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Changes the enabled flag of the first subscribed entry with this Id, whatever its
        /// version, and writes it back under the entry's key. Returns false when there is no entry
        /// or the update fails. Only the playset's Updated time is stamped. Unlike the local-mod
        /// variants, the entry's dirty flag is not reset, so the change stays pending until the
        /// backend sync.
        /// </summary>
        internal async Task<bool> SetSubscribedModEnabledStateInPlayset(int modId, CachedPlaysetMetaData playset, bool enabledState)
        {
            var cachedModState = playset.SubscribedModsTracked.FirstOrDefault(sm => sm.Id == modId);
            if (cachedModState == null)
            {
                return false;
            }

            cachedModState.IsEnabled = enabledState;
            if (!await playset.SubscribedModsTracked.TryUpdate(cachedModState.GetKey(), cachedModState)
                .ConfigureAwait(false))
            {
                return false;
            }
            
            playset.GeneralDataTracked.TrackedObject.Updated = DateTime.Now;
            return true;
        }
        
        /// <summary>
        /// Finds the work-in-progress entry by name key, sets its enabled flag and writes it back.
        /// It then resets that entry's dirty flag, because this state has no backend side to sync.
        /// Returns false if the entry is missing or the update fails.
        /// </summary>
        internal async Task<bool> SetWipModEnabledStateInPlayset(string modName, CachedPlaysetMetaData playset, bool enabledState)
        {
            var cachedModState = playset.WipModsTracked.GetValueOrNull(modName);
            if (cachedModState == null)
            {
                return false;
            }

            cachedModState.IsEnabled = enabledState;
            if (!await playset.WipModsTracked.TryUpdate(cachedModState.GetKey(), cachedModState)
                .ConfigureAwait(false))
            {
                return false;
            }
            await playset.WipModsTracked.ResetDirty(modName).ConfigureAwait(false);
            
            playset.GeneralDataTracked.TrackedObject.Updated = DateTime.Now;
            return true;
        }
        
        /// <summary>
        /// Same steps as the work-in-progress variant, but on the unmanaged list, which is keyed by
        /// the mod's path.
        /// </summary>
        internal async Task<bool> SetUnmanagedModEnabledStateInPlayset(string modPath, CachedPlaysetMetaData playset, bool enabledState)
        {
            var cachedModState = playset.UnmanagedModsTracked.GetValueOrNull(modPath);
            if (cachedModState == null)
            {
                return false;
            }

            cachedModState.IsEnabled = enabledState;
            if (!await playset.UnmanagedModsTracked.TryUpdate(cachedModState.GetKey(), cachedModState)
                .ConfigureAwait(false))
            {
                return false;
            }
            await playset.UnmanagedModsTracked.ResetDirty(modPath).ConfigureAwait(false);
            
            playset.GeneralDataTracked.TrackedObject.Updated = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Writes the playset back to the cache and decides whether to clear all its dirty flags.
        /// Success reflects only the write, not the flag reset.
        /// </summary>
        internal async Task<Result> UpdateAndPersistPlaysetMetadata(CachedPlaysetMetaData playset, bool synced = false, bool localChange = false)
        {
            // Read before UpdatePlayset, so the decision uses the dirty state from before this
            // write.
            var isPlaysetDirty = await _modsCache.IsPlaysetDirty(playset.GetKey()).ConfigureAwait(false);

            var updatePlayset = await _modsCache.UpdatePlayset(playset.GetKey(), playset).ConfigureAwait(false);

            // && binds tighter than ||, so the condition is synced OR (localChange AND not dirty).
            // Example: synced false and localChange true, with the playset already dirty from a
            // failed backend call. Nothing is reset, so the earlier unsynced change stays marked.
            if (synced || localChange && !isPlaysetDirty)
            {
                // Here reset all the dirty flags to false based on if the mod was synced locally and/or in the backend
                await _modsCache.ResetAllDirtyInPlayset(playset.GetKey()).ConfigureAwait(false);
            }
            
            return new Result()
            {
                Success = updatePlayset,
                Error = updatePlayset ? null : new Error(Errors.Mods.LocalError, $"The playset {playset.GeneralDataTracked.TrackedObject.Id} could not be updated locally")
            };
        }
    }
}
