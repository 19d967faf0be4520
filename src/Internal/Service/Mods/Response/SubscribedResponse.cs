/*
 * Response body on HTTPBodyBase listing subscribed mods. Its latestUpdate string is kept apart
 * from each mod's own latestUpdate.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class SubscribedResponse : HTTPBodyBase
    {
        [Preserve]
        public SubscribedModResponse[] mods { get; set; }
        [Preserve]
        public string latestUpdate { get; set; }
    }
}
