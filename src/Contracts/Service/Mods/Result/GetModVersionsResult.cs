/*
 * Result listing a mod's versions. Each entry gives a version id string, a nullable creation date
 * and an unsigned size.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    public class ModVersionResult
    {
        public string Id { get; set; }
        public DateTime? CreatedDate { get; set; }
        public ulong Size { get; set; }
    }

    [Preserve]
    public class GetModVersionsResult : Contracts.Result
    {
        [Preserve] public List<ModVersionResult> Versions { get; set; }
    }
}
