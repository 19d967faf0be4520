/*
 * Extends PublishRequest with two more strings, backgroundColor and forumLink, and keeps every
 * base field.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class PublishV1Request : PublishRequest
    {
        [Preserve]
        public string backgroundColor;
        [Preserve]
        public string forumLink;
    }
}
