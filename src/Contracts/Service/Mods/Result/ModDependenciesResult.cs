/*
 * Result listing a mod's dependencies, where each entry extends ModDependency with local facts.
 * The constructor starts the list empty rather than null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ModDependenciesResult : Contracts.Result
    {
        [Preserve] public List<ModDependencyResult> Dependencies { get; set; }

        [Preserve]
        public ModDependenciesResult()
        {
            Dependencies = new List<ModDependencyResult>();
        }
    }

    /// <summary>
    /// Adds size, load order, a subscribed flag and the current state to a dependency entry, so a
    /// caller can see whether each dependency is already subscribed and where it loads.
    /// </summary>
    public class ModDependencyResult : ModDependency
    {
        public ulong Size { get; set; }
        public int LoadOrder { get; set; }
        public bool IsSubscribed { get; set; }
        public ModState State { get; set; }
    }
}
