/*
 * Keeps an in-memory cache of mods and playsets in two change-tracked dictionaries, each backed by
 * a journal, and mirrors changes to JSON files on disk. Init must run first. It creates the three
 * mod roots, migrates older layouts, loads mods, then playsets, then the active playset, and
 * finally restructures subscribed mod folders. Most reads go through LockWhileReadingCache and
 * most disk work through LockWhileAccessingFile; both share one async reader-writer lock. Methods
 * that change both memory and disk usually change the dictionary first and write the file after.
 * The playset helpers edit CachedPlaysetMetaData objects in memory, and UpdatePlayset persists
 * them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using static PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Results;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Util;
using TinyJson;
using ModsErrors = PRILALIO.SDK.Contracts.Enums.Errors.Mods;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    [Preserve]
    internal class ModsCache : IModsCache
    {
        /// <summary>
        /// Used only as the Game value of new local playsets.
        /// </summary>
        private readonly string _namespace;
        private readonly IPathFactory _pathFactory;
        private readonly IFileIO _fileIo;
        private readonly ILogger _logger;

        /// <summary>
        /// One lock for the whole cache. Locked reads of the dictionaries take it shared. Disk work
        /// wrapped in LockWhileAccessingFile takes it exclusively, so wrapped file operations never
        /// overlap each other or a locked read.
        /// </summary>
        private readonly AsyncReaderWriterLock _readWriteLock = new AsyncReaderWriterLock();

        /// <summary>
        /// Keyed by playset key. LoadPlaysetsCache replaces the whole instance, so a caller holding
        /// a reference from GetAllPlaysets keeps the old instance after a successful reload.
        /// </summary>
        private ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData> _playsets;
        /// <summary>
        /// Keyed by IMod.GetKey(). Subscribed, work-in-progress and unmanaged mods share this
        /// dictionary and are told apart by LocalData.LocalType. LoadModsCache replaces the whole
        /// instance.
        /// </summary>
        private ChangeTrackedConcurrentDictionary<IMod> _mods;
        /// <summary>
        /// Holds only the active playset id. It is written to, and deleted from, the file under the
        /// mods root named after the PlaysetSettings type.
        /// </summary>
        private PlaysetSettings _playsetSettings;

        [Preserve]
        internal ModsCache(string @namespace, IPathFactory pathFactory, IFileIO fileIo, ILogger logger = null)
        {
            _namespace = @namespace;
            _pathFactory = pathFactory;
            _fileIo = fileIo;
            _logger = logger;

            // Starts with empty dictionaries and their journals so the instance is usable before
            // Init. Init's load steps may later replace them with dictionaries filled from disk.
            _playsets = new ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData>(new JournalManager("playsets",
                pathFactory, fileIo, logger));

            _mods = new ChangeTrackedConcurrentDictionary<IMod>(new JournalManager("mods", pathFactory, fileIo,
                logger));

            _playsetSettings = new PlaysetSettings();
        }

        public async Task Init()
        {
            // An empty mod name yields the root folder of each mod type. Creating all three roots
            // up front gives the later listing calls a folder to list even on a first run.
            await _fileIo.CreateDirectory(_pathFactory.GetModsPath("", LocalType.Subscribed)).ConfigureAwait(false);
            await _fileIo.CreateDirectory(_pathFactory.GetModsPath("", LocalType.WorkInProgress))
                .ConfigureAwait(false);
            await _fileIo.CreateDirectory(_pathFactory.GetModsPath("", LocalType.Unmanaged)).ConfigureAwait(false);

            // Migration runs before any load. That way, files moved out of the old mods_metadata
            // folder already sit in each mod's folder when LoadModsCache scans them.
            await MoveMetadataFilesToModsFolder().ConfigureAwait(false);
            await LoadModsCache().ConfigureAwait(false);
            // Playsets load before the active playset because SetActivePlayset accepts an id only
            // when that playset is already cached.
            await LoadPlaysetsCache().ConfigureAwait(false);
            await LoadActivePlayset().ConfigureAwait(false);
            // Runs last because it walks the mods already in _mods and calls UpdateMod for each
            // one it restructures.
            await UpdateSubscribedModsFolderToUniformStructure().ConfigureAwait(false);
        }

        /// <summary>
        /// True when either dictionary has an entry marked as changed since its last reset. No lock
        /// is taken.
        /// </summary>
        public bool HasAnyDirty()
            => _playsets.HasDirty()
               || _mods.HasDirty();

        /// <summary>
        /// Returns the live dictionary, not a copy. The lock covers only reading the field, so the
        /// caller enumerates it outside the lock.
        /// </summary>
        public async Task<ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData>> GetAllPlaysets()
            => await LockWhileReadingCache(() => _playsets).ConfigureAwait(false);

        /// <summary>
        /// Tries the plain numeric key first, then the local key form of the same number. When both
        /// exist, the playset stored under the plain number wins. Example: key 5 checks "5", then
        /// 5.GetLocalPlaysetKey().
        /// </summary>
        public async Task<CachedPlaysetMetaData> GetPlaysetOrNull(int key)
            => await LockWhileReadingCache(() =>
                _playsets.GetValueOrNull(key.ToString()) ??
                _playsets.GetValueOrNull(key.GetLocalPlaysetKey())
            ).ConfigureAwait(false);

        public async Task<ChangeTrackedConcurrentDictionary<IMod>> GetAllMods()
            => await LockWhileReadingCache(() => _mods).ConfigureAwait(false);

        /// <summary>
        /// Looks each key up again through GetModOrNull, which also fills in that mod's Playsets
        /// list. The lookups are awaited one after another, not in parallel.
        /// </summary>
        public async Task<List<Mod>> GetAllModsWithPlaysetData()
        {
            var allMods = (await GetAllMods().ConfigureAwait(false)).ToList();
            var allModsWithPlaysetData = new List<Mod>();
            foreach (var mod in allMods)
            {
                allModsWithPlaysetData.Add(await GetModOrNull(mod.GetKey()).ConfigureAwait(false));
            }

            return allModsWithPlaysetData;
        }

        /// <summary>
        /// Returns null when the playset is unknown. Otherwise it returns the cached mods the
        /// playset lists: subscribed first, then work-in-progress, then unmanaged. _mods is read
        /// here without the lock.
        /// </summary>
        public async Task<List<IMod>> GetModsInPlayset(int playsetId)
        {
            var modsInPlayset = new List<IMod>();
            var playset = await GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (playset == null)
            {
                return null;
            }

            // Each playset entry is matched to a cached mod by key. An entry with no cached mod
            // yields null, which the final filter drops.
            modsInPlayset.AddRange(playset.SubscribedModsTracked.Select(sm => _mods.FirstOrDefault(mod => mod.GetKey() == sm.GetKey())).ToList());
            modsInPlayset.AddRange(playset.WipModsTracked.Select(sm => _mods.FirstOrDefault(mod => mod.GetKey() == sm.GetKey())).ToList());
            modsInPlayset.AddRange(playset.UnmanagedModsTracked.Select(sm => _mods.FirstOrDefault(mod => mod.GetKey() == sm.GetKey())).ToList());

            return modsInPlayset.Where(m => m != null).ToList();
        }

        /// <summary>
        /// Matches subscribed entries against the key built from modId and version. A playset
        /// holding a different version of the same mod is therefore not returned.
        /// </summary>
        public async Task<List<CachedPlaysetMetaData>> GetSubscribedModPlaysets(int modId, string version = null)
            => await LockWhileReadingCache(() =>
            {
                var playsetKeys =
                    _playsets
                        .Where(p => p.SubscribedModsTracked.Any(m => m.GetKey() == modId.GetKey(version))).ToList();
                return playsetKeys;
            }).ConfigureAwait(false);

        /// <summary>
        /// Work-in-progress entries are keyed by the mod name, so name is compared with the entry
        /// key directly.
        /// </summary>
        public async Task<List<CachedPlaysetMetaData>> GetWipModPlaysets(string name)
            => await LockWhileReadingCache(() =>
            {
                var playsetKeys =
                    _playsets
                        .Where(p => p.WipModsTracked.Any(m => m.GetKey() == name)).ToList();
                return playsetKeys;
            }).ConfigureAwait(false);

        /// <summary>
        /// Unmanaged entries are keyed by the modPath string given when they were added, and that
        /// key is compared with path here.
        /// </summary>
        public async Task<List<CachedPlaysetMetaData>> GetUnmanagedModPlaysets(string path)
            => await LockWhileReadingCache(() =>
            {
                var playsetKeys =
                    _playsets
                        .Where(p => p.UnmanagedModsTracked.Any(m => m.GetKey() == path)).ToList();
                return playsetKeys;
            }).ConfigureAwait(false);

        /// <summary>
        /// Checks all three sub-collections with the same key, without taking the lock.
        /// </summary>
        public bool IsModInPlayset(CachedPlaysetMetaData playset, string modKey)
            => playset.SubscribedModsTracked.Any(m => m.GetKey() == modKey)
               || playset.WipModsTracked.Any(m => m.GetKey() == modKey)
               || playset.UnmanagedModsTracked.Any(m => m.GetKey() == modKey);

        /// <summary>
        /// The `as Mod` cast gives null for a cached entry of another IMod type, as well as for a
        /// missing key. Playsets is assigned on the cached instance itself, so every call refreshes
        /// it. A mod with no LocalData, or another local type, keeps whatever Playsets it already
        /// had.
        /// </summary>
        public async Task<Mod> GetModOrNull(string key)
        {
            var mod = await LockWhileReadingCache(() => _mods.GetValueOrNull(key)).ConfigureAwait(false) as Mod;
            if (mod == null)
            {
                return mod;
            }

            if (mod.LocalData?.LocalType == LocalType.Subscribed)
            {
                // Version is part of the subscribed key, so only playsets holding this exact
                // version are listed.
                var playsetData = await GetSubscribedModPlaysets(mod.Id, mod.Version).ConfigureAwait(false);
                mod.Playsets = playsetData.Select(p => PlaysetMapper.ToPlaysetInSubscribedMod(p, mod.GetKey())).ToList();
            }
            else if (mod.LocalData?.LocalType == LocalType.WorkInProgress)
            {
                // Work-in-progress playset entries are looked up by the mod's name.
                var playsetData = await GetWipModPlaysets(mod.Name).ConfigureAwait(false);
                mod.Playsets = playsetData.Select(p => PlaysetMapper.ToPlaysetInWipMod(p, mod.GetKey())).ToList();
            }
            else if (mod.LocalData?.LocalType == LocalType.Unmanaged)
            {
                var playsetData = await GetUnmanagedModPlaysets(mod.Name).ConfigureAwait(false);
                mod.Playsets = playsetData.Select(p => PlaysetMapper.ToPlaysetInUnmanagedMod(p, mod.GetKey())).ToList();
            }

            return mod;
        }

        /// <summary>
        /// Marks a playset clean at both levels: its own entry in _playsets, and every entry in its
        /// general data and its three mod collections. Precondition: key must be in _playsets,
        /// because the looked-up playset is used without a null check.
        /// </summary>
        public async Task ResetAllDirtyInPlayset(string key)
        {
            await LockWhileAccessingFile(async () =>
            {
                await _playsets.ResetDirty(key).ConfigureAwait(false);
                var dirtyPlayset = _playsets.GetValueOrNull(key);
                await dirtyPlayset.GeneralDataTracked.ResetIsDirty().ConfigureAwait(false);
                await dirtyPlayset.SubscribedModsTracked.ResetAllDirty().ConfigureAwait(false);
                await dirtyPlayset.WipModsTracked.ResetAllDirty().ConfigureAwait(false);
                await dirtyPlayset.UnmanagedModsTracked.ResetAllDirty().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks only the playset-level dirty mark in _playsets, not the mod collections inside
        /// the playset.
        /// </summary>
        public async Task<bool> IsPlaysetDirty(string key)
            => await LockWhileReadingCache(() => _playsets.GetAllDirtyWithoutTracking().Any(p => p.Key == key))
                .ConfigureAwait(false);

        /// <summary>
        /// Clears the change mark on one mod entry under the writer lock. It is used after writes
        /// whose result should count as saved.
        /// </summary>
        public async Task ResetDirtyMod(string key)
        {
            await LockWhileAccessingFile(async () =>
            {
                await _mods.ResetDirty(key).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds to memory first. If the key already exists it returns false without touching disk.
        /// The file named by the key is written only after a successful add.
        /// </summary>
        public async Task<bool> AddPlayset(string key, CachedPlaysetMetaData playsetMetaData, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            if (!await _playsets.TryAdd(key, playsetMetaData).ConfigureAwait(false))
            {
                return false;
            }

            // Persisted as a plain PlaysetMetaData built from the values inside the tracked
            // wrappers; a null wrapper becomes a null field. LoadPlaysetsCache reads this same
            // shape back.
            var playsetDataToPersist = new PlaysetMetaData
            {
                GeneralData = playsetMetaData.GeneralDataTracked?.TrackedObject,
                SubscribedMods = playsetMetaData.SubscribedModsTracked?.GetAllWithoutTracking(),
                WipMods = playsetMetaData.WipModsTracked?.GetAllWithoutTracking(),
                UnmanagedMods = playsetMetaData.UnmanagedModsTracked?.GetAllWithoutTracking()
            };

            await LockWhileAccessingFile(async () =>
            {
                await _fileIo.WriteJSON(_pathFactory.GetModPlaysetsMetadataPath(key), playsetDataToPersist).ConfigureAwait(false);
            }).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Holds the writer lock across choosing the id, adding the playset and writing its file.
        /// Two calls through this method therefore cannot pick the same next local id. It calls the
        /// lock-free id helper because it already holds the lock.
        /// </summary>
        public async Task<bool> AddPlaysetWithAutoGeneratedPlaysetId(CachedPlaysetMetaData playsetMetaData, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            await _readWriteLock.AcquireWriterLock(cancellationToken).ConfigureAwait(false);

            try
            {
                var newPlaysetId = CreateNewLocalPlaysetIdWithoutTakingLock(cancellationToken);
                var newPlaysetKey = newPlaysetId.GetLocalPlaysetKey();

                // The new id is written into the playset before the add, so both the cached object
                // and the file carry it.
                await playsetMetaData.UpdatePlaysetId(newPlaysetId).ConfigureAwait(false);

                // This early false return is inside the try, so the finally still releases the
                // lock.
                if (!await _playsets.TryAdd(newPlaysetKey, playsetMetaData).ConfigureAwait(false))
                {
                    _logger?.Log("Could not add the playset with auto-generated id to cache", LogLevel.L1_Debug);
                    return false;
                }

                var playsetDataToPersist = new PlaysetMetaData
                {
                    GeneralData = playsetMetaData.GeneralDataTracked?.TrackedObject,
                    SubscribedMods = playsetMetaData.SubscribedModsTracked?.GetAllWithoutTracking(),
                    WipMods = playsetMetaData.WipModsTracked?.GetAllWithoutTracking(),
                    UnmanagedMods = playsetMetaData.UnmanagedModsTracked?.GetAllWithoutTracking()
                };

                // Written directly, not through LockWhileAccessingFile, because the writer lock is
                // already held here.
                await _fileIo.WriteJSON(_pathFactory.GetModPlaysetsMetadataPath(newPlaysetKey), playsetDataToPersist).ConfigureAwait(false);
            }
            finally
            {
                _readWriteLock.ReleaseWriterLock();
            }

            return true;
        }

        /// <summary>
        /// Replaces the cached entry and rewrites its file. If the key is not cached, it returns
        /// false without writing.
        /// </summary>
        public async Task<bool> UpdatePlayset(string key, CachedPlaysetMetaData playsetMetaData, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            if (!await _playsets.TryUpdate(key, playsetMetaData).ConfigureAwait(false))
            {
                return false;
            }

            var playsetDataToPersist = new PlaysetMetaData
            {
                GeneralData = playsetMetaData.GeneralDataTracked?.TrackedObject,
                SubscribedMods = playsetMetaData.SubscribedModsTracked?.GetAllWithoutTracking(),
                WipMods = playsetMetaData.WipModsTracked?.GetAllWithoutTracking(),
                UnmanagedMods = playsetMetaData.UnmanagedModsTracked?.GetAllWithoutTracking()
            };

            await LockWhileAccessingFile(async () =>
            {
                await _fileIo.WriteJSON(_pathFactory.GetModPlaysetsMetadataPath(key), playsetDataToPersist).ConfigureAwait(false);
            }).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Moves a playset from key to the plain numeric key of newPlaysetId. AddPlayset creates
        /// the new entry and file before the old ones are removed, so a failed add leaves the old
        /// key in place. Precondition: key is cached, because the lookup result is used without a
        /// null check.
        /// </summary>
        public async Task<bool> UpdatePlaysetId(string key, int newPlaysetId, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var playsetToUpdate = _playsets.GetValueOrNull(key);
            var oldPlaysetId = playsetToUpdate.GeneralDataTracked.TrackedObject.Id;
            await playsetToUpdate.UpdatePlaysetId(newPlaysetId).ConfigureAwait(false);

            if (!await AddPlayset(newPlaysetId.ToString(), playsetToUpdate, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }

            // If this removal fails, the playset stays under both keys and the old file is kept.
            if (!await _playsets.TryRemove(key).ConfigureAwait(false))
            {
                return false;
            }

            await LockWhileAccessingFile(async () =>
            {
                await _fileIo.Delete(_pathFactory.GetModPlaysetsMetadataPath(key)).ConfigureAwait(false);
            }).ConfigureAwait(false);

            // The active playset follows its new id.
            if (_playsetSettings.ActivePlaysetId == oldPlaysetId)
            {
                await SetActivePlayset(newPlaysetId).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Cleans up the playset's journal before removing it from the dictionary. Each failure has
        /// its own result: a missing playset gives NoModPlayset, a failed removal gives LocalError,
        /// and a failed file delete gives its file status.
        /// </summary>
        public async Task<ModsCacheError> RemovePlayset(string key, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false).CastTo<ModsCacheError>();
            }

            var playset = _playsets.GetValueOrNull(key);
            if (playset == null)
            {
                return new ModsCacheError
                {
                    Success = false,
                    Error = new Error(NotFound.NoModPlayset,
                        $"The playset {key} could not be found")
                };
            }

            await playset.CleanUpJournal().ConfigureAwait(false);

            if (!await _playsets.TryRemove(key).ConfigureAwait(false))
            {
                return new ModsCacheError
                {
                    Success = false,
                    Error = new Error(ModsErrors.LocalError, "The playset could not be deleted from cache")
                };
            }

            var deleteResult = await LockWhileAccessingFile(async () => await _fileIo.Delete(_pathFactory
                .GetModPlaysetsMetadataPath(key)).ConfigureAwait(false)).ConfigureAwait(false);

            if (!deleteResult.Success)
            {
                return new ModsCacheError(deleteResult.ToResult());
            }

            return new ModsCacheError {Success = true};
        }

        /// <summary>
        /// Rebuilds _playsets from the playsets metadata folder, one file per playset, with the
        /// file name as the key. Files are read in parallel into a ConcurrentDictionary. Only when
        /// every file loads is _playsets replaced and initialized. Otherwise the cleared dictionary
        /// stays and the result reports failure.
        /// </summary>
        public async Task<Result> LoadPlaysetsCache(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false);
            }

            return await LockWhileAccessingFile(async () =>
            {
                // Cleared before reading, so a failed listing or load leaves no entries from an
                // earlier load.
                _playsets.Clear();

                // Step1: load the playset data from disk 
                var result = await _fileIo.ListFiles(_pathFactory.GetModPlaysetsMetadataPath("")).ConfigureAwait(false);
                if (!result.Status.Success)
                {
                    return result.Status.ToResult();
                }

                var playsets = new ConcurrentDictionary<string, CachedPlaysetMetaData>();

                var tasks = result.Result.Select(async f =>
                {
                    // The file name alone is the playset key. The full path is rebuilt through the
                    // path factory from that key.
                    var key = Path.GetFileName(f);

                    string body;
                    try
                    {
                        var getPlaysetMetaJsonResult =
                            await _fileIo.ReadText(_pathFactory.GetModPlaysetsMetadataPath(key))
                                .ConfigureAwait(false);
                        if (!getPlaysetMetaJsonResult.Status.Success)
                        {
                            return false;
                        }

                        body = getPlaysetMetaJsonResult.Result;
                    }
                    catch (Exception e)
                    {
                        _logger?.Log(e.Message, LogLevel.L3_Error);
                        return false;
                    }

                    var playsetMetadata = body.FromJson<PlaysetMetaData>();


                    // TryAdd returns false for a duplicate key, and that counts as a failed file
                    // in the overall result.
                    return playsets.TryAdd(key,
                        await CachedPlaysetMetaData.Create(playsetMetadata.GeneralData, playsetMetadata.SubscribedMods,
                            playsetMetadata.WipMods, playsetMetadata.UnmanagedMods, _pathFactory, _fileIo, _logger).ConfigureAwait(false));
                }).ToArray();

                var results = await Task.WhenAll(tasks).ConfigureAwait(false);

                bool isSuccessfullyLoaded = results.All(r => r);
                if (isSuccessfullyLoaded)
                {
                    // A new dictionary with a new journal manager replaces the old one. Initialize
                    // completes while the writer lock is still held.
                    _playsets = new ChangeTrackedConcurrentDictionary<CachedPlaysetMetaData>(playsets.ToDictionary(x => x.Key, x => x.Value), new JournalManager("playsets", _pathFactory,
                        _fileIo, _logger));
                    await _playsets.Initialize().ConfigureAwait(false);
                }

                return new Result
                {
                    Success = isSuccessfullyLoaded,
                    Error = isSuccessfullyLoaded ? null : new Error(InternalError.InternalError, "Not all Playset files could be loaded.")
                };
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the subscribed key from id and version. It returns the mod only when it is cached
        /// as Subscribed; any other local type under that key gives null.
        /// </summary>
        public async Task<IMod> GetSubscribedMod(int id, string version)
        {
            var key = PlaysetAndModExtensions.GetModKey(id, version);
            var mod = await LockWhileReadingCache(() => _mods.GetValueOrNull(key)).ConfigureAwait(false);
            if (mod == null || mod.LocalData?.LocalType != LocalType.Subscribed)
            {
                return null;
            }

            return mod;
        }

        /// <summary>
        /// Work-in-progress mods are keyed by their guid name, and a cached mod of another local
        /// type gives null.
        /// </summary>
        public async Task<IMod> GetWipMod(string guid)
        {
            var mod = await LockWhileReadingCache(() => _mods.GetValueOrNull(guid)).ConfigureAwait(false);
            if (mod == null || mod.LocalData?.LocalType != LocalType.WorkInProgress)
            {
                return null;
            }

            return mod;
        }

        /// <summary>
        /// Unmanaged mods are looked up by the key they were cached under, and a mod of another
        /// local type gives null.
        /// </summary>
        public async Task<IMod> GetUnmanagedMod(string path)
        {
            var mod = await LockWhileReadingCache(() => _mods.GetValueOrNull(path)).ConfigureAwait(false);
            if (mod == null || mod.LocalData?.LocalType != LocalType.Unmanaged)
            {
                return null;
            }

            return mod;
        }

        /// <summary>
        /// Adds to memory, then writes the metadata file whose path comes from the mod's folder and
        /// local type. A duplicate key returns LocalError without writing. Non-subscribed mods are
        /// marked clean after the write. Subscribed mods are left as TryAdd leaves them, and
        /// CacheNewSubscribedMod resets them itself. mod.LocalData must be set, because it supplies
        /// the path.
        /// </summary>
        public async Task<ModsCacheError> AddMod(IMod mod, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new ModsCacheError {Success = false};
            }

            if (!await _mods.TryAdd(mod.GetKey(), mod).ConfigureAwait(false))
            {
                return new ModsCacheError
                {
                    Success = false,
                    Error = new Error(ModsErrors.LocalError, "The mod already exists locally")
                };
            }

            var writeResult = await LockWhileAccessingFile(async () =>
                await _fileIo.WriteJSON(_pathFactory.GetModsMetadataPath(mod.LocalData.FolderAbsolutePath, mod.LocalData.LocalType), mod)
                    .ConfigureAwait(false)).ConfigureAwait(false);

            if (!writeResult.Success)
            {
                return writeResult.ToResult<ModsCacheError>();
            }

            if (!mod.IsSubscribedMod())
            {
                await ResetDirtyMod(mod.GetKey()).ConfigureAwait(false);
            }

            return new ModsCacheError {Success = true};
        }

        /// <summary>
        /// Same flow as AddMod, but it replaces an existing entry. When the key is not cached, it
        /// returns a failure that carries no error.
        /// </summary>
        public async Task<ModsCacheError> UpdateMod(IMod mod, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new ModsCacheError {Success = false};
            }

            if (!await _mods.TryUpdate(mod.GetKey(), mod).ConfigureAwait(false))
            {
                return new ModsCacheError {Success = false};
            }

            var writeResult = await LockWhileAccessingFile(
                async () => await _fileIo.WriteJSON(_pathFactory.GetModsMetadataPath(mod.LocalData.FolderAbsolutePath, mod.LocalData.LocalType), mod)
                    .ConfigureAwait(false)).ConfigureAwait(false);

            if (!writeResult.Success)
            {
                return writeResult.ToResult<ModsCacheError>();
            }

            if (!mod.IsSubscribedMod())
            {
                await ResetDirtyMod(mod.GetKey()).ConfigureAwait(false);
            }

            return new ModsCacheError {Success = true};
        }

        /// <summary>
        /// Deletes the metadata file first, and only when the mod is cached and the file exists;
        /// then it removes the key. The mod folder stays on disk. UnregisterWIP and
        /// CleanUpSubscribedMod delete the folder afterwards.
        /// </summary>
        public async Task<ModsCacheError> DeleteMod(string key, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new ModsCacheError {Success = false};
            }

            var mod = await LockWhileReadingCache(() => _mods.GetValueOrNull(key)).ConfigureAwait(false);
            if (mod != null && _fileIo.PathExists(_pathFactory.GetModsMetadataPath(mod.LocalData.FolderAbsolutePath, mod.LocalData.LocalType)))
            {
                var deleteMetadataResult = await _fileIo.Delete(_pathFactory.GetModsMetadataPath(mod.LocalData.FolderAbsolutePath, mod.LocalData.LocalType)).ConfigureAwait(false);
                if (!deleteMetadataResult.Success)
                {
                    return new ModsCacheError(deleteMetadataResult.ToResult());
                }
            }

            // A key that was never cached skips the file step and is reported here as LocalError.
            if (!await _mods.TryRemove(key).ConfigureAwait(false))
            {
                return new ModsCacheError
                {
                    Success = false,
                    Error = new Error(ModsErrors.LocalError, "The mod could not be deleted from cache")
                };
            }

            return new ModsCacheError {Success = true};
        }

        /// <summary>
        /// Loads subscribed and work-in-progress mods, then unmanaged mods, merges them and
        /// rebuilds _mods. A stage stops the load only when it both failed and returned an empty
        /// mod list. A stage that failed for some folders still contributes what it read, and the
        /// method then reports success.
        /// </summary>
        public async Task<Result> LoadModsCache(CancellationToken cancellationToken = default)
        {
            await LockWhileAccessingFile(() => _mods.Clear()).ConfigureAwait(false);

            var subWipResult =
                await GetSubscribedAndWipModsFromDisk(cancellationToken).ConfigureAwait(false);
            if (!subWipResult.Success && subWipResult.Mods?.Count == 0)
            {
                return subWipResult;
            }

            var modsFromDisk = new Dictionary<string, IMod>(subWipResult.Mods);
            var unManagedResult =
                await GetUnmanagedModsFromDisk(cancellationToken).ConfigureAwait(false);
            if (!unManagedResult.Success && unManagedResult.Mods?.Count == 0)
            {
                return unManagedResult;
            }

            // On a key collision, the subscribed or work-in-progress entry is kept and the
            // unmanaged one is dropped.
            foreach (var unManagedModKVP in unManagedResult.Mods)
            {
                if (!modsFromDisk.ContainsKey(unManagedModKVP.Key))
                {
                    modsFromDisk.Add(unManagedModKVP.Key, unManagedModKVP.Value);
                }
            }

            // A new dictionary and journal manager replace the old ones. Initialize runs before
            // the dirty entries are read.
            _mods = new ChangeTrackedConcurrentDictionary<IMod>(modsFromDisk, new JournalManager("mods", _pathFactory, _fileIo, _logger));

            await _mods.Initialize().ConfigureAwait(false);
            // Subscribed mods found dirty after initialization are reset, so loading does not
            // leave them counted as unsaved. Mods of the other types keep their marks.
            var dirtyMods = _mods.GetAllDirtyWithoutTracking();
            foreach (var mod in dirtyMods.Values)
            {
                if (mod.LocalData?.LocalType != LocalType.Subscribed)
                {
                    continue;
                }

                await ResetDirtyMod(mod.GetKey()).ConfigureAwait(false);
            }

            return new Result
            {
                Success = true
            };
        }

        /// <summary>
        /// Each folder in the subscribed and work-in-progress roots is one mod, with its data in
        /// .metadata/metadata.json. All files are read in parallel. Success is false if any folder
        /// fails to read, parses to an empty key, or has a key already taken. Mods still carries
        /// every mod that did load.
        /// </summary>
        public async Task<LoadModsResult> GetSubscribedAndWipModsFromDisk(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false).CastTo<LoadModsResult>();
            }

            return await LockWhileAccessingFile(async () =>
            {
                var listModsFolders = new List<string>();
                var subscribedModsResult = await _fileIo.ListDirectories(_pathFactory.GetModsPath("", LocalType.Subscribed));
                // A failed or empty listing contributes no folders. Its failure is reported only
                // through the early return below.
                if (subscribedModsResult.Status.Success && subscribedModsResult.Result.Count > 0)
                {
                    listModsFolders.AddRange(subscribedModsResult.Result);
                }

                var wipModsResult = await _fileIo.ListDirectories(_pathFactory.GetModsPath("", LocalType.WorkInProgress));
                if (wipModsResult.Status.Success && wipModsResult.Result.Count > 0)
                {
                    listModsFolders.AddRange(wipModsResult.Result);    
                }
                
                // With no folders, success depends only on whether both listings worked. Two empty
                // roots give a successful empty load.
                if (listModsFolders.Count == 0)
                {
                    var allSucceeded = subscribedModsResult.Status.Success && wipModsResult.Status.Success;
                    return new LoadModsResult() {Success = allSucceeded, Error = allSucceeded ? null : new Error(InternalError.InternalError, "Not all Mods metadata files could be loaded."), Mods = new Dictionary<string, IMod>()};
                }

                // Step1: load the mod meta-data from disk 
                var mods = new ConcurrentDictionary<string, IMod>();

                var tasks = listModsFolders.Select(async f =>
                {
                    var pathToMetadataFile = Path.Combine(f, ".metadata", "metadata.json");
                    string body;
                    try
                    {
                        var getModMetaJsonResult = await _fileIo.ReadText(pathToMetadataFile).ConfigureAwait(false);
                        if (!getModMetaJsonResult.Status.Success)
                        {
                            return false;
                        }

                        body = getModMetaJsonResult.Result;
                    }
                    catch (Exception e)
                    {
                        _logger?.Log(e.Message, LogLevel.L3_Error);
                        return false;
                    }

                    var modData = body.FromJson<Mod>();
                    var modKey = modData?.GetKey();

                    if (!string.IsNullOrEmpty(modKey))
                    {
                        // The folder where the file was found overrides the stored path. A mod
                        // folder moved or renamed on disk therefore still points at its real
                        // location.
                        if (modData.LocalData != null && modData.LocalData.FolderAbsolutePath != f)
                        {
                            modData.LocalData.FolderAbsolutePath = f;
                        }

                        return mods.TryAdd(modKey, modData);
                    }

                    return false;
                }).ToArray();

                var results = await Task.WhenAll(tasks).ConfigureAwait(false);

                bool isSuccessfullyLoaded = results.All(r => r);
                return new LoadModsResult
                {
                    Success = isSuccessfullyLoaded,
                    Error = isSuccessfullyLoaded ? null : new Error(InternalError.InternalError, "Not all Mods metadata files could be loaded."),
                    Mods = mods.ToDictionary(x => x.Key, x => x.Value)
                };
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Every file and folder directly under the unmanaged root is one mod. A readable
        /// .metadata/metadata.json inside it supplies the mod's data. Otherwise a Mod is built from
        /// the entry name alone, and read errors are logged as warnings before that fallback.
        /// Success is true whenever the listing worked.
        /// </summary>
        public async Task<LoadModsResult> GetUnmanagedModsFromDisk(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false).CastTo<LoadModsResult>();
            }

            return await LockWhileAccessingFile(async () =>
            {
                var getUnmanagedModsResult = await GetUnmanageModsFilePaths().ConfigureAwait(false);
                if (!getUnmanagedModsResult.Status.Success)
                {
                    return getUnmanagedModsResult.Status.ToResult<LoadModsResult>();
                }

                // Step1: load the mod meta-data from disk 
                var modsTasks = getUnmanagedModsResult.Result.Select(async modFilePath =>
                {
                    // For a file entry the name keeps its extension. The fallback mod uses that
                    // name for Name, DisplayName and its content entry.
                    var filename = Path.GetFileName(modFilePath);
                    Mod modData = null;
                    var pathToMetadataFile = Path.Combine(modFilePath, ".metadata", "metadata.json");
                    if (_fileIo.PathExists(pathToMetadataFile))
                    {
                        try
                        {
                            var getModMetaJsonResult = await _fileIo.ReadText(pathToMetadataFile).ConfigureAwait(false);
                            if (getModMetaJsonResult.Status.Success)
                            {
                                modData = getModMetaJsonResult.Result.FromJson<Mod>();
                                if (modData.LocalData == null)
                                {
                                    modData.LocalData = new LocalData
                                    {
                                        FolderAbsolutePath = modFilePath,
                                        ContentFileOrFolder = filename
                                    };
                                }

                                // Forced to Unmanaged whatever the file says, so a metadata file
                                // copied from another mod type is still cached as unmanaged.
                                modData.LocalData.LocalType = LocalType.Unmanaged;
                            }
                        }
                        catch (Exception e)
                        {
                            _logger?.Log(e.Message, LogLevel.L2_Warning);
                        }
                    }

                    if (modData == null)
                    {
                        modData = new Mod
                        {
                            Name = filename,
                            DisplayName = filename,
                            LocalData = new LocalData
                            {
                                FolderAbsolutePath = modFilePath,
                                ContentFileOrFolder = filename,
                                LocalType = LocalType.Unmanaged
                            }
                        };
                    }

                    return new KeyValuePair<string, IMod>(modData.GetKey(), modData);
                }).ToArray();

                var mods = await Task.WhenAll(modsTasks).ConfigureAwait(false);

                return new LoadModsResult
                {
                    Success = true,
                    Mods = mods.ToDictionary(x => x.Key, x => x.Value)
                };
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// This method update subscribed mods to use uniform structure
        /// Expectation is that the file ".metadata/metadata.json" should exist for each mod
        /// </summary>
        internal async Task UpdateSubscribedModsFolderToUniformStructure()
        {
            // Restructured mods are collected here and updated only after the writer lock is
            // released, because UpdateMod takes the same lock through LockWhileAccessingFile.
            var updatedMods = new List<IMod>();

            await LockWhileAccessingFile(async () =>
            {
                foreach (var mod in _mods)
                {
                    if (mod.LocalData?.LocalType != LocalType.Subscribed)
                    {
                        continue;
                    }

                    var localData = mod.LocalData;

                    // Only subscribed mods that still have a modassets folder are restructured;
                    // all others are skipped.
                    string assetsFolder = Path.Combine(localData.FolderAbsolutePath, "modassets");
                    if (!_fileIo.PathExists(assetsFolder))
                    {
                        continue;
                    }

                    string metadataFolder = Path.Combine(localData.FolderAbsolutePath, ".metadata");
                    if (!_fileIo.PathExists(metadataFolder))
                    {
                        var createMetadataFolderResult = await _fileIo.CreateDirectory(metadataFolder).ConfigureAwait(false);
                        if (!createMetadataFolderResult.Success)
                        {
                            continue;
                        }
                    }

                    // Stage one moves every root file except the content entry into .metadata. If
                    // .metadata already holds a file of that name, the root copy is deleted
                    // instead. Any failed delete or move skips the rest of this mod.
                    bool metadataFilesMoved = true;
                    var allFilesInRootModFolderResult =
                        await _fileIo.ListFiles(localData.FolderAbsolutePath).ConfigureAwait(false);
                    foreach (var filePath in allFilesInRootModFolderResult.Result)
                    {
                        var fileName = Path.GetFileName(filePath);
                        if (fileName == localData.ContentFileOrFolder)
                        {
                            continue;
                        }

                        string targetPath = Path.Combine(metadataFolder, fileName);
                        if (_fileIo.PathExists(targetPath))
                        {
                            var deleteExistingFileResult = await _fileIo.Delete(filePath).ConfigureAwait(false);
                            metadataFilesMoved &= deleteExistingFileResult.Success;
                        }
                        else
                        {
                            var moveResult = await _fileIo.Move(filePath, targetPath).ConfigureAwait(false);
                            metadataFilesMoved &= moveResult.Success;
                            if (moveResult.Success)
                            {
                                // Stored image names are rewritten relative to the mod folder. For
                                // example, thumb.png becomes Path.Combine(".metadata",
                                // "thumb.png"), and a matching screenshot entry is rewritten the
                                // same way.
                                if (fileName == localData.ThumbnailFilename)
                                {
                                    localData.ThumbnailFilename = Path.Combine(".metadata", fileName);
                                }
                                else
                                {
                                    var indexOfOldScreenshotName = localData.ScreenshotsFilenames.FindIndex(s => s == fileName);
                                    if (indexOfOldScreenshotName != -1)
                                    {
                                        localData.ScreenshotsFilenames[indexOfOldScreenshotName] = Path.Combine(".metadata", fileName);
                                    }
                                }
                            }
                        }
                    }

                    if (!metadataFilesMoved)
                    {
                        continue;
                    }

                    // Stage two moves the files and folders inside modassets up to the mod root.
                    // An entry whose name already exists at the root is not moved, but it still
                    // counts in fileEntries.
                    var filesToMove = new List<Task<FileIOStatus>>();
                    var fileEntries = new List<string>();
                    var allFilesToMoveFromAssetsFolder =
                        await _fileIo.ListFiles(assetsFolder).ConfigureAwait(false);
                    if (allFilesToMoveFromAssetsFolder.Status.Success)
                    {
                        fileEntries.AddRange(allFilesToMoveFromAssetsFolder.Result);
                    }

                    var allFoldersToMoveFromAssetsFolder =
                        await _fileIo.ListDirectories(assetsFolder).ConfigureAwait(false);
                    if (allFoldersToMoveFromAssetsFolder.Status.Success)
                    {
                        fileEntries.AddRange(allFoldersToMoveFromAssetsFolder.Result);
                    }

                    foreach (var filePath in fileEntries)
                    {
                        var targetPath = Path.Combine(localData.FolderAbsolutePath, Path.GetFileName(filePath));
                        if (!_fileIo.PathExists(targetPath))
                        {
                            filesToMove.Add(_fileIo.Move(filePath, targetPath));
                        }
                    }

                    // The moves run in parallel, and a single failure skips the content update and
                    // keeps modassets.
                    var moveResults = await Task.WhenAll(filesToMove).ConfigureAwait(false);
                    bool allWasMoved = moveResults.All(r => r.Success);
                    if (!allWasMoved)
                    {
                        continue;
                    }

                    // A single entry becomes the content name; zero or several entries give an
                    // empty string. Example: modassets holding only a folder named Content gives
                    // Content, while one holding a.pak and b.pak gives empty.
                    localData.ContentFileOrFolder = fileEntries.Count == 1 ? Path.GetFileName(fileEntries[0]) : string.Empty;

                    // modassets is deleted only after every move succeeded. A failed delete leaves
                    // the mod out of the UpdateMod pass.
                    var deleteResult = await _fileIo.DeleteDirectory(assetsFolder).ConfigureAwait(false);
                    if (!deleteResult.Success)
                    {
                        continue;
                    }

                    updatedMods.Add(mod);
                }
            }).ConfigureAwait(false);

            foreach (var mod in updatedMods)
            {
                await UpdateMod(mod).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Moves each file from the old mods_metadata folder to the metadata path of its mod, which
        /// is derived from the file name. The old folder is deleted only when every file moved.
        /// </summary>
        internal async Task MoveMetadataFilesToModsFolder()
        {
            // Migrates the old local cache format to the new one
            var oldMetadataFolderPath = _pathFactory.GetModsRootPath("mods_metadata");
            if (!_fileIo.PathExists(oldMetadataFolderPath))
            {
                return;
            }

            var moveMetadataResult = await LockWhileAccessingFile(async () =>
            {
                var filesInOldMetadataFolderResult = await _fileIo.ListFiles(oldMetadataFolderPath).ConfigureAwait(false);
                if (!filesInOldMetadataFolderResult.Status.Success)
                {
                    return false;
                }

                var filesInOldMetadataFolder = filesInOldMetadataFolderResult.Result;
                var tasks = filesInOldMetadataFolder.Select(async f =>
                {
                    var key = Path.GetFileName(f);
                    try
                    {
                        // A file name that parses as a GUID goes to the work-in-progress location;
                        // any other name goes to the subscribed location.
                        var isPlayset = Guid.TryParse(key, out _);
                        var targetPath = _pathFactory.GetModsMetadataPath(key, isPlayset ? LocalType.WorkInProgress : LocalType.Subscribed);
                        // The target's parent folder is created when missing. If that fails, this
                        // file counts as not moved.
                        if (!_fileIo.PathExists(_fileIo.DiskIO.GetDirectoryName(targetPath))
                            && !(await _fileIo.CreateDirectory(_fileIo.DiskIO.GetDirectoryName(targetPath))).Success)
                        {
                            _logger?.Log($"Could not create the metadata folder for mod {key}", LogLevel.L2_Warning);
                            return false;
                        }

                        var result = await _fileIo.Move(f, targetPath);
                        if (!result.Success)
                        {
                            _logger?.Log($"The metadatafile {key} could not be moved to its respective mod folder", LogLevel.L2_Warning);
                        }

                        return result.Success;
                    }
                    catch (Exception e)
                    {
                        _logger?.Log(e.Message, LogLevel.L3_Error);
                        return false;
                    }
                });

                var moveSuccessfulStates = await Task.WhenAll(tasks).ConfigureAwait(false);
                return moveSuccessfulStates.All(r => r);
            }).ConfigureAwait(false);

            // If any move failed, the old folder is kept, and the migration runs again on the next
            // Init.
            if (!moveMetadataResult)
            {
                return;
            }

            await _fileIo.DeleteDirectory(oldMetadataFolderPath, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Rescans the unmanaged root and syncs _mods with it. Then it removes vanished mods from
        /// every playset that listed them and persists those playsets. Only a FileIOError from the
        /// scan aborts; other failures continue with the mods that were returned.
        /// </summary>
        public async Task<LoadUnmanagedModsResult> RefreshUnmanagedModsCache(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false).CastTo<LoadUnmanagedModsResult>();
            }

            var getModsResult = await GetUnmanagedModsFromDisk(cancellationToken).ConfigureAwait(false);
            if (!getModsResult.Success && getModsResult.Error.SubCategory.Equals(InternalError.FileIOError))
            {
                return getModsResult.CastTo<LoadUnmanagedModsResult>();
            }

            var refreshCacheResult = await RefreshUnmanagedModsCacheInner(getModsResult.Mods.Values.ToList()).ConfigureAwait(false);
            if (!refreshCacheResult.Success)
            {
                return refreshCacheResult;
            }

            // Maps each removed mod to the playsets whose unmanaged entries share its key. The
            // inner sequences are evaluated lazily inside the loop below.
            var modsToUpdateRemovedModsFrom = refreshCacheResult.ModsRemoved.ToDictionary(m => m,
                    m => _playsets.GetAllWithoutTracking().Where(x =>
                        x.Value.UnmanagedModsTracked.Any(m2 => m.GetKey() == m2.GetKey()))
                        .Select(x => x.Value));

            foreach (var row in modsToUpdateRemovedModsFrom)
            {
                foreach (var cachedPlayset in row.Value)
                {
                    // Captured before the playset changes, so a playset that was clean before the
                    // refresh is marked clean again after it is saved.
                    var isPlaysetDirty = await IsPlaysetDirty(cachedPlayset.GetKey()).ConfigureAwait(false);

                    if (!await RemoveModFromPlayset(row.Key.GetKey(), cachedPlayset, cancellationToken).ConfigureAwait(false))
                    {
                        refreshCacheResult.Success = false;
                    }

                    // UpdatePlayset writes the playset file, so the removal reaches disk.
                    if (!await UpdatePlayset(cachedPlayset.GetKey(), cachedPlayset, cancellationToken).ConfigureAwait(false))
                    {
                        _logger?.Log("Failed to persist playset to disk", LogLevel.L2_Warning);
                        refreshCacheResult.Success = false;
                    }

                    if (!isPlaysetDirty)
                    {
                        await ResetAllDirtyInPlayset(cachedPlayset.GetKey()).ConfigureAwait(false);
                    }
                }
            }

            return refreshCacheResult;
        }

        /// <summary>
        /// Compares disk and cache by key. Mods on disk with no cached entry are added, and cached
        /// unmanaged mods missing from disk are removed. New entries are marked clean, so a scan
        /// alone creates no unsaved changes. Success needs every add and removal to succeed, and
        /// both lists are returned either way.
        /// </summary>
        private async Task<LoadUnmanagedModsResult> RefreshUnmanagedModsCacheInner(List<IMod> modsFromDisk, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            _logger?.Log("ModsCache.RefreshUnmanagedModsCacheInner", LogLevel.L1_Debug, fd);
            // Only unmanaged mods from the cache take part in the removal check.
            var modsFromCache = _mods.GetAllWithoutTracking().Select(x => x.Value).Where(x => x.LocalData?.LocalType == LocalType.Unmanaged).ToList();
            var modsAdded = modsFromDisk.Where(m => _mods.GetValueOrNull(m.GetKey()) == null).ToList();
            var modsRemoved = modsFromCache.Where(m => !modsFromDisk.Any(m2 => m2.GetKey() == m.GetKey())).ToList();
            bool allWasAdded = true;
            foreach (var modAdded in modsAdded)
            {
                var addResult = await _mods.TryAdd(modAdded.Name, modAdded).ConfigureAwait(false);
                if (!addResult)
                {
                    _logger?.Log($"Failed to add mod {modAdded.Name} to cache", LogLevel.L2_Warning, fd);
                    allWasAdded = false;
                }

                await ResetDirtyMod(modAdded.Name).ConfigureAwait(false);
            }

            bool allWasRemoved = true;
            foreach (var modAdded in modsRemoved)
            {
                var removedResult = await _mods.TryRemove(modAdded.Name).ConfigureAwait(false);
                if (!removedResult)
                {
                    _logger?.Log($"Failed to remove mod {modAdded.Name} from cache", LogLevel.L2_Warning, fd);
                    allWasRemoved = false;
                }
            }

            return new LoadUnmanagedModsResult
            {
                Success = allWasAdded && allWasRemoved,
                ModsAdded = modsAdded.Cast<IMod>().ToList(),
                ModsRemoved = modsRemoved
            };
        }

        /// <summary>
        /// Directories are listed before files. If either listing fails, its status is returned
        /// with no partial list.
        /// </summary>
        private async Task<OperationResult<List<string>>> GetUnmanageModsFilePaths()
        {
            string unmanagedModsFolderPath = _pathFactory.GetModsPath("", LocalType.Unmanaged);

            var unmanagedModFilesAndFolders = new List<string>();
            var unmanagedModsDirectoryResult = await _fileIo.ListDirectories(unmanagedModsFolderPath).ConfigureAwait(false);
            if (!unmanagedModsDirectoryResult.Status.Success)
            {
                return new OperationResult<List<string>>{ Status = unmanagedModsDirectoryResult.Status };
            }

            unmanagedModFilesAndFolders.AddRange(unmanagedModsDirectoryResult.Result);

            var unmanagedModsFilesResult = await _fileIo.ListFiles(unmanagedModsFolderPath).ConfigureAwait(false);
            if (!unmanagedModsFilesResult.Status.Success)
            {
                return new OperationResult<List<string>>{ Status = unmanagedModsFilesResult.Status };
            }

            unmanagedModFilesAndFolders.AddRange(unmanagedModsFilesResult.Result);

            return new OperationResult<List<string>>
            {
                Status = new FileIOStatus {Success = true},
                Result = unmanagedModFilesAndFolders
            };
        }

        #region PlaysetManagement

        /// <summary>
        /// Public form of the id helper that takes the writer lock itself. It returns -1 when
        /// cancellation is already requested.
        /// </summary>
        public async Task<int> CreateNewLocalPlaysetId(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return -1;
            }

            await _readWriteLock.AcquireWriterLock(cancellationToken).ConfigureAwait(false);

            try
            {
                return CreateNewLocalPlaysetIdWithoutTakingLock(cancellationToken);
            }
            finally
            {
                _readWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Must be called with the writer lock held. Keys containing local_ are parsed from the
        /// text after their last underscore, with 0 for unparsable text, and the highest value plus
        /// one is returned. Example: keys local_3, local_7 and 42 give 8; with no local keys the
        /// result is 1.
        /// </summary>
        private int CreateNewLocalPlaysetIdWithoutTakingLock(CancellationToken cancellationToken = default)
        {

            if (cancellationToken.IsCancellationRequested)
            {
                return -1;
            }

            var latestLocalId = _playsets.GetAllWithoutTracking().Where(p => p.Key.Contains("local_"))
                .Select(p => int.TryParse(p.Key.Split('_').Last(), out var id) ? id : 0)
                .DefaultIfEmpty(0).Max();

            return latestLocalId + 1;
        }

        public async Task<bool> CreateLocalPlayset(string playsetName, FlowData flowData = null, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var fd = new FlowData(flowData);
            _logger?.Log("Mods.CreateLocalPlayset", LogLevel.L0_Info, fd);

            if (string.IsNullOrEmpty(playsetName))
            {
                return false;
            }

            // Id -1 is a placeholder that AddPlaysetWithAutoGeneratedPlaysetId replaces with the
            // next local id. Updated and PlaysetModsLatestUpdated both start at the creation time.
            var playsetToSave = await CachedPlaysetMetaData.Create(new PlaysetGeneralMetaData
            {
                Id = -1,
                Name = playsetName,
                Updated = DateTime.Now,
                PlaysetModsLatestUpdated = DateTime.Now,
                Game = _namespace
            }, _pathFactory, _fileIo, _logger).ConfigureAwait(false);

            return await AddPlaysetWithAutoGeneratedPlaysetId(playsetToSave, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the name and the Updated time on the cached object, then persists it through
        /// UpdatePlayset. An empty name or an unknown id returns false.
        /// </summary>
        public async Task<bool> RenameLocalPlayset(int playsetId, string playsetName, FlowData flowData = null, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var fd = new FlowData(flowData);
            _logger?.Log("Mods.RenameLocalPlayset", LogLevel.L0_Info, fd);

            if (string.IsNullOrEmpty(playsetName))
            {
                return false;
            }

            var cachedPlayset = await GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (cachedPlayset == null)
            {
                return false;
            }

            cachedPlayset.GeneralDataTracked.TrackedObject.Name = playsetName;
            cachedPlayset.GeneralDataTracked.TrackedObject.Updated = DateTime.Now;
            return await UpdatePlayset(cachedPlayset.GetKey(), cachedPlayset).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves the id with GetPlaysetOrNull, then removes the playset by its own key through
        /// RemovePlayset, which also deletes its file.
        /// </summary>
        public async Task<ModsCacheError> DeleteLocalPlayset(int playsetId, FlowData flowData = null, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false).CastTo<ModsCacheError>();
            }

            var fd = new FlowData(flowData);
            _logger?.Log("Mods.DeleteLocalPlayset", LogLevel.L0_Info, fd);

            var cachedPlayset = await GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (cachedPlayset == null)
            {
                return new ModsCacheError
                {
                    Success = false, 
                    Error = new Error(NotFound.NoModPlayset,
                        string.Format("The playset {0} could not be found", playsetId))
                };
            }

            return await RemovePlayset(cachedPlayset.GetKey()).ConfigureAwait(false);
        }

        #endregion

        #region "Mod Management"

        /// <summary>
        /// Save to cache a new mod that was downloade and installed
        /// </summary>
        /// <param name="mod">Mod to cache</param>
        /// <param name="downloadResult">Contain the information about where the downloaded mod stays in the disk</param>
        /// <returns></returns>
        public async Task<ModsCacheError> CacheNewSubscribedMod(IMod mod, DownloadResult downloadResult)
        {
            // The folder is built from mod id and version under the subscribed root; the asset
            // names are copied from the download result.
            mod.LocalData = new LocalData
            {
                LocalType = LocalType.Subscribed, 
                FolderAbsolutePath = _pathFactory.GetModsPath(ModPath.GetModFolderName(mod.Id, mod.Version), LocalType.Subscribed),
                ContentFileOrFolder = downloadResult.ContentFileOrFolder,
                ThumbnailFilename = downloadResult.ThumbnailFilename,
                ScreenshotsFilenames= downloadResult.ScreenshotsFilenames
            };
            mod.LatestUpdate = DateTime.Now;

            var added = await AddMod(mod).ConfigureAwait(false);
            if (added.Success)
            {
                // mark the mod as clean after creation, because the information about the new mod is available only when talking with backend
                await ResetDirtyMod(mod.GetKey()).ConfigureAwait(false);
            }

            return added;
        }
        
        /// <summary>
        /// Creates a new work-in-progress mod named by a fresh GUID. It creates the mod folder and
        /// its .metadata folder, then caches the mod through AddMod, which writes the metadata. On
        /// failure the new folder is deleted again. The error uses the file status when the failure
        /// came from disk, otherwise the cache error.
        /// </summary>
        public async Task<RegisterResult> RegisterWIP(string displayName, string shortDescription = null, string longDescription = null,
            ulong size = 0, FlowData flowData = null, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false).CastTo<RegisterResult>();
            }

            var fd = new FlowData(flowData);
            _logger?.Log("Mods.RegisterWIP", LogLevel.L1_Debug, fd);

            var modName = Guid.NewGuid().ToString();
            var path = _pathFactory.GetModsPath(modName, LocalType.WorkInProgress);
            var directoryCreationResult = await _fileIo.CreateDirectory(path).ConfigureAwait(false);
            if (!directoryCreationResult.Success)
            {
                return new RegisterResult()
                {
                    Success = false, 
                    Error = new Error(directoryCreationResult.ErrorCode.ToInternalError(), "Failed to create the mod's folder",
                        directoryCreationResult.Message)
                };
            }

            // Created before AddMod; the loaders read each mod's data from
            // .metadata/metadata.json.
            await _fileIo.CreateDirectory(Path.Combine(path, ".metadata")).ConfigureAwait(false);
            var result = await AddMod(new Mod
            {
                Name = modName,
                DisplayName = displayName,
                ShortDescription = shortDescription,
                LongDescription = longDescription,
                Size = size,
                LocalData = new LocalData
                {
                    ContentFileOrFolder = null,
                    ThumbnailFilename = null,
                    ScreenshotsFilenames = new List<string>(),
                    FolderAbsolutePath = path,
                    LocalType = LocalType.WorkInProgress
                }
            }).ConfigureAwait(false);

            if (!result.Success)
            {
                await _fileIo.DeleteDirectory(path, true).ConfigureAwait(false);
                return new RegisterResult()
                {
                    Success = false, 
                    Error = result.FileIoStatus == null
                        ? result.Error
                        : new Error(result.FileIoStatus.ErrorCode.ToInternalError(), "Register WIP mod failed write to disk", result.FileIoStatus.Message)
                };
            }

            return new RegisterResult()
            {
                Success = true,
                Guid = modName,
                Path = path
            };
        }

        /// <summary>
        /// Registers an existing folder as a work-in-progress mod under the guid in wipData.
        /// Calling again with the same guid and path succeeds and changes nothing; the same guid
        /// with another path fails. _mods is read here without the lock.
        /// </summary>
        public async Task<RegisterResult> RegisterExistingWIP(UpdateWipData wipData, string path, int? modId = null, FlowData flowData = null, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false).CastTo<RegisterResult>();
            }

            var fd = new FlowData(flowData);
            _logger?.Log("Mods.RegisterExistingWIP", LogLevel.L1_Debug, fd);

            if (string.IsNullOrEmpty(wipData.guid))
            {
                return new RegisterResult()
                {
                    Success = false, 
                    Error = new Error(InvalidInput.MissingParameter, "Please specify the mod's guid (unique name)")
                };
            }

            var existingMod = _mods.GetValueOrNull(wipData.guid);
            if (existingMod != null)
            {
                if (existingMod.LocalData?.FolderAbsolutePath == path) // the caller only want to ensure that the mod is registered
                {
                    return new RegisterResult()
                    {
                        Success = true,
                        Guid = wipData.guid,
                        Path = path
                    };
                }
                return new RegisterResult()
                {
                    Success = false, 
                    Error = new Error(ModsErrors.LocalError, $"The WIP mod {wipData.guid} already exists")
                };
            }

            // The .metadata folder is created if missing, so the later asset checks and the
            // metadata write have a folder to use.
            var metadataPath = Path.Combine(path, ".metadata");
            if (!_fileIo.PathExists(metadataPath))
            {
                await _fileIo.CreateDirectory(metadataPath).ConfigureAwait(false);
            }
            
            var modData = new Mod
            {
                Name = wipData.guid,
                Id = modId ?? 0,
                DisplayName = wipData.displayName,
                ShortDescription = wipData.shortDescription,
                LongDescription = wipData.longDescription,
                Size = wipData.size,
                LocalData = new LocalData
                {
                    FolderAbsolutePath = path,
                    LocalType = LocalType.WorkInProgress
                },
                Tags = wipData.tags
            };
            // Asset names go through SetAssetsPaths, so files already inside .metadata are stored
            // with that prefix.
            SetAssetsPaths(modData.LocalData, wipData.contentFileOrFolderName, wipData.thumbnailFilename, wipData.screenshotsFilenames);
            var result = await AddMod(modData).ConfigureAwait(false);
            if (!result.Success)
            {
                return new RegisterResult()
                {
                    Success = false, 
                    Error = result.FileIoStatus == null
                        ? result.Error
                        : new Error(result.FileIoStatus.ErrorCode.ToInternalError(), "Register existing WIP mod failed write to disk", result.FileIoStatus.Message)
                };
            }

            return new RegisterResult()
            {
                Success = true,
                Guid = modData.Name,
                Path = path
            };
        }

        /// <summary>
        /// Changes only the fields that carry a value. Null strings, size 0 and null or empty tags
        /// keep what the mod already has. The content name is rejected if it has any invalid
        /// file-name character, such as a path separator, so it must be a plain name.
        /// </summary>
        public async Task<Result> UpdateWIP(UpdateWipData updateWipData, FlowData flowData = null, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false);
            }

            var fd = new FlowData(flowData);
            _logger?.Log("Mods.UpdateWorkInProgress", LogLevel.L1_Debug, fd);

            var wipMod = await GetWipMod(updateWipData.guid).ConfigureAwait(false);
            if (wipMod == null)
            {
                var msg = $"WIP Guid {updateWipData.guid} cannot be found in cache. Not registered?";
                _logger?.Log(msg, LogLevel.L2_Warning);

                return new Result
                {
                    Success = false, 
                    Error = new Error(ModsErrors.LocalError, msg)
                };
            }

            if (!string.IsNullOrEmpty(updateWipData.contentFileOrFolderName) && 
                updateWipData.contentFileOrFolderName.Any(Path.GetInvalidFileNameChars().Contains))
            {
                return new Result
                {
                    Success = false, 
                    Error = new Error(InvalidInput.InvalidFormat, "Invalid format of 'contentFileOrFolderName'. Please specify the actual name of the mod's content folder")
                };
            }

            wipMod.DisplayName = updateWipData.displayName ?? wipMod.DisplayName;
            wipMod.ShortDescription = updateWipData.shortDescription ?? wipMod.ShortDescription;
            wipMod.LongDescription = updateWipData.longDescription ?? wipMod.LongDescription;
            wipMod.Size = updateWipData.size != 0 ? updateWipData.size : wipMod.Size;
            wipMod.Tags = (updateWipData.tags != null && updateWipData.tags.Count > 0) ? updateWipData.tags : wipMod.Tags;
            // A mod without LocalData gets one that points at the default work-in-progress folder
            // for its guid, before the asset paths are set.
            if (wipMod.LocalData ==  null)
            {
                wipMod.LocalData = new LocalData
                {
                    LocalType = LocalType.WorkInProgress,
                    FolderAbsolutePath = _pathFactory.GetModsPath(updateWipData.guid, LocalType.WorkInProgress)
                };
            }
            
            SetAssetsPaths(wipMod.LocalData , updateWipData.contentFileOrFolderName, updateWipData.thumbnailFilename, updateWipData.screenshotsFilenames);

            var result = await UpdateMod(wipMod).ConfigureAwait(false);
            if (!result.Success)
            {
                return new Result
                {
                    Success = false, 
                    Error = result.FileIoStatus == null
                        ? result.Error
                        : new Error(result.FileIoStatus.ErrorCode.ToInternalError(), result.FileIoStatus.Message)
                };
            }

            return new Result {Success = true};
        }

        /// <summary>
        /// Null or empty arguments leave the matching field unchanged, except that an empty
        /// screenshot list replaces the list. A content name equal to the mod folder's own name is
        /// stored as empty. A thumbnail or screenshot found under .metadata is stored with that
        /// prefix; others are stored as given. Example: a.png in .metadata and b.png not give
        /// Path.Combine(".metadata", "a.png") and b.png.
        /// </summary>
        private void SetAssetsPaths(LocalData localData, string contentFileOrFolderName = null, string thumbnailFilename = null, List<string> screenshotsFilenames = null)
        {
            if (!string.IsNullOrEmpty(contentFileOrFolderName))
            {
                if (contentFileOrFolderName == Path.GetFileName(localData.FolderAbsolutePath))
                {
                    localData.ContentFileOrFolder = string.Empty;
                }
                else
                {
                    localData.ContentFileOrFolder = contentFileOrFolderName;
                }
            }

            if (!string.IsNullOrEmpty(thumbnailFilename))
            {
                if (_fileIo.PathExists(Path.Combine(localData.FolderAbsolutePath, ".metadata", thumbnailFilename)))
                {
                    localData.ThumbnailFilename = Path.Combine(".metadata", thumbnailFilename);
                }
                else
                {
                    localData.ThumbnailFilename = thumbnailFilename;
                }
            }

            if (screenshotsFilenames != null)
            {
                var screenshotFilenames = new List<string>();
                foreach (var f in screenshotsFilenames)
                {
                    if (_fileIo.PathExists(Path.Combine(localData.FolderAbsolutePath, ".metadata", f)))
                    {
                        screenshotFilenames.Add(Path.Combine(".metadata", f));
                    }
                    else
                    {
                        screenshotFilenames.Add(f);
                    }
                }

                localData.ScreenshotsFilenames = screenshotFilenames;
            }
        }

        /// <summary>
        /// Removes the mod from every cached playset that lists it. Then it deletes the mod's
        /// metadata and cache entry, and finally its whole folder.
        /// </summary>
        public async Task<Result> UnregisterWIP(string guid, FlowData flowData = null, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false);
            }

            var fd = new FlowData(flowData);
            _logger?.Log("Mods.UnregisterWIP", LogLevel.L1_Debug, fd);

            var wipMod = await GetWipMod(guid).ConfigureAwait(false);
            if (wipMod == null)
            {
                return new Result
                {
                    Success = false, 
                    Error = new Error(NotFound.NoMod, $"The mod {guid} could not be found")
                };
            }

            var modPlaysets = await GetAllPlaysets().ConfigureAwait(false);
            // Matched by the work-in-progress entry key, which is the mod's guid.
            var playsetsWithMod = modPlaysets.Where(p => p.WipModsTracked.GetAllWithoutTracking().Keys.Contains(guid));
            foreach (var playsetWithMod in playsetsWithMod)
            {
                await RemoveModFromPlayset(guid, playsetWithMod).ConfigureAwait(false);
            }

            var deleteResult = await DeleteMod(guid).ConfigureAwait(false);

            if (!deleteResult.Success)
            {
                return new Result
                {
                    Success = false,
                    Error = deleteResult.FileIoStatus == null ? deleteResult.Error : new Error(deleteResult.FileIoStatus.ErrorCode.ToInternalError(), "File operation error", deleteResult.FileIoStatus.Message)
                };
            }

            // The folder path comes from the mod read before DeleteMod, because the cache entry is
            // gone by now.
            var deleteModFolderResult = await LockWhileAccessingFile(async () => await _fileIo.DeleteDirectory(wipMod.LocalData.FolderAbsolutePath, true).ConfigureAwait(false)).ConfigureAwait(false);
            if (!deleteModFolderResult.Success)
            {
                return deleteModFolderResult.ToResult();
            }

            return new Result {Success = true};
        }
        #endregion

        #region PlaysetAndModManagementHelpers

        /// <summary>
        /// New subscribed entries start disabled, with LoadOrder equal to the playset's current
        /// ModsCount. Unlike the other two helpers, the new entry is not reset to clean. The
        /// playset's general data is then updated with size; nothing is written to disk.
        /// </summary>
        public async Task<bool> AddSubscribedModToPlayset(int modId, string version, ulong size, CachedPlaysetMetaData cachedPlayset, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            if (!await cachedPlayset.SubscribedModsTracked.TryAdd(modId.GetKey(version),
                new PlaysetSubscribedModMetaData
                {
                    Id = modId,
                    IsEnabled = false,
                    Version = version,
                    LoadOrder = cachedPlayset.GeneralDataTracked.TrackedObject.ModsCount,
                }).ConfigureAwait(false))
            {
                _logger?.Log("Failed to add the subscribed mod to the cached playset", LogLevel.L1_Debug);
                return false;
            }

            cachedPlayset.GeneralDataTracked.TrackedObject.UpdateMetaFromAddedMod(size);
            return true;
        }

        /// <summary>
        /// Starts disabled with LoadOrder ModsCount + 1. Example: with 3 mods the new entry gets 4,
        /// where a subscribed mod would get 3.
        /// </summary>
        public async Task<bool> AddWipModToPlayset(string modName, ulong size, CachedPlaysetMetaData cachedPlayset, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            if (!await cachedPlayset.WipModsTracked.TryAdd(modName,
                new PlaysetWipModMetaData
                {
                    Id = modName,
                    IsEnabled = false,
                    LoadOrder = cachedPlayset.GeneralDataTracked.TrackedObject.ModsCount + 1,
                }).ConfigureAwait(false))
            {
                return false;
            }

            await cachedPlayset.WipModsTracked.ResetDirty(modName)
                .ConfigureAwait(false); // mark the mod in playset as clean because we just added it to playset

            cachedPlayset.GeneralDataTracked.TrackedObject.UpdateMetaFromAddedMod(size);
            return true;
        }
        
        /// <summary>
        /// Unmanaged entries are keyed by modPath and start enabled, with LoadOrder ModsCount + 1.
        /// </summary>
        public async Task<bool> AddUnmanagedModToPlayset(string modPath, ulong size, CachedPlaysetMetaData cachedPlayset, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            if (!await cachedPlayset.UnmanagedModsTracked.TryAdd(modPath,
                new PlaysetUnmanagedModMetaData
                {
                    Path = modPath,
                    IsEnabled = true,
                    LoadOrder = cachedPlayset.GeneralDataTracked.TrackedObject.ModsCount + 1,
                }).ConfigureAwait(false))
            {
                return false;
            }

            await cachedPlayset.UnmanagedModsTracked.ResetDirty(modPath)
                .ConfigureAwait(false); // mark the mod in playset as clean because we just added it to playset

            cachedPlayset.GeneralDataTracked.TrackedObject.UpdateMetaFromAddedMod(size);
            return true;
        }

        /// <summary>
        /// Tries the subscribed, work-in-progress and unmanaged collections in that order and stops
        /// at the first removal. The size given to the general data comes from the cached mod, or 0
        /// when the mod is no longer cached.
        /// </summary>
        public async Task<bool> RemoveModFromPlayset(string modKey, CachedPlaysetMetaData cachedPlayset, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var removedSucessfully = await cachedPlayset.SubscribedModsTracked.TryRemove(modKey).ConfigureAwait(false);
            if (!removedSucessfully)
            {
                removedSucessfully = await cachedPlayset.WipModsTracked.TryRemove(modKey).ConfigureAwait(false);
            }

            if (!removedSucessfully)
            {
                removedSucessfully = await cachedPlayset.UnmanagedModsTracked.TryRemove(modKey).ConfigureAwait(false);
            }

            if (removedSucessfully)
            {
                var mod = await LockWhileReadingCache(() => _mods.GetValueOrNull(modKey)).ConfigureAwait(false);
                cachedPlayset.GeneralDataTracked.TrackedObject.UpdateMetaFromRemovedMod((ulong)(mod?.Size ?? 0));
                return true;
            }

            _logger?.Log($"The mod {modKey} could not be unsubscribed from the playset {cachedPlayset.GeneralDataTracked.TrackedObject.Id} locally", LogLevel.L2_Warning);
            return false;
        }

        /// <summary>
        /// Deletes a subscribed mod fully: its cache entry and metadata file through DeleteMod,
        /// then its folder. Playset entries that list it are left unchanged.
        /// </summary>
        public async Task<ModsCacheError> CleanUpSubscribedMod(int modId, string version, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return ResultFactory.CreateCancellationResult(false).CastTo<ModsCacheError>();
            }

            var mod = await GetSubscribedMod(modId, version).ConfigureAwait(false);
            if (mod == null)
            {
                return new ModsCacheError
                {
                    Success = false, 
                    Error = new Error(NotFound.NoMod, $"The mod {modId} with version {version} could not be found")
                };
            }
            
            var deleteResult = await DeleteMod(modId.GetKey(version)).ConfigureAwait(false);
            if (!deleteResult.Success)
            {
                return deleteResult;
            }

            var deleteModFolderResult = await LockWhileAccessingFile(async () => await _fileIo.DeleteDirectory(mod.LocalData.FolderAbsolutePath, true).ConfigureAwait(false)).ConfigureAwait(false);
            if (!deleteModFolderResult.Success)
            {
                return new ModsCacheError(deleteModFolderResult.ToResult());
            }

            return new ModsCacheError {Success = true};
        }

        /// <summary>
        /// Applies each given load order to the playset entry with the same key. The cached mod's
        /// local type decides which collection is searched. Mods missing from the cache or from
        /// this playset are skipped. Changes stay in memory until the playset is saved.
        /// </summary>
        public async Task UpdateModsLoadOrderInPlayset(CachedPlaysetMetaData cachedPlayset, List<ModLoadOrder> modLoadOrder, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            foreach (var loadOrder in modLoadOrder)
            {
                var mod = await LockWhileReadingCache(() => _mods.GetValueOrNull(loadOrder.Mod.GetKey())).ConfigureAwait(false);
                if (mod != null)
                {
                    if (mod.LocalData.LocalType == LocalType.Subscribed)
                    {
                        var subscribedMod = cachedPlayset.SubscribedModsTracked.FirstOrDefault(m => m.GetKey() == loadOrder.Mod.GetKey());
                        if (subscribedMod != null)
                        {
                            subscribedMod.LoadOrder = loadOrder.LoadOrder;
                            await cachedPlayset.SubscribedModsTracked.TryUpdate(subscribedMod.GetKey(), subscribedMod)
                                .ConfigureAwait(false);
                        }
                    }
                    else if (mod.LocalData.LocalType == LocalType.WorkInProgress)
                    {
                        var wipMod = cachedPlayset.WipModsTracked.FirstOrDefault(m => m.GetKey() == loadOrder.Mod.GetKey());
                        if (wipMod != null)
                        {
                            wipMod.LoadOrder = loadOrder.LoadOrder;
                            await cachedPlayset.WipModsTracked.TryUpdate(wipMod.GetKey(), wipMod).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        var unmanagedMods = cachedPlayset.UnmanagedModsTracked.FirstOrDefault(m => m.GetKey() == loadOrder.Mod.GetKey());
                        if (unmanagedMods != null)
                        {
                            unmanagedMods.LoadOrder = loadOrder.LoadOrder;
                            await cachedPlayset.UnmanagedModsTracked.TryUpdate(unmanagedMods.GetKey(), unmanagedMods).ConfigureAwait(false);
                        }
                    }
                }
            }

            cachedPlayset.GeneralDataTracked.TrackedObject.Updated = DateTime.Now;
        }

        /// <summary>
        /// Sets subscribed load orders from the list, matched by mod id only, then numbers
        /// work-in-progress and unmanaged entries after them. Example: 3 subscribed, 2
        /// work-in-progress and 1 unmanaged give 3, 4 and 5 to the last three. The playset is saved
        /// and marked clean, with both update times set to now.
        /// </summary>
        public async Task<bool> ResetLoadOrderInPlayset(int playsetId, List<ModLoadOrder> subscribedModLoadOrder, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var cachedPlayset = await GetPlaysetOrNull(playsetId).ConfigureAwait(false);
            if (cachedPlayset == null)
            {
                return false;
            }

            foreach (var modLoadOrder in subscribedModLoadOrder)
            {
                var subscribedMod =
                    cachedPlayset.SubscribedModsTracked.FirstOrDefault(m =>
                        m.Id == modLoadOrder.Mod.Id);
                if (subscribedMod != null)
                {
                    subscribedMod.LoadOrder = modLoadOrder.LoadOrder;
                    await cachedPlayset.SubscribedModsTracked.TryUpdate(subscribedMod.GetKey(), subscribedMod).ConfigureAwait(false);
                }
            }
            
            // Numbering starts at the count of subscribed entries, whatever load orders those
            // entries hold.
            var loadOrder = cachedPlayset.SubscribedModsTracked.Count();
            foreach (var wipMod in cachedPlayset.WipModsTracked)
            {
                wipMod.LoadOrder = loadOrder++;
                await cachedPlayset.WipModsTracked.TryUpdate(wipMod.GetKey(), wipMod).ConfigureAwait(false);
            }

            foreach (var unManagedMods in cachedPlayset.UnmanagedModsTracked)
            {
                unManagedMods.LoadOrder = loadOrder++;
                await cachedPlayset.UnmanagedModsTracked.TryUpdate(unManagedMods.Path, unManagedMods).ConfigureAwait(false);
            }
            
            cachedPlayset.GeneralDataTracked.TrackedObject.Updated = DateTime.Now;
            cachedPlayset.GeneralDataTracked.TrackedObject.UpdatedSyncedWithBackend = DateTime.Now;
            await UpdatePlayset(cachedPlayset.GetKey(), cachedPlayset).ConfigureAwait(false);
            await ResetAllDirtyInPlayset(cachedPlayset.GetKey()).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// null clears the active playset and deletes the settings file. The id that is already
        /// active returns true at once. Any other id is accepted only if its playset is cached;
        /// otherwise false is returned and the previous active playset stays.
        /// </summary>
        public async Task<bool> SetActivePlayset(int? playsetId)
        {
            if (!playsetId.HasValue)
            {
                _playsetSettings.ActivePlaysetId = null;

                await LockWhileAccessingFile(async () =>
                {
                    await _fileIo.Delete(_pathFactory.GetModsRootPath(nameof(PlaysetSettings))).ConfigureAwait(false);
                }).ConfigureAwait(false);

                return true;
            }

            if (playsetId.Value == _playsetSettings.ActivePlaysetId)
            {
                return true;
            }

            var playsetExistence = await GetPlaysetOrNull(playsetId.Value).ConfigureAwait(false);
            var doExist = playsetExistence != null;
            if (doExist)
            {
                _playsetSettings.ActivePlaysetId = playsetId;
                await LockWhileAccessingFile(async () =>
                {
                    await _fileIo.WriteJSON(_pathFactory.GetModsRootPath(nameof(PlaysetSettings)), _playsetSettings).ConfigureAwait(false);
                }).ConfigureAwait(false);
            }

            return doExist;
        }

        /// <summary>
        /// Returns null when no id is set or the stored id no longer matches a cached playset.
        /// </summary>
        public async Task<CachedPlaysetMetaData> GetActivePlayset()
        {
            return _playsetSettings.ActivePlaysetId.HasValue
                ? await GetPlaysetOrNull(_playsetSettings.ActivePlaysetId.Value).ConfigureAwait(false)
                : null;
        }

        /// <summary>
        /// Reads the settings file and applies its id through SetActivePlayset, which checks that
        /// the playset exists; this is why Init calls it after LoadPlaysetsCache. A missing,
        /// unreadable or empty file returns false. Because _playsetSettings starts empty, a stored
        /// id that exists is set and the file rewritten. A stored null clears the setting and
        /// deletes the file.
        /// </summary>
        internal async Task<bool> LoadActivePlayset(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var body = "";
            await LockWhileAccessingFile(async () =>
            {
                try
                {
                    var getPlaysetSettingsJsonResult = await _fileIo.ReadText(_pathFactory.GetModsRootPath(nameof(PlaysetSettings)))
                        .ConfigureAwait(false);
                    if (!getPlaysetSettingsJsonResult.Status.Success)
                    {
                        return;
                    }

                    body = getPlaysetSettingsJsonResult.Result;
                }
                catch (Exception e)
                {
                    _logger?.Log(e.Message, LogLevel.L3_Error);
                }
            }).ConfigureAwait(false);

            if (string.IsNullOrEmpty(body))
            {
                return false;
            }

            var activePlaysetSettings = body.FromJson<PlaysetSettings>();

            return await SetActivePlayset(activePlaysetSettings.ActivePlaysetId).ConfigureAwait(false);
        }

        #endregion

        /// <summary>
        /// Remove cache and disk data for all subscribed mods, and all playsets when <paramref name="hardClean"/> is set
        /// </summary>
        public async Task<Result> CleanUpSyncedModState(bool hardClean = false)
        {
            // Collects each cleanup result into one aggregate result.
            var result = new AggregateResult();

            // Subscribed mods are cleaned up one after another, each removing its cache entry,
            // metadata file and folder.
            var subscribedMods = _mods.Where(m => m.IsSubscribedMod());
            foreach (var subscribedMod in subscribedMods)
            {
                result.Add(await CleanUpSubscribedMod(subscribedMod.Id, subscribedMod.Version).ConfigureAwait(false));
            }

            if (hardClean)
            {
                // Playsets are deleted by their numeric id, which DeleteLocalPlayset resolves
                // through GetPlaysetOrNull.
                foreach (var playset in _playsets)
                {
                    result.Add(await DeleteLocalPlayset(playset.GeneralDataTracked.TrackedObject.Id).ConfigureAwait(false));
                }
            }

            return result;
        }

        #region LockHandling

        /// <summary>
        /// Runs readFunc synchronously under the shared lock; several readers may hold it at once,
        /// but not while a writer does. The value is returned after the lock is released.
        /// </summary>
        public async Task<T> LockWhileReadingCache<T>(Func<T> readFunc)
        {
            try
            {
                await _readWriteLock.AcquireReaderLock().ConfigureAwait(false);
                return readFunc.Invoke();
            }
            finally
            {
                _readWriteLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Exclusive lock for asynchronous work. The lock is released only after the returned task
        /// completes.
        /// </summary>
        internal async Task LockWhileAccessingFile(Func<Task> writeFunc)
        {
            try
            {
                await _readWriteLock.AcquireWriterLock().ConfigureAwait(false);
                await writeFunc.Invoke().ConfigureAwait(false);
            }
            finally
            {
                _readWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Same as the overload above, but passes the work's result through; it is used where a
        /// file status or load result must be returned.
        /// </summary>
        internal async Task<T> LockWhileAccessingFile<T>(Func<Task<T>> writeFunc)
        {
            try
            {
                await _readWriteLock.AcquireWriterLock().ConfigureAwait(false);
                return await writeFunc.Invoke().ConfigureAwait(false);
            }
            finally
            {
                _readWriteLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Exclusive lock for synchronous work, such as clearing the mods dictionary in
        /// LoadModsCache.
        /// </summary>
        internal async Task LockWhileAccessingFile(Action writeAction)
        {
            try
            {
                await _readWriteLock.AcquireWriterLock().ConfigureAwait(false);
                writeAction.Invoke();
            }
            finally
            {
                _readWriteLock.ReleaseWriterLock();
            }
        }

        #endregion
    }
}
