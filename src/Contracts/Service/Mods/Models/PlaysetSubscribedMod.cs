/*
 * Entry types a playset can list, all sharing IPlaysetMod: an enabled flag, a display name, a load
 * order and local data. Subscribed mods carry numeric ids, state, version and profiles. Unmanaged
 * and work-in-progress mods use string ids and fewer fields. Code holding an IPlaysetMod must test
 * its runtime type to reach fields beyond the interface.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    /// <summary>
    /// The shared shape that ListModsInPlaysetResult relies on, which lets one list mix all three
    /// entry types.
    /// </summary>
    public interface IPlaysetMod
    {
        bool IsEnabled { get; set; }
        string DisplayName { get; set; }
        int LoadOrder { get; set; }
        LocalData LocalData { get; set; }
    }

    public class PlaysetSubscribedMod : IPlaysetMod
    {
        public int Id { get; set; }
        public string ShortDescription { get; set; }
        public string RequiredGameVersion { get; set; }
        public ModState State { get; set; }
        public bool IsEnabled { get; set; }
        public string DisplayName { get; set; }
        public string Version { get; set; }
        public int LoadOrder { get; set; }
        public ulong Size { get; set; }
        public DateTime? Updated { get; set; }
        /// <summary>
        /// An array of ITag here, unlike the List of ModTag on Mod, so its entries may be any ITag
        /// implementation.
        /// </summary>
        public ITag[] Tags { get; set; }
        public string DisplayImagePath { get; set; }
        public LocalData LocalData { get; set; }
        public List<ThirdPartyProfile> ThirdPartyProfiles { get; set; }
    }

    public class PlaysetUnmanagedMod : IPlaysetMod
    {
        /// <summary>
        /// A string id, unlike the int id of PlaysetSubscribedMod, so ids cannot be compared across
        /// the two types without converting.
        /// </summary>
        public string Id { get; set; }
        public bool IsEnabled { get; set; }
        public string DisplayName { get; set; }
        public int LoadOrder { get; set; }
        public LocalData LocalData { get; set; }
    }

    public class PlaysetWipMod : IPlaysetMod
    {
        public string Id { get; set; }
        public bool IsEnabled { get; set; }
        public string DisplayName { get; set; }
        public int LoadOrder { get; set; }
        public ulong Size { get; set; }
        public DateTime? Updated { get; set; }
        public ITag[] Tags { get; set; }
        public string DisplayImagePath { get; set; }
        public LocalData LocalData { get; set; }
    }
}
