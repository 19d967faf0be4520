/*
 * Result holding a list of playset summaries, each with an id, name, mod count, total size and
 * update times.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ListAllPlaysetsResult : Contracts.Result
    {
        [Preserve] public List<Playset> AllPlaysets { get; set; }
    }
}
