/*
 * Keeps mod metadata in memory and in per-mod JSON files on disk, and defines the request,
 * response and result shapes for the mod web API. The managed cache is a dictionary of
 * _ModMetadata keyed by GetModCacheKey. UpdateManagedCache rebuilds it from the Subscribed and
 * WorkInProgress mod folders through LoadModFromDisk, and Add, Update and Remove then change the
 * dictionary and the matching mod file together. A separate UnmanagedCache list holds plain
 * entries for whatever sits in the Unmanaged folder. Every public cache method takes the shared
 * CacheLock first, and the private helpers depend on their callers holding it. DownloadContent
 * resolves a download URL, skips mods already present on disk and otherwise starts the transfer.
 */
using System;

using System.Collections.Generic;

using System.IO;

using System.Net.Http;


using System.Threading.Tasks;

using System.Runtime.Serialization.Json;


using System.Linq;


namespace PRILALIO
{
    public static partial class SDK
    {
        private partial class InternalMods : InternalService
        {
            private partial class InternalCache
            {
                /// <summary>
                /// Static, so every InternalCache instance shares this one lock; it guards
                /// ModMetadataCache, UnmanagedCache and the mod files written from inside it.
                /// </summary>
                private static object CacheLock = new object();

                #region Cache Managment
                /// <summary>
                /// Returns a freshly converted Mods.Mod for the cached entry, or null when no entry
                /// matches. The key includes the unpublished guid when one is passed, so a
                /// work-in-progress mod is only found with its guid.
                /// </summary>
                public Mods.Mod Get(int modId, string version, string unpublishedModGuid = null)
                {
                    lock (CacheLock)
                    {
                        // GetModMetadata takes no lock of its own, so this lookup depends on
                        // CacheLock being held here.
                        var modMetadata = GetModMetadata(modId, version, unpublishedModGuid);

                        if (modMetadata != null)
                        {
                            return MetadataToMod(modMetadata);
                        }

                        return null;
                    }
                }

                /// <summary>
                /// Converts every entry in the managed cache, both subscribed and work-in-progress,
                /// into a Mods.Mod. The list is built under the lock, so later cache changes don't
                /// alter it.
                /// </summary>
                public List<Mods.Mod> GetManaged()
                {
                    lock (CacheLock)
                    {
                        var mods = new List<Mods.Mod>();

                        // Enumeration order follows the dictionary, so the result has no defined
                        // sort order.
                        foreach (var metadata in ModMetadataCache.Values)
                        {
                            mods.Add(MetadataToMod(metadata));
                        }

                        return mods;
                    }
                }

                /// <summary>
                /// Returns only those managed entries whose stored local type resolves to
                /// WorkInProgress.
                /// </summary>
                public List<Mods.Mod> GetAllWorkInProgress()
                {
                    lock (CacheLock)
                    {
                        var modsWorkInProgress = new List<Mods.Mod>();

                        foreach (var metadata in ModMetadataCache.Values)
                        {
                            // Entries without a local block can't be classified and are skipped,
                            // not treated as work in progress.
                            if (metadata.local != null && Mods.GetLocalType(metadata.local.type) == Mods.LocalType.WorkInProgress)
                            {
                                modsWorkInProgress.Add(MetadataToMod(metadata));
                            }
                        }

                        return modsWorkInProgress;
                    }
                }

                /// <summary>
                /// Returns the unmanaged entries built by UpdateUnmanagedCache, or an empty list
                /// before that has run.
                /// </summary>
                public List<Mods.Mod> GetAllUnmanaged()
                {
                    lock (CacheLock)
                    {
                        // A new list is handed out so callers can't change UnmanagedCache, though
                        // the Mod objects in it are shared with the cache.
                        return new List<Mods.Mod>(UnmanagedCache);
                    }
                }

                /// <summary>
                /// Deletes the mod's metadata file from the Subscribed or WorkInProgress folder and
                /// drops its cache entry. The delete status is returned, and the cache entry is
                /// removed whether the delete succeeded or not.
                /// </summary>
                public FileIO.FileIOStatus Remove(int modId, string modVersion, string unpublishedModGuid = null)
                {
                    var status = new FileIO.FileIOStatus { Success = true };

                    lock (CacheLock)
                    {
                        // A null folder name means the id, version and guid don't map to a folder;
                        // the call then fails with FileNotFound and neither disk nor cache is
                        // touched.
                        string modFolder = GetModFolderName(modId, modVersion, unpublishedModGuid);

                        if (modFolder == null)
                        {
                            return new FileIO.FileIOStatus
                            {
                                Success = false,
                                ErrorCode = FileIO.DiskIOError.FileNotFound,
                                Message = "Could not find the mod to remove"
                            };
                        }

                        // Having a guid is what marks the mod as work in progress here. A null,
                        // empty or whitespace guid deletes from the Subscribed folder.
                        if (string.IsNullOrWhiteSpace(unpublishedModGuid))
                        {
                            status = InternalContext.FileIO.Delete(InternalContext.FileIO.GetModsPath(Path.Combine(modFolder, ModMetadataFilename), Mods.LocalType.Subscribed));
                        }
                        else
                        {
                            status = InternalContext.FileIO.Delete(InternalContext.FileIO.GetModsPath(Path.Combine(modFolder, ModMetadataFilename), Mods.LocalType.WorkInProgress));
                        }

                        // The key is built from the same three values as the folder name, so it
                        // matches the entry that Add or LoadModFromDisk stored.
                        var cacheKey = GetModCacheKey(modId, modVersion, unpublishedModGuid);
                        
                        if (cacheKey != null)
                        {
                            ModMetadataCache.Remove(cacheKey);
                        }
                    }

                    return status;
                }

                /// <summary>
                /// Merges an edited Mods.Mod into its cached metadata and writes the result to
                /// disk. A work-in-progress mod must already be cached. A subscribed mod that isn't
                /// cached is only added to the dictionary, with no file written, and reported as
                /// success.
                /// </summary>
                public FileIO.FileIOStatus Update(Mods.Mod update, List<int> playsetIdsToRemove = null)
                {
                    var status = new FileIO.FileIOStatus { Success = true };

                    lock (CacheLock)
                    {
                        // The converted metadata is used to read the local type and guid, and it
                        // supplies the fields merged below.
                        var newModMetadata = ModToMetadata(update);

                        // For a work-in-progress update the lookup key includes its name as guid;
                        // for any other mod the guid is null.
                        var originalModMetadata = GetModMetadata(update.ModId, update.Version, TryGetGuidIfUnpublishedMod(newModMetadata));
                        
                        // A missing entry can't be merged, so the code branches on the mod type
                        // instead.
                        if (originalModMetadata == null)
                        {
                            if (newModMetadata.local != null && Mods.GetLocalType(newModMetadata.local.type) == Mods.LocalType.WorkInProgress)
                            {
                                // The mod name is logged because for work-in-progress mods it is
                                // the guid that failed to match.
                                InternalContext.Log($"WIP Guid {newModMetadata.name} cannot be found in cache. Not registered?", LogLevel.L2_Warning);

                                return new FileIO.FileIOStatus
                                {
                                    Success = false,
                                    ErrorCode = FileIO.DiskIOError.FileNotFound,
                                    Message = "WIP Guid not found"
                                };
                            }
                            else
                            {
                                // This key is built without a guid, which matches the subscribed
                                // lookup above that found nothing, so Add won't hit an existing
                                // key.
                                var cacheKey = GetModCacheKey(newModMetadata.id, newModMetadata.version);
                                
                                if (cacheKey != null)
                                {
                                    ModMetadataCache.Add(cacheKey, newModMetadata);
                                }
                                return status;
                            }
                        }

                        // A stored id of 0 or less is replaced by the update's id. For example, a
                        // stored id of 0 with ModId 42 becomes 42, while a stored id of 7 stays 7.
                        originalModMetadata.id = originalModMetadata.id > 0 ? originalModMetadata.id : update.ModId;
                        
                        // The cached object itself is changed, so the dictionary entry is updated
                        // in place before anything is written to disk.
                        originalModMetadata.displayName = update.DisplayName;
                        originalModMetadata.shortDescription = update.ShortDescription;
                        originalModMetadata.longDescription = update.LongDescription;
                        // Size is stored as text in the JSON file, so a Size of 1048576 is saved
                        // as "1048576".
                        originalModMetadata.size = update.Size.ToString();
                        originalModMetadata.latestUpdate = newModMetadata.latestUpdate;

                        // Only the file names are copied; the stored local type is kept, so an
                        // update can't move a mod between folders.
                        if (newModMetadata.local != null)
                        {
                            originalModMetadata.local.contentFilename = newModMetadata.local.contentFilename;
                            originalModMetadata.local.thumbnailFilename = newModMetadata.local.thumbnailFilename;
                            originalModMetadata.local.screenshotFilenames = newModMetadata.local.screenshotFilenames;
                        }

                        // Playsets are merged, not replaced. Known playset keys get the new
                        // enabled flag and activation order, and unknown keys are added. Playsets
                        // missing from the update are kept.
                        foreach (var playset in newModMetadata.playsets)
                        {
                            if (originalModMetadata.playsets.ContainsKey(playset.Key))
                            {
                                originalModMetadata.playsets[playset.Key].enabled = playset.Value.enabled;
                                originalModMetadata.playsets[playset.Key].activationOrder = playset.Value.activationOrder;
                            }
                            else
                            {
                                originalModMetadata.playsets.Add(playset.Key, playset.Value);
                            }
                        }

                        // Removal runs after the merge, so a playset id that is both in the update
                        // and in this list ends up removed. Ids are matched as decimal strings, so
                        // 12 removes key "12", and ids that aren't present are ignored.
                        if (playsetIdsToRemove != null)
                        {
                            foreach (var playsetId in playsetIdsToRemove)
                            {
                                originalModMetadata.playsets.Remove(playsetId.ToString());
                            }
                        }

                        // Writes the merged metadata back to the file for its folder, and the
                        // write status becomes the result.
                        status = WriteModMetadataToDisk(originalModMetadata);
                    }

                    return status;
                }

                /// <summary>
                /// Stores a new mod in the cache and writes its metadata file. The cache entry is
                /// added before the write, so if the write fails the entry still stays in memory.
                /// </summary>
                public FileIO.FileIOStatus Add(Mods.Mod mod)
                {
                    lock (CacheLock)
                    {
                        var metadata = ModToMetadata(mod);

                        // Work-in-progress mods are keyed with their name as guid, so several
                        // unpublished mods can share an id and version.
                        var modCacheKey = GetModCacheKey(metadata.id, metadata.version, TryGetGuidIfUnpublishedMod(metadata));
                        
                        // A null or whitespace key means the mod can't be placed; it is reported
                        // as FileNotFound and nothing is stored.
                        if (string.IsNullOrWhiteSpace(modCacheKey))
                        {
                            return new FileIO.FileIOStatus
                            {
                                Success = false,
                                ErrorCode = FileIO.DiskIOError.FileNotFound
                            };
                        }

                        // Dictionary.Add throws ArgumentException for a key that is already
                        // present, so adding the same mod twice fails here, before any disk write.
                        ModMetadataCache.Add(modCacheKey, metadata);

                        return WriteModMetadataToDisk(metadata);
                    }
                }

                /// <summary>
                /// Rebuilds the managed cache from disk by listing the Subscribed and
                /// WorkInProgress mod folders and loading each folder's metadata file. A mod whose
                /// file can't be read is logged and left out, and the rest still load.
                /// </summary>
                private void UpdateManagedCache()
                {
                    lock (CacheLock)
                    {
                        // The cache is cleared first, so if either folder listing fails the cache
                        // stays empty and is not left holding stale entries.
                        ModMetadataCache.Clear();

                        var modFolderNames = new List<string>();

                        // If the Subscribed folder can't be listed, the method returns before the
                        // WorkInProgress folder is looked at.
                        var status = InternalContext.FileIO.ListDirectories(InternalContext.FileIO.GetModsPath("", Mods.LocalType.Subscribed), out modFolderNames);

                        if (!status.Success)
                        {
                            return;
                        }

                        var modWorkInProgressFolderNames = new List<string>();
                        // A failure here drops the whole rebuild, including the subscribed folders
                        // already listed.
                        status = InternalContext.FileIO.ListDirectories(InternalContext.FileIO.GetModsPath("", Mods.LocalType.WorkInProgress), out modWorkInProgressFolderNames);

                        if (!status.Success)
                        {
                            return;
                        }

                        // Both lists are loaded in the same loop, and duplicate keys across them
                        // are rejected by LoadModFromDisk.
                        modFolderNames.AddRange(modWorkInProgressFolderNames);

                        foreach (var modFolderName in modFolderNames)
                        {
                            var modMetaFileName = Path.Combine(modFolderName, ModMetadataFilename);

                            status = LoadModFromDisk(modMetaFileName);

                            // A load failure, whether a missing file, unreadable JSON or a
                            // duplicate key, is only logged as a warning.
                            if (!status.Success)
                            {
                                InternalContext.Log(status.Message, LogLevel.L2_Warning);
                            }
                        }
                    }
                }

                /// <summary>
                /// Rebuilds the unmanaged list from the files and folders directly inside the
                /// Unmanaged mod folder. Each one becomes a Mod with only a display name and local
                /// data, and no metadata file is read.
                /// </summary>
                public FileIO.FileIOStatus UpdateUnmanagedCache()
                {
                    var status = new FileIO.FileIOStatus { Success = true };

                    lock (CacheLock)
                    {
                        // Cleared before listing, so a failed listing leaves the list empty and
                        // returns the failing status.
                        UnmanagedCache.Clear();

                        string unmanagedPath = InternalContext.FileIO.GetModsPath("", Mods.LocalType.Unmanaged);

                        var modFiles = new List<string>();

                        // Files are listed first; if that fails, folders are not listed.
                        status = InternalContext.FileIO.ListFiles(unmanagedPath, out modFiles);

                        if (!status.Success)
                        {
                            return status;
                        }

                        var modFolders = new List<string>();

                        status = InternalContext.FileIO.ListDirectories(unmanagedPath, out modFolders);

                        if (!status.Success)
                        {
                            return status;
                        }

                        // Files and folders are treated alike; both count as mod content.
                        modFiles.AddRange(modFolders);

                        foreach (var modFile in modFiles)
                        {
                            // Path.GetFileName keeps only the last segment, so a path ending in
                            // "maps.zip" gives "maps.zip", and a folder path without a trailing
                            // separator gives the folder's name.
                            var modContentFilename = Path.GetFileName(modFile);

                            // The name serves both as display name and as content file name, and
                            // FolderAbsolutePath is the Unmanaged folder itself, so the content is
                            // found by combining the two.
                            UnmanagedCache.Add( new Mods.Mod
                            {
                                DisplayName = modContentFilename,
                                LocalData = new Mods.LocalData
                                {
                                    LocalType = Mods.LocalType.Unmanaged,
                                    FolderAbsolutePath = unmanagedPath,
                                    ContentFilename = modContentFilename
                                } 
                            });
                        }
                    }

                    return status;
                }

                // Loads the specified mod.json file from disk into memory.
                private FileIO.FileIOStatus LoadModFromDisk(string path)
                {
                    // A missing file is reported as FileNotFound before any read is tried.
                    if (!InternalContext.FileIO.PathExists(path))
                    {
                        return new FileIO.FileIOStatus
                        {
                            Success = false,
                            ErrorCode = FileIO.DiskIOError.FileNotFound,
                            Message = "Path do not exist"
                        };
                    }

                    var metadata = new _ModMetadata();

                    // A failed read or a null result is passed back as is, and the cache stays
                    // unchanged.
                    var status = InternalContext.FileIO.ReadJSON<_ModMetadata>(path, out metadata);

                    if (!status.Success || metadata == null)
                    {
                        return status;
                    }

                    // The dictionary is created on first use, so loading works even before
                    // anything else has set it up.
                    if (ModMetadataCache == null)
                    {
                        ModMetadataCache = new Dictionary<string, _ModMetadata>();
                    }

                    // The key is built the same way as in Add, with the name used as guid only for
                    // work-in-progress mods.
                    var metaKey = GetModCacheKey(metadata.id, metadata.version, TryGetGuidIfUnpublishedMod(metadata));

                    // A key already in the cache means a second folder holds the same mod; that
                    // file is rejected and the first one loaded is kept.
                    if (string.IsNullOrWhiteSpace(metaKey) || ModMetadataCache.ContainsKey(metaKey))
                    {
                        return new FileIO.FileIOStatus
                        {
                            Success = false,
                            ErrorCode = FileIO.DiskIOError.IOError,
                            Message = "Mod read did not get back a proper mod"
                        };
                    }

                    ModMetadataCache.Add(metaKey, metadata);

                    return status;
                }

                /// <summary>
                /// Looks up cached metadata by id, version and optional guid without locking, so
                /// callers must hold CacheLock. Returns null when the key can't be built or has no
                /// entry.
                /// </summary>
                private _ModMetadata GetModMetadata(int modId, string version, string workInProgressGuid = null)
                {
                    _ModMetadata value = null;

                    var key = GetModCacheKey(modId, version, workInProgressGuid);

                    // A null key is not passed to TryGetValue, which would throw
                    // ArgumentNullException for it.
                    if (key != null)
                    {
                        ModMetadataCache.TryGetValue(key, out value);
                    }

                    return value;
                }

                /// <summary>
                /// Finds the first managed mod with the given id that belongs to the given playset.
                /// Playset keys are stored as strings, so playset 5 is looked up as "5".
                /// </summary>
                public Mods.Mod GetModInPlayset(int modId, int playsetId)
                {
                    lock (CacheLock)
                    {
                        foreach (var modMetadata in ModMetadataCache.Values)
                        {
                            // Only id and playset are compared, so if several cached versions of
                            // one mod are in the same playset, dictionary order decides which one
                            // is returned.
                            if (modMetadata.id == modId && modMetadata.playsets.ContainsKey(playsetId.ToString()))
                            {
                                return MetadataToMod(modMetadata);
                            }
                        }

                        return null;
                    }
                }
                #endregion

                #region Disk IO
                /// <summary>
                /// Writes metadata as JSON to the mod's folder inside the Subscribed or
                /// WorkInProgress mods path. It takes no lock itself and is only called from Add
                /// and Update while they hold CacheLock.
                /// </summary>
                private FileIO.FileIOStatus WriteModMetadataToDisk(_ModMetadata metadata)
                {
                    // The folder is found from the same id, version and guid that make up the
                    // cache key, so the file path and the cache key always refer to the same mod.
                    string modFolderName = GetModFolderName(metadata.id, metadata.version, TryGetGuidIfUnpublishedMod(metadata));

                    if (modFolderName == null)
                    {
                        return new FileIO.FileIOStatus
                        {
                            Success = false,
                            ErrorCode = FileIO.DiskIOError.FileNotFound,
                            Message = "Could not get folder"
                        };
                    }

                    // Here the type string is compared to the enum name directly, while other
                    // methods use Mods.GetLocalType. A missing local block or any other value
                    // writes to the Subscribed folder.
                    var localType = metadata.local != null && metadata.local.type == Mods.LocalType.WorkInProgress.ToString() ? Mods.LocalType.WorkInProgress : Mods.LocalType.Subscribed;

                    var modFilePath = InternalContext.FileIO.GetModsPath(Path.Combine(modFolderName, ModMetadataFilename), localType);

                    return InternalContext.FileIO.WriteJSON(modFilePath, metadata);
                }

                /// <summary>
                /// Returns the mod name as its guid for work-in-progress mods; for any other mod,
                /// or when the local block is missing, it returns defaultRetVal, which is null
                /// unless a value is given.
                /// </summary>
                private string TryGetGuidIfUnpublishedMod(_ModMetadata metadata, string defaultRetVal = null)
                {
                    if (metadata.local == null || Mods.GetLocalType(metadata.local.type) != Mods.LocalType.WorkInProgress)
                    {
                        return defaultRetVal;
                    }

                    // For an unpublished mod the name is its identity, because its id and version
                    // are not unique.
                    return metadata.name;
                }
                #endregion

                /// <summary>
                /// Shape of the mod metadata JSON file; property names are lower case to match the
                /// stored keys.
                /// </summary>
                private class _ModMetadata
                {
                    public int id { get; set; }
                    public string version { get; set; }
                    public string name { get; set; }
                    public string displayName { get; set; }
                    public string shortDescription { get; set; }
                    public string longDescription { get; set; }
                    public string size { get; set; }
                    public string latestUpdate { get; set; }
                    /// <summary>
                    /// Keyed by playset id as a decimal string, with the enabled flag and
                    /// activation order for each playset.
                    /// </summary>
                    public Dictionary<string, _ModPlaysetData> playsets { get; set; }
                    public _LocalData local { get; set; }
                }

                /// <summary>
                /// A mod's state inside one playset: whether it is enabled and its place in the
                /// activation order.
                /// </summary>
                private class _ModPlaysetData
                {
                    public bool enabled { get; set; }
                    public int activationOrder { get; set; }
                }
                /// <summary>
                /// Local file details of a mod; type holds a Mods.LocalType name as text, which
                /// decides the mod folder and whether name acts as guid.
                /// </summary>
                private class _LocalData
                {
                    public string contentFilename { get; set; }
                    public string thumbnailFilename { get; set; }
                    /// <summary>
                    /// Read through Mods.GetLocalType in most places but compared to the enum name
                    /// directly in WriteModMetadataToDisk.
                    /// </summary>
                    public string type { get; set; }
                    public List<string> screenshotFilenames { get; set; }
                }
            }
            #region Helper Functions
            /// <summary>
            /// Downloads a mod's content file to relativePath, reporting through downloadTransfer
            /// when one is given. A mod already present in the Subscribed folder is reported as
            /// successful without downloading.
            /// </summary>
            private async Task<Result> DownloadContent(Mods.ModDetails modDetails, PRILALIO.Network.TransferStatus downloadTransfer, string relativePath, string fileExtension, FlowData flowData = null)
            {
                // A new FlowData is made from the caller's, and it is what gets passed to the log
                // and to the network calls.
                var _flowData = new FlowData(flowData);

                Log($"Mods.DownloadContent", LogLevel.L0_Info, _flowData);

                // The download URL is fetched before the local check below, so a failed request
                // fails the call even when the mod is already installed.
                var downloadUrlResult = await GetDownloadUrl(modDetails.RepositoryPath, _flowData);

                // The failure status is set on the transfer and the URL result is cast to a plain
                // Result, so the caller sees the same error.
                if (!downloadUrlResult.Success)
                {
                    if (downloadTransfer != null)
                    {
                        downloadTransfer.State = ETransferState.Failed;
                    }

                    return CastResult<Result>(downloadUrlResult);
                }

                string localFilename = relativePath;

                // A temporary download path is turned back into the final mod name so the
                // already-installed check looks at the real folder.
                if (localFilename.Contains(TemporaryFolderPrefix))
                {
                    // The prefix is cut by length from the start and then every trailing
                    // underscore is trimmed. For example, if the prefix were "tmp_", then
                    // "tmp_mymod__" would become "mymod".
                    localFilename = localFilename.Substring(TemporaryFolderPrefix.Length).TrimEnd('_');
                }

                // If the final path exists, nothing is downloaded, and the transfer is still
                // marked successful so callers waiting on it can go on.
                if (InternalContext.FileIO.PathExists(InternalContext.FileIO.GetModsPath(localFilename, Mods.LocalType.Subscribed)))
                {
                    if (downloadTransfer != null)
                    {
                        downloadTransfer.State = ETransferState.Successful;
                    }

                    return new Result
                    {
                        Success = true
                    };
                }

                // The remote path is the resolved base URL, then the mod version, then "complete",
                // then the content file name made from the mod name and extension.
                string remoteUrl = $"{downloadUrlResult.Url}/{modDetails.Version}/complete/{GetModContentFileName(modDetails.Name, fileExtension)}";
                            
                // The download is written to the original relativePath, which may include the
                // temporary prefix, not to the name checked above.
                var downloadResult = await PerformDownload(remoteUrl, relativePath, downloadTransfer, _flowData);

                return downloadResult;
            }
            #endregion

            //  API request/response types
            #region Meta Api
            private static partial class _Response
            {
                /// <summary>
                /// Body returned when a download URL is asked for: prepend and append surround the
                /// content path, and ttl is kept as text.
                /// </summary>
                public class _GetDownloadUrl : _defaultHTTPBody
                {
                    public string prepend { get; set; }
                    public string append { get; set; }
                    public string ttl { get; set; }
                }

                /// <summary>
                /// List of games with their content extension, name and tags.
                /// </summary>
                public class _GetGameData : _defaultHTTPBody
                {
                    public List<_Game> games { get; set; }

                    public class _Game
                    {
                        public string extension { get; set; }
                        public string name { get; set; }
                        public List<string> tags { get; set; }
                    }
                }
            }

            private static partial class _Result
            {
                /// <summary>
                /// Result that carries the resolved download base URL used by DownloadContent.
                /// </summary>
                public class DownloadUrl : Result
                {
                    public string Url { get; set; }
                }
            }
            #endregion

            #region Mod Api
            private static partial class _Request
            {
                /// <summary>
                /// One mod id with its place in an activation order.
                /// </summary>
                public class _ModOrderPair
                {
                    public int id { get; set; }
                    public int order { get; set; }
                }

                /// <summary>
                /// Request that sets the activation order of the mods in one activation set.
                /// </summary>
                public class _ActivationOrder
                {
                    public int activationSetId { get; set; }
                    public _ModOrderPair[] mods { get; set; }
                }

                /// <summary>
                /// Request that resets the order of one activation set for a named game.
                /// </summary>
                public class _ResetActivationOrder
                {
                    public int activationSetId { get; set; }
                    public string gameName { get; set; }
                }
            }

            private static partial class _Response
            {
                /// <summary>
                /// Returned activation order; it nests its own id/order pair type, separate from
                /// the request one.
                /// </summary>
                public class _ActivationOrder : _defaultHTTPBody
                {
                    public int activationSetId { get; set; }
                    public _ModOrderPair[] mods { get; set; }

                    public class _ModOrderPair
                    {
                        public int id { get; set; }
                        public int order { get; set; }
                    }
                }

                /// <summary>
                /// Reset result with the set, the game and the order that now applies.
                /// </summary>
                public class _ResetActivationOrder : _defaultHTTPBody
                {
                    public int activationSetId { get; set; }
                    public string gameName { get; set; }
                    public _ModOrderPair[] mods { get; set; }

                    public class _ModOrderPair
                    {
                        public int id { get; set; }
                        public int order { get; set; }
                    }
                }
            }
            #endregion

            #region Dependencies Api
            private static partial class _Response
            {
                /// <summary>
                /// Dependencies of a mod, each with its activation order, size in bytes, install
                /// flag and state text.
                /// </summary>
                public class _Dependencies : _defaultHTTPBody
                {
                    public _Dependency[] mods { get; set; }
                    
                    public class _Dependency
                    {
                        public int modId { get; set; }
                        public string displayName { get; set; }
                        public int activationOrder { get; set; }
                        public ulong size { get; set; }
                        public bool installed { get; set; }
                        public string state { get; set; }
                    }
                }

                /// <summary>
                /// Mods that can be offered as dependencies, as id and name only.
                /// </summary>
                public class _DependencyCandidates : _defaultHTTPBody
                {
                    public _Dependency[] mods { get; set; }

                    public class _Dependency
                    {
                        public int id { get; set; }
                        public string name { get; set; }
                    }
                }
            }

            private static partial class _Request
            {
                /// <summary>
                /// Dependency candidate query; the fields are nullable so a value can be left unset
                /// instead of sending zero.
                /// </summary>
                public class _DependencyCandidates
                {
                    public int? modId;
                    public string searchString;
                    public int? amount;
                }
            }
            #endregion

            #region Publish Api
            private static partial class _Request
            {
                /// <summary>
                /// A dependency given as a type string and a value string.
                /// </summary>
                public class _PublishDependency
                {
                    public string type;
                    public string value;
                }

                /// <summary>
                /// Everything sent when publishing a new mod, including content, thumbnail and
                /// screenshot file names and its dependencies.
                /// </summary>
                public class _Publish
                {
                    public string modName;
                    public string displayName;
                    public string gameName;
                    public string os;
                    public string arch;
                    public string recommendedGameVersion;
                    public string shortDescription;
                    public string longDescription;
                    public string[] tags;
                    public string contentFileName;
                    public string thumbnail;
                    public string[] screenshotNames;
                    public string backgroundColor;
                    public _PublishDependency[] dependencies;
                    public string forumLink;
                }

                /// <summary>
                /// Publishing a new version of an existing mod; screenshots are sent as lists to
                /// add and remove, with a changelog entry.
                /// </summary>
                public class _PublishUpdate
                {
                    public string modId;
                    public string os;
                    public string arch;
                    public string recommendedGameVersion;
                    public string shortDescription;
                    public string longDescription;
                    public string[] tags;
                    public string contentFileName;
                    public string thumbnail;
                    public string[] screenshotsToAdd;
                    public string[] screenshotsToRemove;
                    public string backgroundColor;
                    public _PublishDependency[] dependencies;
                    public string changelogEntry;
                    public string forumLink;
                }
            }

            private static partial class _Response
            {
                /// <summary>
                /// Gives back the id the service assigned to a newly published mod.
                /// </summary>
                public class _Publish : _defaultHTTPBody
                {
                    public int modId { get; set; }
                }

                /// <summary>
                /// Gives back the new version number and state of an updated mod.
                /// </summary>
                public class _PublishUpdate : _defaultHTTPBody
                {
                    public int modVersion { get; set; }
                    public string state { get; set; }
                }
            }
            #endregion

            #region Rate Api
            private static partial class _Request
            {
                /// <summary>
                /// User rating sent for a mod.
                /// </summary>
                public class _UserRating
                {
                    public int rating;
                }
            }
            
            private static partial class _Response
            {
                /// <summary>
                /// Rating value returned by the service.
                /// </summary>
                public class _Rating : _defaultHTTPBody
                {
                    public int rating { get; set; }
                }
            }
            #endregion

            #region Report Api
            private static partial class _Request
            {
                /// <summary>
                /// Report about a mod, with reason and free-text description.
                /// </summary>
                public class _Report
                {
                    public string modId;
                    public string reason;
                    public string description;
                }
            }
            #endregion

            #region Search Api
            private static partial class _Request
            {
                /// <summary>
                /// Search filters. Nullable members let paging, scope and activation-set filters
                /// stay unset when not used.
                /// </summary>
                public class _Search
                {
                    public string[] osList;
                    public string arch;
                    public string[] gameNames;
                    public string searchQuery;
                    public string author;
                    public string requiredVersion;
                    public string[] tags;
                    public int? page;
                    public int? pageSize;
                    public string sortBy;
                    public string orderBy;
                    public bool? onlyModsByMe;
                    public bool? onlyInstalled;
                    public int? activationSetId;
                    public bool? includeDependants;
                    public string[] states;
                }
            }

            private static partial class _Result
            {
                /// <summary>
                /// Result of downloading a mod's files: content, thumbnail and screenshot file
                /// names.
                /// </summary>
                public class Download : Result
                {
                    public string ContentFilename { get; set; }
                    public string ThumbnailFilename { get; set; }
                    public List<string> ScreenshotsFilenames { get; set; }

                    /// <summary>
                    /// Screenshot names start as an empty list, so callers can add to it without a
                    /// null check; the single file names start as null until set.
                    /// </summary>
                    public Download()
                    {
                        this.ContentFilename = null;
                        this.ThumbnailFilename = null;
                        this.ScreenshotsFilenames = new List<string>();
                    }
                }
                public partial class ListSubscribed : Result
                {
                    public List<Mods.Mod> Mods { get; set; } 
                }
            }

            private static partial class _Response
            {
                /// <summary>
                /// Full mod details as returned by the service. Ids and versions are strings, and
                /// rating and subscriptions are integers.
                /// </summary>
                public class _Details
                {
                    public string modId { get; set; }
                    public string name { get; set; }
                    public string game { get; set; }
                    public string os { get; set; }
                    public string arch { get; set; }
                    public string displayName { get; set; }
                    public string shortDescription { get; set; }
                    public string longDescription { get; set; }
                    public string displayImagePath { get; set; }
                    public string repositoryPath { get; set; }
                    public string author { get; set; }
                    public string requiredVersion { get; set; }
                    public string modVersion { get; set; }
                    public List<string> tags { get; set; }
                    public List<_Screenshot> screenshots { get; set; }
                    public string background { get; set; }
                    public List<_Requirement> requirements { get; set; }
                    public List<_Change> changelog { get; set; }
                    public int rating { get; set; }
                    public int ratingsTotal { get; set; }
                    /// <summary>
                    /// Free-form key/value data attached to the mod.
                    /// </summary>
                    public Dictionary<string,string> metadata { get; set; }
                    public string state { get; set; }
                    public _Actions actions { get; set; }
                    /// <summary>
                    /// Activation sets the mod is installed in, each with its installed and
                    /// preferred version and enabled flag.
                    /// </summary>
                    public List<_Playset> installedActivationSets { get; set; }
                    public string forumLink { get; set; }
                    public int subscriptions { get; set; }

                    public class _Screenshot
                    {
                        public string image { get; set; }
                        public string thumbnail { get; set; }
                    }

                    public class _Requirement
                    {
                        public string id { get; set; }
                        public string productType { get; set; }
                        public string name { get; set; }
                    }

                    public class _Change
                    {
                        public string modVersion { get; set; }
                        public string released { get; set; }
                        public string details { get; set; }
                        public ulong size { get; set; }
                    }

                    public class _Actions
                    {
                        public bool canEdit { get; set; }
                        public bool canInstall { get; set; }
                        public bool canEnable { get; set; }
                        public bool canRate { get; set; }
                        public bool canUpload { get; set; }
                        public bool canDownload { get; set; }
                        public bool canViewDisabled { get; set; }
                        public bool canSelectVersion { get; set; }
                        public bool canReorder { get; set; }
                        public bool activationSets { get; set; }
                    }

                    public class _Playset
                    {
                        public int id { get; set; }
                        public string installed { get; set; }
                        public string preferredVersion { get; set; }
                        public bool enabled { get; set; }
                    }
                }

                /// <summary>
                /// Wraps a single _Details in the response body.
                /// </summary>
                public class _DetailsFilter : _defaultHTTPBody
                {
                    public _Details modDetail { get; set; }
                }

                /// <summary>
                /// One page of search results, along with the total number of matches across all
                /// pages.
                /// </summary>
                public class _Search : _defaultHTTPBody
                {
                    public _Mod[] mods { get; set; }
                    public int totalCount { get; set; }

                    public class _Mod
                    {
                        public string modId { get; set; }
                        public string name { get; set; }
                        public string os { get; set; }
                        public string arch { get; set; }
                        public string game { get; set; }
                        public string displayName { get; set; }
                        public string shortDescription { get; set; }
                        public string displayImagePath { get; set; }
                        public string repositoryPath { get; set; }
                        public string author { get; set; }
                        public string requiredVersion { get; set; }
                        public string modVersion { get; set; }
                        public string[] tags { get; set; }
                        public int rating { get; set; }
                        public int ratingsTotal { get; set; }
                        public Dictionary<string,string> metadata { get; set; }
                        public string installed { get; set; }
                        public string preferredVersion { get; set; }
                        public bool enabled { get; set; }
                        public _Dependant[] dependants { get; set; }
                        public string state { get; set; }

                        public class _Dependant
                        {
                            public string modId { get; set; }
                            public string displayName { get; set; }
                            public bool installed { get; set; }
                            public string state { get; set; }
                        }
                    }
                }

                /// <summary>
                /// The user's subscribed mods, each tied to an activation set with its order and
                /// preferred and latest versions.
                /// </summary>
                public class _Subscribed : _defaultHTTPBody
                {
                    public _Mod[] mods { get; set; }

                    public class _Mod
                    {
                        public string modId { get; set; }
                        public string state { get; set; }
                        public bool enabled { get; set; }
                        public string installed { get; set; }
                        public string displayName { get; set; }
                        public string displayImagePath { get; set; }
                        public string name { get; set; }
                        public string shortDescription { get; set; }
                        public string latestVersion { get; set; }
                        public string requiredVersion { get; set; }
                        /// <summary>
                        /// The activation set this subscription entry belongs to.
                        /// </summary>
                        public int activationSetId { get; set; }
                        public string activationSetName { get; set; }
                        public Dictionary<string,string> metadata { get; set; }
                        public int activationOrder { get; set; }
                        public string preferredVersion { get; set; }
                        public string latestUpdate { get; set; }
                    }
                }

                /// <summary>
                /// One available mod version with its creation time as text and its size in bytes.
                /// </summary>
                public class _Version
                {
                    public string id { get; set; }
                    public string created { get; set; }
                    public ulong size { get; set; }
                }

                /// <summary>
                /// All versions available for a mod.
                /// </summary>
                public class _ModVersion : _defaultHTTPBody
                {
                    public List<_Version> modVersions { get; set; }
                }
            }
            #endregion

            #region Unpublish Api
            private static partial class _Request
            {
                /// <summary>
                /// Request to unpublish a mod, identified by its id as a string.
                /// </summary>
                public class _Unpublish
                {
                    public string modId;
                }
            }
            #endregion
        }
    }
}
