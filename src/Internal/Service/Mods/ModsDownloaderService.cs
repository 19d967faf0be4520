/*
 * Installs a mod's content from a patch repository and downloads its screenshots and thumbnail
 * into a .metadata subfolder, while reporting progress and publishing start and completion events.
 * Download stages everything in a temporary folder under the subscribed mods path and then moves
 * it over the final folder. DownloadToWip writes straight into a named work-in-progress folder and
 * removes its .cpatch folder. Both call DownloadContent, which fetches repository metadata through
 * the executor before installing, then DownloadAllImages, and pass the folder to CleanUpDownloads
 * if either step fails. Other methods ask the executor for the install size of a version and build
 * a download URL from a backend response.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Events;
using PRILALIO.SDK.Internal.Events.Internal.Mods;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Util.Progress;
using SdkContracts = PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Internal;
using ContractsErrors = PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Service.Mods;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using ContractsEnums = PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Service.Mods.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;

namespace PRILALIO.SDK.Internal.Service.Mods {
    [SDK.Contracts.Attributes.Preserve]
    internal class ModsDownloaderService : InternalService, IModsDownloaderService {
        /// <summary>
        /// Injected collaborators: _executor handles repository metadata, installs and patch-size
        /// calculation, _fileDownloader fetches images, and _pathFactory turns folder names into
        /// absolute paths under the mods root.
        /// </summary>
        private readonly IPathFactory _pathFactory;
        private readonly IModsBackendApiService _modsBackendApiService;
        private readonly IFileDownloader _fileDownloader;
        private readonly IExecutor _executor;
        private readonly ILogger _logger;

        [SDK.Contracts.Attributes.Preserve]
        public ModsDownloaderService(IContext context, IPathFactory pathFactory, IModsBackendApiService modsBackendApiService, IFileDownloader fileDownloader, IExecutor executor, ILogger logger) : base("ModsDownloaderService", context as Context) {
            _pathFactory = pathFactory;
            _modsBackendApiService = modsBackendApiService;
            _fileDownloader = fileDownloader;
            _executor = executor;
            _logger = logger;
        }

        /// <summary>
        /// Steps run in a fixed order: game data, temporary folder name, content install, images,
        /// removal of the old final folder, and then the move. Each step stops the method on
        /// failure.
        /// </summary>
        public virtual async Task<DownloadResult> Download(ModDownloadMetadata modDownloadMetadata, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null) {
            var fd = new FlowData(flowData);
            Log("Mods.Download", SdkContracts.Enums.LogLevel.L0_Info, fd);
            (_context.Events as IInternalEventHub).Publish(new ModDownloadStarted {
                EventId = Guid.NewGuid(),
                ModId = modDownloadMetadata.Id
            });
            // ModDownloadStarted has already been published, so a failure here returns without a
            // completion event and before any progress controller exists to be marked failed.
            var getGameDataResult = await _modsBackendApiService.GetGameData(fd).ConfigureAwait(false);
            if (!getGameDataResult.Success)
                return getGameDataResult.CastTo<DownloadResult>();
            // The controller is keyed by mod id. Every later failure path marks it failed, and it
            // is marked successful only after the move into the final folder succeeds.
            var progressController = new ModsDownloadProgressController(modDownloadMetadata.Id);
            // The temporary folder name is built with tempFolder true. A null name stops the
            // download before anything on disk is touched.
            var modFolderName = ModPath.GetModFolderName(modDownloadMetadata.Id, modDownloadMetadata.Version, tempFolder: true, _logger);
            if (modFolderName == null) {
                progressController.MarkAsFailed();
                return new DownloadResult {
                    Success = false,
                    Error = new SdkContracts.Error(
                        ContractsErrors.InternalError.InternalError,
                        "Could not create proper download location",
                        ""
                    )
                };
            }
            // A folder left over from an earlier attempt at this path is deleted, so the install
            // starts from an empty folder.
            var tempModAbsolutePath = _pathFactory.GetModsPath(modFolderName, LocalType.Subscribed);
            if (_context.FileIO.PathExists(tempModAbsolutePath))
                await _context.FileIO.DeleteDirectory(tempModAbsolutePath, true).ConfigureAwait(false);
            // Only the content install receives the progress controller, so the reported progress
            // covers the content and not the images.
            var downloadContentResult = await DownloadContent(modDownloadMetadata, tempModAbsolutePath, progressController, doNotSetTransferStateToSuccessful, fd).ConfigureAwait(false);
            // Need to clean up in case of a failure
            if (!downloadContentResult.Success) {
                // Cleanup runs before the controller is marked failed. The original failure result
                // is returned whether or not the deletes succeed, because cleanup only logs its
                // own errors.
                await CleanUpDownloads(modDownloadMetadata, tempModAbsolutePath).ConfigureAwait(false);
                progressController.MarkAsFailed();
                return downloadContentResult.CastTo<DownloadResult>();
            }
            // A null controller is passed, so image downloads get no transfer status and add
            // nothing to this mod's progress.
            var downloadImages = await DownloadAllImages(modDownloadMetadata, tempModAbsolutePath, progressController: null, fd).ConfigureAwait(false);
            // Need to clean up in case of a failure
            if (!downloadImages.Success) {
                await CleanUpDownloads(modDownloadMetadata, tempModAbsolutePath).ConfigureAwait(false);
                progressController.MarkAsFailed();
                return downloadImages.CastTo<DownloadResult>();
            }
            // The final name differs from the temporary one only by tempFolder false. The
            // content and images stay in the temporary folder until the move below.
            var finalFolderAbsolutePath = _pathFactory.GetModsPath(ModPath.GetModFolderName(modDownloadMetadata.Id, modDownloadMetadata.Version, tempFolder: false, _context.Logger), LocalType.Subscribed);
            // Remove original folder if it exists (it does in case of an update).
            if (_context.FileIO.PathExists(finalFolderAbsolutePath))
                await _context.FileIO.DeleteDirectory(finalFolderAbsolutePath, true).ConfigureAwait(false);
            // Rename the original download folder to the final folder name.
            var renameOriginalFolderIOResult = await _context.FileIO.Move(tempModAbsolutePath, finalFolderAbsolutePath).ConfigureAwait(false);
            // By this point any previous final folder has already been deleted. A failed move
            // therefore leaves the mod only in the temporary folder. The IO error code is mapped
            // to an internal error, and the IO message is kept as the detail.
            if (!renameOriginalFolderIOResult.Success) {
                progressController.MarkAsFailed();
                var internalErrorCode = renameOriginalFolderIOResult.ErrorCode.ToInternalError();
                return new DownloadResult {
                    Success = false,
                    Error = new SdkContracts.Error(
                        internalErrorCode,
                        "Could not rename the temporary mod folder",
                        renameOriginalFolderIOResult.Message 
                    )
                };
            }
            progressController.MarkAsSuccess();
            (_context.Events as InternalEventHub).Publish(new ModDownloadCompleted {
                EventId = Guid.NewGuid(),
                ModId = modDownloadMetadata.Id
            });
            // When the game supports loose mod files, the content is the folder itself and an
            // empty name is returned. Otherwise the name is the mod name with the game's
            // extension, for example "MyMod" and "zip" give "MyMod.zip".
            var contentFileOrFolder = getGameDataResult.Actions.LooseModFilesSupport ? string.Empty : GetModContentFileName(modDownloadMetadata.Name, getGameDataResult.Extension);
            return new DownloadResult {
                Success = true,
                ContentFileOrFolder = contentFileOrFolder,
                ThumbnailFilename = downloadImages.ThumbnailFilename,
                ScreenshotsFilenames = downloadImages.ScreenshotsFilenames
            };
        }

        /// <summary>
        /// This works like Download but installs directly into the work-in-progress folder named by
        /// folderName. It has no temporary folder, no pre-delete and no move, so existing files in
        /// that folder are installed over.
        /// </summary>
        public async Task<DownloadResult> DownloadToWip(string folderName, ModDownloadMetadata modDownloadMetadata, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null) {
            var fd = new FlowData(flowData);
            Log("Mods.DownloadToWip", SdkContracts.Enums.LogLevel.L0_Info, fd);
            (_context.Events as IInternalEventHub).Publish(new ModDownloadStarted {
                EventId = Guid.NewGuid(),
                ModId = modDownloadMetadata.Id
            });
            var getGameDataResult = await _modsBackendApiService.GetGameData(fd).ConfigureAwait(false);
            if (!getGameDataResult.Success)
                return getGameDataResult.CastTo<DownloadResult>();
            var progressController = new ModsDownloadProgressController(modDownloadMetadata.Id);
            var modFolderPath = _pathFactory.GetModsPath(folderName, LocalType.WorkInProgress);
            var downloadContentResult = await DownloadContent(modDownloadMetadata, modFolderPath, progressController, doNotSetTransferStateToSuccessful, fd).ConfigureAwait(false);
            // Need to clean up in case of a failure
            if (!downloadContentResult.Success) {
                // On this path CleanUpDownloads deletes every top-level file and every subfolder
                // except .metadata inside the work-in-progress folder, along with the mod's known
                // image files.
                await CleanUpDownloads(modDownloadMetadata, modFolderPath).ConfigureAwait(false);
                progressController.MarkAsFailed();
                return downloadContentResult.CastTo<DownloadResult>();
            }
            // The .cpatch folder is removed only after a successful content install. Failing to
            // delete it logs a warning and does not stop the download.
            var cpatchFolderPatch = Path.Combine(modFolderPath, ".cpatch");
            if (_context.FileIO.PathExists(cpatchFolderPatch)) {
                var deleteDirectoryResult = await _context.FileIO.DeleteDirectory(cpatchFolderPatch, true).ConfigureAwait(false);
                if (!deleteDirectoryResult.Success)
                    _context.Log("Unable to delete the .cpatch folder", SdkContracts.Enums.LogLevel.L2_Warning, fd);
            }
            var downloadImages = await DownloadAllImages(modDownloadMetadata, modFolderPath, progressController: null, fd).ConfigureAwait(false);
            // Need to clean up in case of a failure
            if (!downloadImages.Success) {
                await CleanUpDownloads(modDownloadMetadata, modFolderPath).ConfigureAwait(false);
                progressController.MarkAsFailed();
                return downloadImages.CastTo<DownloadResult>();
            }
            progressController.MarkAsSuccess();
            (_context.Events as InternalEventHub).Publish(new ModDownloadCompleted {
                EventId = Guid.NewGuid(),
                ModId = modDownloadMetadata.Id
            });
            var contentFileOrFolder = getGameDataResult.Actions.LooseModFilesSupport ? string.Empty : GetModContentFileName(modDownloadMetadata.Name, getGameDataResult.Extension);
            return new DownloadResult {
                Success = true,
                ContentFileOrFolder = contentFileOrFolder,
                ThumbnailFilename = downloadImages.ThumbnailFilename,
                ScreenshotsFilenames = downloadImages.ScreenshotsFilenames
            };
        }

        /// <summary>
        /// All image downloads start together and are awaited as a group. The recorded filenames
        /// are relative to the mod folder, for example ".metadata/abc.png" for an image whose
        /// remote path ends in "abc.png".
        /// </summary>
        public async Task<DownloadResult> DownloadAllImages(ModDownloadMetadata modDownloadMetadata, string modFolderPath, IProgressController progressController = null, FlowData flowData = null) {
            var fd = new FlowData(flowData);
            Log("Mods.DownloadAllImages", SdkContracts.Enums.LogLevel.L0_Info, fd);
            var downloadTasks = new List<Task<SdkContracts.Result>>();
            var screenshots = new List<string>();
            var thumbnailPath = string.Empty;

            // Screenshots
            if (modDownloadMetadata.Screenshots != null && modDownloadMetadata.Screenshots.Count > 0) {
                // Screenshot filenames are added in metadata order, before any download finishes.
                // The returned list therefore matches the metadata order whether or not the
                // downloads succeed.
                foreach (var screenshot in modDownloadMetadata.Screenshots) {
                    var localPath = GetModImagePath(screenshot.Image, modFolderPath);
                    screenshots.Add(Path.Combine(".metadata", Path.GetFileName(localPath)));
                    downloadTasks.Add(DownloadImage(screenshot.Image, localPath, progressController, flowData));
                }
            }

            // Thumbnail
            if (!string.IsNullOrEmpty(modDownloadMetadata.ThumbnailPath)) {
                // The thumbnail task is queued after the screenshots. When several downloads fail,
                // the first failing screenshot in list order is the one reported.
                thumbnailPath = GetModImagePath(modDownloadMetadata.ThumbnailPath, modFolderPath);
                downloadTasks.Add(DownloadImage(modDownloadMetadata.ThumbnailPath, thumbnailPath, progressController, flowData));
            }

            // Every task is awaited before any result is checked, so a failure never leaves
            // downloads still running. With no screenshots and no thumbnail the list is empty, and
            // the method succeeds with a null thumbnail and an empty screenshot list.
            var results = await Task.WhenAll(downloadTasks).ConfigureAwait(false);

            foreach (var x in results)
                if (!x.Success)
                    return x.CastTo<DownloadResult>();

            // The thumbnail filename stays null, not empty, when the metadata has no thumbnail
            // path.
            string thumbnailFilename = null; 
            if (!string.IsNullOrEmpty(thumbnailPath))
                thumbnailFilename = Path.Combine(".metadata", Path.GetFileName(thumbnailPath));

            return new DownloadResult() {
                Success = true,
                ThumbnailFilename = thumbnailFilename,
                ScreenshotsFilenames = screenshots
            };
        }
        /// <summary>
        /// Only used internally, but can be used to download a mod without the SDK dependency tree.
        /// </summary>
        public async Task<SdkContracts.Result> DownloadContent(ModDownloadMetadata modDownloadMetadata, string contentFolderPath, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null) {
            // Repository metadata is fetched first because InstallToFolder needs it. A metadata
            // failure is returned unchanged and nothing is written to contentFolderPath.
            var fd = new FlowData(flowData);
            Log("Mods.DownloadContent", SdkContracts.Enums.LogLevel.L0_Info, fd);
            var repositoryMetaDataResult = await _executor.GetRepositoryMetaData(modDownloadMetadata.RepositoryPath, fd).ConfigureAwait(false);
            if (!repositoryMetaDataResult.Success)
                return repositoryMetaDataResult;
            return await _executor.InstallToFolder(
                repositoryMetaDataResult.RepositoryMetaData,
                modDownloadMetadata.RepositoryPath,
                modDownloadMetadata.Name,
                contentFolderPath,
                modDownloadMetadata.Version,
                progressController,
                doNotSetTransferStateToSuccessful,
                fd
                ).ConfigureAwait(false);
        }

        /// <summary>
        /// The size is calculated against the folder that versionToInstall would occupy, which
        /// suits a fresh install.
        /// </summary>
        public async Task<SdkContracts.Service.Mods.Result.ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string versionToInstall, FlowData flowData = null) {
            var fd = new FlowData(flowData);
            var repositoryMetaDataResult = await _executor.GetRepositoryMetaData(modDetails.RepositoryPath, fd);
            if (!repositoryMetaDataResult.Success)
                return repositoryMetaDataResult.CastTo<SdkContracts.Service.Mods.Result.ModInstallSizeResult>();
            var modFolderName = ModPath.GetModFolderName(modDetails.Id, versionToInstall, tempFolder: false, _logger);
            var folderAbsolutePath = _pathFactory.GetModsPath(modFolderName, LocalType.Subscribed);
            var patchSizeResult = await _executor.CalculateSizeOfPatch(
                repositoryMetaDataResult.RepositoryMetaData,
                modDetails.Name,
                folderAbsolutePath,
                versionToInstall,
                fd
            );
            if (!patchSizeResult.Success)
                return patchSizeResult.CastTo<SdkContracts.Service.Mods.Result.ModInstallSizeResult>();
            return new SdkContracts.Service.Mods.Result.ModInstallSizeResult() {
                Success = true,
                InstallSize = patchSizeResult.PatchSize
            };
        }

        /// <summary>
        /// The size is calculated against the folder of currentlyInstalledVersion, while the target
        /// is still versionToInstall. This suits an update from an installed copy, and it is the
        /// only difference from the other overload.
        /// </summary>
        public async Task<SdkContracts.Service.Mods.Result.ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string currentlyInstalledVersion, string versionToInstall, FlowData flowData = null){
            var fd = new FlowData(flowData);
            var repositoryMetaDataResult = await _executor.GetRepositoryMetaData(modDetails.RepositoryPath, fd);
            if (!repositoryMetaDataResult.Success)
                return repositoryMetaDataResult.CastTo<SdkContracts.Service.Mods.Result.ModInstallSizeResult>();
            var modFolderName = ModPath.GetModFolderName(modDetails.Id, currentlyInstalledVersion, tempFolder: false, _logger);
            var folderAbsolutePath = _pathFactory.GetModsPath(modFolderName, LocalType.Subscribed);
            var patchSizeResult = await _executor.CalculateSizeOfPatch(
                repositoryMetaDataResult.RepositoryMetaData,
                modDetails.Name,
                folderAbsolutePath,
                versionToInstall,
                fd
            );
            if (!patchSizeResult.Success)
                return patchSizeResult.CastTo<SdkContracts.Service.Mods.Result.ModInstallSizeResult>();
            return new SdkContracts.Service.Mods.Result.ModInstallSizeResult() {
                Success = true,
                InstallSize = patchSizeResult.PatchSize
            };
        }

        /// <summary>
        /// With no progress controller the transfer status passed to the downloader is null.
        /// Otherwise the status is looked up by the local path, so each image has its own download
        /// entry.
        /// </summary>
        internal async Task<SdkContracts.Result> DownloadImage(string remotePath, string localAbsolutePath, IProgressController progressController = null, FlowData flowData = null) {
            var fd = new FlowData(flowData);
            Log("Mods.DownloadImage", SdkContracts.Enums.LogLevel.L0_Info, fd);
            var transferStatus = progressController?.GetTransferStatus(ContractsEnums.ETransferType.Download, ContractsEnums.ETransferServiceType.Mods, localAbsolutePath);
            return await _fileDownloader.PerformDownload(remotePath, localAbsolutePath, transferStatus, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Failures are only logged as warnings and cleanup carries on, so the last delete result
        /// in the variable is never returned.
        /// </summary>
        internal async Task CleanUpDownloads(ModDownloadMetadata modDownloadMetadata, string modPath) {
            FileIOStatus deleteOperationResult = null;
            if (modPath != null) {
                // We only remove directories that came from the mod download and don't have
                // have the reserved names (such as .metadata, .collection or .history).
                var listAllSubdirectoriesResult = await _context.FileIO.ListDirectories(modPath).ConfigureAwait(false);
                // Every subfolder of the mod folder is deleted except .metadata. Folders are
                // deleted recursively, so nested content goes with them.
                if (listAllSubdirectoriesResult.Status.Success)
                    // At this point we have guaranteed that this won't be an installed mod yet,
                    // hence it's safe to only exclude the .metadata folder.
                    foreach (var folder in listAllSubdirectoriesResult.Result)
                        if (Path.GetFileName(folder) != ".metadata") {
                            deleteOperationResult = await _context.FileIO.DeleteDirectory(folder, true).ConfigureAwait(false);
                            if (!deleteOperationResult.Success)
                                Log(deleteOperationResult.Message, ContractsEnums.LogLevel.L2_Warning);
                        }
                // Only files directly in the mod folder are listed here. Files inside .metadata
                // are handled by the image deletes below, so .metadata files that are not listed
                // mod images stay in place.
                var listAllFilesResult = await _context.FileIO.ListFiles(modPath).ConfigureAwait(false);
                if (listAllFilesResult.Status.Success)
                    foreach (var file in listAllFilesResult.Result) {
                        deleteOperationResult = await _context.FileIO.Delete(file).ConfigureAwait(false);
                        if (!deleteOperationResult.Success)
                            Log(deleteOperationResult.Message, ContractsEnums.LogLevel.L2_Warning);
                    }
            }

            // The thumbnail and screenshots are deleted by the same path rule DownloadAllImages
            // used, so only files that download could have created are removed from .metadata.
            if (!string.IsNullOrEmpty(modDownloadMetadata.ThumbnailPath) && GetModImagePath(modDownloadMetadata.ThumbnailPath, modPath) != null) {
                deleteOperationResult = await _context.FileIO.Delete(GetModImagePath(modDownloadMetadata.ThumbnailPath, modPath)).ConfigureAwait(false);
                if (!deleteOperationResult.Success)
                    Log(deleteOperationResult.Message, ContractsEnums.LogLevel.L2_Warning);
            }
            if (modDownloadMetadata.Screenshots != null)
                foreach (var screenshot in modDownloadMetadata.Screenshots) {
                    deleteOperationResult = await _context.FileIO.Delete(GetModImagePath(screenshot.Image, modPath)).ConfigureAwait(false);
                    if (!deleteOperationResult.Success)
                        Log(deleteOperationResult.Message, ContractsEnums.LogLevel.L2_Warning);
                }
        }

        /// <summary>
        /// Only the file name of the remote image is kept. For example, "img/shots/a.png" under
        /// "/mods/x" becomes "/mods/x/.metadata/a.png".
        /// </summary>
        internal string GetModImagePath(string imageFilename, string modFolderPath) {
            return Path.Combine(modFolderPath, ".metadata", Path.GetFileName(imageFilename));
        }

        /// <summary>
        /// The dot is added here, so the extension is expected without a leading dot. A null, empty
        /// or whitespace extension returns the bare mod name.
        /// </summary>
        internal string GetModContentFileName(string modName, string fileExtension) {
            if (string.IsNullOrWhiteSpace(fileExtension))
                return modName;
            return $"{modName}.{fileExtension}";
        }

        /// <summary>
        /// Requests patch/repo followed by the repository path, sent with an auth header. The
        /// parsed result is returned with Url set only when the prepend value is usable.
        /// </summary>
        internal async Task<DownloadUrlResult> GetDownloadUrl(string repositoryPath, FlowData flowData = null) {
            var fd = new FlowData(flowData);
            Log("Mods.GetDownloadUrl", SdkContracts.Enums.LogLevel.L0_Info, fd);
            var response = await CreateRequestBuilder(fd)
                .SetPath("patch/repo")
                .AddToPath(repositoryPath)
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);
            var logicFlow = CreateResponseParser<GetDownloadUrlResponse>(response, fd);
            var data = logicFlow.GetResponse();
            var result = logicFlow.GetResultObject<DownloadUrlResult>();
            // The result comes back without a Url when the request failed, when either response
            // field is null, or when prepend is empty. The append field is only checked for null.
            if (!result.Success || data.append == null || data.prepend == null || data.prepend.Length == 0)
                return result;
            // For example, "/cdn/repo/" becomes "cdn/repo". Trim also removes runs of slashes at
            // both ends.
            result.Url = data.prepend.Trim('/'); // Trims initial and final `/` characters.
            return result;
        }
    }
}
