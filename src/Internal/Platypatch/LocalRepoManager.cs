/*
 * Manages one local installation of an app. Its state lives in .cpatch/<appName> of the
 * installation folder: "version" holds the installed version and "manifest" the complete manifest
 * of that version, which names the files an uninstall removes. The version given at creation is
 * the one WriteVersionFile records.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Exceptions;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Util;
using InternalResult = PRILALIO.SDK.Contracts.Result;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class LocalRepoManager : ILocalRepoManager
    {
        private const string StateFolderName = ".cpatch";

        private readonly IFileIO _fileIo;
        private readonly string _absoluteDestination;
        private readonly string _version;
        private readonly string _stateFolder;

        public LocalRepoManager(IFileIO fileIo, string absoluteDestination, string appName, string version)
        {
            _fileIo = fileIo;
            _absoluteDestination = absoluteDestination;
            _version = version;
            _stateFolder = Path.Combine(absoluteDestination, StateFolderName, appName);
        }

        private string VersionFilePath => Path.Combine(_stateFolder, "version");

        private string ManifestFilePath => Path.Combine(_stateFolder, "manifest");

        /// <summary>
        /// The unpacked size of the patch from the installed version, else of the full release
        /// (an installation without a direct patch is replaced), else the complete size; nothing
        /// when the version is installed already.
        /// </summary>
        public async Task<PatchSizeResult> CalculateSizeOfPatch(RepoMetaData repositoryMetadata, string versionToInstall, FlowData flowData = null)
        {
            Version target = null;
            if (!(repositoryMetadata?.Content?.Versions?.TryGetValue(versionToInstall, out target) ?? false))
            {
                throw new PlatypatchException($"Version {versionToInstall} is not in the repository");
            }

            var installedVersionResult = await GetInstalledVersion(flowData);
            if (!installedVersionResult.Status.Success)
            {
                return installedVersionResult.Status.ToResult().CastTo<PatchSizeResult>();
            }

            var installedVersion = installedVersionResult.Result ?? "-1";
            Patch patch = null;
            var hasPatch = target.Patches != null &&
                           (target.Patches.TryGetValue(installedVersion, out patch) || target.Patches.TryGetValue("-1", out patch));
            return new PatchSizeResult
            {
                Success = true,
                PatchSize = installedVersion == versionToInstall ? 0 : hasPatch ? patch.SizeUnpacked : target.CompleteSize
            };
        }

        /// <summary>
        /// Succeeds with a null version when nothing is installed.
        /// </summary>
        public async Task<OperationResult<string>> GetInstalledVersion(FlowData flowData = null)
        {
            if (!_fileIo.PathExists(VersionFilePath))
            {
                return new OperationResult<string> { Status = new FileIOStatus { Success = true } };
            }

            var versionResult = await _fileIo.ReadText(VersionFilePath, flowData);
            versionResult.Result = versionResult.Result?.Trim();
            return versionResult;
        }

        public Task<InternalResult> WriteCompleteManifest(FolderManifest completeManifest, FlowData flowData = null)
        {
            return WriteText(ManifestFilePath, completeManifest.RawContents, flowData);
        }

        public Task<InternalResult> WriteVersionFile(FlowData flowData = null)
        {
            return WriteText(VersionFilePath, _version, flowData);
        }

        /// <summary>
        /// A clean uninstall removes the whole installation folder; otherwise the files of the
        /// saved complete manifest and the installation's state are removed, and other files stay.
        /// </summary>
        public async Task<InternalResult> Uninstall(bool clean, FlowData flowData = null)
        {
            if (clean)
            {
                return _fileIo.PathExists(_absoluteDestination)
                    ? (await _fileIo.DeleteDirectory(_absoluteDestination, true)).ToResult()
                    : InternalResult.ResultSuccessful();
            }

            if (_fileIo.PathExists(ManifestFilePath))
            {
                var manifestResult = await _fileIo.ReadText(ManifestFilePath, flowData);
                if (!manifestResult.Status.Success)
                {
                    return manifestResult.Status.ToResult();
                }

                var manifest = new FolderManifest(string.Empty, manifestResult.Result, null);
                foreach (var entry in manifest.FileEntries.Where(e => !e.Flags.HasFlag(ManifestFileEntryFlags.Directory)))
                {
                    var path = Path.Combine(_absoluteDestination, entry.RelativePath);
                    var deleteResult = _fileIo.PathExists(path) ? await _fileIo.Delete(path) : new FileIOStatus { Success = true };
                    if (!deleteResult.Success)
                    {
                        return deleteResult.ToResult();
                    }
                }
            }

            return _fileIo.PathExists(_stateFolder)
                ? (await _fileIo.DeleteDirectory(_stateFolder, true)).ToResult()
                : InternalResult.ResultSuccessful();
        }

        private async Task<InternalResult> WriteText(string path, string text, FlowData flowData)
        {
            using (var data = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return (await _fileIo.Write(path, data, flowData)).ToResult();
            }
        }
    }
}
