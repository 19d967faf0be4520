/*
 * Public calls of the achievements service: register the player's progress on one or several
 * achievements, and list the achievements with their definitions, images and the player's progress.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Contracts.Service.Achievements.Result;

namespace PRILALIO.SDK.Contracts.Service.Achievements
{
    public interface IAchievementsService
    {
        Task<Contracts.Result> Register(Dictionary<string, ProgressModel> achievements);

        Task<Contracts.Result> Register(string id, ProgressModel progress);

        Task<ListResult> List();
    }
}
