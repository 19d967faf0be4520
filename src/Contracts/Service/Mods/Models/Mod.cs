/*
 * Core mod record shared across results. IMod defines the fields every mod exposes. Mod implements
 * IMod and adds local install data, an install date and the playsets that include the mod.
 * ModDetails and ModSearch extend Mod, while ModLoadOrder and ModSubscribeStatus hold their mod
 * through IMod.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    /// <summary>
    /// Lets holders such as ModLoadOrder accept any mod type. LocalData, InstalledDate and Playsets
    /// exist only on Mod, so reaching them from an IMod needs a cast.
    /// </summary>
    public interface IMod
    {
        int Id { get; set; }
        string Name { get; set; }
        string DisplayName { get; set; }
        string Author { get; set; }
        string ShortDescription { get; set; }
        string LongDescription { get; set; }
        string RequiredGameVersion { get; set; }
        string UserModVersion { get; set; }
        string LatestVersion { get; set; }
        string Version { get; set; }
        string ThumbnailPath { get; set; }
        ulong Size { get; set; }
        List<ModTag> Tags { get; set; }
        int Rating { get; set; }
        int RatingsTotal { get; set; }
        ModState State { get; set; }
        LocalData LocalData { get; set; }
        DateTime? LatestUpdate { get; set; }
    }

    public class Mod : IMod
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Author { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
        public string RequiredGameVersion { get; set; }
        public string UserModVersion { get; set; }
        public string LatestVersion { get; set; }
        public string Version { get; set; }
        public string ThumbnailPath { get; set; }
        public ulong Size { get; set; }
        /// <summary>
        /// Like Playsets, this stays null until assigned, because Mod has no constructor that
        /// creates its lists.
        /// </summary>
        public List<ModTag> Tags { get; set; }
        public int Rating { get; set; }
        public int RatingsTotal { get; set; }
        public ModState State { get; set; }
        public LocalData LocalData { get; set; }
        public DateTime? LatestUpdate { get; set; }
        public DateTime? InstalledDate { get; set; }
        public List<PlaysetInMod> Playsets { get; set; }
    }
}
