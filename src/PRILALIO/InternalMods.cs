/*
 * Handles mod operations for a playset by talking to a remote service and keeping a local mod
 * cache in step with it. For activation order and enabling, the server is asked to make the change
 * first, and the cached mod entries are then updated. If the server call fails but cached mods
 * changed, the cache is flagged as holding local changes and saved to disk, and the caller is told
 * the call succeeded. Downloading writes a mod's content file, thumbnail and screenshots into a
 * temporary folder, then replaces the mod's real folder with it. Writes to any one file are
 * serialized through a per-path disk lock.
 */
namespace PRILALIO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Threading.Tasks;

    public static partial class SDK
    {
        private partial class InternalMods : InternalService
        {
            #region Service methods

            #region Set activation order

            /// <summary>
            /// Sets the activation order of the given mods in a playset.
            /// </summary>
            public async Task<Result> SetActivationOrder(List<Mods.Mod> modOrderList, int? playsetId = null, FlowData flowData = null)
            {
                // A FlowData built from the caller's value goes with each log entry and request in
                // this call.
                var fd = new FlowData(flowData);
                Log("Mods.SetActivationOrder", LogLevel.L1_Debug, fd);

                // A null playset id means playset 0, and that id is passed explicitly to the
                // overload below.
                var setId = playsetId ?? 0;
                var modActivationOrderList = new List<Mods.ModActivation>();
                if (modOrderList != null)
                {
                    foreach (var mod in modOrderList)
                    {
                        // Each mod's order comes from its own entry for the target playset; for
                        // example, a mod 5 whose playset 0 entry has order 3 becomes { ModId 5,
                        // ActivationOrder 3 }.
                        modActivationOrderList.Add(new Mods.ModActivation { ModId = mod.ModId, ActivationOrder = mod.Playsets.Find(x => x.PlaysetId == setId).ActivationOrder });
                    }
                }

                // Validation, the server request and the cache update all happen in the
                // ModActivation overload.
                return await SetActivationOrder(modActivationOrderList, setId);
            }

            /// <summary>
            /// Sets the activation order of the given mods in a playset.
            /// </summary>
            public async Task<Result> SetActivationOrder(List<Mods.ModActivation> modActivationOrderList, int? playsetId = null, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                Log("Mods.SetActivationOrder", LogLevel.L1_Debug, fd);

                var setId = playsetId ?? 0;
                // One negative order rejects the whole list before anything is sent. A null list
                // passes this check and goes to the server as an empty mods array.
                if (modActivationOrderList != null && modActivationOrderList.Exists(x => x.ActivationOrder < 0))
                {
                    return new Mods.Result.ResetActivationOrder { Success = false, Error = new Error(Error.InvalidInput.InvalidFormat, "mods: Must be an array in the format [{id: number, order: number}]") };
                }
                // The server is updated first, and its outcome decides which list drives the cache
                // update below.
                var setActivationOrderResult = await this.PerformSetActivationOrder(modActivationOrderList, setId);

                // The caller's own list is the fallback, used when the server call or the
                // subscription listing fails.
                var activationOrderList = modActivationOrderList;
                if (setActivationOrderResult.Success)
                {
                    // After a successful server update, the cache is refreshed from the orders in
                    // the subscribed-mod listing rather than from the request. This picks up
                    // orders of mods that the request did not name.
                    var listSubscribedResult = await GetAllSubscribed(fd);
                    if (listSubscribedResult.Success)
                    {
                        activationOrderList = new List<Mods.ModActivation>();
                        foreach (var mod in listSubscribedResult.Mods)
                        {
                            // Subscribed mods that do not belong to the target playset are left
                            // out.
                            if (mod.Playsets.Exists(x => x.PlaysetId == setId))
                            {
                                activationOrderList.Add(new Mods.ModActivation { ModId = mod.ModId, ActivationOrder = mod.Playsets.Find(x => x.PlaysetId == setId).ActivationOrder });
                            }
                        }
                    }
                }

                bool hasChanges = false;
                var updatedModList = new List<Mods.Mod>();
                foreach (var order in activationOrderList)
                {
                    // Only the list rebuilt from the subscribed listing can reach this branch,
                    // because the caller's list was checked above. It aborts before any cache
                    // write, even though the server was already updated.
                    if (order.ActivationOrder < 0)
                    {
                        return new Mods.Result.ResetActivationOrder { Success = false, Error = new Error(Error.InvalidInput.InvalidFormat, "mods: Must be an array in the format [{id: number, order: number}]") };
                    }
                    // Only mods the cache already holds in this playset are changed. Unknown ids
                    // are skipped, and hasChanges records whether at least one mod matched.
                    var mod = Cache.GetModInPlayset(order.ModId, setId);
                    if (mod != null)
                    {
                        hasChanges = true;
                        mod.Playsets.Find(x => x.PlaysetId == setId).ActivationOrder = order.ActivationOrder;
                        updatedModList.Add(mod);
                    }
                }

                // Cache writes are held back until the whole list has been validated, so a
                // negative order found part way through leaves the cache untouched.
                foreach (var mod in updatedModList)
                {
                    // A failed write for one mod is logged, and the remaining mods are still
                    // written.
                    var cacheUpdateStatus = Cache.Update(mod);
                    if (!cacheUpdateStatus.Success)
                    {
                        Log($"Failed to update modId {mod.ModId}", LogLevel.L2_Warning);
                    }
                }

                if (!setActivationOrderResult.Success)
                {
                    // When the server rejected or missed the change, the local edits are made to
                    // persist. The cache is flagged as having local changes and saved to disk, and
                    // the original server failure is returned only if that save fails.
                    if (hasChanges)
                    {
                        InternalContext.Cache.Mods.SetHasLocalChanges(true);
                        var localStatus = InternalContext.Cache.Mods.SaveCacheToDisk();
                        if (!localStatus.Success)
                        {
                            Log(localStatus.Message, LogLevel.L2_Warning);
                            return setActivationOrderResult;
                        }
                    }
                    // This point is reached when the save succeeded or when no cached mod matched.
                    // In both cases the server failure is cleared and the caller sees success.
                    setActivationOrderResult.Success = true;
                    setActivationOrderResult.Error = null;
                }


                return setActivationOrderResult;
            }

            /// <summary>
            /// Sends the order list to the server as one request. It needs a logged-in session and
            /// reports only success or error, with no body parsed.
            /// </summary>
            private async Task<Result> PerformSetActivationOrder(List<Mods.ModActivation> modActivationOrderList, int playsetId, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                Log("Mods.PerformSetActivationOrder", LogLevel.L1_Debug, fd);

                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn<Mods.Result.ResetActivationOrder>("set activation order");
                }

                // Each ModActivation becomes an id/order pair in the request; a null list produces
                // an empty array.
                var modOrderPairList = new List<_Request._ModOrderPair>();
                if (modActivationOrderList != null)
                {
                    foreach (var modActivationOrder in modActivationOrderList)
                    {
                        modOrderPairList.Add(new _Request._ModOrderPair { id = modActivationOrder.ModId, order = modActivationOrder.ActivationOrder });
                    }
                }

                // The playset id travels as activationSetId alongside the pairs.
                var activationOrder = new _Request._ActivationOrder { activationSetId = playsetId, mods = modOrderPairList.ToArray() };
                var response = await Request(fd)
                    .SetRestMethod(Network.HTTP.RESTMethod.POST)
                    .SetPath("mods/setOrder")
                    .SetAuthHeader()
                    .SetBody(activationOrder)
                    .Send();

                // Only the status and error information of the response are turned into the
                // result.
                return Parse(response, fd).GetResultObject();
            }

            /// <summary>
            /// Reset the activation order for all mods in a playset.
            /// </summary>
            public async Task<Mods.Result.ResetActivationOrder> ResetActivationOrder(int? playsetId = null, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                Log("Mods.ResetActivationOrder", LogLevel.L1_Debug, fd);

                // Resetting needs a logged-in session; without one, the not-logged-in result is
                // returned and nothing is sent.
                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn<Mods.Result.ResetActivationOrder>("reset activation order");
                }

                var setId = playsetId ?? 0;
                // The reset is scoped by playset id and by the game namespace from the context.
                var resetActivationOrder = new _Request._ResetActivationOrder { activationSetId = setId, gameName = InternalContext.Namespace };

                var response = await Request(fd)
                    .SetRestMethod(Network.HTTP.RESTMethod.POST)
                    .SetPath("mods/resetOrder")
                    .SetAuthHeader()
                    .SetBody(resetActivationOrder)
                    .Send();

                // The body is parsed before the success check, so the mods array is at hand once
                // the result is known to be a success.
                var parser = Parse<_Response._ResetActivationOrder>(response, fd);
                var resetActivationOrderResponse = parser.ParseResponse();

                var result = parser.GetResultObject<Mods.Result.ResetActivationOrder>();
                if (!result.Success)
                {
                    // On failure the cache is left as it was.
                    return result;
                }


                // OrderList reports the orders the server assigned. Each mod the cache holds in
                // this playset also gets its cached order overwritten.
                result.OrderList = new List<Mods.ModActivation>();
                foreach (var modOrder in resetActivationOrderResponse.mods)
                {
                    result.OrderList.Add(new Mods.ModActivation { ModId = modOrder.id, ActivationOrder = modOrder.order });
                    // Mods that the server returned but the cache does not hold still appear in
                    // OrderList, but no cache write is made for them.
                    var mod = Cache.GetModInPlayset(modOrder.id, setId);
                    if (mod != null)
                    {
                        mod.Playsets.Find(x => x.PlaysetId == setId).ActivationOrder = modOrder.order;
                        // A failed cache write is logged, and the remaining mods are still
                        // processed.
                        var cacheUpdateStatus = Cache.Update(mod);
                        if (!cacheUpdateStatus.Success)
                        {
                            Log($"Failed to update modId {mod.ModId}", LogLevel.L2_Warning);
                        }
                    }
                }

                // Sorting ascending by order lists the mods in activation sequence; for example,
                // orders 2, 0, 1 come back as 0, 1, 2.
                result.OrderList.Sort((x, y) => x.ActivationOrder.CompareTo(y.ActivationOrder));
                return result;
            }
            #endregion

            #region Mod Dependencies

            /// <summary>
            /// Gets the details for all the mod dependencies and workshop items of a list of mods.
            /// </summary>
            public async Task<Mods.Result.ModDependencies> GetAllDependencies(List<int> mods, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                Log("Mods.GetDependencies", LogLevel.L1_Debug, fd);

                // The request body is just the array of mod ids whose dependencies are wanted.
                var response = await Request(fd)
                    .SetRestMethod(Network.HTTP.RESTMethod.POST)
                    .SetPath("mods/dependenciesDetails")
                    .SetAuthHeader()
                    .SetBody(mods.ToArray())
                    .Send();

                var parser = Parse<_Response._Dependencies>(response, fd);
                var dependenciesResponse = parser.ParseResponse();

                var result = parser.GetResultObject<Mods.Result.ModDependencies>();
                // A failed call, or one with no dependency entries, returns without filling
                // Dependencies.
                if (!result.Success || dependenciesResponse.mods == null || dependenciesResponse.mods.Length == 0)
                {
                    return result;
                }

                result.Dependencies = new List<Mods.Result.ModDependency>();
                foreach (var modDependency in dependenciesResponse.mods)
                {
                    // The server's installed flag becomes IsSubscribed, its state value is mapped
                    // through Mods.GetModState, and every entry is typed as a mod dependency.
                    result.Dependencies.Add(new Mods.Result.ModDependency
                    {
                        Id = modDependency.modId,
                        DisplayName = modDependency.displayName,
                        ActivationOrder = modDependency.activationOrder,
                        Size = modDependency.size,
                        IsSubscribed = modDependency.installed,
                        State = Mods.GetModState(modDependency.state),
                        Type = Mods.DependencyType.Mod
                    });
                }

                return result;
            }

            /// <summary>
            /// Gets the details for a list of possible dependencies for a mod.
            /// </summary>
            public async Task<Mods.Result.ModDependencies> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = null, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                Log("Mods.GetDependencyCandidates", LogLevel.L1_Debug, fd);

                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn<Mods.Result.ModDependencies>("get dependency candidates");
                }
                // The search text and amount are sent as given and may be null, which leaves the
                // filtering to the server.
                var dependencyCandidates = new _Request._DependencyCandidates { modId = modId, searchString = searchQuery, amount = amount };
                var response = await Request(fd)
                    .SetRestMethod(Network.HTTP.RESTMethod.POST)
                    .SetPath("mods/dependencies")
                    .SetAuthHeader()
                    .SetBody(dependencyCandidates)
                    .Send();

                var parser = Parse<_Response._DependencyCandidates>(response, fd);
                var dependencyCandidatesResponse = parser.ParseResponse();

                var result = parser.GetResultObject<Mods.Result.ModDependencies>();
                // A failed call, or one with no candidates, returns without filling Dependencies.
                if (!result.Success || dependencyCandidatesResponse.mods == null || dependencyCandidatesResponse.mods.Length == 0)
                {
                    return result;
                }

                result.Dependencies = new List<Mods.Result.ModDependency>();
                foreach (var modDependency in dependencyCandidatesResponse.mods)
                {
                    // Candidates carry only an id, a name and the mod type, with no size, state or
                    // subscription data.
                    result.Dependencies.Add(new Mods.Result.ModDependency
                    {
                        Id = modDependency.id,
                        DisplayName = modDependency.name,
                        Type = Mods.DependencyType.Mod
                    });
                }

                return result;
            }
            #endregion

            #region Mod Details

            /// <summary>
            /// Gets the details for a specific mod.
            /// </summary>
            public async Task<Mods.Result.GetDetails> GetDetails(int? modId = null, string os = null, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                Log("Mods.Details", LogLevel.L1_Debug, fd);

                // The architecture is always sent as "Any". A null modId is sent as "-1", and the
                // os parameter is passed as given.
                var requestObject = Request(fd)
                    .SetRestMethod(Network.HTTP.RESTMethod.GET)
                    .SetPath("mods")

                    .AddParameterToPath("os", os)
                    .AddParameterToPath("arch", "Any")
                    .AddParameterToPath("modId", modId.HasValue ? modId.ToString() : "-1");

                    // The auth header is added only for a logged-in session, so anonymous callers
                    // can still request details.
                    if (InternalContext.LoggedIn)
                    {
                        requestObject.SetAuthHeader();
                    }


                var response = await requestObject.Send();

                var parser = Parse<_Response._DetailsFilter>(response, fd);
                var detailResponse = parser.ParseResponse();

                var result = parser.GetResultObject<Mods.Result.GetDetails>();
                // A failed call, or a response without a mod detail, is returned as parsed.
                if (!result.Success || detailResponse.modDetail == null)
                {
                    return result;
                }


                // The server's mod id is parsed to a number, and a value of -1 is treated as a
                // failed parse.
                var interalModId = ParseModId(detailResponse.modDetail.modId);
                if (interalModId == -1)
                {
                    var requestResult = new Result();
                    requestResult.Success = false;
                    requestResult.Error = new Error(Error.InvalidNetworkResponse.UnexpectedResponseError, $"Mod ID is not a number");
                    // The plain Result carrying the error is converted to the GetDetails result
                    // type the method returns.
                    return CastResult<Mods.Result.GetDetails>(requestResult);
                }

                var mod = new Mods.ModDetails();
                mod.ModId = interalModId;
                mod.Name = detailResponse.modDetail.name;
                mod.DisplayName = detailResponse.modDetail.displayName;
                mod.ShortDescription = detailResponse.modDetail.shortDescription;
                mod.LongDescription = detailResponse.modDetail.longDescription;
                mod.RepositoryPath = detailResponse.modDetail.repositoryPath;
                mod.Author = detailResponse.modDetail.author;
                mod.RequiredGameVersion = detailResponse.modDetail.requiredVersion;
                mod.Version = detailResponse.modDetail.modVersion;
                mod.Background = detailResponse.modDetail.background;
                mod.Rating = detailResponse.modDetail.rating;
                mod.RatingsTotal = detailResponse.modDetail.ratingsTotal;
                mod.ForumLink = detailResponse.modDetail.forumLink;
                mod.State = Mods.GetModState(detailResponse.modDetail.state);
                mod.SubscriptionsTotal = detailResponse.modDetail.subscriptions;
                // Tags are copied only when the response has them; otherwise Tags stays unset.
                if (detailResponse.modDetail.tags != null)
                {
                    mod.Tags = new List<string>(detailResponse.modDetail.tags);
                }

                mod.Dependencies = new List<Mods.ModDependency>();
                foreach (var dependency in detailResponse.modDetail.requirements)
                {
                    // Dependency ids go through the same ParseModId as the mod's own id, and
                    // productType decides whether each entry is a mod or another kind of
                    // dependency.
                    mod.Dependencies.Add(new Mods.ModDependency
                    {
                        Id = ParseModId(dependency.id),
                        DisplayName = dependency.name,
                        Type = Mods.GetDependencyType(dependency.productType)
                    });
                }

                mod.Changelog = new List<Mods.ModDetails.Change>();
                foreach (var change in detailResponse.modDetail.changelog)
                {
                    mod.Changelog.Add(new Mods.ModDetails.Change
                    {
                        Version = change.modVersion,
                        ReleasedDate = ParseDateTime(change.released, "Mods.Details", "change.released", fd),
                        Details = change.details,
                        Size = change.size
                    });
                }

                // The size is derived from the detail's metadata, with the mod id and flow data
                // passed along.
                mod.Size = ParseSizeInMemory(detailResponse.modDetail.metadata, interalModId, fd);

                // The list is sized up front to the number of installed activation sets, each
                // becoming one Playset.
                mod.Playsets = new List<Mods.Playset>(detailResponse.modDetail.installedActivationSets.Count);
                foreach (var set in detailResponse.modDetail.installedActivationSets)
                {
                    mod.Playsets.Add(new Mods.Playset
                    {
                        PlaysetId = set.id,
                        SubscribedDate = ParseDateTime(set.installed, "Mods.Details", "set.installed", fd),
                        Version = set.preferredVersion,
                        ModIsEnabled = set.enabled
                    });
                }

                mod.ThumbnailPath = detailResponse.modDetail.displayImagePath;
                mod.Screenshots = new List<Mods.ModDetails.Screenshot>();
                foreach (var screenshot in detailResponse.modDetail.screenshots)
                {
                    mod.Screenshots.Add(new Mods.ModDetails.Screenshot
                    {
                        Image = screenshot.image,
                        Thumbnail = screenshot.thumbnail
                    });
                }

                // The server's permission flags are copied one to one; its activationSets value
                // becomes Playsets.
                mod.Actions = new Mods.ModDetails.ActionsAllowed
                {
                    Edit = detailResponse.modDetail.actions.canEdit,
                    Install = detailResponse.modDetail.actions.canInstall,
                    Enable = detailResponse.modDetail.actions.canEnable,
                    Rate = detailResponse.modDetail.actions.canRate,
                    Upload = detailResponse.modDetail.actions.canUpload,
                    Download = detailResponse.modDetail.actions.canDownload,
                    ViewDisabled = detailResponse.modDetail.actions.canViewDisabled,
                    SelectVersion = detailResponse.modDetail.actions.canSelectVersion,
                    Reorder = detailResponse.modDetail.actions.canReorder,
                    Playsets = detailResponse.modDetail.actions.activationSets
                };

                // LocalData stays null unless a cached copy of the mod is found for one of its
                // playsets' versions.
                mod.LocalData = null;
                if (mod.Playsets.Count > 0)
                {
                    foreach (var set in mod.Playsets)
                    {
                        // Playsets are tried in order, looking up the cache by mod id and that
                        // playset's preferred version. For example, with versions "1.0" and then
                        // "1.2" where only "1.2" is cached, the local data comes from the "1.2"
                        // copy.
                        var localMod = Cache.Get(mod.ModId, set.Version);
                        if (localMod != null)
                        {
                            mod.LocalData = new Mods.LocalData
                            {
                                LocalType = localMod.LocalData.LocalType,
                                FolderAbsolutePath = localMod.LocalData.FolderAbsolutePath,
                                ContentFilename = localMod.LocalData.ContentFilename,
                                ThumbnailFilename = localMod.LocalData.ThumbnailFilename,
                                ScreenshotsFilenames = localMod.LocalData.ScreenshotsFilenames
                            };
                            // The first cached match wins, and later playsets are not checked.
                            break;
                        }
                    }
                }

                result.Mod = mod;

                return result;
            }
            #endregion

            #region Subscribe



            /// <summary>
            /// Builds the content file name from the mod name: ("MyMod", "zip") gives "MyMod.zip",
            /// while a blank or whitespace extension gives just "MyMod".
            /// </summary>
            private string GetModContentFileName(string modName, string fileExtension)
            {
                if (string.IsNullOrWhiteSpace(fileExtension))
                {
                    return modName;
                }
                return $"{modName}.{fileExtension}";
            }

            private string GetModContentRelativePath(Mods.ModDetails modDetails, string fileExtension, bool tempFolder = false)
            {
                // The folder name depends on mod id and version, and the tempFolder flag picks the
                // temporary download folder instead of the final one.
                var modFolderName = Cache.GetModFolderName(modDetails.ModId, modDetails.Version, null, tempFolder);

                if (modDetails.Name != null && modFolderName != null)
                {
                    // Path.GetFileName keeps only the last segment of the built name, so a name
                    // such as "a/b" contributes just "b".
                    var contentFileName = Path.GetFileName(GetModContentFileName(modDetails.Name, fileExtension));
                    // Empty, "." and ".." names are refused with null, so the content path is
                    // always a file directly inside the mod folder.
                    if (string.IsNullOrWhiteSpace(contentFileName) || contentFileName == "." || contentFileName == "..")
                    {
                        return null;
                    }
                    return Path.Combine(modFolderName, contentFileName);
                }
                // A null is also returned when the mod has no name or no folder name can be
                // formed.
                return null;
            }

            private string GetModThumbnailRelativePath(Mods.ModDetails modDetails, bool tempFolder = false)
            {
                var modFolderName = Cache.GetModFolderName(modDetails.ModId, modDetails.Version, null, tempFolder);
                if (modDetails.ThumbnailPath != null && modFolderName != null)
                {
                    var imageUrl = modDetails.ThumbnailPath;
                    // The local thumbnail is named after the last segment of its URL; for example,
                    // ".../img/thumb.png" becomes "<modFolder>/thumb.png".
                    return Path.Combine(modFolderName, Path.GetFileName(imageUrl));
                }
                return null;
            }

            private Dictionary<string, string> GetModScreenshotsRelativePaths(Mods.ModDetails modDetails, bool tempFolder = false)
            {
                // Maps each screenshot's remote URL to its local path; an empty map means no
                // screenshots or no folder.
                var imageList = new Dictionary<string, string>();

                var modFolderName = Cache.GetModFolderName(modDetails.ModId, modDetails.Version, null, tempFolder);
                if (modDetails.Screenshots != null && modFolderName != null)
                {
                    foreach (var screenshot in modDetails.Screenshots)
                    {
                        var imageUrl = screenshot.Image;
                        // Keying by URL means a screenshot listed twice is stored and downloaded
                        // only once.
                        imageList[imageUrl] = Path.Combine(modFolderName, Path.GetFileName(imageUrl));
                    }
                }
                return imageList;
            }

            /// <summary>
            /// Deletes whatever content, thumbnail and screenshot files a download may have
            /// written. Each delete failure is only logged, so one missing file does not stop the
            /// rest being removed.
            /// </summary>
            private void CleanUpDownloads(Mods.ModDetails modDetails, string fileExtension, bool tempFolder = false)
            {
                FileIO.FileIOStatus ioStatus = null;
                // Each kind of file is deleted only when its path can be formed.
                if (GetModContentRelativePath(modDetails, fileExtension) != null)
                {
                    ioStatus = InternalContext.FileIO.Delete(InternalContext.FileIO.GetModsPath(GetModContentRelativePath(modDetails, fileExtension, tempFolder), Mods.LocalType.Subscribed));
                    if (!ioStatus.Success)
                    {
                        Log(ioStatus.Message, LogLevel.L2_Warning);
                    }
                }

                if (GetModThumbnailRelativePath(modDetails) != null)
                {
                    ioStatus = InternalContext.FileIO.Delete(InternalContext.FileIO.GetModsPath(GetModThumbnailRelativePath(modDetails, tempFolder), Mods.LocalType.Subscribed));
                    if (!ioStatus.Success)
                    {
                        Log(ioStatus.Message, LogLevel.L2_Warning);
                    }
                }


                var imageList = GetModScreenshotsRelativePaths(modDetails, tempFolder);
                foreach (var relativePath in imageList)
                {
                    ioStatus = InternalContext.FileIO.Delete(InternalContext.FileIO.GetModsPath(relativePath.Value, Mods.LocalType.Subscribed));
                    if (!ioStatus.Success)
                    {
                        Log(ioStatus.Message, LogLevel.L2_Warning);
                    }
                }
            }

            private async Task<_Result.Download> Download(Mods.ModDetails modDetails, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                // Steps run in order: game data, content file, images, then the folder swap. A
                // failure at any step ends the download.
                Log("Mods.Download", LogLevel.L0_Info, fd);

                // The game data supplies the file extension used for the content file's name.
                var getGameDataResult = await GetGameData(fd);
                if (!getGameDataResult.Success)
                {
                    return CastResult<_Result.Download>(getGameDataResult);
                }

                // Progress for the content download is tracked under the mod id, and the expected
                // total is set to the mod's size.
                var downloadContentTransfer = new PRILALIO.Network.TransferStatus(
                    ETransferType.Download,
                    ETransferServiceType.Mods,
                    modDetails.ModId.ToString());
                downloadContentTransfer.SetSize(modDetails.Size);

                // Content is first written to the temporary folder, so a failed download never
                // overwrites an installed copy.
                var contentRelativePath = GetModContentRelativePath(modDetails, getGameDataResult.Extension, true);
                if (contentRelativePath == null)
                {
                    return new _Result.Download
                    {
                        Success = false,
                        Error = new Error(Error.InternalError.InternalError,
                        "Could not create proper download location",
                        "")
                    };
                }

                var downloadContentResult = await DownloadContent(modDetails, getGameDataResult.Extension,
                    contentRelativePath,
                    downloadContentTransfer,
                    fd);

                if (!downloadContentResult.Success)
                {
                    // A failed content download removes the partial files from the temporary
                    // folder before the error is returned.
                    CleanUpDownloads(modDetails, getGameDataResult.Extension, true);
                    return CastResult<_Result.Download>(downloadContentResult);
                }

                // Images are fetched only after the content succeeded, and no transfer status is
                // passed for them.
                var downloadImageResult = await DownloadAllImages(modDetails, null, fd);

                if (!downloadImageResult.Success)
                {
                    CleanUpDownloads(modDetails, getGameDataResult.Extension, true);
                    if (downloadContentTransfer != null)
                    {
                        downloadContentTransfer.State = ETransferState.Failed;
                    }
                    return CastResult<_Result.Download>(downloadImageResult);
                }

                // The same mod id and version give both the temporary folder and the final one.
                var tempFolder = InternalContext.FileIO.GetModsPath(Cache.GetModFolderName(modDetails.ModId, modDetails.Version, null, true), Mods.LocalType.Subscribed);
                var modFolder = InternalContext.FileIO.GetModsPath(Cache.GetModFolderName(modDetails.ModId, modDetails.Version), Mods.LocalType.Subscribed);

                // Any existing folder for this mod version is removed first, so the move below
                // replaces it with the fresh download.
                if (InternalContext.FileIO.PathExists(modFolder))
                {
                    InternalContext.FileIO.DeleteDirectory(modFolder);
                }
                var fileIOResult = InternalContext.FileIO.Move(tempFolder, modFolder);
                if (!fileIOResult.Success)
                {
                    // The file-system error code is converted to the SDK's error enum so the
                    // caller sees a typed failure.
                    var errorEnum = FileIO.ConvertInternalFileError(fileIOResult.ErrorCode);
                    return new _Result.Download
                    {
                        Success = false,
                        Error = new Error(errorEnum, $"Could not rename the temporary mod folder", fileIOResult.Message)
                    };
                }

                // Only file names are returned, not paths; the caller combines them with the mod
                // folder.
                return new _Result.Download
                {
                    Success = true,
                    ContentFilename = Path.GetFileName(contentRelativePath),
                    ThumbnailFilename = downloadImageResult.ThumbnailFilename,
                    ScreenshotsFilenames = downloadImageResult.ScreenshotsFilenames
                };
            }

            /// <summary>
            /// Starts every screenshot download and the thumbnail download at once, then waits for
            /// all of them to finish.
            /// </summary>
            private async Task<_Result.Download> DownloadAllImages(Mods.ModDetails mod, Network.TransferStatus downloadTransfer = null, FlowData flowData = null)
            {
                Dictionary<string, string> imageList = GetModScreenshotsRelativePaths(mod, true);
                List<Task<Result>> taskList = new List<Task<Result>>();
                foreach (var relativePath in imageList)
                {
                    taskList.Add(DownloadImage(relativePath.Key, relativePath.Value, downloadTransfer, flowData));
                }

                var thumbnailRelativePath = GetModThumbnailRelativePath(mod, true);
                if (thumbnailRelativePath != null)
                {
                    taskList.Add(DownloadImage(mod.ThumbnailPath, thumbnailRelativePath, downloadTransfer, flowData));
                }

                // Task.WhenAll waits for every download to finish even if one fails, so no write
                // is still running when the results are checked.
                var resultList = await Task.WhenAll(taskList.ToArray());

                // The first failure in list order is returned, with screenshots before the
                // thumbnail.
                foreach (var result in resultList)
                {
                    if (!result.Success)
                    {
                        return CastResult<_Result.Download>(result);
                    }
                }

                var filenames = new List<string>();
                foreach (var relativePath in imageList.Values)
                {
                    // Screenshot names follow the map's values, one per distinct URL.
                    filenames.Add(Path.GetFileName(relativePath));
                }

                return new _Result.Download
                {
                    Success = true,
                    ThumbnailFilename = Path.GetFileName(thumbnailRelativePath),
                    ScreenshotsFilenames = filenames
                };
            }

            private async Task<Result> DownloadImage(string remotePath, string relativePath, Network.TransferStatus downloadTransfer = null, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                Log("Mods.DownloadImage", LogLevel.L0_Info, fd);

                var downloadResult = await PerformDownload(remotePath, relativePath, downloadTransfer, fd);
                return downloadResult;
            }

            private async Task<_Result.DownloadUrl> GetDownloadUrl(string repositoryPath, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                Log("Mods.GetDownloadUrl", LogLevel.L0_Info, fd);

                // The repository path is appended to the "patch/repo" path, and the request is
                // authenticated.
                var response = await Request(fd)
                    .SetPath("patch/repo")
                    .AddToPath(repositoryPath)
                    .SetAuthHeader()
                    .Send();

                var parser = Parse<_Response._GetDownloadUrl>(response, fd);
                var downloadUrlResponse = parser.ParseResponse();

                var result = parser.GetResultObject<_Result.DownloadUrl>();
                // A failed call, a missing append part, or an empty prepend part returns the
                // result without a Url.
                if (!result.Success || downloadUrlResponse.append == null || downloadUrlResponse.prepend == null || downloadUrlResponse.prepend.Length == 0)
                {
                    return result;
                }

                result.Url = downloadUrlResponse.prepend.Trim('/');
                return result;
            }

            /// <summary>
            /// Streams one remote file to a local path under the subscribed-mods folder. Only
            /// absolute, well-formed URLs are accepted.
            /// </summary>
            private async Task<Result> PerformDownload(string remotePath, string relativePath, Network.TransferStatus downloadTransfer = null, FlowData flowData = null)
            {
                var fd = new FlowData(flowData);
                Log("Mods.PerformDownload", LogLevel.L0_Info, fd);

                if (!Uri.IsWellFormedUriString(remotePath, UriKind.Absolute) || string.IsNullOrWhiteSpace(remotePath))
                {
                    // The transfer, if any, is marked failed so its progress does not stay pending
                    // on a rejected URL.
                    if (downloadTransfer != null)
                    {
                        downloadTransfer.State = ETransferState.Failed;
                    }
                    return new Result
                    {
                        Success = false,
                        Error = new Error(Error.InvalidNetworkResponse.UnexpectedResponseError, $"Malformed URL for repository path: \"{remotePath}\"")
                    };
                }

                var fileAbsolutePath = InternalContext.FileIO.GetModsPath(relativePath, Mods.LocalType.Subscribed);

                // Handle the file contents
                var diskLock = InternalContext.DiskFileLocks.FetchLock(fileAbsolutePath);
                // The lock is fetched per absolute path, so concurrent downloads to the same file
                // take turns while different files proceed in parallel.
                await diskLock.WaitAsync();
                Network.HTTP.Response response = null;
                try
                {
                    using (var fileStream = InternalContext.FileIO.CreateWriteStream(fileAbsolutePath, fd))
                    {
                        // The chunk handler writes each received chunk into the open stream, using
                        // the configured chunk size, and reports to the transfer status if one was
                        // given.
                        var contentChunkHandler = new DownloadChunkHandler(downloadTransfer, InternalContext.Config.ChunkSize.Value, fileStream, fileAbsolutePath);
                        // HostType.None makes the request use remotePath as the full URL instead
                        // of a service path.
                        response = await Request(fd)
                            .SetHostType(HostType.None)
                            .SetPath(remotePath)
                            .SetContentType(Network.HTTP.ContentType.OctetStream)
                            .SetChunkHandler(contentChunkHandler)
                            .Send();
                    }
                }
                catch (Exception e)
                {
                    Log(e.Message, LogLevel.L3_Error);
                    Error.InternalError errorEnum = Error.InternalError.FileIOError;
                    // Access and security exceptions are reported as disk-permission errors; every
                    // other exception counts as a general file error.
                    if (e is UnauthorizedAccessException || e is System.Security.SecurityException)
                    {
                        errorEnum = Error.InternalError.DiskPermissionError;
                    }

                    return new Result
                    {
                        Success = false,
                        Error = new Error(errorEnum, $"Error during downloading {remotePath}", e.Message)
                    };
                }
                finally
                {
                    // The lock is released on every path, including exceptions, so later downloads
                    // of the same file are not blocked.
                    diskLock.Release();
                }

                // A non-200 status is parsed into an error result. Note that the file stream was
                // already written and closed by then.
                if (response.StatusCode != 200)
                {
                    return Parse(response, flowData).GetResultObject();
                }

                return new Result { Success = true };
            }
            #endregion

            #region Enable methods

            /// <summary>
            /// Enable the specified mod.
            /// </summary>
            public async Task<Result> Enable(int modId, int? playsetId = null, FlowData flowData = null)
            {
                // The server is asked first; whatever it answers, the cached mod is still marked
                // enabled.
                var fd = new FlowData(flowData);
                Log("Mods.Enable", LogLevel.L1_Debug, fd);

                var markAsEnabledResult = await MarkAsEnabled(modId, playsetId, fd);

                var setId = playsetId ?? 0;
                // A mod the cache does not hold in this playset fails with NoMod, even if the
                // server call succeeded.
                var mod = Cache.GetModInPlayset(modId, setId);
                if (mod == null)
                {
                    return new Result
                    {
                        Success = false,
                        Error = new Error(Error.NotFound.NoMod, $"The specified modId {modId} does not exist in the playset {setId}")
                    };
                }

                mod.Playsets.Find(x => x.PlaysetId == setId).ModIsEnabled = true;
                var cacheResult = Cache.Update(mod);

                // A server failure is covered by flagging local changes and saving the cache. The
                // result of that save is not checked.
                if (!markAsEnabledResult.Success)
                {
                    InternalContext.Cache.Mods.SetHasLocalChanges(true);
                    InternalContext.Cache.Mods.SaveCacheToDisk();
                }
                // Only a failed cache write makes Enable fail; a server failure alone still ends
                // in success.
                if (!cacheResult.Success)
                {
                    var errorEnum = FileIO.ConvertInternalFileError(cacheResult.ErrorCode);
                    return new Result
                    {
                        Success = false,
                        Error = new Error(errorEnum, $"Update cache failed", cacheResult.Message)
                    };
                }

                return new Result { Success = true };
            }
            #endregion

            #endregion
        }
    }
}
