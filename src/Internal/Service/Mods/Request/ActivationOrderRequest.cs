/*
 * For one activationSetId, sends an array of ModOrderPairRequest entries, each pairing a mod id
 * with an order.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class ActivationOrderRequest
    {
        [Preserve]
        public int activationSetId { get; set; }
        [Preserve]
        public ModOrderPairRequest[] mods { get; set; }
    }
}
