/*
 * Resolves paths under the root folder (Config.DiskIORoot, else "ExampleStudio" in the
 * application's persistent data folder); achievements files go under Config.Achievements.RootPath
 * when set, else under <namespace>/achievements in the root folder; cloud saves go under
 * Config.CloudSaves.RootPath when set, else under cloudsaves in the root folder.
 */
using System.IO;

namespace PRILALIO.SDK.Internal.Util
{
    internal class PathFactory : IPathFactory
    {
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
    }
}
