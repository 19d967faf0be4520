/*
 * Reply body that wraps a single progress entry under the achievement key.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    internal class GetAchievementProgressResponse : HTTPBodyBase
    {
        [Preserve] public AchievementResponse achievement { get; set; }
    }
}
