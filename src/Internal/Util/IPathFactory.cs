/*
 * Turns file names of the kit into full paths under the configured root folders.
 */
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Internal.Util
{
    internal interface IPathFactory
    {
        string GetPath(string path);
        string GetAchievementsPath(string path);
        string GetCloudSavesPath(string path = "");
        string GetModsPath(string path = "", LocalType type = LocalType.Subscribed);
        string GetModsRootPath(string path = "");
        string GetModsMetadataPath(string modFolder, LocalType type);
        string GetModPlaysetsMetadataPath(string playsetKey);
        string GetJournalPath(string journalName);
        string GetPatchDownloadStagingPath(string repositoryFolderName);
    }
}
