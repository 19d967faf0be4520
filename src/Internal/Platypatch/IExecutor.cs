/*
 * Runs patch jobs of a Platypatch repository: reads its metadata, sizes a patch, installs a
 * version to a folder and uninstalls it, and names the staging folder of its patch downloads.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Util.Progress;
using InternalResult = PRILALIO.SDK.Contracts.Result;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IExecutor
    {
        Task<RepositoryMetaDataResult> GetRepositoryMetaData(string repositoryName, FlowData flowData = null);
        Task<PatchSizeResult> CalculateSizeOfPatch(RepoMetaData repositoryMetadata, string appName, string absoluteDestination, string versionToInstall, FlowData flowData = null);
        Task<InternalResult> InstallToFolder(RepoMetaData repositoryMetadata, string repositoryName, string appName, string absoluteDestination, string version = null, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null);
        string GetPatchStagingPath(string repoName);
        Task<InternalResult> Uninstall(string absoluteInstallationPath, string appName, bool clean, FlowData flowData = null);
    }
}
