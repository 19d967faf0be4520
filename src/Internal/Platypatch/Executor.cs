/*
 * Runs content jobs against remote repositories and a local installation folder: reading
 * repository metadata, sizing a patch, installing or patching to a version, and uninstalling. The
 * async public methods wrap the caller's FlowData in a new instance and build a remote repository,
 * local repo manager or patch manager from the injected factories. They catch exceptions and
 * return them as failed results. InstallToFolder resolves the target version, compares it with
 * what is installed, and uses either a direct patch or an uninstall followed by the full release.
 * It then downloads one zip into a hashed staging folder, saves the complete manifest, applies
 * operations, writes the version file and deletes the staging folder, forwarding progress as
 * install events throughout.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Exceptions;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Events.Download;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Internal.Enums;
using InternalResult = PRILALIO.SDK.Contracts.Result;

namespace PRILALIO.SDK.Internal.Platypatch
{
    /// <summary>
    /// Class representing a patch job executor (see <see cref="IExecutor"/> for a description of its purpose)
    /// </summary>
    [Preserve]
    internal class Executor : IExecutor
    {
        /// <summary>
        /// Turns a repository name into the remote repository that serves metadata, manifests and
        /// downloads; its Create call is awaited.
        /// </summary>
        private readonly IRemoteRepositoryFactory _remoteRepositoryFactory;
        /// <summary>
        /// Builds a manager for one installation from its folder, app name and version; Uninstall
        /// passes null as the version.
        /// </summary>
        private readonly ILocalRepoManagerFactory _localRepoManagerFactory;
        /// <summary>
        /// Optional: every use goes through ?., so with no logger the messages are dropped.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Used only to find and delete the staging folder after an install.
        /// </summary>
        private readonly IFileIO _fileIo;
        /// <summary>
        /// Opens a downloaded patch zip; the manager it returns is disposed once its operations
        /// have run.
        /// </summary>
        private readonly IPatchManagerFactory _patchManagerFactory;
        /// <summary>
        /// Supplies the staging folder for patch downloads, given the hashed repository name.
        /// </summary>
        private readonly IPathFactory _pathFactory;
        /// <summary>
        /// Optional: when null, no install progress events are published.
        /// </summary>
        private readonly IInternalEventHub _internalEventHub;
        /// <summary>
        /// Size of the sub-chunk InstallToFolder takes from the progress controller. It matches the
        /// eight RecordProgress(1) calls of a full successful run, so such a run fills the chunk
        /// exactly.
        /// </summary>
        private const int TotalInstallationProgressChunk = 8;

        // Constructor
        [Preserve]
        public Executor(IRemoteRepositoryFactory remoteRepositoryFactory, ILocalRepoManagerFactory localRepoManagerFactory,
            IFileIO fileIo, IPatchManagerFactory patchManagerFactory, IPathFactory pathFactory, IInternalEventHub internalEventHub = null,
            ILogger logger = null)
        {
            // Only the event hub and logger may be null; the other dependencies are used without
            // null checks.
            _remoteRepositoryFactory = remoteRepositoryFactory;
            _localRepoManagerFactory = localRepoManagerFactory;
            _fileIo = fileIo;
            _patchManagerFactory = patchManagerFactory;
            _pathFactory = pathFactory;
            _internalEventHub = internalEventHub;
            _logger = logger;
        }

        /// <summary>
        /// Method to retrieve information about a given repository
        /// </summary>
        /// <param name="repositoryName">Name of the repository to query. This is the name of the folder, not a complete URL.</param>
        /// <param name="flowData"><see cref="FlowData"/> to send with the request</param>
        /// <returns>A <see cref="RepositoryMetaDataResult"/></returns>
        public async Task<RepositoryMetaDataResult> GetRepositoryMetaData(string repositoryName,
            FlowData flowData = null)
        {
            // Every call and log line below uses this new instance built from the caller's
            // FlowData, which may be null.
            var fd = new FlowData(flowData);
            try
            {
                // Both the repository lookup and the metadata fetch sit inside the try, so a
                // failure in either becomes a failed result.
                var remoteRepo = await _remoteRepositoryFactory.Create(repositoryName);
                var remoteMetaData = await remoteRepo.GetRepositoryMetaData(fd);

                return new RepositoryMetaDataResult
                {
                    Success = true, RepositoryMetaData = remoteMetaData
                };
            }
            catch (ExceptionWithSubCategory e)
            {
                // Sub-categorised exceptions are turned into a result by their own ToResult and
                // cast to the metadata result type, skipping the log line. This catch has to come
                // before catch (Exception).
                return e.ToResult().CastTo<RepositoryMetaDataResult>();
            }
            catch (Exception e)
            {
                _logger?.Log(
                    $"Error getting repository metadata for repository {repositoryName}, got exception: {e.Message}",
                    LogLevel.L3_Error, fd);
                // Other exceptions are logged at error level and classified. PlatypatchException
                // gives PlatypatchError and anything else gives InternalError; the Error carries
                // the exception message and an empty third argument.
                var category = e is PlatypatchException
                               ? Errors.InternalError.PlatypatchError
                               : Errors.InternalError.InternalError;
                
                return new RepositoryMetaDataResult
                {
                    Success = false,
                    Error = new Error(category, e.Message, "")
                };
            }
        }

        /// <summary>
        /// Method to calculate the size of a patch to a certain version
        /// </summary>
        /// <param name="repositoryMetadata"><see cref="RepoMetaData"/> related to the patches</param>
        /// <param name="appName">Name of the app (used to locate the right installation)</param>
        /// <param name="absoluteDestination">Installation destination folder</param>
        /// <param name="versionToInstall">Version the patch job will patch to</param>
        /// <param name="flowData"><see cref="FlowData"/> to send with the request</param>
        /// <returns>A <see cref="PatchSizeResult"/></returns>
        public async Task<PatchSizeResult> CalculateSizeOfPatch(RepoMetaData repositoryMetadata, string appName,
            string absoluteDestination, string versionToInstall,
            FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            try
            {
                // The manager is bound to the version being sized, and the same version is passed
                // again to the size calculation.
                var localRepoManager = _localRepoManagerFactory.Create(absoluteDestination, appName, versionToInstall);
                var patchSize =
                    await localRepoManager.CalculateSizeOfPatch(repositoryMetadata, versionToInstall, fd);
                
                // The manager's result is returned as is, whether it succeeded or failed.
                return patchSize;
            }
            catch (ExceptionWithSubCategory e)
            {
                return e.ToResult().CastTo<PatchSizeResult>();
            }
            catch (Exception e)
            {
                _logger?.Log(
                    $"Error calculating size of patch for version {versionToInstall} in destination folder {absoluteDestination}, got exception: {e.Message}",
                    LogLevel.L3_Error, fd);
                // Same classification as in GetRepositoryMetaData.
                var category = e is PlatypatchException
                               ? Errors.InternalError.PlatypatchError
                               : Errors.InternalError.InternalError;

                return new PatchSizeResult
                {
                    Success = false,
                    Error = new Error(category, e.Message, "")
                };
            }
        }

        /// <summary>
        /// Method to perform a patch job, patching a local installation to a specified version, using a given repository URI
        /// </summary>
        /// <param name="repositoryMetadata">Repository <see cref="RepoMetaData"/></param>
        /// <param name="repositoryName">Repository name</param>
        /// <param name="appName">App name</param>
        /// <param name="absoluteDestination">Absolute path to installation folder</param>
        /// <param name="version">Version to install (if not specified, uses the most recent version)</param>
        /// <param name="progressController"><see cref="IProgressController"/> if SDK operates asynchronously,
        /// during installation process. Null otherwise.</param>
        /// <param name="doNotSetTransferStateToSuccessful">If true, HttpTransferOperation will not set transfer state to successful</param>
        /// <param name="flowData"><see cref="FlowData"/> to send with the request</param>
        /// <returns>An <see cref="InternalResult"/> with the result of the installation job</returns>
        public async Task<InternalResult> InstallToFolder(RepoMetaData repositoryMetadata, string repositoryName, string appName, string absoluteDestination,
            string version = null, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            _logger?.Log($"Install {appName} to folder {absoluteDestination}", LogLevel.L0_Info, fd);
            // The lambda below captures currentStage, so each forwarded event reports the stage in
            // effect when the event fires. The same holds for version: events raised before a null
            // version is resolved carry null, and later ones carry the resolved value.
            var currentStage = InstallStage.PreStepsStarted;

            // Every ProgressChanged on the controller, including download and apply-operation
            // progress, becomes an InstallProgressEvent. Each event is tagged with the
            // controller's Reference and this job's repository, app, folder and version.
            var progressSubscription = new EventHandler<float>((_, progress) =>
            {
                PublishInstallStatusUpdateEvent(currentStage, progressController?.Reference, progress, repositoryName, appName, absoluteDestination, version);
            });

            // Storing variable here to allow deletion if exception happens
            var patchZipFilePath = "";
            try
            {
                // Listen to *all* download progress events, and forward them as install progress events
                if (progressController != null)
                {
                    // Subscribed before any work starts; the finally block removes it on every
                    // exit, early returns included.
                    progressController.ProgressChanged += progressSubscription;
                }

                // The repository is created before any version check, so a failure here fails the
                // call even when the version is already installed.
                var remoteRepository = await _remoteRepositoryFactory.Create(repositoryName);

                // Null when there is no controller, and then every RecordProgress below is skipped
                // through ?.
                var overallInstallProgress = progressController?.GetSubProcessChunk(TotalInstallationProgressChunk);

                // With no version given, the last entry of VersionOrder is used. An empty list
                // makes Last throw, which ends in the general catch as InternalError.
                if (version == null)
                {
                    // Version not set, install most recent
                    version = repositoryMetadata.Content.VersionOrder.Last();
                }

                var localRepoManager = _localRepoManagerFactory.Create(absoluteDestination, appName, version);
                var installedVersionResult = await localRepoManager.GetInstalledVersion(fd);
                // If the installed version can't be read, the call ends with that status before
                // any install step.
                if (!installedVersionResult.Status.Success)
                {
                    return installedVersionResult.Status.ToResult();
                }
                
                // "-1" stands for no installation and is looked up as a key in the target's
                // Patches, as the fallback below relies on.
                var installedVersion = installedVersionResult.Result ?? "-1";

                // Target already present: success without recording any progress.
                if (installedVersion == version)
                {
                    // Version already installed, no need to do anything
                    return Contracts.Result.ResultSuccessful();
                }

                // First of the eight progress steps.
                overallInstallProgress?.RecordProgress(1);

                // Check if there is a possible patch step from "installedVersion"
                if (!IsValidPatchStep(repositoryMetadata, installedVersion, version))
                {
                    // If there is no direct patch from an existing installation, uninstall it and install from release
                    if (installedVersion != "-1" && (repositoryMetadata.Content?.Versions?.ContainsKey(version) ?? false))
                    {
                        // Example: installed 1.0, target 1.2 whose Patches hold only 1.1 and -1.
                        // Because 1.2 exists, 1.0 is uninstalled with clean set to false and the
                        // job continues from -1.
                        var uninstallBeforeInstalling =
                            await Uninstall(absoluteDestination, appName, false, fd);
                        if (!uninstallBeforeInstalling.Success)
                        {
                            return uninstallBeforeInstalling;
                        }

                        // Go to release step
                        installedVersion = "-1";
                    }
                    else
                    {
                        // Reached when nothing is installed and there is no -1 entry, or when the
                        // target is missing from Versions. For example, going from -1 to 2.0 gives
                        // "Going from version -1 to version 2.0 is not supported".
                        return new InternalResult
                        {
                            Success = false,
                            Error = new Error(Errors.InternalError.InternalError,
                                "Going from version " + installedVersion + " to version " + version +
                                " is not supported", "")
                        };
                    }
                }

                // From here on, forwarded download progress carries the PatchDownloadStarted
                // stage.
                currentStage = InstallStage.PatchDownloadStarted;
                overallInstallProgress?.RecordProgress(1);

                // Download zip file to temporary locations
                var downloadPatchZipResult =
                    await DownloadPatchZip(remoteRepository, repositoryName, version, installedVersion,
                        progressController, doNotSetTransferStateToSuccessful, fd);
                if (!downloadPatchZipResult.Success)
                {
                    // A failed download may still report a zip path, and the folder holding it is
                    // removed before returning; a null path makes cleanup do nothing.
                    await CleanupTemporaryFiles(downloadPatchZipResult.ZipFilePath);
                    return downloadPatchZipResult;
                }

                // Kept outside the try so the general catch can delete the staging folder if a
                // later step throws.
                patchZipFilePath = downloadPatchZipResult.ZipFilePath;
                currentStage = InstallStage.PatchDownloadCompleted;
                overallInstallProgress?.RecordProgress(1);

                // The target's complete manifest is fetched and saved locally before any operation
                // runs, and is also handed to ApplyOperations.
                var completeManifest = await remoteRepository.GetCompleteManifest(version, fd);

                var saveCompleteManifestResult = await localRepoManager.WriteCompleteManifest(completeManifest, fd);
                if (!saveCompleteManifestResult.Success)
                {
                    await CleanupTemporaryFiles(patchZipFilePath);
                    return saveCompleteManifestResult;
                }
                overallInstallProgress?.RecordProgress(1);

                InternalResult applyOperationsResult;
                // The using block disposes the patch manager before its result is checked and
                // before cleanup deletes the zip's folder.
                using (var patchManager = _patchManagerFactory.Create(patchZipFilePath))
                {
                    var operations = await patchManager.GetOperations(fd);

                    // Patch operations started
                    currentStage = InstallStage.ApplyOperationsStarted;
                    overallInstallProgress?.RecordProgress(1);

                    // Progress raised while applying reaches the subscription with the
                    // ApplyOperationsStarted stage.
                    applyOperationsResult = await patchManager.ApplyOperations(operations, completeManifest, absoluteDestination, progressController, fd);
                }

                if (!applyOperationsResult.Success)
                {
                    // On failure the staging folder is removed, and the version file is left
                    // unwritten.
                    await CleanupTemporaryFiles(patchZipFilePath);
                    return applyOperationsResult;
                }

                currentStage = InstallStage.ApplyOperationsCompleted;
                overallInstallProgress?.RecordProgress(1);

                // Write version file in local repository
                var writeVersionFileResult = await localRepoManager.WriteVersionFile(null);
                if (!writeVersionFileResult.Success)
                {
                    await CleanupTemporaryFiles(patchZipFilePath);
                    return writeVersionFileResult;
                }
                overallInstallProgress?.RecordProgress(1);

                // Cleanup runs last, and if it fails the whole call fails, even though the content
                // and version file are already in place.
                var cleanupResult = await CleanupTemporaryFiles(patchZipFilePath);
                if (!cleanupResult.Success)
                {
                    return cleanupResult;
                }
                currentStage = InstallStage.CleanupCompleted;
                // Eighth and final step, which fills the sub-chunk.
                overallInstallProgress?.RecordProgress(1);

                return Contracts.Result.ResultSuccessful();
            }
            catch (ExceptionWithSubCategory e)
            {
                // Sub-categorised exceptions become their own result after the same cleanup,
                // without the log line below.
                await CleanupTemporaryFiles(patchZipFilePath);
                return e.ToResult();
            }
            catch (Exception e)
            {
                _logger?.Log(
                    $"Error installing {appName} (version: {version}) to folder {absoluteDestination}, got exception: {e.Message}",
                    LogLevel.L3_Error, fd);

                // patchZipFilePath is still empty if the exception came before the download
                // finished, and cleanup then does nothing.
                await CleanupTemporaryFiles(patchZipFilePath);

                var category = e is PlatypatchException
                               ? Errors.InternalError.PlatypatchError
                               : Errors.InternalError.InternalError;

                return new InternalResult
                {
                    Success = false,
                    Error = new Error(category, e.Message, "")
                };
            }
            finally
            {
                // Undo progress controller subscription
                if (progressController != null)
                {
                    // Runs on every exit path, so a controller reused for later jobs stops
                    // forwarding to this one.
                    progressController.ProgressChanged -= progressSubscription;
                }
            }
        }
        
        /// <summary>
        /// Method to verify if there is a valid patch step from <paramref name="installedVersion"/> to
        /// <paramref name="toVersion"/>
        /// </summary>
        /// <param name="repositoryMetadata">Repository <see cref="RepoMetaData"/></param>
        /// <param name="installedVersion">Version installed</param>
        /// <param name="toVersion">Version intended to</param>
        /// <returns></returns>
        private bool IsValidPatchStep(RepoMetaData repositoryMetadata, string installedVersion, string toVersion)
        {
            // Returns false when the metadata, its content, its versions or the target entry is
            // missing. Otherwise it is true only if the target's Patches has the installed version
            // as a key. For example, with Versions["1.2"].Patches keyed 1.1 and -1, starting from
            // 1.1 gives true and from 1.0 gives false.
            if (!(repositoryMetadata?.Content?.Versions?.ContainsKey(toVersion) ?? false))
            {
                return false;
            }

            return repositoryMetadata.Content.Versions[toVersion].Patches.ContainsKey(installedVersion);
        }

        private void PublishInstallStatusUpdateEvent(InstallStage installStage, string reference, float currentProgress, string repositoryName, string appName, string absoluteDestination, string version) 
        {
            // Does nothing when there is no event hub. Each event records the stage and progress
            // values passed in.
            _internalEventHub?.Publish(new InstallProgressEvent
            {
                // Unique event ID to allow for event deduplication
                EventId = Guid.NewGuid(),

                Reference = reference,
                CurrentStage = installStage,
                Progress = currentProgress,
                RepositoryName = repositoryName,
                AppName = appName,
                InstallFolder = absoluteDestination,
                InstallingVersion = version
            });
        }

        /// <summary>
        /// Method to download the Patch Zip
        /// </summary>
        /// <param name="remoteRepository">The remote repository from where zip should be downloaded.</param>
        /// <param name="repositoryName">Name of the repository.</param>
        /// <param name="version">Version to download zip for</param>
        /// <param name="installedVersion">Version that is going to be patched</param>
        /// <param name="progressController">The progress controller</param>
        /// <param name="doNotSetTransferStateToSuccessful">If true, The <see cref="HttpTransferOperation"/> will not set the files transfer state to successful</param>
        /// <param name="fd">FlowData to send with the request</param>
        /// <returns></returns>
        private async Task<DownloadPatchZipResult> DownloadPatchZip(IRemoteRepository remoteRepository,
            string repositoryName,
            string version,
            string installedVersion,
            IProgressController progressController, bool doNotSetTransferStateToSuccessful = false, FlowData fd = null)
        {
            _logger?.Log("InstallToFolder.DownloadPatchZip", LogLevel.L0_Info, fd);
            // The patch manifest is chosen by the pair of target and installed version, so after
            // the fallback the -1 entry is requested.
            var patchManifest = await remoteRepository.GetPatchManifest(version, installedVersion, fd);
            // The folder is derived only from the repository name, so two installs from the same
            // repository use the same staging folder.
            var patchZipStagingPath = GetPatchStagingPath(repositoryName);
            var downloadFilesResult =
                await remoteRepository.DownloadFilesInManifest(patchManifest, patchZipStagingPath, progressController, doNotSetTransferStateToSuccessful, fd);
            if (!downloadFilesResult.Success)
            {
                // On failure the result is recast and given its first local path, if any, so the
                // caller can delete the staging folder.
                var failedResult = downloadFilesResult.CastTo<DownloadPatchZipResult>();
                failedResult.ZipFilePath = downloadFilesResult.LocalPaths?.FirstOrDefault();
                return failedResult;
            }

            // Exactly one file must arrive. A null LocalPaths also fails, since null != 1, and the
            // message then reports 0. Two files report 2, and the first path is still returned for
            // cleanup.
            if (downloadFilesResult.LocalPaths?.Count != 1)
            {
                return new DownloadPatchZipResult
                {
                    Success = false,
                    ZipFilePath = downloadFilesResult.LocalPaths?.FirstOrDefault(),
                    Error = new Error(Errors.InternalError.PlatypatchError,
                        $"A single patch zip file should have been downloaded, but downloaded {downloadFilesResult.LocalPaths?.Count ?? 0} files.",
                        string.Empty)
                };
            }

            // Success carries the patch manifest as well as the single zip path.
            return new DownloadPatchZipResult
            {
                Success = true,
                PatchManifest = patchManifest,
                ZipFilePath = downloadFilesResult.LocalPaths.First()
            };
        }

        /// <summary>
        /// Method to cleanup temporary files at the end of the process
        /// </summary>
        /// <param name="path">Path to any file in the temporary folder to be cleaned.</param>
        /// <returns></returns>
        private async Task<InternalResult> CleanupTemporaryFiles(string path)
        {
            // A null or empty path means nothing was staged, so there is nothing to delete and the
            // result is success.
            if (string.IsNullOrEmpty(path))
            {
                return Contracts.Result.ResultSuccessful();
            }
            // Deletes the folder that holds the file, not just the file, passing true to
            // DeleteDirectory.
            var tempDirectoryPath = _fileIo.DiskIO.GetDirectoryName(path);
            var directoryDeletionResult = await _fileIo.DeleteDirectory(tempDirectoryPath, true);
            // A failed deletion is converted with ToResult and returned as the failure.
            if (!directoryDeletionResult.Success)
            {
                return directoryDeletionResult.ToResult();
            }
            return Contracts.Result.ResultSuccessful();
        }

        /// <summary>
        /// Method to retrieve the folder where the patch zip file for a given repository should be stored
        /// </summary>
        /// <param name="repoName">Name of the repository</param>
        /// <returns>Patch zip folder on disk</returns>
        public string GetPatchStagingPath(string repoName)
        {
            // Deterministic: the same repository name always gives the same hash and so the same
            // staging folder.
            var pathSafeRepoName = GetPathSafeRepoName(repoName);
            return _pathFactory.GetPatchDownloadStagingPath(pathSafeRepoName);
        }

        /// <summary>
        /// Method to retrieve a repository name that does not clash on disks not supporting special characters
        /// </summary>
        /// <param name="repoName">Name of the repository</param>
        /// <returns>A path safe repository name</returns>
        private string GetPathSafeRepoName(string repoName)
        {
            // SHA-256 of the name's UTF-8 bytes; the raw name never reaches the path factory.
            return CryptUtils.HashString(repoName, HashingAlgorithm.SHA256, StringEncoding.UTF8);
        }

        /// <summary>
        /// Method to uninstall the local installation of a given app
        /// </summary>
        /// <param name="absoluteInstallationPath">Installation folder</param>
        /// <param name="appName">Name of the app to uninstall</param>
        /// <param name="clean">True to clean <span style="font-weight:bold">all</span> signs of existence, false otherwise</param>
        /// <param name="flowData">The flow data.</param>
        /// <returns></returns>
        public async Task<InternalResult> Uninstall(string absoluteInstallationPath, string appName, bool clean, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            try
            {
                // Created with a null version, since no target version applies to removal.
                var localRepoManager =
                    _localRepoManagerFactory.Create(absoluteInstallationPath, appName, null);
                // The manager's result is returned unchanged; InstallToFolder calls this with
                // clean set to false.
                return await localRepoManager.Uninstall(clean, fd);
            }
            catch (Exception e)
            {
                // There is only one catch here, so a sub-categorised exception is also logged and
                // classified as PlatypatchError or InternalError, not turned into its own result.
                _logger?.Log(
                    $"Error uninstalling {appName} from folder {absoluteInstallationPath}, got exception: {e.Message}",
                    LogLevel.L3_Error, fd);
                var category = e is PlatypatchException
                               ? Errors.InternalError.PlatypatchError
                               : Errors.InternalError.InternalError;
                
                return new InternalResult
                {
                    Success = false,
                    Error = new Error(category, e.Message, "")
                };
            }
        }
    }
}
