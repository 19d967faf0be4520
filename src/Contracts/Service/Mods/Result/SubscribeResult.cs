/*
 * Result of subscribing, giving a subscribed flag for each listed mod and the id of the playset
 * involved.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class SubscribeResult : Contracts.Result
    {
        [Preserve] public List<ModSubscribeStatus> ModsSubscribedStatus { get; set; }
        [Preserve] public int PlaysetId { get; set; }
    }
}
