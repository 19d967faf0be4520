using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO
{
    public static partial class SDK
    {
        public class Achievements : Service
        {
            InternalAchievements InternalAchievements;

            internal Achievements(object context)
            {
                InternalAchievements = new InternalAchievements(context);
            }

            public async Task<Achievements.Result.List> List()
            {
                return await InternalAchievements.List();
            }

            public async Task<SDK.Result> Register(Dictionary<string, Progress> achievements)
            {
                return await InternalAchievements.Register(achievements);
            }

            public async Task<SDK.Result> Register(string id, Achievements.Progress progress)
            {
                return await InternalAchievements.Register(new Dictionary<string, Achievements.Progress> { { id, progress } });
            }

            public class Progress
            {
                public bool IsAchieved { get; set; }
                public DateTime? AchievedDate { get; set; }
                public DateTime? UpdatedDate { get; set; }
                public int? Value { get; set; }
            }

            public class Metadata
            {
                public string Name { get; set; }
                public Dictionary<string, string> Titles { get; set; }
                public Dictionary<string, string> Descriptions { get; set; }
                public int? ProgressMax { get; set; }
                public int? ProgressMin { get; set; }
                public bool Hidden { get; set; }
                public byte[] AchievedImage { get; set; }
                public byte[] UnachievedImage { get; set; }
            }

            public static class Result
            {
                public class Achievement
                {
                    public Metadata Metadata { get; set; }
                    public Progress Progress { get; set; }
                }

                public class List : SDK.Result
                {
                    public Dictionary<string, Achievement> Achievements { get; set; }
                }
            }
        }
    }
}
