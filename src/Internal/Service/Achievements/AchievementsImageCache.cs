/*
 * Keeps the achievement images and the server's imagedata ETag in a cache built on the shared
 * cache base, which receives the file IO and the achievements-imagedata file path. Reads take a
 * read lock and return the current cached state. Each change goes through Update, which hands the
 * mutable state to a callback and writes the state to disk. The service reads the ETag first to
 * send a conditional request, then stores the new ETag and the image text when the server returns
 * fresh data. The metadata cache attaches these images to the definitions by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Service.Achievements.Models;
using PRILALIO.SDK.Internal.Util;
using FilePath = PRILALIO.SDK.Internal.Enums.FilePath;

namespace PRILALIO.SDK.Internal.Service.Achievements
{
    internal class AchievementsImageCache : CacheBase<AchievementsImageCacheData>, IAchievementsImageCache
    {
        public AchievementsImageCache(IFileIO fileIo, ILogger logger = null)
            : base(fileIo, FilePath.AchievementsImagedata, logger)
        {
        }

        public Task<IAchievementsImageData> GetAchievementsImageData()
        {
            return ObtainReadlockAndReturnData<IAchievementsImageData>(CachedData);
        }

        /// <summary>
        /// An empty or blank ETag leaves the stored one as it is.
        /// </summary>
        public Task<UpdateResult<IAchievementsImageData>> SetImageDataEtag(string etag)
        {
            return Update<IAchievementsImageData>(state =>
            {
                if (!String.IsNullOrWhiteSpace(etag))
                {
                    state.ImagedataEtag = etag;
                }
            });
        }

        /// <summary>
        /// Replaces all images with the ones in the server's image text: one image a line, as id,
        /// "0" for the unachieved image or anything else for the achieved one, and the Base64
        /// data, separated by tabs. Lines with fewer than three fields, such as a trailing empty
        /// line, are skipped. The data is kept as Base64 text and decoded only when read.
        /// </summary>
        public Task<UpdateResult<IAchievementsImageData>> SetImages(string images)
        {
            return Update<IAchievementsImageData>(state =>
            {
                state.Images = new List<CachedAchievementImageData>();
                if (images != null)
                {
                    foreach (var line in images.Split('\n'))
                    {
                        var split = line.Split('\t');
                        if (split.Length > 2)
                        {
                            state.Images.Add(new CachedAchievementImageData
                            {
                                Id = split[0],
                                Achieved = split[1] != "0",
                                Base64Data = split[2]
                            });
                        }
                    }
                }
            });
        }
    }
}
