/*
 * Event data naming, by id, the mod whose download completed.
 */
using System;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModDownloadCompleted
    {
        Guid EventId { get; }
        int ModId { get; }
    }
}
