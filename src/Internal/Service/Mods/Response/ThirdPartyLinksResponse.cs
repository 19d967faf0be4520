/*
 * A single third-party link on a mod, used by both SearchModResponse and SubscribedModResponse.
 * All three members are strings.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class ThirdPartyLinksResponse
    {
        [Preserve]
        public string platform { get; set; }
        [Preserve]
        public string thirdPartyDisplayName { get; set; }
        [Preserve]
        public string thirdPartyId { get; set; }
    }
}
