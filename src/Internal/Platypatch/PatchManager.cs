/*
 * Reads a patch zip: its "operations" entry lists one operation per line ("n: path" and so on,
 * see PatchOperation), and the bytes of each new file sit at "files/<path>". Applying runs the
 * operations in order against the installation folder. Binary patches ("p") need a delta decoder
 * that this build does not hold, so they fail the job, as an unknown operation does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Exceptions;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Util.Progress;
using InternalResult = PRILALIO.SDK.Contracts.Result;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class PatchManager : IPatchManager
    {
        /// <summary>
        /// GetEntry matches this name exactly, so a patch without a top-level "operations" entry
        /// makes GetOperations throw.
        /// </summary>
        private const string OperationsEntryName = "operations";
        /// <summary>
        /// Prefix for the contents of new files and symlinks; OpenFile appends the relative path
        /// with forward slashes, as zip entry names use.
        /// </summary>
        private const string FilesFolderName = "files/";

        private readonly IFileIO _fileIo;
        /// <summary>
        /// Opened in the constructor and held until Dispose, so the patch file stays open for the
        /// manager's whole life and the owner must dispose it.
        /// </summary>
        private readonly ZipArchive _zip;

        public PatchManager(IFileIO fileIo, string patchZipFilePath)
        {
            _fileIo = fileIo;
            _zip = ZipFile.OpenRead(patchZipFilePath);
        }

        public async Task<List<PatchOperation>> GetOperations(FlowData flowData = null)
        {
            // A missing list throws instead of yielding an empty operation list.
            var entry = _zip.GetEntry(OperationsEntryName) ?? throw new PlatypatchException("The patch holds no operations list");
            using (var reader = new StreamReader(entry.Open()))
            {
                var lines = (await reader.ReadToEndAsync()).Split('\n');
                // Blank lines, such as the one after a trailing newline, are dropped before each
                // line is parsed into a PatchOperation.
                return lines.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => new PatchOperation(l)).ToList();
            }
        }

        public async Task<InternalResult> ApplyOperations(List<PatchOperation> operations, FolderManifest completeManifest, string absoluteDestination,
            IProgressController progressController = null, FlowData flowData = null)
        {
            // Sized to the operation count and advanced by one per completed operation, so a
            // failed run leaves it short; with no controller, no progress is reported.
            var progress = progressController?.GetSubProcessChunk((ulong)operations.Count);
            foreach (var operation in operations)
            {
                // A null relative path resolves to the installation folder itself.
                var path = Path.Combine(absoluteDestination, operation.RelativePath ?? string.Empty);
                // Starts as success so that steps writing nothing, such as a delete of a missing
                // path, pass the check below.
                var status = new FileIOStatus { Success = true };
                switch (operation.Type)
                {
                    case PatchOperationType.New:
                        using (var data = OpenFile(operation.RelativePath))
                        {
                            status = await _fileIo.Write(path, data, flowData);
                        }
                        break;
                    case PatchOperationType.Delete:
                        // The file test comes first; a path that is neither a file nor a directory
                        // is skipped as success.
                        if (File.Exists(path))
                            status = await _fileIo.Delete(path);
                        else if (Directory.Exists(path))
                            status = await _fileIo.DeleteDirectory(path, true);
                        break;
                    case PatchOperationType.CreateDirectory:
                        status = await _fileIo.CreateDirectory(path);
                        break;
                    case PatchOperationType.Symlink:
                        using (var reader = new StreamReader(OpenFile(operation.RelativePath)))
                        {
                            // The entry's text is the link target; failures here throw rather than
                            // returning a status.
                            File.CreateSymbolicLink(path, await reader.ReadToEndAsync());
                        }
                        break;
                    case PatchOperationType.UpdateFlags:
                        // The manifest entry is found by exact string match on the relative path.
                        // Only the executable flag is applied, and only off Windows: a mode of
                        // 0644 becomes 0755. A null manifest or a missing entry leaves the file
                        // unchanged.
                        var entry = completeManifest?.FileEntries.FirstOrDefault(e => e.RelativePath == operation.RelativePath);
                        if (entry != null && entry.Flags.HasFlag(ManifestFileEntryFlags.Executable) && !OperatingSystem.IsWindows())
                            File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
                        break;
                    case PatchOperationType.Patch:
                        throw new PlatypatchException($"Binary patch of {operation.RelativePath} is not supported: no delta decoder in this build");
                    default:
                        throw new PlatypatchException($"Unknown patch operation for {operation.RelativePath}");
                }

                // The first failure ends the run; later operations are skipped and earlier ones
                // stay applied.
                if (!status.Success)
                {
                    return status.ToResult();
                }
                progress?.RecordProgress(1);
            }

            return InternalResult.ResultSuccessful();
        }

        private Stream OpenFile(string relativePath)
        {
            // On Windows, "bin\game.exe" becomes "files/bin/game.exe".
            var entryName = FilesFolderName + relativePath.Replace(Path.DirectorySeparatorChar, '/');
            var entry = _zip.GetEntry(entryName) ?? throw new PlatypatchException($"The patch holds no file {relativePath}");
            return entry.Open();
        }

        public void Dispose()
        {
            _zip.Dispose();
        }
    }
}
