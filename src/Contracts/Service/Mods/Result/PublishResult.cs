/*
 * Result of publishing a mod, giving the mod id and its resulting ModState.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class PublishResult : Contracts.Result
    {
        [Preserve] public int ModId { get; set; }
        [Preserve] public ModState State { get; set; }
    }
}
