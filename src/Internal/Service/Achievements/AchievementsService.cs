/*
 * Reports achievement progress for the logged-in player and builds a combined list of achievement
 * definitions, images and player progress. List first refreshes definitions and then images. Each
 * refresh is a conditional GET that sends the cached ETag and rewrites its cache only when the
 * server does not answer 304. List then fetches the player's progress and joins it onto the cached
 * definitions by id. Register sends all progress entries in one PUT and turns any per-id reply
 * other than OK into a failed result. The public overloads delegate to internal ones that take a
 * FlowData, and each step wraps that FlowData in a new one for logging and requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Achievements;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Contracts.Service.Achievements.Result;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Internal.Service.Achievements.Request;
using PRILALIO.SDK.Internal.Service.Achievements.Response;
using PRILALIO.SDK.Internal.Util;
using HTTPBodyBase = PRILALIO.SDK.Network.Models.HTTPBodyBase;
using Response = PRILALIO.SDK.Network.Models.Response;

namespace PRILALIO.SDK.Internal.Service.Achievements
{
    internal class AchievementsService : InternalService, IAchievementsService
    {
        /// <summary>
        /// Both caches are injected, so definitions and images persist between calls. The metadata
        /// cache later assembles the returned metadata from both of them.
        /// </summary>
        public AchievementsService(Context context, IAchievementsMetadataCache achievementsDataCache,
            IAchievementsImageCache achievementsImageCache) : base("Achievements", context)
        {
            AchievementsDataCache = achievementsDataCache;
            AchievementsImageCache = achievementsImageCache;
        }

        internal IAchievementsImageCache AchievementsImageCache { get; private set; }

        internal IAchievementsMetadataCache AchievementsDataCache { get; private set; }

        #region Interface

        public async Task<Contracts.Result> Register(Dictionary<string, ProgressModel> achievements)
        {
            return await Register(achievements, null).ConfigureAwait(false);
        }

        public async Task<Contracts.Result> Register(string id, ProgressModel progress)
        {
            // Wraps a single entry in a one-item dictionary so it goes through the same batch PUT
            // as several entries.
            return await Register(new Dictionary<string, ProgressModel> {{id, progress}}).ConfigureAwait(false);
        }

        public async Task<ListResult> List()
        {
            return await List(null).ConfigureAwait(false);
        }

        #endregion

        #region Internal Functionality

        internal async Task<GetAllMetadataResult> GetAllMetadata()
        {
            return await GetAllMetadata(null).ConfigureAwait(false);
        }

        #endregion

        #region Private implementation

        internal async Task<GetAllProgressResult> GetAllProgress()
        {
            return await GetAllProgress(null).ConfigureAwait(false);
        }

        internal async Task<Contracts.Result> Register(Dictionary<string, ProgressModel> achievements,
            FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            Log("Achievements.Register", LogLevel.L1_Debug, fd);

            var loggedIn = await _context.GetLoggedIn().ConfigureAwait(false);

            // Progress belongs to a player, so nothing is sent without a login. The caller gets a
            // not-logged-in result instead.
            if (!loggedIn)
            {
                return NotLoggedIn("register progress for an achievement");
            }

            var body = new List<RegisterUserDataRequest>();

            // Each entry becomes one body item. A null progress value is sent as 0, so an entry
            // with IsAchieved true and Value null goes out with progress 0.
            foreach (var ach in achievements)
            {
                body.Add(new RegisterUserDataRequest
                {
                    id = ach.Key,
                    isAchieved = ach.Value.IsAchieved,
                    progress = ach.Value.Value ?? default
                });
            }

            // All entries go in a single authenticated PUT under the namespace path.
            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.PUT)
                .SetPath($"achievements/userdata")
                .AddNamespaceToPath()
                .SetAuthHeader()
                .SetBody(body)
                .Send()
                .ConfigureAwait(false);

            var parser = CreateResponseParser<RegisterUserDataResponse>(response, fd);
            var registerResponse = parser.GetResponse();
            var result = parser.GetResultObject();

            // A failed call, a missing data map or an empty data map returns the parser's result
            // as it is. In those cases no per-id checks are made.
            if (!result.Success || registerResponse?.data == null || registerResponse.data.Count == 0)
            {
                return result;
            }

            var failedAchievements = new List<string>();
            foreach (var ach in achievements)
            {
                // The reply maps each id to a status, and the status is compared as text with OK.
                // A missing or null status also counts as a failure.
                if (!registerResponse.data.TryGetValue(ach.Key, out var status) || status?.ToString() != "OK")
                {
                    failedAchievements.Add(ach.Key);
                }
            }

            // Failures are gathered so that one error names them all. For example, if ids a and c
            // fail, the message ends with "a,c". Success is set to false even though the HTTP call
            // itself succeeded.
            if (failedAchievements.Count > 0)
            {
                result.Success = false;
                result.Error = new(Errors.InternalError.InternalError,
                    string.Format(StandardConstantValues.Defaults.Culture,
                        "The following achievements failed to register in the backend: {0}",
                        string.Join(",", failedAchievements)));
            }

            return result;
        }

        internal async Task<ListResult> List(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            Log("Achievements.List", LogLevel.L1_Debug, fd);

            // Definitions and images are required: if either cannot be refreshed, the list fails
            // with that error.
            var metadataResult = await GetAllMetadata(fd).ConfigureAwait(false);
            if (!metadataResult.Success)
            {
                return metadataResult.CastTo<ListResult>();
            }

            // The progress result is not checked for success, so a failed progress call does not
            // fail the list. The null check on Progress below covers a result that never got a
            // Progress dictionary.
            var progressResult = await GetAllProgress(fd).ConfigureAwait(false);
            var achievements = new Dictionary<string, Achievement>();

            // The definitions drive the join. Progress for an id with no definition is dropped,
            // and a definition with no progress leaves Progress unset.
            foreach (var metadata in metadataResult.Metadata)
            {
                var achievement = new Achievement
                {
                    Metadata = metadata.Value
                };

                if (progressResult.Progress != null && progressResult.Progress.ContainsKey(metadata.Key))
                {
                    achievement.Progress = progressResult.Progress[metadata.Key];
                }

                achievements.Add(metadata.Key, achievement);
            }

            return new ListResult
            {
                Success = true,
                Achievements = achievements
            };
        }

        private async Task<GetAllProgressResult> GetAllProgress(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            Log("Achievements.GetAllProgress", LogLevel.L1_Debug, fd);

            var loggedIn = await _context.GetLoggedIn().ConfigureAwait(false);

            if (!loggedIn)
            {
                return NotLoggedIn<GetAllProgressResult>("get all achievements progress");
            }

            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath($"achievements/userdata")
                .AddNamespaceToPath()
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            var parser = CreateResponseParser<GetAllAchievementProgressResponse>(response, fd);
            var getAllResponse = parser.GetResponse();
            var result = parser.GetResultObject<GetAllProgressResult>();

            // A failure, a missing achievements map or an empty map all return early, before any
            // Progress dictionary is created.
            if (!result.Success || getAllResponse?.achievements == null || getAllResponse.achievements.Count == 0)
            {
                // A generic not-found from the backend is rewritten as no achievement progress, so
                // callers can tell it apart from other missing resources.
                if (result.Error == Errors.NotFound.NoResource)
                {
                    result.Error = new(Errors.NotFound.NoAchievement,
                        "No achievement progress has been registered for the current user");
                }

                return result;
            }

            result.Progress = new Dictionary<string, ProgressModel>();

            foreach (var ach in getAllResponse.achievements)
            {
                // Dates are parsed only when present. A null updated or achieved string stays null
                // and never reaches ParseDateTime. The integer progress is copied into Value.
                var progressModel = new ProgressModel
                {
                    IsAchieved = ach.Value.isAchieved,
                    UpdatedDate = ach.Value.updated == null
                        ? null
                        : ParseDateTime(ach.Value.updated, "Achievements.PerformGetProgressCall",
                            "achievement.updated", fd),
                    AchievedDate = ach.Value.achieved == null
                        ? null
                        : ParseDateTime(ach.Value.achieved, "Achievements.PerformGetProgressCall",
                            "achievement.achieved", fd),
                    Value = ach.Value.progress
                };

                result.Progress.Add(ach.Key, progressModel);
            }

            return result;
        }

        private async Task<GetAllMetadataResult> GetAllMetadata(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            Log("Achievements.GetAllMetadata", LogLevel.L1_Debug, fd);

            // Definitions are refreshed before images. Either one failing stops the call, and its
            // error is cast to this result type.
            var getMetadata = await GetMetadata(fd).ConfigureAwait(false);
            if (!getMetadata.Success)
            {
                return getMetadata.CastTo<GetAllMetadataResult>();
            }

            var getImageData = await GetImagedata(fd).ConfigureAwait(false);
            if (!getImageData.Success)
            {
                return getImageData.CastTo<GetAllMetadataResult>();
            }

            var metadataResult = new GetAllMetadataResult();
            metadataResult.Success = true;
            // The metadata is read from the cache, not from the responses. This way a 304 reply,
            // which carries no body, still yields the full set, combined with the image cache.
            metadataResult.Metadata = await AchievementsDataCache.GetAllMetadata(AchievementsImageCache).ConfigureAwait(false);

            return metadataResult;
        }

        private async Task<Contracts.Result> GetMetadata(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            Log("Achievements.GetMetadata", LogLevel.L0_Info, fd);

            // The ETag stored after the last full download goes into If-None-Match. Under standard
            // HTTP caching, the server answers 304 when nothing has changed.
            var cachedMetadata = await AchievementsDataCache.GetAchievementsData().ConfigureAwait(false);
            var metadataEtag = cachedMetadata.MetadataEtag;

            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("achievements/metadata")
                .AddNamespaceToPath()
                .AddHeader("If-None-Match", metadataEtag)
                .Send()
                .ConfigureAwait(false);

            // On 304 the cache is left as it is and the call succeeds. Any other status is parsed.
            if (response.StatusCode != 304)
            {
                var parser = CreateResponseParser<GetMetadataResponse>(response, fd);
                var metadataResponse = parser.GetResponse();
                var result = parser.GetResultObject();

                // An error, or a reply with no achievements, returns without touching the cache.
                // The earlier definitions and ETag are kept.
                if (!result.Success || metadataResponse.achievements == null ||
                    metadataResponse.achievements.Count == 0)
                {
                    return result;
                }

                var achievements = new Dictionary<string, AchievementsMetadata>();
                foreach (var ach in metadataResponse.achievements)
                {
                    achievements.Add(ach.Key, new AchievementsMetadata
                    {
                        Name = ach.Value.name,
                        Titles = ach.Value.titles,
                        Descriptions = ach.Value.descriptions,
                        ProgressMax = ach.Value.progress_max,
                        ProgressMin = ach.Value.progress_min,
                        Hidden = ach.Value.hidden
                    });
                }

                // The ETag is stored only when the header is present. Otherwise the previous ETag
                // stays and is sent again on the next request.
                const string eTag = "ETag";
                if (response.Headers.ContainsKey(eTag))
                {
                    await AchievementsDataCache.SetMetadataEtag(response.Headers[eTag]).ConfigureAwait(false);
                }

                await AchievementsDataCache.SetAllMetadata(achievements).ConfigureAwait(false);
            }

            return new Contracts.Result
            {
                Success = true
            };
        }

        private async Task<Contracts.Result> GetImagedata(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            Log("Achievements.GetImagedata", LogLevel.L0_Info, fd);

            var cachedMetadata = await AchievementsImageCache.GetAchievementsImageData().ConfigureAwait(false);
            var imagedataEtag = cachedMetadata.ImagedataEtag;

            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("/achievements/imagedata")
                .AddNamespaceToPath()
                .AddHeader("If-None-Match", imagedataEtag)
                .Send()
                .ConfigureAwait(false);

            // Unlike the metadata call, the body is not parsed here. Statuses other than 200 and
            // 304 become an error result, and a 200 body is handed to the image cache as UTF-8
            // text.
            if (response.StatusCode != 304)
            {
                if (response.StatusCode != 200)
                {
                    // if we either encountered an error or got a redirect we have to propagate it.
                    return CreateResponseParser(response, fd).GetResultObject();
                }

                const string eTag = "ETag";
                if (response.Headers.ContainsKey(eTag))
                {
                    await AchievementsImageCache.SetImageDataEtag(response.Headers[eTag]).ConfigureAwait(false);
                }

                await AchievementsImageCache.SetImages(System.Text.Encoding.UTF8.GetString(response.Body)).ConfigureAwait(false);
            }

            return new Contracts.Result
            {
                Success = true
            };
        }


        #endregion
    }
}
