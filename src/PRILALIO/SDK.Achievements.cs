/*
 * Public achievements API that hands calls to an internal achievements service built from the
 * caller's context. Listing joins metadata with progress, and both Register forms send a
 * dictionary of progress entries keyed by achievement id.
 */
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
                // A single id and progress are wrapped in a one-entry dictionary, so they go
                // through the same batch registration and per-id check.
                return await InternalAchievements.Register(new Dictionary<string, Achievements.Progress> { { id, progress } });
            }



            public static class Result
            {

            }
        }
    }
}
