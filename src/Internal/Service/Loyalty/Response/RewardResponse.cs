/*
 * One reward as returned by the server: id, a type name kept as a string, and a received count.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
    [Preserve]
    internal class RewardResponse
    {
        [Preserve] public int id { get; set; }
        [Preserve] public string type { get; set; }
        [Preserve] public int received { get; set; }
    }
}
