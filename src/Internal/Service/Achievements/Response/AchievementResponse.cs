/*
 * JSON shape of one player's progress entry. The achieved and updated dates arrive as strings that
 * the service parses, and progress is an integer.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    internal class AchievementResponse
    {
        [Preserve] public bool isAchieved { get; set; }

        [Preserve] public string achieved { get; set; }

        [Preserve] public string updated { get; set; }

        [Preserve] public int progress { get; set; }
    }
}
