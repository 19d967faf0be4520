/*
 * Downloads mods (content and images) and sizes their installs.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Util.Progress;
using SdkContracts = PRILALIO.SDK.Contracts;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    internal interface IModsDownloaderService
    {
        /// <summary>
        /// doNotSetTransferStateToSuccessful defaults to false on Download, DownloadToWip and
        /// DownloadContent; in its signature, DownloadToWip differs from Download only by a leading
        /// folderName.
        /// </summary>
        Task<DownloadResult> Download(ModDownloadMetadata modDownloadMetadata, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null);
        Task<DownloadResult> DownloadToWip(string folderName, ModDownloadMetadata modDownloadMetadata, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null);
        /// <summary>
        /// DownloadAllImages and DownloadContent each take a folder path and an optional
        /// IProgressController, null by default; DownloadContent returns a plain Result, not a
        /// DownloadResult.
        /// </summary>
        Task<DownloadResult> DownloadAllImages(ModDownloadMetadata modDownloadMetadata, string modFolderPath, IProgressController progressController = null, FlowData flowData = null);
        Task<SdkContracts.Result> DownloadContent(ModDownloadMetadata modDownloadMetadata, string contentFolderPath, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = null);
        /// <summary>
        /// In the second overload, currentlyInstalledVersion comes before versionToInstall, so a
        /// call with two strings binds the first one to the installed version.
        /// </summary>
        Task<SdkContracts.Service.Mods.Result.ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string versionToInstall, FlowData flowData = null);
        Task<SdkContracts.Service.Mods.Result.ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string currentlyInstalledVersion, string versionToInstall, FlowData flowData = null);
    }
}
