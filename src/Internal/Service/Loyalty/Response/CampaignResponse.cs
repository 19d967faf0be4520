/*
 * Deserialized shape of one loyalty campaign; start and end dates arrive as strings and are parsed
 * into DateTime by LoyaltyService, which does not copy id.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
    [Preserve]
    internal class CampaignResponse
    {
        [Preserve] public int id { get; set; }
        [Preserve] public string name { get; set; }
        [Preserve] public string startDate { get; set; }
        [Preserve] public string endDate { get; set; }
        [Preserve] public string description { get; set; }
        [Preserve] public List<RuleResponse> rules { get; set; }
    }
}
