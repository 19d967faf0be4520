/*
 * Event data naming, by id, the mod whose download started.
 */
using System;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModDownloadStarted
    {
        Guid EventId { get; }
        int ModId { get; }
    }
}
