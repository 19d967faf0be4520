/*
 * Describes one loyalty threshold by its id and limit value, with the rewards attached to it.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
    [Preserve]
    internal class ThresholdResponse
    {
        [Preserve] public int id { get; set; }
        [Preserve] public int limit { get; set; }
        [Preserve] public List<RewardResponse> rewards { get; set; }
    }
}
