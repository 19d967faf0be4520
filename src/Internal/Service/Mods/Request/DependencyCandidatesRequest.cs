/*
 * modId and amount are nullable ints, so a caller can leave them null and send only searchString.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class DependencyCandidatesRequest
    {
        [Preserve]
        public int? modId;
        [Preserve]
        public string searchString;
        [Preserve]
        public int? amount;
    }
}
