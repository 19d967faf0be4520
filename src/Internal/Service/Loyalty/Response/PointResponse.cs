/*
 * One point type and its summed total as returned by the loyalty server.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
    [Preserve]
    internal class PointResponse
    {
        [Preserve] public string pointType { get; set; }
        [Preserve] public int sum { get; set; }
    }
}
