/*
 * Loyalty status of the user: the campaigns and the point thresholds reached.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Loyalty.Models;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Result
{
    [Preserve]
    public class LoyaltyStatusResult : Contracts.Result
    {
        public List<Campaign> Campaigns { get; set; }
        public List<ThresholdReached> ThresholdsReached { get; set; }
    }
}
