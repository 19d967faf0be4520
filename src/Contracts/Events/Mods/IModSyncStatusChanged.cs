/*
 * Event data telling whether a mods sync is ongoing.
 */
using System;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModSyncStatusChanged
    {
        Guid EventId { get; }
        bool IsSyncOngoing { get; }
    }
}
