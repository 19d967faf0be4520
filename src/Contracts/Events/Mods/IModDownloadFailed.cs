/*
 * Event data naming, by id, the mod whose download failed.
 */
using System;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModDownloadFailed
    {
        Guid EventId { get; }
        int ModId { get; }
    }
}
