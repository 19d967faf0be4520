/*
 * One playset that a mod belongs to, seen from that mod, with the subscription date, enabled flag,
 * version and load order the mod has there.
 */
using System;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class PlaysetInMod
    {
        public int PlaysetId { get; set; }
        public string Name { get; set; }
        public DateTime? SubscribedDate { get; set; }
        public bool ModIsEnabled { get; set; }
        public string Version { get; set; }
        public int LoadOrder { get; set; }
    }
}
