/*
 * Event telling whether a mod sync is ongoing; each instance gets a new Guid when created.
 */
using System;
using PRILALIO.SDK.Contracts.Events.Mods;

namespace PRILALIO.SDK.Internal.Events.Mods
{
    public class ModSyncStatusChanged: IModSyncStatusChanged
    {
        public Guid EventId { get; } = Guid.NewGuid();
        public bool IsSyncOngoing { get; set; }
    }
}
