/*
 * What to publish a work-in-progress mod with, besides its local data: the WIP guid, platform,
 * game version, tags, background colour, dependencies, forum and external links and the user's
 * version string.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class PublishWipData
    {
        public string wipGuid { get; set; }
        public ModPlatform? os { get; set; }
        public string recommendedGameVersion { get; set; }
        public List<string> tags { get; set; }
        public string backgroundColor { get; set; }
        public List<ModDependency> dependencies { get; set; }
        public string forumLink { get; set; }
        public List<string> forumLinks { get; set; }
        public List<ExternalLink> externalLinks { get; set; }
        public string userModVersion { get; set; }
    }
}
