/*
 * Builds mod folder and playset journal names and locates a mod resource file on disk.
 */
using System.IO;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
    internal static class ModPath
    {
        internal static string GetModFolderName(int modId, string version, bool tempFolder = false, ILogger logger = null)
        {
            // A non-positive id or blank version is logged as a warning and yields null instead of
            // a name.
            if (modId <= 0 || string.IsNullOrWhiteSpace(version))
            {
                logger?.Log($"GetModFolderName was called with invalid values modId={modId} version={version}!", LogLevel.L2_Warning);
                return null;
            }
            
            // E.g. id 42 and version "3" give "42_3", or "Temp_42_3" with tempFolder set.
            var res = $"{modId}_{version}";
            if (tempFolder)
            {
                res = $"Temp_{res}";
            }
            return res;
        }

        internal static string GetPlaysetModsJournalName(string journalName, int playsetId)
        {
            // Prefixes the playset id, e.g. 7 and "mods.json" give "7_mods.json".
            return $"{playsetId}_{journalName}";
        }
        
        internal static bool VerifyModResourceAbsolutePath(IFileIO fileIO, string modPath, string resourceFileName, out string absolutePath)
        {
            // The .metadata subfolder is checked before the mod root, so a copy there wins; when
            // neither exists the out path is null.
            var metadataAbsolutePath = Path.Combine(modPath, ".metadata", resourceFileName);
            if (fileIO.PathExists(metadataAbsolutePath))
            {
                absolutePath = metadataAbsolutePath;
                return true;
            }
            var pathInModRoot = Path.Combine(modPath, resourceFileName);
            if (fileIO.PathExists(pathInModRoot))
            {
                absolutePath = pathInModRoot;
                return true;
            }
            absolutePath = null;
            return false;
        }
    }
}
