/*
 * Entry of SubscribeResponse.mods that gives a mod id and a version, both as integers.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class SubscribeModResponse
    {
        [Preserve]
        public int id { get; set; }
        [Preserve]
        public int version { get; set; }
    }
}
