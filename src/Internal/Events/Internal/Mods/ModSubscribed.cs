/*
 * Event data for a mod subscription: ManagedModId stays -1 unless set, beside an optional
 * UnmanagedOrWipModName.
 */
using System;
using PRILALIO.SDK.Contracts.Events.Mods;

namespace PRILALIO.SDK.Internal.Events.Internal.Mods;

public class ModSubscribed : IModSubscribed
{
    public Guid EventId { get; set; }
    public int ManagedModId { get; set; } = -1;
    public string? UnmanagedOrWipModName { get; set; }
}
