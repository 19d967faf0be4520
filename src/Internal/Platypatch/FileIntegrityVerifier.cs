/*
 * Checks a local file against its manifest entry: a directory entry must exist as a directory; a
 * file must exist, have the entry's size and hash to the entry's bytes with the manifest's hash
 * algorithm (SHA256 when the manifest names none). A missing file or an unknown algorithm fails the
 * check.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Platypatch.Models;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class FileIntegrityVerifier : IFileIntegrityVerifier
    {
        public FileIntegrityVerifier(ILogger logger = null)
        {
            _logger = logger;
        }

        public bool CheckIntegrity(FolderManifest manifest, ManifestFileEntry fileEntry, string absoluteLocalPath, FlowData flowData = null)
        {
            if ((fileEntry.Flags & ManifestFileEntryFlags.Directory) != 0)
            {
                return Directory.Exists(absoluteLocalPath);
            }

            if (!File.Exists(absoluteLocalPath))
            {
                return false;
            }

            if (new FileInfo(absoluteLocalPath).Length != fileEntry.Size)
            {
                return false;
            }

            using (var hashAlgorithm = CreateHashAlgorithm(manifest.HashAlgorithm))
            {
                if (hashAlgorithm == null)
                {
                    _logger?.Log($"Unknown hash algorithm '{manifest.HashAlgorithm}' in manifest of {manifest.RemoteFolderPath}", LogLevel.L3_Error, flowData);
                    return false;
                }

                using (var stream = File.OpenRead(absoluteLocalPath))
                {
                    var hash = hashAlgorithm.ComputeHash(stream);
                    return fileEntry.Hash != null && hash.SequenceEqual(fileEntry.Hash);
                }
            }
        }

        private static HashAlgorithm CreateHashAlgorithm(string name)
        {
            switch ((name ?? "SHA256").Replace("-", "").Trim().ToUpperInvariant())
            {
                case "SHA256": return SHA256.Create();
                case "SHA1": return SHA1.Create();
                case "SHA512": return SHA512.Create();
                case "SHA384": return SHA384.Create();
                case "MD5": return MD5.Create();
                default: return null;
            }
        }

        private readonly ILogger _logger;
    }
}
