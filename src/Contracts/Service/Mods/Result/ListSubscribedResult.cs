/*
 * Result listing subscribed mods with their full details, plus a nullable time of the latest
 * update.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ListSubscribedResult : Contracts.Result
    {
        [Preserve] public List<ModDetails> Mods { get; set; }
        [Preserve] public DateTime? LatestUpdate { get; set; }
    }
}
