/*
 * Internal result holding the player's progress on all achievements, keyed by achievement id.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Result
{
            internal class GetAllProgressResult : Contracts.Result
            {
                public Dictionary<string, ProgressModel> Progress { get; set; }
            }
}
