/*
 * One external link, given as a type string and a url string.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class ExternalLinkRequest
    {
        [Preserve]
        public string type;
        [Preserve]
        public string url;
    }
}
