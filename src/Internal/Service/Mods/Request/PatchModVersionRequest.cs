/*
 * Has the same fields as PublishNewModVersionRequest except os and arch. All are public fields
 * that stay null when left unset, so a caller fills in only what it sends.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class PatchModVersionRequest
    {
        [Preserve]
        public string displayName;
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
        [Preserve]
        public string[] screenshotNames;
        /// <summary>
        /// Each dependency is a PublishDependencyRequest, which holds a type, a value and a version
        /// string.
        /// </summary>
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
