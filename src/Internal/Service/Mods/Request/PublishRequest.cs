/*
 * Full description of a mod to publish under a modName and a gameName. Files are referred to by
 * name only: contentFileName, thumbnail and screenshotNames are strings, so no file content
 * travels in this object.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class PublishRequest
    {
        [Preserve]
        public string modName;
        [Preserve]
        public string displayName;
        [Preserve]
        public string gameName;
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
        [Preserve]
        public string[] screenshotNames;
        /// <summary>
        /// PublishV1Request derives from this class and adds backgroundColor and forumLink on top
        /// of these fields.
        /// </summary>
        [Preserve]
        public PublishDependencyRequest[] dependencies;
        [Preserve]
        public string[] forumLinks;
        [Preserve]
        public ExternalLinkRequest[] externalLinks;
        [Preserve]
        public string userModVersion;
    }
}
