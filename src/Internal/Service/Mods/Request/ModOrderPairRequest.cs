/*
 * Pairs a mod id with an integer order inside ActivationOrderRequest.mods. Both default to 0.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class ModOrderPairRequest
    {
        [Preserve]
        public int id { get; set; }
        [Preserve]
        public int order { get; set; }
    }
}
