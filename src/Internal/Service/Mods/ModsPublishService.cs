/*
 * Publishes locally cached work-in-progress mods to the mod backend and manages their uploaded
 * files. Each public method loads the WIP mod from the mods cache by GUID and validates its
 * content. It then uploads the content, thumbnail and screenshots concurrently, sends the publish,
 * update, new-version or patch request, and returns the backend result. The V1 paths upload the
 * raw content file through the backend API. The V2 paths zip the content folder or file (or reuse
 * an existing .zip), upload through presigned URLs, and report progress through a
 * ModsUploadProgressController and packaging events; each upload holds a per-path disk writer
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service;
using PRILALIO.SDK.Contracts.Service.Mods;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal;
using PRILALIO.SDK.Internal.Enums;
using PRILALIO.SDK.Internal.Events.Upload;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Mods.Enums;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.Mods.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// Provides access to the user's hosted mods.
    /// </summary>
    [Preserve]
    class ModsPublishService : InternalService, IModsPublishService
    {
        /// <summary>
        /// Collaborators injected through the constructor; the cache supplies WIP mods and stores
        /// their backend Id, and the backend API service performs every network call made here.
        /// </summary>
        private readonly IPathFactory _pathFactory;
        private readonly IModsCache _modsCache;
        private readonly IModsBackendApiService _modsBackendApiService;
        private readonly IFileIO _fileIO;
        /// <summary>
        /// Optional; when null, PublishPackagingStatusUpdateEvent returns without publishing, so
        /// packaging progress events are simply not emitted.
        /// </summary>
        private readonly IInternalEventHub _internalEventHub;

        [Preserve]
        public ModsPublishService(IContext context, IPathFactory pathFactory, IModsCache modsCache, IModsBackendApiService modsBackendApiService, IFileIO fileIO, IInternalEventHub internalEventHub = null) : base("ModsPublishService", context as Context)
        {
            // Dependencies are stored as given; of these, only _internalEventHub is checked for
            // null later in this class.
            _pathFactory = pathFactory;
            _modsCache = modsCache;
            _modsBackendApiService = modsBackendApiService;
            _fileIO = fileIO;
            _internalEventHub = internalEventHub;
        }

        /// <summary>
        /// V1 publish of a new mod: requires a single content file, uploads it with the media
        /// through UploadFile, then posts the publish request and stores the returned mod Id on the
        /// cached WIP mod.
        /// </summary>
        public async Task<PublishResult> PublishWIP(PublishWipData publishWipData, FlowData flowData = null)
        {
            // Each public entry point wraps the caller's flow data in a new FlowData and passes
            // that one down to every log, upload and backend call.
            var fd = new FlowData(flowData);
            Log($"Mods.PublishWIP", LogLevel.L1_Debug, fd);

            IMod wipMod = await _modsCache.GetWipMod(publishWipData.wipGuid).ConfigureAwait(false);
            // Fails when no content name is set or nothing exists at
            // FolderAbsolutePath/ContentFileOrFolder.
            if (string.IsNullOrEmpty(wipMod.LocalData.ContentFileOrFolder) || !_fileIO.PathExists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder)))
            {
                return new PublishResult { Success = false, Error = new Error(Errors.InvalidInput.MissingParameter, $"The wip mod {publishWipData.wipGuid} is missing a content file", "") };
            }
            // PathExists accepts folders too, so this second check rejects content that is a
            // directory: V1 uploads the content as one file and cannot take a folder.
            if (!File.Exists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder)))
            {
                return new PublishResult { Success = false, Error = new Error(Errors.InvalidInput.InvalidType, $"The content {wipMod.LocalData.ContentFileOrFolder} is not a file", "") };
            }

            // Clears any ongoing upload entry registered under this WIP GUID before new uploads
            // are started for it.
            _context.HTTP.RemoveOngoingTransfer(ETransferType.Upload, ETransferServiceType.Mods, publishWipData.wipGuid);

            // All uploads finish before the publish request is sent, so the backend is only asked
            // to publish once every file is in place.
            var uploadFilesResult = await PreparePublishWithoutZipping(wipMod, wipMod.Name, fd).ConfigureAwait(false);
            if (!uploadFilesResult.Success)
            {
                return uploadFilesResult.CastTo<PublishResult>();
            }

            // V1 sends the request built by ToPublishV1Request with the flag false, where
            // PublishV2WIP passes true.
            PublishResult result = await _modsBackendApiService.Publish(ModMapper.ToPublishV1Request(publishWipData, wipMod, _context.Namespace), false, fd).ConfigureAwait(false);

            if (result.Success)
            {
                //When the mod is successfully published set the Id of the local wip mod
                wipMod.Id = result.ModId;
                // Persisting the Id is what makes a later publish of this WIP mod count as an
                // update; if the cache write fails, the mod already exists in the backend but the
                // result is turned into a failure carrying the file IO error.
                var error = await _modsCache.UpdateMod(wipMod).ConfigureAwait(false);
                if (!error.Success)
                {
                    // Converts the file IO error code from the cache write into an internal error
                    // code for the returned Error.
                    var e = error.FileIoStatus.ErrorCode.ToInternalError();
                    result.Success = false;
                    result.Error = new Error(e, "Published successfully, but setting Id in cache failed. If this WIP mod is published again, it will create a new mod in the backend.", error.FileIoStatus.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// V2 publish of a new mod: zips the content (or reuses an existing .zip), uploads it and
        /// the media to presigned URLs, posts the publish request with the archive file name, and
        /// removes the generated archive afterwards.
        /// </summary>
        public async Task<PublishResult> PublishV2WIP(PublishWipData publishWipData, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.PublishV2WIP", LogLevel.L1_Debug, fd);

            IMod wipMod = await _modsCache.GetWipMod(publishWipData.wipGuid).ConfigureAwait(false);
            // Only null is rejected here; an empty name or a folder passes and is handled by
            // PreparePublishWithZipping, which zips folders and single files alike.
            if (wipMod.LocalData.ContentFileOrFolder == null)
            {
                return new PublishResult { Success = false, Error = new Error(Errors.InvalidInput.MissingParameter, $"The wip mod {publishWipData.wipGuid} is missing content files", "") };
            }

            _context.HTTP.RemoveOngoingTransfer(ETransferType.Upload, ETransferServiceType.Mods, publishWipData.wipGuid);

            // The controller is keyed by the WIP GUID, so progress and transfer status for this
            // publish are reported under that GUID.
            var progressController = new ModsUploadProgressController(publishWipData.wipGuid);
            // Archive name for generated zips, e.g. a mod named Forest gives Forest.zip inside the
            // mod folder.
            var zipName = wipMod.Name + ".zip";
            var uploadFilesResult = await PreparePublishWithZipping(wipMod, zipName, wipMod.LocalData.ScreenshotsFilenames, progressController, fd).ConfigureAwait(false);
            if (!uploadFilesResult.Success)
            {
                // Prevent the Error event to be fired twice in case something went wrong when uploading thumbnails or screenshots.
                // This won't prevent the event if the file you are uploading is above the max allowed size
                progressController.MarkAsFailed();
                // Removes a generated archive reported in the failed result before returning the
                // upload error.
                if (uploadFilesResult.ZipPath != Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder))
                    await _fileIO.Delete(uploadFilesResult.ZipPath).ConfigureAwait(false);
                return uploadFilesResult.CastTo<PublishResult>();
            }

            // We are about to send the POST now
            PublishResult result = await _modsBackendApiService.Publish(
                ModMapper.ToPublishRequest(publishWipData, wipMod, _context.Namespace, Path.GetFileName(uploadFilesResult.ZipPath)),
                true, fd).ConfigureAwait(false);
            // Progress is marked successful only after the backend accepts the publish, not after
            // the uploads alone.
            if (result.Success)
            {
                progressController.MarkAsSuccess();

                //When the mod is successfully published set the Id of the local wip mod
                wipMod.Id = result.ModId;
                var error = await _modsCache.UpdateMod(wipMod).ConfigureAwait(false);
                if (!error.Success)
                {
                    var e = error.FileIoStatus.ErrorCode.ToInternalError();
                    result.Success = false;
                    result.Error = new Error(e, "Published successfully, but setting Id in cache failed. If this WIP mod is published again, it will create a new mod in the backend.", error.FileIoStatus.Message);
                }
            }
            // Deletes only an archive built here: content that is already a .zip, e.g. pack.zip
            // or Forest.zip, is uploaded directly and the user's file is kept;
            // delete errors are ignored so they never replace the publish result.
            if (uploadFilesResult.ZipPath != Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder)) {
                try
                {
                    await _fileIO.Delete(uploadFilesResult.ZipPath).ConfigureAwait(false);
                } catch {}
            }

            return result;
        }

        /// <summary>
        /// Uploads the content file, the thumbnail and the screenshots.
        /// </summary>
        /// <param name="wipMod"></param>
        /// <returns></returns>
        private async Task<Result> PreparePublishWithoutZipping(IMod wipMod, string modName, FlowData fd)
        {
            // Each upload starts immediately when added, so content, thumbnail and screenshots run
            // concurrently.
            var uploadTasks = new List<Task<Result>>();

            // Upload content file
            if (!string.IsNullOrEmpty(wipMod.LocalData.ContentFileOrFolder))
            {
                // The content file is not checked for existence here because PublishWIP has
                // already verified it.
                uploadTasks.Add(UploadFile(FileType.Content, modName, Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder), fd));
            }

            // Upload mod thumbnail
            if (!string.IsNullOrEmpty(wipMod.LocalData.ThumbnailFilename) && _context.FileIO.PathExists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ThumbnailFilename)))
            {
                // The thumbnail is optional: it is skipped when unset or missing on disk, without
                // producing an error.
                uploadTasks.Add(UploadFile(FileType.Thumbnail, modName, Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ThumbnailFilename), fd));
            }

            // Uplaod mod screenshots
            if (wipMod.LocalData.ScreenshotsFilenames != null)
            {
                // Screenshot names are joined to the mod folder; names whose files are missing are
                // skipped without error.
                foreach (string screenshotFilename in wipMod.LocalData.ScreenshotsFilenames)
                {
                    if (_context.FileIO.PathExists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, screenshotFilename)))
                    {
                        uploadTasks.Add(UploadFile(FileType.Screenshot, modName, Path.Combine(wipMod.LocalData.FolderAbsolutePath, screenshotFilename), fd));
                    }
                }
            }

            // Await for all file uploads to complete
            var uploadFileActionResults = await Task.WhenAll(uploadTasks).ConfigureAwait(false);
            // WhenAll waits for every upload, then the first failure in list order (content,
            // thumbnail, screenshots) is reported; uploads that succeeded are not undone.
            foreach (var uploadResult in uploadFileActionResults)
            {
                if (!uploadResult.Success)
                {
                    return new Result()
                    {
                        Success = false,
                        Error = new Error(Errors.InternalError.InternalError, "Couldn't upload all files to the backend", uploadResult.Error.ToString())
                    };
                }
            }

            // An empty task list also reaches here, so a mod with nothing to upload counts as a
            // success.
            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Produces the archive to upload and uploads it with the thumbnail and screenshots; the
        /// returned ZipPath is set on upload success and upload failure so callers can delete the
        /// archive.
        /// </summary>
        private async Task<ZipContentResult> PreparePublishWithZipping(IMod wipMod, string zipName, List<string> screenshotNames, IProgressController progressController, FlowData fd = null)
        {
            var uploadTasks = new List<Task<Result>>();
            string zipPath;
            // Content whose name ends in .zip is uploaded as is; the comparison is case-sensitive,
            // so a name ending in .ZIP is zipped again.
            if (
                !string.IsNullOrEmpty(wipMod.LocalData.ContentFileOrFolder) 
                && Path.GetExtension(wipMod.LocalData.ContentFileOrFolder) == ".zip" 
            ) {
                zipPath = Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder);
                // Reports packaging as completed at progress 1.0 right away, since no compression
                // step runs for an existing archive.
                PublishPackagingStatusUpdateEvent(PackagingStage.PackagingCompleted, progressController?.Reference, 1.0f, zipPath);
            } else {
                zipPath = Path.Combine(wipMod.LocalData.FolderAbsolutePath, zipName);
                // Zipping failures return early, so no upload starts for a mod whose content could
                // not be packed.
                var result = await ZipContent(wipMod, zipPath, progressController).ConfigureAwait(false);
                if (!result.Success)
                {
                    return result.CastTo<ZipContentResult>();
                }
            }

            // Upload content file
            if (_context.FileIO.PathExists(zipPath))
            {
                // Only the content upload gets the progress controller and isContentFile true, so
                // transfer progress reflects the archive size.
                uploadTasks.Add(UploadFileWithPresignedUrl(wipMod.Name, zipPath, true, progressController, fd));
            }

            // Upload mod thumbnail
            if (!string.IsNullOrEmpty(wipMod.LocalData.ThumbnailFilename) && _context.FileIO.PathExists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ThumbnailFilename)))
            {
                // Thumbnail and screenshot uploads run without a transfer status and do not move
                // the progress controller.
                uploadTasks.Add(UploadFileWithPresignedUrl(wipMod.Name, Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ThumbnailFilename), flowData: fd));
            }

            // Upload mod screenshots
            if (screenshotNames != null)
            {
                foreach (string screenshotFilename in screenshotNames)
                {
                    // Each screenshot path is resolved through
                    // ModPath.VerifyModResourceAbsolutePath against the mod folder; names it
                    // rejects are skipped without error.
                    if (ModPath.VerifyModResourceAbsolutePath(_fileIO, wipMod.LocalData.FolderAbsolutePath, screenshotFilename, out string screenshotPath))
                    {
                        uploadTasks.Add(UploadFileWithPresignedUrl(wipMod.Name, screenshotPath, flowData: fd));
                    }
                }
            }

            // Await for all file uploads to complete
            var uploadFileActionResults = await Task.WhenAll(uploadTasks).ConfigureAwait(false);
            // The first failed upload in list order is reported, with the archive path attached
            // for cleanup.
            foreach (var uploadResult in uploadFileActionResults)
            {
                if (!uploadResult.Success)
                {
                    return new ZipContentResult()
                    {
                        Success = false,
                        Error = new Error(Errors.InternalError.InternalError, "Couldn't upload all files to the backend", uploadResult.Error.ToString()),
                        ZipPath = zipPath
                    };
                }
            }

            return new ZipContentResult()
            {
                Success = true,
                ZipPath = zipPath
            };
        }

        /// <summary>
        /// V1 update of an already published mod: optionally checks and uploads new content, syncs
        /// backend screenshots with the chosen list, then sends the update request built from local
        /// and backend details.
        /// </summary>
        public async Task<PublishUpdateResult> PublishUpdateV1(PublishUpdateData inputData, bool isNewVersion = false, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.PublishUpdateV1", LogLevel.L1_Debug, fd);

            var wipMod = await _modsCache.GetWipMod(inputData.WipGuid).ConfigureAwait(false);
            // Content is only required when a new version is being published; a metadata-only
            // update needs no content file.
            if (isNewVersion)
            {
                if (string.IsNullOrEmpty(wipMod.LocalData.ContentFileOrFolder) || !_fileIO.PathExists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder)))
                {
                    return new PublishUpdateResult { Success = false, Error = new Error(Errors.InvalidInput.MissingParameter, $"The wip mod {inputData.WipGuid} is missing a content file", "") };
                }
                // A folder passes PathExists, so this check rejects content that is not a single
                // file.
                if (!File.Exists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder)))
                {
                    return new PublishUpdateResult { Success = false, Error = new Error(Errors.InvalidInput.InvalidType, $"The content {wipMod.LocalData.ContentFileOrFolder} is not a file", "") };
                }

                // Here the ongoing transfer is looked up by the mod name rather than the WIP GUID.
                _context.HTTP.RemoveOngoingTransfer(ETransferType.Upload, ETransferServiceType.Mods, wipMod.Name);            
            }

            // Backend details are needed both to find which remote screenshots to drop and to
            // build the update request.
            var getDetailsResult = await _modsBackendApiService.GetDetails(wipMod.Id, flowData: fd);
            if (!getDetailsResult.Success)
            {
                return getDetailsResult.CastTo<PublishUpdateResult>();
            }

            // Explicit screenshot names from the caller win; otherwise the cached screenshot paths
            // are reduced to bare file names so they compare with the backend image names.
            List<string> screenshotNames = inputData.ScreenshotNames ?? wipMod.LocalData.ScreenshotsFilenames?.Select(ls => Path.GetFileName(ls)).ToList();
            IEnumerable<Screenshot> oldToRemoveScreenshots;
            // With a non-empty list, backend screenshots whose file name is not in it are removed;
            // e.g. backend a.png and b.png with list [a.png] removes b.png.
            if (screenshotNames?.Count > 0)
            {
                oldToRemoveScreenshots = getDetailsResult.Mod.Screenshots?.Where(s => !screenshotNames.Contains(Path.GetFileName(s.Image)));
            }
            else
            {
                // A null or empty list means every backend screenshot is a candidate for removal.
                oldToRemoveScreenshots = getDetailsResult.Mod.Screenshots;
            }

            if (oldToRemoveScreenshots != null && oldToRemoveScreenshots.Count() > 0)
            {
                // Backend entries whose file name equals the thumbnail file name are never
                // deleted; all deletions run concurrently before any upload, so a later upload
                // failure leaves them deleted.
                var deleteScreenshotsResult = await Task.WhenAll(oldToRemoveScreenshots.Where(screenshot => Path.GetFileName(screenshot.Image) != Path.GetFileName(wipMod.LocalData.ThumbnailFilename)).Select(screenshot => _modsBackendApiService.DeleteFile(FileType.Screenshot, wipMod.Name, Path.GetFileName(screenshot.Image), fd))).ConfigureAwait(false);
                foreach (var deleteFileActionResult in deleteScreenshotsResult)
                {
                    if (!deleteFileActionResult.Success)
                    {
                        return new PublishUpdateResult()
                        {
                            Success = false,
                            Error = new Error(Errors.InternalError.InternalError, "Could not delete files in the backend", deleteFileActionResult.Error.Raw)
                        };
                    }
                }
            }


            // The isNewVersion flag decides whether the content file is uploaded along with the
            // thumbnail and screenshots.
            var prepareResult = await PreparePublishUpdateWithoutZipping(isNewVersion, wipMod, screenshotNames, fd).ConfigureAwait(false);
            if (!prepareResult.Success)
            {
                return prepareResult.CastTo<PublishUpdateResult>();
            }

            // The request is built from the input, the cached WIP mod and the backend mod fetched
            // above.
            var publishReq = ModMapper.ToPublishUpdateRequest(inputData, wipMod, getDetailsResult.Mod, isNewVersion);
            return await _modsBackendApiService.PublishUpdate(publishReq, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// V2 publish of a new version of an existing mod: zips and uploads content and media like
        /// PublishV2WIP, then posts the new version for the mod's backend Id.
        /// </summary>
        public async Task<PublishUpdateResult> PublishNewModVersionV2(PublishUpdateData publishNewModVersionData, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.PublishNewModVersionV2", LogLevel.L1_Debug, fd);

            var wipMod = await _modsCache.GetWipMod(publishNewModVersionData.WipGuid).ConfigureAwait(false);
            // The folder path must be non-empty and the content name non-null before any path is
            // combined.
            if (string.IsNullOrEmpty(wipMod.LocalData?.FolderAbsolutePath) || wipMod.LocalData?.ContentFileOrFolder == null)
            {
                return new PublishUpdateResult { Success = false, Error = new Error(Errors.InvalidInput.MissingParameter, $"The wip mod {publishNewModVersionData.WipGuid} is missing content files", "") };
            }

            _context.HTTP.RemoveOngoingTransfer(ETransferType.Upload, ETransferServiceType.Mods, publishNewModVersionData.WipGuid);

            var progressController = new ModsUploadProgressController(publishNewModVersionData.WipGuid);
            // The archive name includes the user version, e.g. mod Forest with version 1.2 gives
            // Forest_1.2.zip, so archives of different versions do not share a name.
            var zipName = wipMod.Name + "_" + publishNewModVersionData.UserModVersion + ".zip";
            // Caller-supplied screenshot names win; otherwise cached screenshot paths are reduced
            // to file names.
            var screenshotNames = publishNewModVersionData.ScreenshotNames ?? wipMod.LocalData.ScreenshotsFilenames?.Select(s => Path.GetFileName(s)).ToList();
            var uploadFilesResult = await PreparePublishWithZipping(wipMod, zipName, screenshotNames, progressController, fd).ConfigureAwait(false);
            if (!uploadFilesResult.Success)
            {
                // Prevent the Error event to be fired twice in case something went wrong when uploading thumbnails or screenshots.
                // This won't prevent the event if the file you are uploading is above the max allowed size
                progressController.MarkAsFailed();
                // Removes a generated archive reported in the failed result before returning the
                // upload error.
                if (uploadFilesResult.ZipPath != Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder))
                    await _fileIO.Delete(uploadFilesResult.ZipPath).ConfigureAwait(false);
                return uploadFilesResult.CastTo<PublishUpdateResult>();
            }
            // Uses the backend Id stored on the WIP mod by an earlier publish, with the uploaded
            // archive's file name in the request.
            var resultToReturn = await _modsBackendApiService.PublishNewModVersion(
                ModMapper.ToPublishNewModVersionRequest(publishNewModVersionData, wipMod, Path.GetFileName(uploadFilesResult.ZipPath)),
                wipMod.Id,
                fd).ConfigureAwait(false);
            // On a backend failure the controller is left unmarked; only success is reported here.
            if (resultToReturn.Success)
                progressController.MarkAsSuccess();
            // As in PublishV2WIP, only an archive built here is deleted, and
            // delete errors are ignored.
            if (uploadFilesResult.ZipPath != Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder)) {
                try
                {
                    await _fileIO.Delete(uploadFilesResult.ZipPath).ConfigureAwait(false);
                } catch {}
            }
            return resultToReturn;
        }

        /// <summary>
        /// Patches an existing published version without touching its content: uploads the
        /// thumbnail and screenshots to presigned URLs, then sends the patch for the given version.
        /// </summary>
        public async Task<PublishUpdateResult> UpdatePublishedModVersionV2(PublishUpdateData publishUpdateData, string version, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.UpdatePublishedModVersionV2", LogLevel.L1_Debug, fd);

            var wipMod = await _modsCache.GetWipMod(publishUpdateData.WipGuid).ConfigureAwait(false);
            var uploadTasks = new List<Task<Result>>();
            if (!string.IsNullOrEmpty(wipMod.LocalData.ThumbnailFilename) && _context.FileIO.PathExists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ThumbnailFilename)))
            {
                uploadTasks.Add(UploadFileWithPresignedUrl(wipMod.Name, Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ThumbnailFilename), flowData: fd));
            }
            var screenshotNames = publishUpdateData.ScreenshotNames ?? wipMod.LocalData.ScreenshotsFilenames?.Select(s => Path.GetFileName(s)).ToList();
            if (screenshotNames != null)
            {
                foreach (string screenshotFilename in screenshotNames)
                {
                    if (ModPath.VerifyModResourceAbsolutePath(_fileIO, wipMod.LocalData.FolderAbsolutePath, screenshotFilename, out string screenshotPath))
                    {
                        uploadTasks.Add(UploadFileWithPresignedUrl(wipMod.Name, screenshotPath, flowData: fd));
                    }
                }
            }

            // Await for all file uploads to complete
            var uploadActionResults = await Task.WhenAll(uploadTasks).ConfigureAwait(false);
            // Any failed upload stops the patch; the raw error of the first failed upload is
            // returned.
            if (uploadActionResults.Any(r => !r.Success))
            {
                return new PublishUpdateResult()
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.InternalError, "Couldn't upload all files to the backend", uploadActionResults.FirstOrDefault(r => !r.Success).Error.Raw)
                };
            }

            // Start patch request
            return await _modsBackendApiService.PatchModVersion(
                ModMapper.ToPatchModVersionRequest(publishUpdateData, wipMod),
                wipMod.Id,
                version,
                fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the thumbnail, the screenshots and, when requested, the content file.
        /// </summary>
        /// <param name="wipMod"></param>
        /// <returns></returns>
        private async Task<Result> PreparePublishUpdateWithoutZipping(bool updateContent, IMod wipMod, List<string> screenshotNames, FlowData fd)
        {
            // Each upload starts immediately when added, so all files upload concurrently.
            var uploadTasks = new List<Task<Result>>();

            // Upload content file
            if (updateContent && !string.IsNullOrEmpty(wipMod.LocalData.ContentFileOrFolder) && _context.FileIO.PathExists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder)))
            {
                uploadTasks.Add(UploadFile(FileType.Content, wipMod.Name, Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder), fd));
            }

            // Upload mod thumbnail
            if (!string.IsNullOrEmpty(wipMod.LocalData.ThumbnailFilename) && _context.FileIO.PathExists(Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ThumbnailFilename)))
            {
                uploadTasks.Add(UploadFile(FileType.Thumbnail, wipMod.Name, Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ThumbnailFilename), fd));
            }

            // Upload mod screenshots
            if (screenshotNames != null)
            {
                // Screenshot names are resolved through ModPath.VerifyModResourceAbsolutePath;
                // names it rejects are skipped.
                foreach (string screenshotFilename in screenshotNames)
                {
                    if (ModPath.VerifyModResourceAbsolutePath(_fileIO, wipMod.LocalData.FolderAbsolutePath, screenshotFilename, out string screenshotPath))
                    {
                        uploadTasks.Add(UploadFile(FileType.Screenshot, wipMod.Name, screenshotPath, fd));
                    }
                }
            }

            // Await for all file uploads to complete
            var uploadFileActionResults = await Task.WhenAll(uploadTasks).ConfigureAwait(false);
            // WhenAll has let every upload finish; the first failure in list order is returned
            // with its raw error.
            foreach (var uploadResult in uploadFileActionResults)
            {
                if (!uploadResult.Success)
                {
                    return new Result()
                    {
                        Success = false,
                        Error = new Error(Errors.InternalError.InternalError, "Couldn't upload all files to the backend", uploadResult.Error.Raw)
                    };
                }
            }

            return Result.ResultSuccessful();
        }

        /// <summary>
        /// Compresses the mod's content file or folder into a new archive at zipPath, reporting
        /// progress in three overall steps plus one step per file when the content is a folder.
        /// </summary>
        internal async Task<Result> ZipContent(IMod wipMod, string zipPath, IProgressController progressController = null)
        {
            var absoluteSourcePath = Path.Combine(wipMod.LocalData.FolderAbsolutePath, wipMod.LocalData.ContentFileOrFolder);
            var currentStage = PackagingStage.PackagingStarted;
            var archiveCreated = false;

            // The handler captures currentStage by reference, so each progress event carries the
            // stage reached at the moment it fires.
            EventHandler<float> progressEventHandler = (object _, float progress) => PublishPackagingStatusUpdateEvent(currentStage, progressController?.Reference, progress, absoluteSourcePath);

            // Any exception, including failures to read files or create the archive, is turned
            // into a FileIOError result rather than thrown.
            try
            {
                // Hook to the zip packaging progress event
                if (progressController != null) progressController.ProgressChanged += progressEventHandler;
                // Three overall chunks are recorded: at start, after the archive is created and
                // after it is closed.
                var overallPackagingProgress = progressController?.GetSubProcessChunk(3);

                overallPackagingProgress?.RecordProgress(1);

                var fileNamesList = new List<string>();
                int attrs = _fileIO.DiskIO.GetFileAttributes(absoluteSourcePath);
                // When the 0x10 bit of the attributes is set, the source is treated as a folder
                // and its files are zipped with relative paths; otherwise it is zipped as a single
                // entry.
                bool isDirectory = (attrs & 0x10) > 0;
                if (isDirectory)
                {
                    fileNamesList = await ListAllFilesUnderDirectory(absoluteSourcePath).ConfigureAwait(false);
                    // ZipFile.CreateEntryFromFile will throw an obscure exception if the array is empty, so
                    // we check it and raise a custom error
                    if (fileNamesList.Count == 0)
                    {
                        return new Result()
                        {
                            Success = false,
                            Error = new Error(Errors.Mods.LocalError, "There are no content files to compress", string.Empty)
                        };
                    }
                }

                // ZipFile.Open in Create mode fails when a file already exists at zipPath, so a
                // leftover archive with the same name makes zipping fail with a FileIOError
                // result.
                using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {                
                    currentStage = PackagingStage.ZipFileCreated;
                    archiveCreated = true;
                    // Record progress after having created the zip file
                    overallPackagingProgress?.RecordProgress(1);
                    if (isDirectory)
                    {
                        // One chunk per file, e.g. 4 files advance this stage by a quarter each.
                        var currentFileZippingProgress = progressController?.GetSubProcessChunk((ulong)fileNamesList.Count);
                        foreach (string filename in fileNamesList)
                        {
                            // Strips the source folder and its separator, e.g. source /m/content
                            // and file /m/content/maps/a.dat give entry maps/a.dat.
                            var relativeFilePath = filename.Substring(absoluteSourcePath.Length + 1);
                            archive.CreateEntryFromFile(filename, relativeFilePath);
                            currentFileZippingProgress?.RecordProgress(1);
                        }
                    } else {
                        // A single file becomes one entry named by its ContentFileOrFolder value.
                        archive.CreateEntryFromFile(absoluteSourcePath, wipMod.LocalData.ContentFileOrFolder);
                    }
                }
                // Set after the using block so that Completed is only reported once the archive
                // has been disposed and written out.
                currentStage = PackagingStage.PackagingCompleted;
                // Record progress after having finished compressing the zip file
                overallPackagingProgress?.RecordProgress(1);

                return Result.ResultSuccessful();
            }
            catch (Exception e)
            {
                if (archiveCreated)
                {
                    try
                    {
                        await _fileIO.Delete(zipPath).ConfigureAwait(false);
                    } catch {}
                }
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.FileIOError, $"Could not compress the resource, got exception: {e.Message}", string.Empty)
                };
            }
            finally
            {
                // Unsubscribing on every exit path keeps the controller from calling this closure
                // after zipping ends.
                if (progressController != null) progressController.ProgressChanged -= progressEventHandler;
            }
        }

        /// <summary>
        /// Recursively collects file paths, the folder's own files first and then each subfolder
        /// depth-first.
        /// </summary>
        private async Task<List<string>> ListAllFilesUnderDirectory(string path)
        {
            var allFiles = new List<string>();
            var filesInDir = await _fileIO.ListFiles(path).ConfigureAwait(false);
            allFiles.AddRange(filesInDir.Result);

            // List all the subdirectories and move recursively
            var dirInPath = await _fileIO.ListDirectories(path).ConfigureAwait(false);
            foreach (string subdirPath in dirInPath.Result)
            {
                // This shouldn't be included in the zip
                if (Path.GetFileName(subdirPath) == ".metadata") continue;            
                var files = await ListAllFilesUnderDirectory(subdirPath).ConfigureAwait(false);
                allFiles.AddRange(files);
            }

            return allFiles;
        }

        /// <summary>
        /// Publishes one packaging progress event per call with a fresh EventId; without an event
        /// hub nothing is sent.
        /// </summary>
        private void PublishPackagingStatusUpdateEvent(PackagingStage publishStage, string reference, float currentProgress, string absoluteSource)
        {
            if (_internalEventHub == null) return;

            _internalEventHub.Publish(new PackagingProgressEvent()
            {
                EventId = Guid.NewGuid(),
                Reference = reference,
                CurrentStage = publishStage,
                Progress = currentProgress,
                SourceFolder = absoluteSource,
            });
        }

        /// <summary>
        /// Passes the mod Id straight to the backend and returns its result.
        /// </summary>
        public async Task<Result> Unpublish(int modId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.Unpublish", LogLevel.L1_Debug, fd);

            return await _modsBackendApiService.Unpublish(modId, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads one file through the backend API; only content uploads get a transfer status,
        /// registered under the given uuid, and the file's writer lock is held for the whole
        /// upload.
        /// </summary>
        private async Task<Result> UploadFile(FileType filetype, string uuid, string absoluteFilePath, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Log($"Mods.UploadFile", LogLevel.L1_Debug, fd);

            TransferStatus transfer = null;
            if (filetype == FileType.Content)
            {
                transfer = new TransferStatus(ETransferType.Upload, ETransferServiceType.Mods, uuid);
            }

            // The per-path writer lock keeps other users of the same file's lock out while it is
            // measured and uploaded; it is always released in the finally block.
            var diskLock = Context.DiskFileLocks.FetchLock(absoluteFilePath);
            await diskLock.AcquireWriterLock().ConfigureAwait(false);
            try
            {
                // The stream gives the file length for the transfer size and is the body of the
                // upload; it is closed once the upload returns.
                using (var stream = _context.FileIO.CreateReadStream(absoluteFilePath, fd))
                {
                    // A negative stream length is recorded as size 0.
                    transfer?.SetSize((ulong) (stream != null && stream.Length < 0 ? 0 : stream.Length));

                    return await _modsBackendApiService.UploadFile(filetype, uuid, absoluteFilePath, transfer, stream, flowData: fd).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and returned as a FileIOError result naming the file, so
                // one failed upload does not throw out of Task.WhenAll.
                Log(e.Message, LogLevel.L3_Error);
                return new Result
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.FileIOError, $"Error during uploading {absoluteFilePath}", e.Message)
                };
            }
            finally
            {
                diskLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Uploads one file to a presigned URL requested by its file name; callers pass the mod
        /// name as wipGuid, and only the content file gets a transfer status.
        /// </summary>
        private async Task<Result> UploadFileWithPresignedUrl(string wipGuid, string absoluteFilePath, bool isContentFile = false, IProgressController progressController = null, FlowData flowData = null)
        {
            // A failed URL request is returned as is, before the lock is taken or the file is
            // opened.
            var presignedUrlResult = await _modsBackendApiService.GetPresignedUrl(wipGuid, Path.GetFileName(absoluteFilePath), flowData);
            if (!presignedUrlResult.Success)
            {
                return presignedUrlResult;
            }

            TransferStatus transfer = null;
            if (isContentFile)
            {
                // Prefers the progress controller's transfer status so upload progress is tracked
                // by the controller; without a controller a new status keyed by wipGuid is
                // created.
                transfer = progressController?.GetTransferStatus(ETransferType.Upload, ETransferServiceType.Mods)
                    ?? new TransferStatus(ETransferType.Upload, ETransferServiceType.Mods, wipGuid);
            }

            // The per-path writer lock is held across measuring and uploading the file and is
            // released in the finally block.
            var diskLock = Context.DiskFileLocks.FetchLock(absoluteFilePath);
            await diskLock.AcquireWriterLock().ConfigureAwait(false);
            try
            {
                using (var stream = _context.FileIO.CreateReadStream(absoluteFilePath, flowData))
                {
                    transfer?.SetSize((ulong)(stream != null && stream.Length < 0 ? 0 : stream.Length));

                    // The content type returned with the presigned URL is sent with the upload.
                    return await _modsBackendApiService.UploadFileToPresignedUrl(
                        presignedUrlResult.PresignedUrl,
                        absoluteFilePath,
                        presignedUrlResult.ContentType,
                        transfer,
                        stream,
                        flowData: flowData).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and returned as a FileIOError result naming the file.
                Log(e.Message, LogLevel.L3_Error);
                return new Result
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.FileIOError, $"Error during uploading {absoluteFilePath}", e.Message)
                };
            }
            finally
            {
                diskLock.ReleaseWriterLock();
            }
        }
    }
}
