/*
 * Event carrying the id of a mod whose download completed; the creator sets EventId.
 */
using System;
using PRILALIO.SDK.Contracts.Events.Mods;

namespace PRILALIO.SDK.Internal.Events.Internal.Mods
{
    public class ModDownloadCompleted : IModDownloadCompleted
    {
        public Guid EventId { get; set; }
        public int ModId { get; set; }
    }
}
