/*
 * One set of matching mods with subscription and install details, plus a separate TotalCount.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ModSearchResult : Contracts.Result
    {
        [Preserve] public List<ModSearch> Mods { get; set; }
        [Preserve] public int TotalCount { get; set; }
    }
}
