/*
 * Keeps the locally cached subscribed mods and the remote installed-mods service in step. Sync
 * sets a lock-guarded flag through SetSync and then either pushes local state upstream or pulls
 * the remote list downstream. It clears that flag in a finally block, then removes stray folders
 * from the subscribed directory and refreshes the unmanaged cache. Downstream work merges the rows
 * from GetAllSubscribed into cached Mod entries, refreshes details and images for stale entries
 * and caches newly seen mods; upstream work unsubscribes remote mods missing locally and pushes
 * enable state and activation order for playset 0. InternalCache converts between Mod objects and
 * on-disk metadata records and builds folder names and cache keys.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.Network.HTTP;
using System.IO;
using static PRILALIO.SDK.FileIO;
using static PRILALIO.SDK.Mods;

namespace PRILALIO
{
    public static partial class SDK
    {
        /// <summary>
        /// A service encapsulates a set of methods and variables that relate to tasks
        /// that can be perform.
        /// The InternalService is specifically for services that are only used internally
        /// by the SDK, such as logging or other internal tasks. SDK users should never interact
        /// directly with the variables and methods defined in an InternalService.
        /// </summary>
        private partial class InternalMods : InternalService
        {
            /// <summary>
            /// Removes folders, in the subscribed directory, of mods that have the specified modId
            /// This method will update the cache, removing unecessary references 
            /// </summary>
            /// <param name="modId">The mod id to look for when removing mods</param>
            /// <param name="playsetId">If set playset will only be affected</param>
            /// <returns>A FileIOStatus status containg result</returns>
            private FileIOStatus CleanSubscribedMod(int modId, int? playsetId = null)
            {
                // The ListDirectories status is the starting return value, so when no folder
                // matches the mod id, the caller gets the listing result back unchanged.
                List<string> dirList = new List<string>();
                FileIOStatus ioCurrent = InternalContext.FileIO.ListDirectories(InternalContext.FileIO.GetModsPath(LocalType: LocalType.Subscribed), out dirList);

                foreach (string file in dirList)
                {
                    // Only the last path segment is matched, so the absolute path of the
                    // subscribed root cannot produce a false match.
                    string folderName = Path.GetFileName(file);
                    // The trailing underscore keeps ids from matching by prefix: for modId 12, the
                    // folder "12_3" matches but "123_3" does not. A folder with a prefix in front
                    // of the id, such as a temporary folder, never matches.
                    if (folderName.StartsWith(modId.ToString() + "_"))
                    {
                        string version = null;
                        string[] split = folderName.Split('_');
                        // Exactly two parts are required, so "12_3" gives version "3", while
                        // "12_3_x" is logged and left on disk.
                        if (split.Length == 2)
                        {
                            version = split[1];
                        }
                        else
                        {
                            Log($"Skipped deleting folder {folderName} due to invalid subscribed folder name", LogLevel.L1_Debug);
                            continue;
                        }

                        // The cache entry is looked up by id and the version taken from the folder
                        // name, so each version folder of the mod is judged on its own metadata.
                        Mod mod = Cache.Get(modId, version);
                        bool skipDelete = false;
                        // Without a playset id, the playset checks are skipped and the folder is
                        // always removed from the cache and deleted, even when no metadata was
                        // found.
                        if (playsetId.HasValue)
                        {
                            if (mod == null)
                            {
                                // With a playset id but no metadata, there is no way to tell which
                                // other playsets still use this version, so the folder is kept
                                // rather than deleted.
                                Log($"Could not find metadata to determine playsets, skipped deleting folder: {folderName}", LogLevel.L1_Debug);
                                continue;
                            }
                            else if (mod.Playsets.Find((x) => x.PlaysetId != playsetId.Value) != null)
                            {
                                // the mod will be part of another playset even after this change
                                skipDelete = true;
                            }
                        }

                        // For example, a mod in playsets 0 and 3 that is cleaned for playset 0
                        // keeps its folder; only the playset 0 entry is passed to Cache.Update,
                        // and only if the mod actually had that playset.
                        if (skipDelete)
                        {
                            // only remove mod from playset
                            if (mod.Playsets.Find((x) => x.PlaysetId == playsetId.Value) != null)
                            {
                                ioCurrent = Cache.Update(mod, new List<int>() { playsetId.Value });
                            }
                            Log($"Removed playset from metadata, but skipped deleting folder {folderName} since version exist in at least one other playset", LogLevel.L0_Info);
                        }
                        else
                        {
                            // The cache entry is removed before the folder is deleted, and the
                            // folder is deleted only when the cache removal succeeded, so a failed
                            // removal leaves both the cache entry and the files in place.
                            ioCurrent = Cache.Remove(modId, version);
                            if (ioCurrent.Success == true)
                            {
                                InternalContext.FileIO.DeleteDirectory(file, true);
                            }
                        }
                    }
                }

                // When several folders match, the returned status is the one from the last cache
                // operation, and earlier results are overwritten.
                return ioCurrent;
            }

            /// <summary>
            /// Records a subscription for the mod on the remote service as a POST to
            /// mods/installed, with the version and activation set id as optional path parameters;
            /// a playset id that is not set is passed as null.
            /// </summary>
            private async Task<Result> MarkAsSubscribed(int modId, string version = null, int? playsetId = null, FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log($"Mods.MarkAsSubscribed", LogLevel.L0_Info, flowData);

                Response response = await Request(flowData)
                    .SetRestMethod(RESTMethod.POST)
                    .SetPath("mods/installed")
                    .AddParameterToPath("modId", modId.ToString())
                    .AddParameterToPath("version", version)
                    .AddParameterToPath("activationSetId", playsetId.HasValue ? playsetId.ToString() : null)
                    .SetAuthHeader()
                    .Send();

                // The parsed response is turned straight into a plain Result; no data from the
                // body is used.
                return Parse(response, flowData, true)
                    .GetResultObject();
            }

            /// <summary>
            /// The reverse of MarkAsSubscribed: a DELETE on mods/installed for the mod, optionally
            /// limited to one activation set. It returns a not-logged-in result without sending a
            /// request when no user is logged in.
            /// </summary>
            private async Task<Result> MarkAsUnsubscribed(int modId, int? playsetId = null, FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log($"Mods.MarkAsUnsubscribed", LogLevel.L0_Info, flowData);

                if (InternalContext.LoggedIn == false)
                {
                    return NotLoggedIn<Result>("unsubscribe from a mod");
                }

                Response response = await Request(flowData)
                    .SetRestMethod(RESTMethod.DELETE)
                    .SetPath("mods/installed")
                    .AddParameterToPath("modId", modId.ToString())
                    .AddParameterToPath("activationSetId", playsetId.HasValue ? playsetId.ToString() : null)
                    .SetAuthHeader()
                    .Send();

                return Parse(response, flowData, true)
                    .GetResultObject();
            }

            /// <summary>
            /// Fetches every installed row for the current game namespace and platform and folds
            /// them into one Mod per id and version pair, each carrying all of the playsets it
            /// appears in.
            /// </summary>
            private async Task<_Result.ListSubscribed> GetAllSubscribed(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log($"Mods.GetAllSubscribed", LogLevel.L1_Debug, flowData);

                if (InternalContext.LoggedIn == false)
                {
                    return NotLoggedIn<_Result.ListSubscribed>("get all subscribed");
                }

                Response response = await Request(flowData)
                    .SetRestMethod(RESTMethod.GET)
                    .SetPath("mods/installed")
                    .AddParameterToPath("game", InternalContext.Namespace)
                    .AddParameterToPath("os", GetModsPlatform())
                    .AddParameterToPath("arch", "Any")
                    .SetAuthHeader()
                    .Send();

                // The parser gives both the raw response body and a result object whose Success
                // and Error fields already reflect the HTTP outcome.
                _PRILALIOResponseParser<_Response._Subscribed> responseParser = Parse<_Response._Subscribed>(response, flowData, true);
                _Response._Subscribed result = responseParser.ParseResponse();
                _Result.ListSubscribed returnResult = responseParser.GetResultObject<_Result.ListSubscribed>();
                // The list is created before the null check, so callers always get a non-null Mods
                // list, which is empty when the response had no mods.
                returnResult.Mods = new List<Mod>();

                if (result.mods == null)
                {
                    return returnResult;
                }

                foreach (var mod in result.mods)
                {
                    int modId = ParseModId(mod.modId);

                    // The service sends one row per mod version and activation set, so a repeat of
                    // a pair already seen only adds a playset. For example, rows for mod 5 version
                    // "2" in sets 0 and 3 give one Mod with two Playsets. The lookup is a linear
                    // scan, so the merge is quadratic in the number of rows.
                    Mod findMod = returnResult.Mods.Find(x => x.ModId == modId && x.Version == mod.preferredVersion);
                    if (findMod != null)
                    {
                        // add against a playset
                        Playset playset = new Playset();
                        playset.PlaysetId = mod.activationSetId;
                        playset.Name = mod.activationSetName ?? "";
                        playset.ModIsEnabled = mod.enabled;
                        playset.ActivationOrder = mod.activationOrder;

                        // An installed date that cannot be parsed gives a null SubscribedDate
                        // instead of failing the whole listing.
                        if (DateTime.TryParse(mod.installed, out DateTime playsetSubscribedDate))
                        {
                            playset.SubscribedDate = playsetSubscribedDate;
                        }
                        else
                        {
                            playset.SubscribedDate = null;
                        }

                        findMod.Playsets.Add(playset);
                    }
                    else
                    {
                        // new mod entry
                        Mod modEntry = new Mod();
                        // Mod-level fields such as name, state and size are taken only from the
                        // first row seen for a pair; later rows for the same pair contribute only
                        // playset data.
                        modEntry.ModId = modId;
                        modEntry.Name = mod.name;
                        modEntry.DisplayName = mod.displayName;
                        modEntry.ShortDescription = mod.shortDescription;
                        modEntry.RequiredGameVersion = mod.requiredVersion;

                        modEntry.Version = mod.preferredVersion;
                        modEntry.LatestVersion = mod.latestVersion;
                        modEntry.ThumbnailPath = mod.displayImagePath;
                        modEntry.LatestUpdate = ParseDateTime(mod.latestUpdate, "Mods.GetAllSubscribed", "latestUpdate", flowData);
                        modEntry.State = Mods.GetModState(mod.state);
                        // Size is read from the row's metadata field through ParseSizeInMemory;
                        // the mod id is passed along with it.
                        modEntry.Size = ParseSizeInMemory(mod.metadata, modId, flowData);

                        modEntry.Playsets = new List<Playset>();

                        // add against a playset
                        Playset playset = new Playset();
                        playset.PlaysetId = mod.activationSetId;
                        playset.Name = mod.activationSetName ?? "";
                        playset.ModIsEnabled = mod.enabled;
                        playset.ActivationOrder = mod.activationOrder;

                        if (DateTime.TryParse(mod.installed, out DateTime playsetSubscribedDate))
                        {
                            playset.SubscribedDate = playsetSubscribedDate;
                        }
                        else
                        {
                            playset.SubscribedDate = null;
                        }

                        modEntry.Playsets.Add(playset);

                        returnResult.Mods.Add(modEntry);
                    }
                }

                return returnResult;
            }

            /// <summary>
            /// Checks if the local cache contains mods that have not yet been synched with the remote mods service
            /// </summary>
            /// <returns>bool inidicating if there are changes</returns>
            public bool HasLocalChanges(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);

                Log($"Mods.HasLocalChanges", LogLevel.L1_Debug, flowData);

                // This only reads the flag kept by the mod cache; it does no comparison against
                // the remote service here.
                return InternalContext.Cache.Mods.HasLocalChanges;
            }

            /// <summary>
            /// Runs a full mods sync. Any direction other than Upstream pulls downstream. Default
            /// refuses to run while local changes are pending, so the caller must choose a
            /// direction explicitly.
            /// </summary>
            public async Task<Result> Sync(SyncDirection syncDirection = SyncDirection.Default, FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log($"Mods.Sync", LogLevel.L1_Debug, flowData);

                if (InternalContext.LoggedIn == false)
                {
                    return NotLoggedIn("sync mods");
                }

                // The PromptNeeded error tells the caller to ask the user. Passing
                // SyncDirection.Upstream pushes the offline changes; any other non-default value
                // discards them through a downstream sync.
                if (syncDirection == SyncDirection.Default && InternalContext.Cache.Mods.HasLocalChanges == true)
                {
                    return new Result()
                    {
                        Success = false,
                        Error = new Error(SDK.Error.Mods.PromptNeeded, "There has been local changes while the user was offline, prompt the user to decide if an upstream sync should be done")
                    };
                }

                // SetSync fails while another sync or any per-mod operation is running, and
                // nothing has been changed at that point, so its result is returned as is.
                Result setSyncResult = SetSync();
                if (setSyncResult.Success == false)
                {
                    return setSyncResult;
                }

                Result result = new Result();
                FileIOStatus fileIOStatus;
                FileIOStatus ioStateus;
                // The finally block clears the sync flag even if a step throws. Without it, every
                // later sync and mod operation would be refused. If an exception escapes, the
                // status checks below are never reached.
                try
                {
                    if (syncDirection == SyncDirection.Upstream)
                    {
                        result = await UpstreamSync(flowData);
                    }
                    else
                    {
                        result = await DownstreamSync(flowData);
                    }

                    // Folder cleanup and the unmanaged cache refresh run even when the sync itself
                    // returned a failure, so the disk is still tidied after a partial sync.
                    fileIOStatus = CleanSubscribedModsFolder(flowData);
                    ioStateus = Cache.UpdateUnmanagedCache();
                }
                finally
                {
                    // we just performed a sync - there can not be any changes
                    UnsetSync();
                }

                // A cleanup failure is reported ahead of an unmanaged cache failure, and either
                // one replaces the sync result, so a failed sync followed by a failed cleanup
                // reports only the cleanup error.
                if (!fileIOStatus.Success)
                {
                    Enum error = SDK.FileIO.ConvertInternalFileError(fileIOStatus.ErrorCode);
                    return new Result()
                    {
                        Success = false,
                        Error = new Error(error, "Clean subscribed mods failed", fileIOStatus.Message)
                    };
                }
                else if (!ioStateus.Success)
                {
                    Enum error = SDK.FileIO.ConvertInternalFileError(ioStateus.ErrorCode);
                    return new Result()
                    {
                        Success = false,
                        Error = new Error(error, "Update unmanaged cache failed", ioStateus.Message)
                    };
                }
                else
                {
                    return result;
                }
            }

            /// <summary>
            /// Makes the local cache match the remote subscription list. Cached entries missing or
            /// unusable remotely are cleaned, and the rest are updated in place. Each matched
            /// remote entry is taken off the list, so the entries left over are new subscriptions
            /// to cache.
            /// </summary>
            private async Task<Result> DownstreamSync(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log($"Mods.DownstreamSync", LogLevel.L0_Info, flowData);

                _Result.ListSubscribed remoteList = await GetAllSubscribed(flowData);

                // Nothing is changed locally when the remote list cannot be fetched.
                if (!remoteList.Success)
                {
                    return remoteList;
                }

                // Only managed mods are considered here; unmanaged mods are refreshed separately
                // by Sync.
                List<Mod> cachedList = Cache.GetManaged();
                FileIOStatus fileIOStatus;

                foreach (Mod cachedMod in cachedList)
                {
                    // Work-in-progress mods are skipped; only subscribed mods and entries without
                    // local data are compared with the remote list.
                    if (cachedMod.LocalData == null || cachedMod.LocalData.LocalType == Mods.LocalType.Subscribed)
                    {
                        // no updates needed, find in remote list
                        Mod remoteMod = remoteList.Mods.Find(x => x.ModId == cachedMod.ModId && x.Version == cachedMod.Version);
                        if (remoteMod == null)
                        {
                            // The mod is no longer subscribed remotely, so its folders are cleaned
                            // with playset 0. A version still used by another cached playset keeps
                            // its files and only drops playset 0. The result of the cleanup is not
                            // checked.
                            CleanSubscribedMod(cachedMod.ModId, 0);
                            continue;
                        }

                        // On Xbox, a mod whose remote state is not Success is cleaned locally. It
                        // is also taken off the remote list so the caching loop at the end does
                        // not pick it up again.
                        if (InternalContext.Platform == Platform.Xbox && remoteMod.State != ModState.Success)
                        {
                            // exclude mod in Error (must be downloaded outside of the game for xbox)
                            CleanSubscribedMod(cachedMod.ModId, 0);

                            // remove from remote list to avoid caching it
                            remoteList.Mods.Remove(remoteMod);
                            continue;
                        }

                        // check which playsets this subscribed mod is applicaple for

                        foreach (Playset remotePlayset in remoteMod.Playsets)
                        {
                            // Remote playsets are merged in: missing ones are added, and existing
                            // ones take the remote order and enabled flag. A cached playset that
                            // the remote no longer lists is kept.
                            Playset findPlayset = cachedMod.Playsets.Find(x => x.PlaysetId == remotePlayset.PlaysetId);
                            if (findPlayset == null)
                            {
                                cachedMod.Playsets.Add(remotePlayset);
                            }
                            else
                            {
                                findPlayset.ActivationOrder = remotePlayset.ActivationOrder;
                                findPlayset.ModIsEnabled = remotePlayset.ModIsEnabled;
                            }
                        }

                        // check if we should update mod meta data 
                        if (remoteMod.LatestUpdate.HasValue)
                        {
                            // Metadata is refreshed only when the remote mod has an update time
                            // that is later than the cached one, or when the cached mod has none.
                            bool cachedIsUpToDate = false;

                            if (cachedMod.LatestUpdate.HasValue)
                            {
                                DateTime dt = cachedMod.LatestUpdate.Value;
                                // CompareTo returns zero or more when the cached time equals or is
                                // later than the remote time, so equal timestamps also skip the
                                // download.
                                if (dt.CompareTo(remoteMod.LatestUpdate.Value) >= 0)
                                {
                                    // cached mod is newer than remote mod, skipping any downloads
                                    cachedIsUpToDate = true;
                                }
                            }

                            if (!cachedIsUpToDate)
                            {
                                // assuming platform is windows, osx or linux
                                Mods.Result.GetDetails getDetailsResult = await GetDetails(remoteMod.ModId, platform: GetModsPlatform());
                                if (!getDetailsResult.Success)
                                {
                                    // A failed details request ends the whole sync early, so the
                                    // local-changes flag is not cleared and the cache is not saved
                                    // to disk.
                                    return getDetailsResult;
                                }

                                // update the mod data that is diffrent from what we recived with getAllSubscribed
                                cachedMod.DisplayName = getDetailsResult.Mod.DisplayName;
                                cachedMod.ShortDescription = getDetailsResult.Mod.ShortDescription;
                                cachedMod.LongDescription = getDetailsResult.Mod.LongDescription;
                                cachedMod.Size = getDetailsResult.Mod.Size;
                                // The remote update time is stored only after details have
                                // arrived, so a failed request leaves the entry stale and it is
                                // retried on the next sync.
                                cachedMod.LatestUpdate = remoteMod.LatestUpdate;

                                _Result.Download downloadResult = await DownloadAllImages(getDetailsResult.Mod, flowData: flowData);
                                if (downloadResult.Success)
                                {
                                    // Image file names are recorded only for mods that have local
                                    // data; for an entry without it, the downloaded names are
                                    // dropped.
                                    if (cachedMod.LocalData != null)
                                    {
                                        cachedMod.LocalData.ThumbnailFilename = downloadResult.ThumbnailFilename;
                                        cachedMod.LocalData.ScreenshotsFilenames = downloadResult.ScreenshotsFilenames;
                                    }
                                }
                                else
                                {
                                    return downloadResult;
                                }

                                // Move files from download folder to correct folder
                                List<string> filePaths = new List<string>();
                                // The download goes to a temporary folder named after the mod and
                                // version. Its files are moved into the permanent "modId_version"
                                // folder, replacing any file that has the same name.
                                string tempModFolder = InternalContext.FileIO.GetModsPath(Cache.GetModFolderName(getDetailsResult.Mod.ModId, getDetailsResult.Mod.Version, tempFolder: true), LocalType.Subscribed);
                                if (InternalContext.FileIO.ListFiles(tempModFolder, out filePaths).Success)
                                {
                                    foreach (string file in filePaths)
                                    {
                                        string moveToPath = InternalContext.FileIO.GetModsPath(Path.Combine(Cache.GetModFolderName(getDetailsResult.Mod.ModId, getDetailsResult.Mod.Version), Path.GetFileName(file)), LocalType.Subscribed);
                                        // An existing target is deleted first so the move does not
                                        // collide with an older copy; a failed delete or move is
                                        // only logged and the loop goes on.
                                        if (InternalContext.FileIO.PathExists(moveToPath))
                                        {
                                            fileIOStatus = InternalContext.FileIO.Delete(moveToPath);
                                            if (!fileIOStatus.Success)
                                            {
                                                Log(fileIOStatus.Message, LogLevel.L2_Warning);
                                            }
                                        }

                                        fileIOStatus = InternalContext.FileIO.Move(file, moveToPath);
                                        if (!fileIOStatus.Success)
                                        {
                                            Log(fileIOStatus.Message, LogLevel.L2_Warning);
                                        }
                                    }
                                }

                                // Delete unnessasary files
                                filePaths = new List<string>();
                                // The second pass trims the mod folder down to the metadata file,
                                // the content file, the current thumbnail and the current
                                // screenshots, which removes images left over from the previous
                                // version of the details.
                                if (cachedMod.LocalData != null && InternalContext.FileIO.ListFiles(cachedMod.LocalData.FolderAbsolutePath, out filePaths).Success)
                                {
                                    foreach (string file in filePaths)
                                    {
                                        string filename = Path.GetFileName(file);
                                        if (filename != InternalCache.ModMetadataFilename
                                            && filename != cachedMod.LocalData.ContentFilename
                                            && filename != cachedMod.LocalData.ThumbnailFilename
                                            && cachedMod.LocalData.ScreenshotsFilenames.Contains(filename) == false)
                                        {
                                            // Delete file
                                            fileIOStatus = InternalContext.FileIO.Delete(file);
                                            if (!fileIOStatus.Success)
                                            {
                                                Log(fileIOStatus.Message, LogLevel.L2_Warning);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The cache is updated for every matched mod, including those whose
                        // metadata was already current, so merged playset changes are always
                        // written; a failure is only logged.
                        if (!Cache.Update(cachedMod).Success)
                        {
                            Log($"Failed to update mod with modId {cachedMod.ModId}", LogLevel.L2_Warning);
                        }

                        // Removing the matched entry leaves only remote mods without a cached
                        // counterpart for the loop below.
                        remoteList.Mods.Remove(remoteMod);
                    }
                }

                // The existence check runs against the whole managed list, so a remote mod whose
                // id and version are already cached as work in progress is not cached a second
                // time.
                foreach (Mod remoteMod in remoteList.Mods)
                {
                    // only cache new remote mods that are ready and not already cached
                    if (remoteMod.State == ModState.Success && !cachedList.Exists(x => x.ModId == remoteMod.ModId && x.Version == remoteMod.Version))
                    {
                        // new remote mod
                        Result cacheSubscribedModResult = await CacheSubscribedMod(remoteMod.ModId, remoteMod.Version);
                        // A failed caching ends the sync, and the mods still left in the list are
                        // not processed.
                        if (!cacheSubscribedModResult.Success)
                        {
                            return cacheSubscribedModResult;
                        }
                    }
                }

                // important that we do the cleanup process in this order
                InternalContext.Cache.Mods.SetHasLocalChanges(false);

                fileIOStatus = InternalContext.Cache.Mods.SaveCacheToDisk();
                if (!fileIOStatus.Success)
                {
                    Enum error = SDK.FileIO.ConvertInternalFileError(fileIOStatus.ErrorCode);
                    return new Result()
                    {
                        Success = false,
                        Error = new Error(error, "Save changes to disk failed", fileIOStatus.Message)
                    };
                }

                return new Result()
                {
                    Success = true,
                };
            }

            /// <summary>
            /// Pushes local subscription state to the remote service for playset 0. Individual
            /// remote failures do not stop the loop; they leave the local-changes flag set so a
            /// later sync can retry.
            /// </summary>
            private async Task<Result> UpstreamSync(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log($"Mods.UpstreamSync", LogLevel.L0_Info, flowData);

                bool syncFail = false;

                // A mod that has been removed from the local metadata should be removed remote cache as well
                _Result.ListSubscribed getAllSubscribedResult = await GetAllSubscribed(flowData);
                // When the remote list cannot be fetched, the unsubscribe pass is skipped without
                // setting syncFail, and only the enable state and activation order are pushed.
                if (getAllSubscribedResult.Success)
                {
                    foreach (Mod mod in getAllSubscribedResult.Mods)
                    {
                        Mod cachedMod = Cache.Get(mod.ModId, mod.Version);
                        if (cachedMod == null)
                        {
                            // A remote mod with no cache entry for its id and version was removed
                            // locally while offline, so it is unsubscribed remotely for playset 0.
                            Result unsubResult = await MarkAsUnsubscribed(mod.ModId, 0, flowData);
                            if (!unsubResult.Success)
                            {
                                syncFail = true;
                            }
                        }
                    }
                }

                List<Mod> cachedList = Cache.GetManaged();
                List<ModActivation> activationOrder = new List<ModActivation>();

                // Subscribe/Unsubscribe
                foreach (Mod mod in cachedList)
                {
                    if (mod.LocalData == null || mod.LocalData.LocalType == Mods.LocalType.Subscribed)
                    {
                        // Only playset 0 is pushed. A mod without a playset 0 entry gets no enable
                        // call and is left out of the activation order.
                        Playset playset = mod.Playsets.Find(x => x.PlaysetId == 0);
                        if (playset != null)
                        {
                            activationOrder.Add(new ModActivation() { ModId = mod.ModId, ActivationOrder = playset.ActivationOrder });
                        }
                        else
                        {
                            continue;
                        }

                        if (playset.ModIsEnabled)
                        {
                            Result markAsEnabledResult = await MarkAsEnabled(mod.ModId, playset.PlaysetId, flowData);
                            if (!markAsEnabledResult.Success)
                            {
                                syncFail = true;
                            }
                        }
                        else
                        {
                            Result markAsDisabledResult = await MarkAsDisabled(mod.ModId, playset.PlaysetId, flowData);
                            if (!markAsDisabledResult.Success)
                            {
                                syncFail = true;
                            }
                        }
                    }
                }

                // The activation order is sent as one request for every collected mod after all
                // enable calls; an empty list is still sent.
                Result setActivationOrderResult = await PerformSetActivationOrder(activationOrder, 0, flowData);
                if (!setActivationOrderResult.Success)
                {
                    syncFail = true;
                }

                // The flag is set to the failure state and not simply cleared, so any failed
                // remote call keeps the changes pending, and HasLocalChanges stays true for the
                // next default sync.
                InternalContext.Cache.Mods.SetHasLocalChanges(syncFail);
                FileIOStatus fileIOStatus = InternalContext.Cache.Mods.SaveCacheToDisk();
                if (!fileIOStatus.Success)
                {
                    Enum error = SDK.FileIO.ConvertInternalFileError(fileIOStatus.ErrorCode);
                    return new Result()
                    {
                        Success = false,
                        Error = new Error(error, "Save changes to disk failed", fileIOStatus.Message)
                    };
                }

                return new Result()
                {
                    Success = true,
                };
            }

            /// <summary>
            /// Removes files that are no longer part of the subscribed or wip folder 
            /// </summary>
            /// <param name="flowData"></param>
            /// <returns></returns>
            private FileIOStatus CleanSubscribedModsFolder(FlowData flowData = null)
            {
                // Deletes every folder in the subscribed directory whose name does not have the
                // form "integer_integer…" or that has no metadata file, and then deletes every
                // loose file directly under that directory.
                flowData = new FlowData(flowData);
                Log($"Mods.CleanSubscribedModsFolder", LogLevel.L0_Info, flowData);

                List<string> dirList = new List<string>();
                FileIOStatus ioCurrent = InternalContext.FileIO.ListDirectories(InternalContext.FileIO.GetModsPath(LocalType: LocalType.Subscribed), out dirList);

                // Without a directory listing, nothing is deleted and the listing status is
                // returned.
                if (!ioCurrent.Success)
                {
                    return ioCurrent;
                }

                foreach (string folderPath in dirList)
                {
                    string folderName = (new DirectoryInfo(folderPath)).Name;

                    string[] split = folderName.Split('_');
                    // At least two parts are required, and both the first and second must parse as
                    // integers. For example, "12_3" is checked further, while "12_beta" and "tmp"
                    // are deleted. Extra parts are ignored, so "12_3_x" is treated like a normal
                    // folder.
                    if (split.Length < 2 || !Int32.TryParse(split[0], out int modId) || !Int32.TryParse(split[1], out int version))
                    {
                        ioCurrent = InternalContext.FileIO.DeleteDirectory(folderPath, true);
                        if (!ioCurrent.Success)
                        {
                            Log(ioCurrent.Message, LogLevel.L2_Warning);
                        }
                    }
                    else
                    {
                        string metaDataFilename = Path.Combine(folderPath, InternalCache.ModMetadataFilename);
                        // A folder without a metadata file is not tracked by the cache, so it is
                        // deleted along with its contents.
                        if (!InternalContext.FileIO.PathExists(metaDataFilename))
                        {
                            ioCurrent = InternalContext.FileIO.DeleteDirectory(folderPath, true);
                            if (!ioCurrent.Success)
                            {
                                Log(ioCurrent.Message, LogLevel.L2_Warning);
                            }
                        }
                    }
                }

                // delete files that should not be in the subscribed folder
                List<string> filePathList = new List<string>();
                // ListFiles on the root finds files lying directly in the subscribed directory;
                // none of them belong to a mod folder, so each is deleted.
                ioCurrent = InternalContext.FileIO.ListFiles(InternalContext.FileIO.GetModsPath(LocalType: LocalType.Subscribed), out filePathList);

                if (!ioCurrent.Success)
                {
                    return ioCurrent;
                }

                foreach (string filePath in filePathList)
                {
                    ioCurrent = InternalContext.FileIO.Delete(filePath);
                    if (!ioCurrent.Success)
                    {
                        Log(ioCurrent.Message, LogLevel.L2_Warning);
                    }
                }

                // Failed deletions are only logged, and the returned status is the last operation
                // performed: a failed final deletion is reported even when the earlier ones
                // succeeded, and an earlier failure is hidden by a later success.
                return ioCurrent;
            }

            /// <summary>
            /// Number of per-mod operations currently running. It is static, so it is shared by
            /// every instance, and it is changed only under SyncLock.
            /// </summary>
            private static int ProcessCounter { get; set; }
            /// <summary>
            /// True while a sync is running. It is static and shared in the same way, and set and
            /// cleared only under SyncLock.
            /// </summary>
            private static bool IsSyncing { get; set; }

            public bool IsSyncOngoing(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);

                // The flag is read without taking SyncLock.
                return IsSyncing;
            }

            public int GetModProcessCount(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);

                return ProcessCounter;
            }

            /// <summary> Marks that a mods sync is starting </summary>
            public Result SetSync()
            {
                // The check and the set happen under one lock, so two callers cannot both see no
                // sync and both start one.
                lock (SyncLock)
                {
                    if (IsSyncing == true)
                    {
                        return new Result()
                        {
                            Success = false,
                            Error = new Error(SDK.Error.Mods.SyncOngoing, "A mods sync is already ongoing")
                        };
                    }
                    else if (ProcessCounter > 0)
                    {
                        return new Result()
                        {
                            Success = false,
                            Error = new Error(SDK.Error.Mods.OperationsOngoing, "There are other mod operations that are ongoing")
                        };
                    }

                    IsSyncing = true;
                }

                return new Result()
                {
                    Success = true,
                };
            }

            /// <summary> Marks that the mods sync is finished </summary>
            public Result UnsetSync()
            {
                lock (SyncLock)
                {
                    // Clearing an already-cleared flag is a no-op, so this always succeeds and may
                    // be called from the finally in Sync without checking state.
                    if (IsSyncing == true)
                    {
                        IsSyncing = false;
                    }
                }

                return new Result()
                {
                    Success = true,
                };
            }

            /// <summary> Marks that action should be taken on a mod </summary>
            public Result SetModProcessCount()
            {
                // Each successful call must be matched by one UnsetModProcessCount; otherwise the
                // counter stays above zero and SetSync refuses every later sync.
                lock (SyncLock)
                {
                    if (IsSyncing == true)
                    {
                        return new Result()
                        {
                            Success = false,
                            Error = new Error(SDK.Error.Mods.SyncOngoing, "A mods sync is already ongoing")
                        };
                    }

                    ProcessCounter++;
                }

                return new Result()
                {
                    Success = true,
                };
            }

            /// <summary> Marks that action is finished on a mod </summary>
            public Result UnsetModProcessCount()
            {
                lock (SyncLock)
                {
                    // The counter never goes below zero, so an extra unset call is ignored instead
                    // of letting a later SetSync run while an operation is still counted.
                    if (ProcessCounter > 0)
                    {
                        ProcessCounter--;
                    }
                }

                return new Result()
                {
                    Success = true,
                };
            }

            #region Service Methods.Version

            /// <summary>
            /// Lists the versions of a mod through a GET on mods/versions. Unlike the
            /// installed-mods calls, this request is sent without an auth header.
            /// </summary>
            public async Task<Mods.Result.GetVersions> GetVersions(int modId, FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log($"Mods.GetVersions", LogLevel.L1_Debug, flowData);

                Response response = await Request(flowData)
                  .SetRestMethod(RESTMethod.GET)
                  .SetPath("mods/versions")
                  .AddParameterToPath("modId", modId.ToString())
                  .Send();

                _PRILALIOResponseParser<_Response._ModVersion> responseParser = Parse<_Response._ModVersion>(response, flowData, true);
                _Response._ModVersion result = responseParser.ParseResponse();
                Mods.Result.GetVersions returnResult = responseParser.GetResultObject<Mods.Result.GetVersions>();

                // A failed request or a body without a version list returns the parser's result as
                // is, with Versions left unset.
                if (!returnResult.Success
                    || result.modVersions == null)
                {
                    return returnResult;
                }

                // An empty list is treated as the mod not existing, so a NotFound.NoMod error is
                // returned instead of an empty success.
                if (result.modVersions.Count == 0)
                {
                    return new Mods.Result.GetVersions()
                    {
                        Success = false,
                        Error = new Error(Error.NotFound.NoMod, string.Format(Culture, "The mod id {0} does not exist", modId), "")
                    };
                }

                // collect the data
                returnResult.Versions = new List<Mods.Result.ModVersion>();
                foreach (var version in result.modVersions)
                {
                    // Creation dates go through ParseDateTime with the field name, so a value that
                    // cannot be parsed is handled there instead of failing the listing.
                    returnResult.Versions.Add(new Mods.Result.ModVersion()
                    {
                        Id = version.id,
                        Size = version.size,
                        CreatedDate = ParseDateTime(version.created, "Mods.GetVersions", "version.created", flowData),
                    });
                }

                return returnResult;
            }

            #endregion

            private partial class InternalCache
            {
                /// <summary>
                /// The context gives access to FileIO and logging for all folder and path helpers
                /// of the cache.
                /// </summary>
                private SDK.InternalContext InternalContext;
                public InternalCache(SDK.InternalContext internalContext)
                {
                    this.InternalContext = internalContext;

                    // Both collections are created before Init runs, so anything Init calls finds
                    // them allocated.
                    ModMetadataCache = new Dictionary<string, _ModMetadata>();
                    UnmanagedCache = new List<Mod>();

                    Init();
                }

                /// <summary>
                /// The presence of this file marks a folder as managed. CleanSubscribedModsFolder
                /// deletes folders without it, and DownstreamSync never trims it from a mod folder.
                /// </summary>
                public const string ModMetadataFilename = "mod.json";
                /// <summary>
                /// Separates id and version in cache keys, so mod 12 version "3" has the key
                /// "12:3".
                /// </summary>
                private const char ModIdVersionCacheKeyDelimiter = ':';

                /// <summary>
                /// Builds a Mod from a stored metadata record. A size that cannot be parsed becomes
                /// 0, an update time that cannot be parsed becomes null, and playset keys that are
                /// not integers are skipped.
                /// </summary>
                private Mod MetadataToMod(_ModMetadata metadata)
                {
                    Mod mod = new Mod()
                    {
                        ModId = metadata.id,
                        Version = metadata.version,
                        Name = metadata.name,
                        DisplayName = metadata.displayName,
                        ShortDescription = metadata.shortDescription,
                        LongDescription = metadata.longDescription,
                        Playsets = new List<Playset>(),
                    };

                    if (UInt64.TryParse(metadata.size, out ulong size))
                    {
                        mod.Size = size;
                    }
                    else
                    {
                        mod.Size = 0;
                    }

                    if (DateTime.TryParse(metadata.latestUpdate, out DateTime latestUpdate))
                    {
                        mod.LatestUpdate = latestUpdate;
                    }
                    else
                    {
                        mod.LatestUpdate = null;
                    }


                    if (metadata.local != null)
                    {
                        mod.LocalData = new LocalData()
                        {
                            FolderAbsolutePath = GetAbsoluteFilePathFromMetaData(metadata),
                            ContentFilename = metadata.local.contentFilename,
                            ThumbnailFilename = metadata.local.thumbnailFilename,
                            ScreenshotsFilenames = metadata.local.screenshotFilenames,
                            LocalType = Mods.GetLocalType(metadata.local.type)
                        };
                    }

                    if (metadata.playsets != null)
                    {
                        foreach (KeyValuePair<string, _ModPlaysetData> pair in metadata.playsets)
                        {
                            if (Int32.TryParse(pair.Key, out int key))
                            {
                                mod.Playsets.Add(new Playset()
                                {
                                    PlaysetId = key,
                                    ModIsEnabled = pair.Value.enabled,
                                    ActivationOrder = pair.Value.activationOrder
                                });
                            }
                        }
                    }

                    return mod;
                }

                /// <summary>
                /// The reverse of MetadataToMod. A null LatestUpdate is written as an empty string
                /// by the nullable's ToString, which fails to parse on the way back and so returns
                /// as null.
                /// </summary>
                private _ModMetadata ModToMetadata(Mod mod)
                {
                    _ModMetadata metadata = new _ModMetadata()
                    {
                        id = mod.ModId,
                        version = mod.Version,
                        name = mod.Name,
                        displayName = mod.DisplayName,
                        shortDescription = mod.ShortDescription,
                        longDescription = mod.LongDescription,
                        size = mod.Size.ToString(),
                        latestUpdate = mod.LatestUpdate.ToString(),
                        playsets = new Dictionary<string, _ModPlaysetData>()
                    };

                    if (mod.LocalData != null)
                    {
                        metadata.local = new _LocalData()
                        {
                            contentFilename = mod.LocalData.ContentFilename,
                            thumbnailFilename = mod.LocalData.ThumbnailFilename,
                            screenshotFilenames = mod.LocalData.ScreenshotsFilenames,
                            type = Mods.GetLocalType(mod.LocalData.LocalType)
                        };
                    }

                    if (mod.Playsets != null)
                    {
                        foreach (Playset playset in mod.Playsets)
                        {
                            // Playset ids become string keys of the dictionary. Dictionary.Add
                            // throws if a mod has two playsets with the same id.
                            metadata.playsets.Add(
                                playset.PlaysetId.ToString(),
                                new _ModPlaysetData()
                                {
                                    enabled = playset.ModIsEnabled,
                                    activationOrder = playset.ActivationOrder
                                });
                        }
                    }

                    return metadata;
                }

                /// <summary>
                /// Dictionary of all about all subscribed and works in progress
                /// </summary>
                private Dictionary<string, _ModMetadata> ModMetadataCache { get; set; }
                // Key description: "modId:Version"

                /// <summary> Folder name of a mod: the work in progress guid if set, otherwise "modId_version" </summary>
                public string GetModFolderName(int modId, string version, string workInProgressGuid = null, bool tempFolder = false)
                {
                    // A guid takes priority over id and version, so work-in-progress folders are
                    // named only by their guid.
                    if (!String.IsNullOrWhiteSpace(workInProgressGuid))
                    {
                        return workInProgressGuid;
                    }

                    // Without a guid, an id of zero or less or a blank version makes no valid
                    // name, so null is returned and a warning is logged; callers must handle null.
                    if (modId <= 0 || String.IsNullOrWhiteSpace(version))
                    {
                        InternalContext.Log($"GetModFolderName was called with invalid values modId={modId} version={version} wipGuid={workInProgressGuid}!", LogLevel.L2_Warning);
                        return null;
                    }

                    // For example, modId 12 and version "3" give "12_3", or TemporaryFolderPrefix
                    // followed by "_12_3" for the temporary download folder.
                    string folderName = $"{ modId.ToString() }_{ version }";

                    if (tempFolder)
                    {
                        folderName = $"{ TemporaryFolderPrefix }_{ folderName }";
                    }

                    return folderName;
                }

                /// <summary> Acts as a key in cache (the cache is a dictionary). Either the work in progress guid or both mod id and version must be set - the guid is used if it is set</summary> 
                private string GetModCacheKey(int modId, string version, string workInProgressGuid = null)
                {
                    // The same precedence as GetModFolderName applies: a guid is used as the key,
                    // otherwise id and version are required, and invalid input returns null with a
                    // warning.
                    if (!String.IsNullOrWhiteSpace(workInProgressGuid))
                    {
                        return workInProgressGuid;
                    }

                    if (modId <= 0 || String.IsNullOrWhiteSpace(version))
                    {
                        InternalContext.Log($"GetModCacheKey was called with invalid values modId={modId} version={version} wipGuid={workInProgressGuid}!", LogLevel.L2_Warning);
                        return null;
                    }

                    return $"{modId.ToString()}{ModIdVersionCacheKeyDelimiter}{version}";
                }

                private string GetAbsoluteFilePathFromMetaData(_ModMetadata metadata)
                {
                    // Only an explicit work-in-progress type selects the work-in-progress folder;
                    // missing local data or any other type resolves to the subscribed folder.
                    LocalType localType = (metadata.local != null && Mods.GetLocalType(metadata.local.type) == LocalType.WorkInProgress)
                        ? LocalType.WorkInProgress
                        : LocalType.Subscribed;

                    // For work-in-progress mods, the metadata name is passed as the guid argument,
                    // so the folder is named by that value; subscribed mods use "modId_version".
                    string folderName = (localType == LocalType.WorkInProgress)
                        ? GetModFolderName(metadata.id, metadata.version, metadata.name, false)
                        : GetModFolderName(metadata.id, metadata.version, null, false);

                    // An invalid id or version gives no folder name, so LocalData ends up with a
                    // null FolderAbsolutePath instead of a broken path.
                    if (folderName == null)
                    {
                        return null;
                    }

                    return InternalContext.FileIO.GetModsPath(folderName, localType);
                }

                private void Init()
                {
                    // The subscribed and work-in-progress directories are created before
                    // UpdateManagedCache runs, and the unmanaged directory before
                    // UpdateUnmanagedCache, so each refresh has its directory in place.
                    InternalContext.FileIO.CreateDirectory(InternalContext.FileIO.GetModsPath("", LocalType.Subscribed));
                    InternalContext.FileIO.CreateDirectory(InternalContext.FileIO.GetModsPath("", LocalType.WorkInProgress));

                    UpdateManagedCache();

                    InternalContext.FileIO.CreateDirectory(InternalContext.FileIO.GetModsPath("", LocalType.Unmanaged));
                    UpdateUnmanagedCache();
                }

                /// <summary>
                /// Holds the mods found outside the managed folders; Sync refreshes it through
                /// UpdateUnmanagedCache after every sync.
                /// </summary>
                private List<Mod> UnmanagedCache { get; set; }
            }
        }
    }
}
