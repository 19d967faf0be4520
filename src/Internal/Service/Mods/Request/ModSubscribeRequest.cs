/*
 * A mod id plus a nullable version, unlike the plain int version in SubscribeModResponse.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class ModSubscribeRequest
    {
        [Preserve]
        public int id { get; set; }
        [Preserve]
        public int? version { get; set; }
    }
}
