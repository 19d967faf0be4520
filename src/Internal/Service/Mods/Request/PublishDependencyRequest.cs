/*
 * One dependency, stated as three strings (type, value and version) and used by every publish and
 * patch request here.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class PublishDependencyRequest
    {
        [Preserve]
        public string type;
        [Preserve]
        public string value;
        [Preserve]
        public string version;
    }
}
