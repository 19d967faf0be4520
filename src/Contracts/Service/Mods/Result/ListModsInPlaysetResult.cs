/*
 * One page of a playset's mods, with the total count and the page and limit used. Entries may be
 * any IPlaysetMod type: subscribed, unmanaged or work-in-progress.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ListModsInPlaysetResult : Contracts.Result
    {
        [Preserve] public List<IPlaysetMod> Mods { get; set; }
        [Preserve] public int TotalCount { get; set; }
        [Preserve] public int Page { get; set; }
        [Preserve] public int Limit { get; set; }
    }
}
