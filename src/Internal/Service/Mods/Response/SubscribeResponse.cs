/*
 * Response body on HTTPBodyBase returning mod id and version entries, plus one activationSetId for
 * the whole body.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class SubscribeResponse : HTTPBodyBase
    {
        [Preserve]
        public SubscribeModResponse[] mods { get; set; }
        [Preserve]
        public int activationSetId { get; set; }
    }
}
