/*
 * One changelog entry: a version, a nullable release date, details text, a size and the user mod
 * version string.
 */
using System;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class Change
    {
        public string Version { get; set; }
        public DateTime? ReleasedDate { get; set; }
        public string Details { get; set; }
        public ulong Size { get; set; }
        public string UserModVersion { get; set; }
    }
}
