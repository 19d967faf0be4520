/*
 * Internal result holding all achievement definitions, keyed by achievement id.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Result
{
            internal class GetAllMetadataResult : Contracts.Result
            {
                public Dictionary<string, AchievementsMetadata> Metadata { get; set; }
            }
}
