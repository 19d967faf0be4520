/*
 * One page of featured mod lists, each list holding its own mods, with a Count plus the page
 * number and page limit.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ListOfFeaturedModsResult : Contracts.Result
    {
        [Preserve] public List<FeaturedModsList> Lists { get; set; }
        [Preserve] public int Count { get; set; }
        [Preserve] public int Page { get; set; }
        [Preserve] public int Limit { get; set; }
    }
}
