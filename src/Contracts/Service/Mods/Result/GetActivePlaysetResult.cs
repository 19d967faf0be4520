/*
 * Result carrying the id of the active playset as an integer.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetActivePlaysetResult : Contracts.Result
    {
        [Preserve] public int PlaysetId { get; set; }
    }
}
