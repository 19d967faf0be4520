/*
 * Result describing game-level mod settings: a name, an extension string, tags keyed by string,
 * and the GameActions feature flags.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetGameDataResult : Contracts.Result
    {
        [Preserve] public string Name { get; set; }
        [Preserve] public string Extension { get; set; }
        [Preserve] public Dictionary<string, ITag> Tags { get; set; }
        [Preserve] public GameActions Actions { get; set; }

        /// <summary>
        /// Tags starts as an empty dictionary, so it can be enumerated at once, while Actions stays
        /// null until set.
        /// </summary>
        [Preserve]
        public GetGameDataResult()
        {
            Tags = new Dictionary<string, ITag>();
        }
    }
}
