/*
 * Turns one "code:path" operation line into an operation type and a platform-native relative path.
 * Single-letter codes map to New, Patch, Delete, CreateDirectory, Symlink or UpdateFlags, and any
 * other code maps to Unknown.
 */
using System;
using System.IO;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    internal class PatchOperation
    {
        public PatchOperationType Type { get; private set; }
        public string RelativePath { get; private set; }

        public PatchOperation(string operationsLine)
        {
            var components = operationsLine.Split(':');
            // Lines that do not split into exactly two parts, including paths that contain a
            // colon, leave Type at its default and RelativePath null.
            if (components.Length != 2)
                return;

            Type = ParseType(components[0].Trim());
            // Separators are converted before trimming, so "n: data\file.bin" gives New and
            // "data/file.bin" on Unix.
            RelativePath = components[1].Replace('\\', Path.DirectorySeparatorChar).Trim();
        }

        private PatchOperationType ParseType(string code)
        {
            switch (code)
            {
                case "n":
                    return PatchOperationType.New;
                case "p":
                    return PatchOperationType.Patch;
                case "d":
                    return PatchOperationType.Delete;
                case "c":
                    return PatchOperationType.CreateDirectory;
                case "s":
                    return PatchOperationType.Symlink;
                case "k":
                    return PatchOperationType.UpdateFlags;
                default:
                    return PatchOperationType.Unknown;
            }
        }
    }
}
