/*
 * A point threshold and the rewards it gives.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Models
{
    [Preserve]
    public class Threshold
    {
        public int Limit { get; set; }
        public List<Reward> Rewards { get; set; }
    }
}
