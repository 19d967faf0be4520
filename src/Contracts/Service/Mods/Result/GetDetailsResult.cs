/*
 * Result wrapping the full ModDetails for one mod, including its changelog, dependencies and
 * screenshots.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetDetailsResult : Contracts.Result
    {
        [Preserve] public ModDetails Mod { get; set; }
    }
}
