/*
 * A remote Platypatch repository: its key, metadata, signed manifests and the download of the
 * files a manifest lists.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Util.Progress;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IRemoteRepository
    {
        /// <summary>
        /// IRemoteRepositoryFactory hands out repositories already initialized, so callers that use
        /// the factory need not call this.
        /// </summary>
        Task Initialize(FlowData flowData = null);
        Task<RepoMetaData> GetRepositoryMetaData(FlowData flowData = null);
        Task<FolderManifest> GetCompleteManifest(string version, FlowData flowData = null);
        Task<FolderManifest> GetDependenciesManifest(string version, FlowData flowData = null);
        /// <summary>
        /// A patch manifest is keyed by both the target version and the version it patches from.
        /// </summary>
        Task<FolderManifest> GetPatchManifest(string version, string fromVersion, FlowData flowData = null);
        /// <summary>
        /// Takes the same flag as FileDownloader.PerformDownload, where true leaves the transfer
        /// Ongoing after a file is written.
        /// </summary>
        Task<DownloadFilesResult> DownloadFilesInManifest(FolderManifest manifest, string absoluteLocalRootPath, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null);
    }
}
