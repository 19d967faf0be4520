/*
 * Result of syncing playsets, carrying an array of conflicts between online and local copies.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class PlaysetSyncResult : Contracts.Result
    {
        [Preserve] public PlaysetSyncConflict[] PlaysetSyncConflicts { get; set; }
    }
}
