using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class UnpublishRequest
    {
        [Preserve]
        public string modId;
    }
}
