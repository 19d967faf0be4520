/*
 * Names the mod by a modId string instead of modName and gameName. Unlike PublishRequest, it sends
 * screenshots and forum links as separate add and remove arrays, and it also carries
 * backgroundColor and a changelogEntry.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class PublishUpdateRequest
    {
        [Preserve]
        public string modId;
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
        /// Screenshots come as two arrays, one to add and one to remove, instead of a single
        /// screenshotNames list.
        /// </summary>
        [Preserve]
        public string[] screenshotsToAdd;
        [Preserve]
        public string[] screenshotsToRemove;
        [Preserve]
        public string backgroundColor;
        [Preserve]
        public PublishDependencyRequest[] dependencies;
        [Preserve]
        public string changelogEntry;
        /// <summary>
        /// forumLink is a single string kept beside the forumLinksToAdd and forumLinksToRemove
        /// arrays, so both forms exist on this type.
        /// </summary>
        [Preserve]
        public string forumLink;
        [Preserve]
        public string[] forumLinksToAdd;
        [Preserve]
        public string[] forumLinksToRemove;
        [Preserve]
        public ExternalLinkRequest[] externalLinks;
        [Preserve]
        public string userModVersion;
    }
}
