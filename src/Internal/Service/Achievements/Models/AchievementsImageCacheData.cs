/*
 * Cached image state: the ETag of the last image download and the image entries. Images starts as
 * an empty list on a new instance.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal class AchievementsImageCacheData : IAchievementsImageData
    {
        public string ImagedataEtag { get; set; }

        public List<CachedAchievementImageData> Images { get; set; } = new List<CachedAchievementImageData>();
    }
}
