/*
 * Holds one loyalty rule parsed from a server reply, with the rewards it grants.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
    [Preserve]
    internal class RuleResponse
    {
        [Preserve] public int id { get; set; }
        /// <summary>
        /// The @ prefix lets the keyword event serve as the property name.
        /// </summary>
        [Preserve] public string @event { get; set; }
        [Preserve] public string type { get; set; }
        [Preserve] public string metadata { get; set; }
        [Preserve] public string description { get; set; }
        [Preserve] public List<RewardResponse> rewards { get; set; }
    }
}
