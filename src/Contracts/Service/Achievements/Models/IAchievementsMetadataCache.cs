/*
 * Cache of the achievement definitions and their ETag that the achievements service reads and
 * updates; it also joins the cached images onto the definitions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Service.Achievements.Models;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Models
{
    internal interface IAchievementsMetadataCache
    {
        Task<IAchievementsMetadataData> GetAchievementsData();

        Task<UpdateResult<IAchievementsMetadataData>> SetAllMetadata(Dictionary<string, AchievementsMetadata> metadata);

        Task<UpdateResult<IAchievementsMetadataData>> SetMetadataEtag(string etag);

        Task<Dictionary<string, AchievementsMetadata>> GetAllMetadata(IAchievementsImageCache imageCache);
    }
}
