/*
 * Reply body of the progress GET, holding progress entries keyed by achievement id. List matches
 * these ids against definition ids.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    internal class GetAllAchievementProgressResponse : HTTPBodyBase
    {
        [Preserve] public Dictionary<string, AchievementResponse> achievements { get; set; }
    }
}
