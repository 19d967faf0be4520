/*
 * Cache of the achievement images and their ETag that the achievements service reads and updates.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Service.Achievements.Models;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Models
{
    internal interface IAchievementsImageCache
    {
        Task<IAchievementsImageData> GetAchievementsImageData();

        Task<UpdateResult<IAchievementsImageData>> SetImageDataEtag(string etag);

        Task<UpdateResult<IAchievementsImageData>> SetImages(string images);
    }
}
