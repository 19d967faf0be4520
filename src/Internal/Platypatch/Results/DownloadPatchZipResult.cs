/*
 * A result that carries a patch FolderManifest and a zip file path alongside the base Result
 * fields.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Internal.Platypatch.Models;

namespace PRILALIO.SDK.Internal.Platypatch.Results
{
    internal class DownloadPatchZipResult : Result
    {
        public FolderManifest PatchManifest { get; set; }
        public string ZipFilePath { get; set; }
    }
}
