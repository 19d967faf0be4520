/*
 * Same shape as PublishRequest without modName and gameName, plus a changelogEntry. The mod is not
 * named inside this body.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class PublishNewModVersionRequest
    {
        [Preserve]
        public string displayName;
        [Preserve]
        public string os;
        [Preserve]
        public string arch;
        [Preserve]
        public string recommendedGameVersion;
        [Preserve]
        public string shortDescription;
        [Preserve]
        public string longDescription;
        [Preserve]
        public string[] tags;
        [Preserve]
        public string contentFileName;
        [Preserve]
        public string thumbnail;
        /// <summary>
        /// screenshotNames and forumLinks are whole arrays here, not split into add and remove
        /// lists as in PublishUpdateRequest.
        /// </summary>
        [Preserve]
        public string[] screenshotNames;
        [Preserve]
        public PublishDependencyRequest[] dependencies;
        [Preserve]
        public string[] forumLinks;
        [Preserve]
        public ExternalLinkRequest[] externalLinks;
        [Preserve]
        public string userModVersion;
        [Preserve]
        public string changelogEntry;
    }
}
