/*
 * Result of listing the achievements, keyed by achievement id.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Result
{
                [Preserve]
                public class ListResult : Contracts.Result
                {
                    public Dictionary<string, Achievement> Achievements { get; set; }
                }
}
