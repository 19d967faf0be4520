/*
 * Event describing a mod load change: the mod to load, the mod to unload, and whether the active
 * playset was updated, with a settable event id.
 */
using System;
using PRILALIO.SDK.Contracts.Events.Mods;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Events.Internal.Mods
{
    public class ModLoadStatusChanged : IModLoadStatusChanged
    {
        public Guid EventId { get; set; }
        public bool IsActivePlaysetUpdated { get; set; }
        public IMod NewModToLoad { get; set; }
        public IMod ModToUnload { get; set; }
    }
}
