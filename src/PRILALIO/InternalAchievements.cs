/*
 * Builds the user's achievement list by joining achievement metadata with per-user progress, and
 * registers progress changes with the backend. Metadata and image data are fetched with
 * If-None-Match using ETags held in a shared cache. A NotModified reply leaves the cache as it is,
 * and a changed reply rewrites both memory and disk. List always reads metadata from that cache
 * after the refresh, so the cache, not the response, is the source of truth. Progress is fetched
 * only for a logged-in user, and Register checks the backend's per-achievement answer, turning any
 * entry not acknowledged as "OK" into an overall failure.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Text;
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
    public static partial class SDK
    {
#pragma warning disable 414, 169
        class InternalAchievements : InternalService
        {


            static class _Response
            {
                public class _GetMetadata : _defaultHTTPBody
                {
                    public class _Metadata
                    {
                        public Dictionary<string, string> descriptions { get; set; }
                        public bool hidden { get; set; }
                        public string name { get; set; }
                        public int progress_max { get; set; }
                        public int progress_min { get; set; }
                        public Dictionary<string, string> titles { get; set; }
                    }

                    public Dictionary<string, _Metadata> achievements { get; set; }
                }

                public class _Achievement
                {
                    public bool isAchieved { get; set; }
                    public string achieved { get; set; }
                    public string updated { get; set; }
                    public int progress { get; set; }
                }

                public class _GetAllProgress : _defaultHTTPBody
                {
                    public Dictionary<string, _Achievement> achievements { get; set; }
                }

                public class _GetProgress : _defaultHTTPBody
                {
                    public _Achievement achievement { get; set; }
                }

                public class _Send : _defaultHTTPBody
                {
                    public Dictionary<string, object> data { get; set; }
                }
            }

            static class _Request
            {
                public class _Send
                {
                    public string id;
                    public bool isAchieved;
                    public int progress;
                }
            }

            /// <summary>
            /// Stores itself on the context when one is present, so the most recently constructed
            /// instance is the one the context refers to.
            /// </summary>
            public InternalAchievements(object internalContext) : base("Achievements", internalContext)
            {
                if (InternalContext != null)
                    InternalContext.InternalAchievements = this;
            }
            public async Task<Achievements.Result.List> List(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log("Achievements.List", LogLevel.L1_Debug, flowData);

                // Metadata failure aborts the whole list, but a progress failure below, including
                // not being logged in, does not.
                var metadataResult = await GetAllMetadata(flowData);
                if (!metadataResult.Success)
                {
                    return CastResult<Achievements.Result.List>(metadataResult);
                }

                var progressResult = await GetAllProgress(flowData);

                var list = new Dictionary<string, Achievements.Result.Achievement>();
                foreach (var kvp in metadataResult.Metadata)
                {
                    var a = new Achievements.Result.Achievement { Metadata = kvp.Value };
                    // Achievements without progress, or every achievement when progress failed and
                    // Progress is null, keep Progress unset but are still listed.
                    if (progressResult.Progress != null && progressResult.Progress.ContainsKey(kvp.Key))
                    {
                        a.Progress = progressResult.Progress[kvp.Key];
                    }

                    list.Add(kvp.Key, a);
                }

                return new Achievements.Result.List
                {
                    Success = true,
                    Achievements = list
                };
            }

            /// <summary>
            /// Refreshes metadata and then image data, and fails on the first step that fails; the
            /// returned metadata is read from the cache.
            /// </summary>
            private async Task<_GetAllMetadata> GetAllMetadata(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log("Achievements.GetAllMetadata", LogLevel.L1_Debug, flowData);

                // Metadata
                var getMetadataResult = await GetMetadata(flowData);
                if (!getMetadataResult.Success)
                {
                    return CastResult<_GetAllMetadata>(getMetadataResult);
                }

                // Image data
                var getImageDataResult = await GetImagedata(flowData);
                if (!getImageDataResult.Success)
                {
                    return CastResult<_GetAllMetadata>(getImageDataResult);
                }

                return new _GetAllMetadata
                {
                    Success = true,
                    Metadata = InternalContext.Cache.Achievements.AllMetadata
                };
            }

            private async Task<Result> GetMetadata(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log("Achievements.GetMetadata", LogLevel.L0_Info, flowData);

                // Make request with Etag
                var etag = InternalContext.Cache.Achievements.MetadataEtag;
                // Sends the cached metadata ETag as If-None-Match; a NotModified reply skips all
                // parsing and still counts as success.
                var response = await Request(flowData)
                    .SetRestMethod(RESTMethod.GET)
                    .SetPath("achievements/metadata")
                    .AddNamespaceToPath()
                    .AddHeader("If-None-Match", etag)
                    .Send();

                // If cache is different parse and update
                if (response.StatusCode != HttpStatusCode.NotModified)
                {
                    // Parse response
                    var p = Parse<_Response._GetMetadata>(response, flowData, true);
                    var parsedResponse = p.ParseResponse();
                    var httpResult = p.GetResultObject();
                    // A successful reply with no achievements returns here, leaving the cached
                    // metadata and ETag untouched.
                    if (!httpResult.Success || parsedResponse.achievements == null || parsedResponse.achievements.Count == 0)
                    {
                        return httpResult;
                    }

                    // Save Metadata object in memory
                    var metadata = new Dictionary<string, Achievements.Metadata>();
                    foreach (var kvp in parsedResponse.achievements)
                    {
                        metadata.Add(kvp.Key, new Achievements.Metadata
                        {
                            Name = kvp.Value.name,
                            Titles = kvp.Value.titles,
                            Descriptions = kvp.Value.descriptions,
                            ProgressMax = kvp.Value.progress_max,
                            ProgressMin = kvp.Value.progress_min,
                            Hidden = kvp.Value.hidden
                        });
                    }

                    // Update Etag
                    var ETag = "ETag";
                    // The ETag is updated only after the body parsed into metadata, so a later
                    // NotModified refers to the data about to be cached.
                    if (response.Headers.ContainsKey(ETag))
                    {
                        InternalContext.Cache.Achievements.SetMetadataEtag(response.Headers[ETag]);
                    }

                    // The metadata is replaced in memory first and then written to disk.
                    InternalContext.Cache.Achievements.SetAllMetadata(metadata);

                    // Save metadata to disk cache
                    InternalContext.Cache.Achievements.SaveMetadataToDisk();
                }

                return new Result
                {
                    Success = true
                };
            }

            private async Task<Result> GetImagedata(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log("Achievements.GetImagedata", LogLevel.L0_Info, flowData);

                var etag = InternalContext.Cache.Achievements.ImagedataEtag;
                // Same conditional-request pattern as metadata, using the separate image-data
                // ETag.
                var response = await Request(flowData)
                    .SetRestMethod(RESTMethod.GET)
                    .SetPath("/achievements/imagedata")
                    .AddNamespaceToPath()
                    .AddHeader("If-None-Match", etag)
                    .Send();

                if (response.StatusCode != HttpStatusCode.NotModified)
                {
                    // Any status other than OK or NotModified is parsed only to build the error
                    // result.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return Parse(response, flowData, true).GetResultObject();
                    }

                    // Update Etag
                    var ETag = "ETag";
                    if (response.Headers.ContainsKey(ETag))
                    {
                        InternalContext.Cache.Achievements.SetImageDataEtag(response.Headers[ETag]);
                    }

                    // Save Imagedata to disk cache
                    InternalContext.Cache.Achievements.SaveImagedataToDisk(Encoding.UTF8.GetString(response.Body));

                    // Load images
                    InternalContext.Cache.Achievements.LoadImages(Encoding.UTF8.GetString(response.Body));
                }

                return new Result
                {
                    Success = true
                };
            }

            /// <summary>
            /// Fetches the current user's progress for all achievements.
            /// </summary>
            private async Task<_GetAllProgress> GetAllProgress(FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log("Achievements.GetAllProgress", LogLevel.L1_Debug, flowData);

                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn<_GetAllProgress>("get all achievements progress");
                }

                var response = await Request(flowData)
                    .SetRestMethod(RESTMethod.GET)
                    .SetPath("achievements/userdata")
                    .AddNamespaceToPath()
                    .SetAuthHeader()
                    .Send();


                var p = Parse<_Response._GetAllProgress>(response, flowData, true);
                var parsedResponse = p.ParseResponse();
                var httpResult = p.GetResultObject<_GetAllProgress>();
                // A failed call or an empty progress map returns with Progress left null, which
                // List treats as no progress.
                if (!httpResult.Success || parsedResponse.achievements == null || parsedResponse.achievements.Count == 0)
                {
                    // A missing resource means the user has no recorded progress, so it is
                    // reported with the more specific NoAchievement error.
                    if (httpResult.Error == SDK.Error.NotFound.NoResource)
                    {
                        httpResult.Error = new SDK.Error(SDK.Error.NotFound.NoAchievement, "No achievement progress has been registered for the current user");
                    }

                    return httpResult;
                }

                httpResult.Progress = new Dictionary<string, Achievements.Progress>();
                foreach (var kvp in parsedResponse.achievements)
                {
                    httpResult.Progress.Add(kvp.Key, new Achievements.Progress
                    {
                        IsAchieved = kvp.Value.isAchieved,
                        UpdatedDate = kvp.Value.updated == null ? null : ParseDateTime(kvp.Value.updated, "Achievements.PerformGetProgressCall", "achievement.updated", flowData),
                        AchievedDate = kvp.Value.achieved == null ? null : ParseDateTime(kvp.Value.achieved, "Achievements.PerformGetProgressCall", "achievement.achieved", flowData),
                        Value = kvp.Value.progress
                    });
                }

                return httpResult;
            }

            /// <summary>
            /// Sends all progress entries in one PUT; the result fails if any entry is not
            /// acknowledged.
            /// </summary>
            public async Task<Result> Register(Dictionary<string, Achievements.Progress> achievements, FlowData flowData = null)
            {
                flowData = new FlowData(flowData);
                Log("Achievements.Register", LogLevel.L1_Debug, flowData);

                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn("register progress for an achievement");
                }

                var body = new List<_Request._Send>();
                foreach (var a in achievements)
                {
                    // A null progress value is sent as 0.
                    body.Add(new _Request._Send { id = a.Key, isAchieved = a.Value.IsAchieved, progress = a.Value.Value ?? 0 });
                }

                var response = await Request(flowData)
                  .SetRestMethod(RESTMethod.PUT)
                  .SetPath("achievements/userdata")
                  .AddNamespaceToPath()
                  .SetAuthHeader()
                  .SetBody(body)
                  .Send();

                var p = Parse<_Response._Send>(response, flowData, true);
                var parsedResponse = p.ParseResponse();
                var httpResult = p.GetResultObject();
                // A failed call, or a reply with no per-id data, is returned as is without the
                // per-achievement check.
                if (!httpResult.Success || parsedResponse.data == null || parsedResponse.data.Count == 0)
                {
                    return httpResult;
                }

                var failedAchievements = new List<string>();
                foreach (var a in achievements)
                {
                    // Each sent id must map to the string "OK"; a missing id or any other value
                    // counts as a failure. Example: sending a and b with reply {a: "OK", b: "ERR"}
                    // fails b only.
                    if (!parsedResponse.data.TryGetValue(a.Key, out var value) || !(value is string) || (string)value != "OK")
                    {
                        failedAchievements.Add(a.Key);
                    }
                }

                if (failedAchievements.Count > 0)
                {
                    httpResult.Success = false;
                    // Example: if b and c failed, the message ends with "b,c", and Success is set
                    // to false even though the HTTP call succeeded.
                    httpResult.Error = new Error(SDK.Error.InternalError.InternalError, $"The following achievements failed to register in the backend: { string.Join(",", failedAchievements)}");
                }

                return httpResult;
            }
        }
#pragma warning restore 414, 169
    }
}
