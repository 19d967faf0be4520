/*
 * Summary of one playset: its id, name, display image path, mod count and total mod size, plus
 * nullable update times.
 */
using System;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class Playset
    {
        public int PlaysetId { get; set; }
        public string Name { get; set; }
        public string DisplayImagePath { get; set; }
        public int ModsCount { get; set; }
        public ulong ModsSize { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? LatestModUpdate { get; set; }
    }
}
