/*
 * Read view of the cached image state: the ETag of the last image download and the image entries.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal interface IAchievementsImageData
    {
        string ImagedataEtag { get; }

        List<CachedAchievementImageData> Images { get; }
    }
}
