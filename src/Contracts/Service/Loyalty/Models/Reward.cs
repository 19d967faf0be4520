/*
 * A loyalty reward: its type and the amount received.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Loyalty.Enums;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Models
{
    [Preserve]
    public class Reward
    {
        public RewardType Type { get; set; }
        public int Received { get; set; }
    }
}
