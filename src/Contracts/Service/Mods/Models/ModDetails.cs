/*
 * Full mod view that extends Mod with a repository path, media, dependencies, changelog, forum and
 * external links, allowed actions, a subscriber total and linked third-party profiles. None of
 * these lists is initialized here.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModDetails : Mod
    {
        public string RepositoryPath { get; set; }
        public List<Screenshot> Screenshots { get; set; }
        public string Background { get; set; }
        public List<ModDependency> Dependencies { get; set; }
        public List<Change> Changelog { get; set; }
        public string[] ForumLinks { get; set; }
        public ActionsAllowed Actions { get; set; }
        public int SubscriptionsTotal { get; set; }
        public List<ThirdPartyProfile> ThirdPartyProfiles { get; set; }
        public List<ExternalLink> ExternalLinks { get; set; }
    }
}
