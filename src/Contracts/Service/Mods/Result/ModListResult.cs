/*
 * Result holding a plain list of Mod records. The constructor sets it to an empty list, so it
 * starts non-null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ModListResult : Contracts.Result
    {
        [Preserve] public List<Mod> Mods { get; set; }

        [Preserve]
        public ModListResult()
        {
            Mods = new List<Mod>();
        }
    }
}
