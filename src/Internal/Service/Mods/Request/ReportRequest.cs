/*
 * Report payload of three strings: the modId, a reason and a description.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class ReportRequest
    {
        [Preserve]
        public string modId;
        [Preserve]
        public string reason;
        [Preserve]
        public string description;
    }
}
