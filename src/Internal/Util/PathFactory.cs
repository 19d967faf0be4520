/*
 * Resolves paths under the root folder (Config.DiskIORoot, else "ExampleStudio" in the
 * application's persistent data folder); achievements files go under Config.Achievements.RootPath
 * when set, else under <namespace>/achievements in the root folder; cloud saves go under
 * Config.CloudSaves.RootPath when set, else under cloudsaves in the root folder; mods files go
 * under Config.Mods.RootPath when set, else under <namespace>/mods in the root folder, each mod in
 * the Subscribed, WorkInProgress or Unmanaged folder of its type, its metadata in
 * .metadata/metadata.json of its folder, playsets in "playsets" and change journals in "journals";
 * patch downloads are staged in "patchstaging" of the root folder.
 */
using System.IO;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Internal.Util
{
    internal class PathFactory : IPathFactory
    {
        private const string SubscribedFolderName = "Subscribed";
        private const string WorkInProgressFolderName = "WorkInProgress";
        private const string UnmanagedFolderName = "Unmanaged";
        private readonly string _namespace;
        private readonly string _defaultRootPath;

        public string RootPath { get; set; }
        public string AchievementsRootPath { get; set; }
        public string CloudSavesRootPath { get; set; }
        public string ModsRootPath { get; set; }

        public PathFactory(string @namespace)
        {
            _namespace = @namespace;
            var persistentDataPath = UnityEngine.Application.persistentDataPath;
            _defaultRootPath = string.IsNullOrEmpty(persistentDataPath) ? "ExampleStudio" : Path.Combine(persistentDataPath, "ExampleStudio");
        }

        public string GetPath(string path)
        {
            return Path.Combine(string.IsNullOrEmpty(RootPath) ? _defaultRootPath : RootPath, path);
        }

        public string GetAchievementsPath(string path)
        {
            if (string.IsNullOrEmpty(AchievementsRootPath))
            {
                return GetPath(Path.Combine(_namespace ?? "", "achievements", path));
            }
            return Path.Combine(AchievementsRootPath, path);
        }

        public string GetCloudSavesPath(string path = "")
        {
            if (string.IsNullOrEmpty(CloudSavesRootPath))
            {
                return GetPath(Path.Combine("cloudsaves", path));
            }
            return Path.Combine(CloudSavesRootPath, path);
        }

        public string GetModsPath(string path = "", LocalType type = LocalType.Subscribed)
        {
            switch (type)
            {
                case LocalType.Subscribed:
                    path = Path.Combine(SubscribedFolderName, path);
                    break;
                case LocalType.WorkInProgress:
                    path = Path.Combine(WorkInProgressFolderName, path);
                    break;
                case LocalType.Unmanaged:
                    path = Path.Combine(UnmanagedFolderName, path);
                    break;
            }
            return GetModsRootPath(path);
        }

        public string GetModsRootPath(string path = "")
        {
            if (string.IsNullOrEmpty(ModsRootPath))
            {
                return GetPath(Path.Combine(_namespace ?? "", "mods", path));
            }
            return Path.Combine(ModsRootPath, path);
        }

        /// <summary>
        /// The mod is named by its folder name or its absolute folder path.
        /// </summary>
        public string GetModsMetadataPath(string modFolder, LocalType type)
        {
            return Path.Combine(GetModsPath(modFolder, type), ".metadata", "metadata.json");
        }

        public string GetModPlaysetsMetadataPath(string playsetKey)
        {
            return GetModsRootPath(Path.Combine("playsets", playsetKey));
        }

        public string GetJournalPath(string journalName)
        {
            return GetModsRootPath(Path.Combine("journals", journalName));
        }

        /// <summary>
        /// Staging folder of a repository's patch downloads, in "patchstaging" in the root folder.
        /// </summary>
        public string GetPatchDownloadStagingPath(string repositoryFolderName)
        {
            return GetPath(Path.Combine("patchstaging", repositoryFolderName));
        }
    }
}
