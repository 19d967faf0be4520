/*
 * One page of the subscribed mods in a playset, typed as PlaysetSubscribedMod rather than the
 * wider IPlaysetMod, with a total count, page and limit.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ListSubscribedModsInPlaysetResult : Contracts.Result
    {
        [Preserve] public List<PlaysetSubscribedMod> Mods { get; set; }
        [Preserve] public int TotalCount { get; set; }
        [Preserve] public int Page { get; set; }
        [Preserve] public int Limit { get; set; }
    }
}
