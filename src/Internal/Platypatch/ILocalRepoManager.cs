/*
 * The state of one local installation: the version installed there, the complete manifest of
 * that version, the size a patch to a version needs, and its removal.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Util;
using InternalResult = PRILALIO.SDK.Contracts.Result;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface ILocalRepoManager
    {
        Task<PatchSizeResult> CalculateSizeOfPatch(RepoMetaData repositoryMetadata, string versionToInstall, FlowData flowData = null);
        Task<OperationResult<string>> GetInstalledVersion(FlowData flowData = null);
        Task<InternalResult> WriteCompleteManifest(FolderManifest completeManifest, FlowData flowData = null);
        Task<InternalResult> WriteVersionFile(FlowData flowData = null);
        Task<InternalResult> Uninstall(bool clean, FlowData flowData = null);
    }
}
