/*
 * A player's progress on one achievement: whether it is achieved, when it was achieved and last
 * updated, and the progress value.
 */
using System;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Models
{
            [Preserve]
            public class ProgressModel
            {
                public bool IsAchieved { get; set; }
                public DateTime? AchievedDate { get; set; }
                public DateTime? UpdatedDate { get; set; }
                public int? Value { get; set; }
            }
}
