/*
 * Groups the thresholds a player has reached for one point type, as read from a loyalty reply.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
    [Preserve]
    internal class ThreasholdReachedResponse
    {
        [Preserve] public string pointType { get; set; }
        [Preserve] public List<ThresholdResponse> thresholds { get; set; }
    }
}
