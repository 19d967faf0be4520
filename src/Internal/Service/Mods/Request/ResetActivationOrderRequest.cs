/*
 * Names an activation set by integer activationSetId together with a gameName string.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class ResetActivationOrderRequest
    {
        [Preserve]
        public int activationSetId { get; set; }
        [Preserve]
        public string gameName { get; set; }
    }
}
