/*
 * Event data with a mod to load, a mod to unload, and whether the active playset was updated.
 */
using System;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModLoadStatusChanged
    {
        Guid EventId { get; }
        bool IsActivePlaysetUpdated { get; }
        IMod NewModToLoad { get; }
        IMod ModToUnload { get; }
    }
}
