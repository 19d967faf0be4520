/*
 * What to publish a new version of a mod, or update a published version, with: the WIP guid,
 * display name, platform, game version, tags, screenshot names, dependencies, changelog, forum and
 * external links and the user's version string.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class PublishUpdateData
    {
        public string WipGuid { get; set; }
        public string DisplayName { get; set; }
        public ModPlatform? Os { get; set; }
        public string RecommendedGameVersion { get; set; }
        public List<string> Tags { get; set; }
        public List<string> ScreenshotNames { get; set; }
        public List<ModDependency> Dependencies { get; set; }
        public string Changelog { get; set; }
        public List<string> ForumLinks { get; set; }
        public List<ExternalLink> ExternalLinks { get; set; }
        public string UserModVersion { get; set; }
    }
}
