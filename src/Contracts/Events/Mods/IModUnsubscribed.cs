/*
 * Unsubscription event data with ManagedModId and UnmanagedOrWipModName.
 */
using System;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModUnsubscribed
    {
        Guid EventId { get; }
        int ManagedModId { get; }
        string UnmanagedOrWipModName { get; }
    }
}
