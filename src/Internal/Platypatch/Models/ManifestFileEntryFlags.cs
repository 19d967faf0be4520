/*
 * Flags of a manifest file entry, one bit per flag letter of the manifest line.
 */
using System;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [Flags]
    internal enum ManifestFileEntryFlags
    {
        None = 0,
        Directory = 1,
        Readable = 2,
        Writable = 4,
        Executable = 8,
        Compressed = 16,
        Symlink = 32
    }
}
