/*
 * A campaign rule: the event it counts and the rewards it gives.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Models
{
    [Preserve]
    public class Rule
    {
        public string Event { get; set; } = null;
        public string Type { get; set; } = null;
        public string Metadata { get; set; } = null;
        public string Description { get; set; } = null;
        public List<Reward> Rewards { get; set; }
    }
}
