/*
 * Syncs playsets and mods with the backend, cleans up reported mods and finds sync conflicts.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Result;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    internal interface IPlaysetAndModsSyncService
    {
        /// <summary>
        /// syncDirection defaults to SyncDirection.Default here, but SyncPlayset gives it no
        /// default, so callers of SyncPlayset must pass it.
        /// </summary>
        Task<Result> Sync(SyncDirection syncDirection = SyncDirection.Default, FlowData flowData = null);
        Task<Result> SyncPlayset(int playsetId, SyncDirection syncDirection, FlowData flowData = null);
        Task<Result> CleanupReportedMods(FlowData flowData = null);
        /// <summary>
        /// AutomaticUpstreamSync returns a PlaysetSyncResult, and DetectSyncConflicts is given an
        /// already fetched ListAllPlaysetsResult and returns an array of conflicts.
        /// </summary>
        Task<PlaysetSyncResult> AutomaticUpstreamSync(FlowData flowData = null);
        Task<PlaysetSyncConflict[]> DetectSyncConflicts(ListAllPlaysetsResult onlinePlaysets, FlowData flowData = null);
    }
}
