/*
 * Tells whether a local file matches its manifest entry.
 */
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IFileIntegrityVerifier
    {
        bool CheckIntegrity(FolderManifest manifest, ManifestFileEntry fileEntry, string absoluteLocalPath, FlowData flowData = null);
    }
}
