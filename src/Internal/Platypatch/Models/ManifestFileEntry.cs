/*
 * Holds one parsed manifest line: relative path, size, decoded hash bytes, flags, and an optional
 * compressed size and compression type.
 */
using System;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    internal class ManifestFileEntry
    {
        public ManifestFileEntry() { }

        public string RelativePath { get; set; }
        public long Size { get; set; }
        public byte[] Hash { get; set; }
        public ManifestFileEntryFlags Flags { get; set; }
        public long CompressedSize { get; set; }
        public string CompressionType { get; set; }
    }
}
