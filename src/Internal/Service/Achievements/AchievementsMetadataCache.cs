/*
 * Keeps achievement definitions and the server's metadata ETag in a cache built on the shared
 * cache base, which receives the file IO and the achievements-metadata file path. Reads take a
 * read lock and return the current cached state. Each change goes through Update, which hands the
 * mutable state to a callback. The service reads the ETag first to send a conditional request,
 * then stores the new ETag and the full definition set when the server returns fresh data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Service.Achievements.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Contracts.Logging;
using FilePath = PRILALIO.SDK.Internal.Enums.FilePath;

namespace PRILALIO.SDK.Internal.Service.Achievements
{
    internal class AchievementsMetadataCache : CacheBase<AchievementsMetadataCacheData>, IAchievementsMetadataCache
    {
        public AchievementsMetadataCache(IFileIO fileIo, ILogger logger = null)
            : base(fileIo, FilePath.AchievementsMetadata, logger)
        {
        }

        public Task<IAchievementsMetadataData> GetAchievementsData()
        {
            return ObtainReadlockAndReturnData<IAchievementsMetadataData>(CachedData);
        }

        public Task<UpdateResult<IAchievementsMetadataData>> ClearCache()
        {
            return Update<IAchievementsMetadataData>(state =>
            {
                // The ETag is cleared together with the entries: if an ETag were left with no
                // entries, a 304 reply would leave the definitions empty.
                state.MetadataEtag = null;
                state.Metadata.Clear();
            });
        }

        public Task<UpdateResult<IAchievementsMetadataData>> SetAllMetadata(
            Dictionary<string, AchievementsMetadata> metadata)
        {
            return Update<IAchievementsMetadataData>(state =>
            {
                // Replaces the whole dictionary instead of merging into it, so definitions the
                // server no longer lists disappear. Missing progress bounds are stored as 0. The
                // title and description dictionaries are assigned by reference from the input.
                state.Metadata = metadata.ToDictionary(x => x.Key, x => new CachedMetadata
                {
                    Name = x.Value.Name,
                    Hidden = x.Value.Hidden,
                    Descriptions = x.Value.Descriptions,
                    ProgressMax = x.Value.ProgressMax ?? default,
                    ProgressMin = x.Value.ProgressMin ?? default,
                    Titles = x.Value.Titles
                });
            });
        }

        public Task<UpdateResult<IAchievementsMetadataData>> SetMetadataEtag(string etag)
        {
            return Update<IAchievementsMetadataData>(state => { state.MetadataEtag = etag; });
        }

        /// <summary>
        /// Builds the returned definitions from the cached ones and attaches each cached image
        /// whose id has a definition, as AchievedImage or UnachievedImage by its achieved flag.
        /// Images with no definition are left out.
        /// </summary>
        public async Task<Dictionary<string, AchievementsMetadata>> GetAllMetadata(IAchievementsImageCache imageCache)
        {
            var data = await ObtainReadlockAndReturnData(CachedData).ConfigureAwait(false);
            var imageData = await imageCache.GetAchievementsImageData().ConfigureAwait(false);

            var metadata = data.Metadata.ToDictionary(x => x.Key, x => new AchievementsMetadata
            {
                Name = x.Value.Name,
                Titles = x.Value.Titles,
                Descriptions = x.Value.Descriptions,
                ProgressMax = x.Value.ProgressMax,
                ProgressMin = x.Value.ProgressMin,
                Hidden = x.Value.Hidden
            });

            foreach (var image in imageData.Images)
            {
                if (metadata.ContainsKey(image.Id))
                {
                    if (image.Achieved)
                    {
                        metadata[image.Id].AchievedImage = image.BinaryData;
                    }
                    else
                    {
                        metadata[image.Id].UnachievedImage = image.BinaryData;
                    }
                }
            }

            return metadata;
        }
    }
}
