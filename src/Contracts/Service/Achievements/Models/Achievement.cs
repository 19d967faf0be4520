/*
 * One entry of the achievements list: the definition and, if the player has any, the progress.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Models
{
                [Preserve]
                public class Achievement
                {
                    public AchievementsMetadata Metadata { get; set; }
                    public ProgressModel Progress { get; set; }
                }
}
