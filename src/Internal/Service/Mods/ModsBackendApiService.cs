/*
 * Wraps the mods backend behind one async method per operation. Each method turns SDK arguments
 * into a REST or GraphQL request and turns the reply into a typed result object. Every method
 * first builds a FlowData from the caller's value and logs its own name. Operations tied to a user
 * then return a not-logged-in result, without sending anything, when the context reports no login.
 * Each request goes through a fluent RequestBuilder chain that sets the method, path, parameters,
 * headers and body and ends in Send. The Response is handed to a parser whose result object
 * carries Success and Error, and response fields are mapped onto the result only after Success is
 * true. The only shared state read is the context's namespace, platform, config, logger and login
 * status, plus one read-only version header.
 */
namespace PRILALIO.SDK.Internal.Service.Mods
{
    using PRILALIO.SDK.Contracts;
    using PRILALIO.SDK.Contracts.Attributes;
    using PRILALIO.SDK.Contracts.Enums;
    using PRILALIO.SDK.Contracts.Internal;
    using PRILALIO.SDK.Contracts.Service.Generic;
    using PRILALIO.SDK.Contracts.Service.Mods;
    using PRILALIO.SDK.Contracts.Service.Mods.Enums;
    using PRILALIO.SDK.Contracts.Service.Mods.Models;
    using PRILALIO.SDK.Contracts.Service.Mods.Result;
    using static PRILALIO.SDK.Contracts.StandardConstantValues;
    using PRILALIO.SDK.Internal.Mapper;
    using PRILALIO.SDK.Internal.Service.Mods.Enums;
    using PRILALIO.SDK.Internal.Service.Mods.Helpers;
    using PRILALIO.SDK.Internal.Service.Mods.Models;
    using PRILALIO.SDK.Internal.Service.Mods.Request;
    using PRILALIO.SDK.Internal.Service.Mods.Response;
    using PRILALIO.SDK.Internal.Util;
    using PRILALIO.SDK.Network;
    using PRILALIO.SDK.Network.Enums;
    using PRILALIO.SDK.Network.Models;
    using PRILALIO.SDK.Network.Util;
    using PRILALIO.SDK.Util;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides REST and GraphQL communication with the backend for the Mods Service.
    /// </summary>
    [Preserve]
    internal class ModsBackendApiService : InternalService<IContext>, IModsBackendApiService
    {
        /// <summary>
        /// Header pair attached to the endpoints that use the second API version: subscribing,
        /// featured lists, v2 publishing, creating and patching versions, and presigned URLs. It is
        /// read-only, and only its Key and Value are passed on to AddHeader.
        /// </summary>
        private readonly KeyValuePair<string, string> ModsV2Header = new KeyValuePair<string, string>("X-Accept-Version", "2");

        /// <summary>
        /// Initializes a new instance of the <see cref="ModsBackendApiService"/> class.
        /// </summary>
        /// <param name="context">Reference to the context.</param>
        [Preserve]
        public ModsBackendApiService(IContext context)
            : base(typeof(ModsBackendApiService).Name, context as Context)
        {
        }

        #region Mods

        /// <inheritdoc/>
        public async Task<Result> MarkAsEnabled(int modId, int playsetId, FlowData flowData = null)
        {
            // The FlowData built from the caller's value is passed to the log call, the request
            // builder and the parser, so all three belong to the same flow. The caller may pass
            // null, which is the parameter's default.
            FlowData fd = new FlowData(flowData);
            Log("Mods.MarkAsEnabled", LogLevel.L0_Info, fd);

            // The login check runs before any request is built, so a logged-out caller gets the
            // NotLoggedIn result and no network call is made.
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("enable a mod");
            }

            // PUT to mods/enable with the mod id and the playset id as parameters named modId and
            // activationSetId; the backend's name for a playset is activation set. The auth header
            // is required because the change is made on the user's own account.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.PUT)
                .SetPath("mods/enable")
                .AddParameterToPath("modId", modId.ToString())
                .AddParameterToPath("activationSetId", playsetId.ToString())
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            // No response body is read; the untyped parser only turns the reply into a Result, so
            // Success is the whole outcome of the call.
            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        /// <inheritdoc/>
        public async Task<Result> MarkAsDisabled(int modId, int playsetId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.MarkAsDisabled", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("disable a mod");
            }

            // Same shape as MarkAsEnabled; only the path differs (mods/disable), with the same
            // modId and activationSetId parameters.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.PUT)
                .SetPath("mods/disable")
                .AddParameterToPath("modId", modId.ToString())
                .AddParameterToPath("activationSetId", playsetId.ToString())
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        /// <inheritdoc/>
        public async Task<Result> EnableBulk(List<int> modIds, int playsetId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.EnableBulk", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("enable multiple mods");
            }

            // POST to mods/enableBulk: only the playset id travels as a parameter, and the mod ids
            // form the body as an array, e.g. the list 3, 7, 12 is sent as [3, 7, 12]. An empty
            // list still sends an empty array, while a null list throws at ToArray before anything
            // is sent.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/enableBulk")
                .AddParameterToPath("activationSetId", playsetId.ToString())
                .SetAuthHeader()
                .SetBody(modIds.ToArray())
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        /// <inheritdoc/>
        public async Task<Result> DisableBulk(List<int> modIds, int playsetId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.DisableBulk", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("disable multiple mods");
            }

            // Counterpart of EnableBulk that posts to mods/disableBulk with the same parameter and
            // body layout.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/disableBulk")
                .AddParameterToPath("activationSetId", playsetId.ToString())
                .SetAuthHeader()
                .SetBody(modIds.ToArray())
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        /// <inheritdoc/>
        public async Task<MarkAsSubscribedResult> MarkAsSubscribed(IEnumerable<KeyValuePair<int, string>> mods, int playsetId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.MarkAsSubscribed", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<MarkAsSubscribedResult>("subscribe to mods");
            }

            // Each pair maps a mod id (Key) to a version string (Value). A version that parses as
            // an int is sent as a number; anything else, including null or "1.2", leaves version
            // null. For example, (5, "3") gives id 5 with version 3, and (8, "latest") gives id 8
            // with version null.
            List<ModSubscribeRequest> modList = new List<ModSubscribeRequest>();
            foreach (KeyValuePair<int, string> modData in mods)
            {
                ModSubscribeRequest modRequestItem = new ModSubscribeRequest()
                {
                    id = modData.Key,
                    version = null,
                };

                if (int.TryParse(modData.Value, out int versionNumber))
                {
                    modRequestItem.version = versionNumber;
                }

                modList.Add(modRequestItem);
            }

            // The whole list goes out in one request tagged with the playset id, so subscribing to
            // several mods takes a single call.
            MarkAsSubscribedRequest request = new MarkAsSubscribedRequest()
            {
                activationSetId = playsetId,
                mods = modList.ToArray(),
            };

            // POST to mods/installed with the v2 header. MarkAsUnsubscribed uses DELETE on the
            // same path, and GetAllSubscribed uses GET on it.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/installed")
                .SetAuthHeader()
                .AddHeader(ModsV2Header.Key, ModsV2Header.Value)
                .SetBody(request)
                .Send()
                .ConfigureAwait(false);

            // The typed parser supplies both the deserialized body and the Result; the body's
            // fields are used only once Success has been confirmed.
            PRILALIOResponseParser<SubscribeResponse> parser = this.CreateResponseParser<SubscribeResponse>(response, fd, true);
            SubscribeResponse subscribes = parser.GetResponse();
            MarkAsSubscribedResult result = parser.GetResultObject<MarkAsSubscribedResult>();
            if (!result.Success)
            {
                return result;
            }

            // The null-conditional leaves ModsSubscribed null, rather than throwing, when the
            // reply has no mods array. Otherwise each entry is mapped by ModMapper.ToModSubscribed
            // in reply order.
            result.ModsSubscribed = subscribes.mods?.Select(m => ModMapper.ToModSubscribed(m)).ToArray();

            return result;
        }

        /// <inheritdoc/>
        public async Task<Result> MarkAsUnsubscribed(int modId, int playsetId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.MarkAsUnsubscribed", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("unsubscribe from a mod");
            }

            // DELETE on mods/installed removes one mod from one playset. Unlike MarkAsSubscribed,
            // it sends no v2 header and no body.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.DELETE)
                .SetPath("mods/installed")
                .AddParameterToPath("modId", modId.ToString())
                .AddParameterToPath("activationSetId", playsetId.ToString())
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        /// <inheritdoc/>
        public async Task<GetDetailsResult> GetDetails(int modId, string version = null, string os = null, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.Details", LogLevel.L1_Debug, fd);

            // Details can be fetched without logging in, so the builder is kept in a variable and
            // the auth header is added afterwards only for logged-in users. The os and version
            // arguments may be null, and arch is fixed to "Any".
            RequestBuilder requestBuilder = CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("mods")
                .AddParameterToPath("os", os)
                .AddParameterToPath("arch", "Any")
                .AddParameterToPath("modId", modId.ToString())
                .AddParameterToPath("modVersion", version);

            if (await _context.GetLoggedIn().ConfigureAwait(false))
            {
                requestBuilder.SetAuthHeader();
            }

            PRILALIO.SDK.Network.Models.Response response = await requestBuilder.Send().ConfigureAwait(false);

            PRILALIOResponseParser<DetailsFilterResponse> parser = this.CreateResponseParser<DetailsFilterResponse>(response, fd, true);
            DetailsFilterResponse modDetails = parser.GetResponse();
            GetDetailsResult result = parser.GetResultObject<GetDetailsResult>();
            // A successful reply without modDetail is returned as success with Mod left unset, so
            // callers have to check Mod as well as Success.
            if (!result.Success || modDetails.modDetail == null)
            {
                return result;
            }

            // The backend sends modId as a string, and ParseIntOrDefault returns -1 for a value
            // that is not a number. So "abc" becomes -1 and the call fails, while "42" passes on
            // to the mapping.
            if (modDetails.modDetail.modId.ParseIntOrDefault(-1) == -1)
            {
                // The failure is built as a plain Result carrying an unexpected-response error and
                // then cast to GetDetailsResult to match the return type.
                return new Result()
                {
                    Success = false,
                    Error = new Error(Errors.InvalidNetworkResponse.UnexpectedResponseError, string.Format("Mod ID is not a number"), ""),
                }.CastTo<GetDetailsResult>();
            }

            result.Mod = modDetails.modDetail.ToModDetails(_context.Logger, fd);

            return result;
        }

        #region GameManifest

        /// <inheritdoc/>
        public async Task<GetGameDataResult> GetGameData(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.GetGameData", LogLevel.L1_Debug, fd);

            // GraphQLRequestBuilder builds the field selection from the GameDataRequest type, and
            // the query wraps that selection in a game lookup keyed by the context namespace. If
            // Build returned "{ name }" and the namespace were "g1", the query would read {
            // game(id: "g1" ) { name } }.
            GraphQLRequestBuilder queryBuilder = new GraphQLRequestBuilder(typeof(GameDataRequest));
            string queryString = queryBuilder.Build();
            GraphQLRequest request = new GraphQLRequest()
            {
                query = "{ game(id: \"" + _context.Namespace + "\" ) " + queryString + " }",
            };

            // POST to metadata/graphql with an Accept-Language header holding the configured
            // language as an IETF tag. As in GetDetails, the auth header is added only when the
            // user is logged in.
            RequestBuilder requestBuilder = CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .AddHeader("Accept-Language", _context.Config.Language.ToIetfTagLanguageString())
                .SetPath("metadata/graphql")
                .SetBody(request);

            if (await _context.GetLoggedIn().ConfigureAwait(false))
            {
                requestBuilder.SetAuthHeader();
            }

            PRILALIO.SDK.Network.Models.Response response = await requestBuilder.Send().ConfigureAwait(false);

            PRILALIOResponseParser<GraphQLResponse<GetGameDataResponse>> parser = this.CreateResponseParser<GraphQLResponse<GetGameDataResponse>>(response, fd, true, true);
            GraphQLResponse<GetGameDataResponse> gameDataResponse = parser.GetResponse();
            GetGameDataResult result = parser.GetResultObject<GetGameDataResult>();
            // A missing data or game object counts as failure even when the call itself succeeded.
            // The message defaults to a generic text, but when the GraphQL reply has an errors
            // array it becomes their messages joined by ", ", so errors "a" and "b" give "a, b".
            // Success is forced to false and an internal error replaces whatever error the parser
            // set.
            if (!result.Success || gameDataResponse.data == null || gameDataResponse.data.game == null)
            {
                string errorMessage = "No game data were returned";
                if (gameDataResponse != null && gameDataResponse.errors != null)
                {
                    errorMessage = string.Join(", ", gameDataResponse.errors.Select(e => e.message));
                }

                result.Success = false;
                result.Error = new Error(Errors.InternalError.InternalError, errorMessage, string.Empty);
                return result;
            }

            // From here on data.game is known to be non-null, and its tags and actions are read
            // from it directly.
            GameDataResponse gameData = gameDataResponse.data.game;

            result.Name = gameData.name;
            result.Extension = gameData.extension;
            // Tags become a dictionary keyed by tag id, and each value is a ModTag exposed through
            // ITag. ToDictionary throws if two tags share an id.
            result.Tags = gameData.tags.ToDictionary(t => t.id, t => new ModTag() { Id = t.id, DisplayName = t.displayName } as ITag);
            // Each flag on the reply's actions object is copied field by field onto a GameActions
            // of the same shape.
            result.Actions = new GameActions()
            {
                Install = gameData.actions.install,
                Enable = gameData.actions.enable,
                Rate = gameData.actions.rate,
                Publish = gameData.actions.publish,
                Download = gameData.actions.download,
                Report = gameData.actions.report,
                SelectVersion = gameData.actions.selectVersion,
                SetActivationOrder = gameData.actions.setActivationOrder,
                ActivationSets = gameData.actions.activationSets,
                ModDependencies = gameData.actions.modDependencies,
                View = gameData.actions.view,
                MultipleForumThreads = gameData.actions.multipleForumThreads,
                LooseModFilesSupport = gameData.actions.looseModFilesSupport,
            };

            return result;
        }
        #endregion

        #endregion

        #region Mod Versions

        /// <inheritdoc/>
        public async Task<GetModVersionsResult> GetVersions(int modId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.GetVersions", LogLevel.L1_Debug, fd);

            // No login check and no auth header: the version list is requested anonymously by mod
            // id alone.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("mods/versions")
                .AddParameterToPath("modId", modId.ToString())
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<ModVersionResponse> parser = this.CreateResponseParser<ModVersionResponse>(response, fd, true);
            ModVersionResponse versions = parser.GetResponse();
            GetModVersionsResult result = parser.GetResultObject<GetModVersionsResult>();
            // A successful reply with a null list is returned as success without Versions being
            // set.
            if (!result.Success || versions.modVersions == null)
            {
                return result;
            }

            // An empty version list is treated as an unknown mod. The result is rebuilt as a
            // failure with a not-found error naming the id, formatted with the SDK's default
            // culture; for example, modId 17 gives "The mod id 17 does not exist".
            if (versions.modVersions.Count == 0)
            {
                return new GetModVersionsResult()
                {
                    Success = false,
                    Error = new Error(Errors.NotFound.NoMod, string.Format(StandardConstantValues.Defaults.Culture, "The mod id {0} does not exist", modId), ""),
                };
            }

            result.Versions = new List<ModVersionResult>();

            // Version ids are stored as strings, and creation times go through ParseDateTime,
            // which is given the method name, the field name and the flow.
            foreach (VersionResponse version in versions.modVersions)
            {
                result.Versions.Add(new ModVersionResult()
                {
                    Id = version.id.ToString(),
                    Size = version.size,
                    CreatedDate = ParseDateTime(version.created, "Mods.GetVersions", "version.created", fd),
                });
            }

            return result;
        }

        #endregion

        #region Mod Searching

        /// <inheritdoc/>
        public async Task<ModSearchResult> Search(SearchData searchData, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.Search", LogLevel.L1_Debug, fd);

            // The login status is read once and reused twice: for the onlyModsByMe guard and for
            // deciding whether to attach the auth header.
            bool isUserLoggedIn = await _context.GetLoggedIn().ConfigureAwait(false);
            // Only a search restricted to the caller's own mods requires a login; any other search
            // may run anonymously.
            if (searchData.onlyModsByMe == true && !isUserLoggedIn)
            {
                return NotLoggedIn<ModSearchResult>("search for mods created by you");
            }

            // ModMapper builds the request body from SearchData, adding the context namespace and
            // the platform string derived from the context platform.
            SearchRequest request = ModMapper.ToSearchRequest(searchData, _context.Namespace, _context.Platform.GetModsPlatform().ToModsPlatformString());

            // The search is a POST to mods with metadata=yes, carrying the filters in a body with
            // an explicit JSON content type.
            RequestBuilder requestBuilder = CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods")
                .AddParameterToPath("metadata", "yes")
                .SetBody(request)
                .SetContentType(ContentType.JSON);

            if (isUserLoggedIn)
            {
                requestBuilder.SetAuthHeader();
            }

            PRILALIO.SDK.Network.Models.Response response = await requestBuilder.Send().ConfigureAwait(false);

            PRILALIOResponseParser<SearchResponse> parser = this.CreateResponseParser<SearchResponse>(response, fd, true);
            SearchResponse responseData = parser.GetResponse();
            ModSearchResult result = parser.GetResultObject<ModSearchResult>();
            // A zero totalCount returns the successful result without setting TotalCount or Mods,
            // so an empty search leaves both at their defaults.
            if (!result.Success || responseData.mods == null || responseData.totalCount == 0)
            {
                return result;
            }

            result.TotalCount = responseData.totalCount;
            // Each entry is mapped with ToModSearch in reply order, and the mapping is given the
            // logger and the flow.
            result.Mods = responseData.mods.Select(m => m.ToModSearch(_context.Logger, fd)).ToList();

            return result;
        }

        #endregion

        #region Mod Reporting

        /// <inheritdoc/>
        public async Task<Result> Report(int modId, ReportReason reason, string description, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.Report", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("report a mod");
            }

            // modId is sent as a string, and the enum reason is converted by GetReportReason; the
            // description is passed through as given, including null.
            ReportRequest request = new ReportRequest()
            {
                modId = modId.ToString(),
                reason = reason.GetReportReason(),
                description = description,
            };

            // POST to mods/report with auth; only success or failure comes back.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/report")
                .SetAuthHeader()
                .SetBody(request)
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        #endregion

        #region Mod Rating

        /// <inheritdoc/>
        public async Task<RateResult> Rate(int modId, int rating, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.Rate", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<RateResult>("rate a mod");
            }

            // The rating is placed in the body unchanged; this method applies no range check of
            // its own.
            UserRatingRequest request = new UserRatingRequest()
            {
                rating = rating,
            };

            // POST to mods/rating with modId as a parameter and the rating in the body.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/rating")
                .AddParameterToPath("modId", modId.ToString())
                .SetAuthHeader()
                .SetBody(request)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<RatingResponse> parser = this.CreateResponseParser<RatingResponse>(response, fd, true);
            RatingResponse ratingResponse = parser.GetResponse();
            RateResult result = parser.GetResultObject<RateResult>();
            if (!result.Success)
            {
                return result;
            }

            // The same RatingResponse.rating field is stored as AverageRating here and as Rating
            // in GetUserRating, so what it means depends on the endpoint that returned it.
            result.AverageRating = ratingResponse.rating;

            return result;
        }

        #endregion

        #region User rating

        /// <inheritdoc/>
        public async Task<GetUserRatingResult> GetUserRating(int modId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.GetUserRating", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<GetUserRatingResult>("get the user rating for a mod");
            }

            // GET on the same mods/rating path that Rate posts to; the auth header is always set
            // because login was checked first.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("mods/rating")
                .AddParameterToPath("modId", modId.ToString())
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<RatingResponse> parser = this.CreateResponseParser<RatingResponse>(response, fd, true);
            RatingResponse ratingResponse = parser.GetResponse();
            GetUserRatingResult result = parser.GetResultObject<GetUserRatingResult>();
            if (!result.Success)
            {
                return result;
            }

            result.Rating = ratingResponse.rating;

            return result;
        }

        #endregion

        #region Mod Dependency

        /// <inheritdoc/>
        public async Task<ModDependenciesResult> GetAllDependencies(List<int> mods, int? playsetId = null, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.GetDependencies", LogLevel.L1_Debug, fd);

            // activationSetId is appended as a literal query string instead of through
            // AddParameterToPath, and only when a playset is given. For example, playset 4 gives
            // mods/dependenciesDetails?activationSetId=4, while no playset leaves the bare path.
            string path = "mods/dependenciesDetails";
            if (playsetId.HasValue)
            {
                path += $"?activationSetId={playsetId.Value}";
            }

            // The requested mod ids form the body as an array, as in the bulk enable and disable
            // calls.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath(path)
                .SetAuthHeader()
                .SetBody(mods.ToArray())
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<DependenciesResponse> parser = this.CreateResponseParser<DependenciesResponse>(response, fd, true);
            DependenciesResponse dependencies = parser.GetResponse();
            ModDependenciesResult result = parser.GetResultObject<ModDependenciesResult>();
            // A null or empty mods array returns success with Dependencies left null, so a mod
            // with no dependencies and an empty reply look the same to callers.
            if (!result.Success || dependencies.mods == null || dependencies.mods.Length == 0)
            {
                return result;
            }

            result.Dependencies = new List<ModDependencyResult>();
            foreach (DependencyResponse dependency in dependencies.mods)
            {
                // Each dependency keeps its activation order as LoadOrder, its installed flag as
                // IsSubscribed, and its state converted by GetModState. Type is always Mod in this
                // mapping.
                result.Dependencies.Add(new ModDependencyResult()
                {
                    Id = dependency.modId,
                    DisplayName = dependency.displayName,
                    LoadOrder = dependency.activationOrder,
                    Size = dependency.size,
                    IsSubscribed = dependency.installed,
                    State = dependency.state.GetModState(),
                    Type = DependencyType.Mod,
                });
            }

            return result;
        }

        /// <inheritdoc/>
        public async Task<ModDependenciesResult> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = null, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.GetDependencyCandidates", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ModDependenciesResult>("get dependency candidates");
            }

            // searchQuery and amount may both be null and are placed in the body as they are.
            DependencyCandidatesRequest request = new DependencyCandidatesRequest()
            {
                modId = modId,
                searchString = searchQuery,
                amount = amount,
            };

            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/dependencies")
                .SetAuthHeader()
                .SetBody(request)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<DependencyCandidatesResponse> parser = this.CreateResponseParser<DependencyCandidatesResponse>(response, fd, true);
            DependencyCandidatesResponse dependencies = parser.GetResponse();
            ModDependenciesResult result = parser.GetResultObject<ModDependenciesResult>();
            // The empty-reply handling matches GetAllDependencies: a null or empty array leaves
            // Dependencies null.
            if (!result.Success || dependencies.mods == null || dependencies.mods.Length == 0)
            {
                return result;
            }

            result.Dependencies = new List<ModDependencyResult>();
            foreach (SimplifiedDependencyResponse dependency in dependencies.mods)
            {
                // Candidates carry only an id and a name, so LoadOrder, Size, IsSubscribed and
                // State keep their default values.
                result.Dependencies.Add(new ModDependencyResult()
                {
                    Id = dependency.id,
                    DisplayName = dependency.name,
                    Type = DependencyType.Mod,
                });
            }

            return result;
        }

        #endregion

        #region Load Order

        /// <inheritdoc/>
        public async Task<Result> SetLoadOrder(List<ModLoadOrder> modActivationOrderList, int playsetId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.SetLoadOrder", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<LoadOrderResult>("set load order");
            }

            // Each ModLoadOrder becomes an id/order pair taken from Mod.Id and LoadOrder. For
            // example, mod 3 at order 1 and mod 9 at order 2 are sent as pairs {3,1} and {9,2}. A
            // null list sends an empty array, while an entry whose Mod is null throws.
            ModOrderPairRequest[] activationOrders = modActivationOrderList?.Select(order => new ModOrderPairRequest()
            {
                id = order.Mod.Id,
                order = order.LoadOrder,
            })?.ToArray() ?? new ModOrderPairRequest[0];

            // All pairs go out in one ActivationOrderRequest for the playset, so the whole order
            // is replaced in a single call.
            ActivationOrderRequest request = new ActivationOrderRequest()
            {
                activationSetId = playsetId,
                mods = activationOrders,
            };

            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/setOrder")
                .SetAuthHeader()
                .SetBody(request)
                .Send()
                .ConfigureAwait(false);

            // Only success or failure is returned; the order the backend stored is not read back.
            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        /// <inheritdoc/>
        public async Task<LoadOrderResult> ResetLoadOrder(int playsetId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.ResetLoadOrder", LogLevel.L1_Debug, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<LoadOrderResult>("reset load order");
            }

            // The reset is scoped by the playset id and by the context namespace, which is sent as
            // gameName.
            ResetActivationOrderRequest request = new ResetActivationOrderRequest()
            {
                activationSetId = playsetId,
                gameName = _context.Namespace,
            };

            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/resetOrder")
                .SetAuthHeader()
                .SetBody(request)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<ResetActivationOrderResponse> parser = this.CreateResponseParser<ResetActivationOrderResponse>(response, fd, true);
            ResetActivationOrderResponse modOrderResponse = parser.GetResponse();
            LoadOrderResult result = parser.GetResultObject<LoadOrderResult>();
            if (!result.Success)
            {
                return result;
            }

            // The returned pairs become ModLoadOrder entries whose Mod holds only its Id, sorted
            // ascending by LoadOrder. For example, orders 3, 1, 2 come back as 1, 2, 3, and
            // because OrderBy is stable, equal orders keep their reply order.
            result.OrderList = modOrderResponse.mods.Select(order => new ModLoadOrder()
            {
                Mod = new Mod() { Id = order.id },
                LoadOrder = order.order,
            }).OrderBy(order => order.LoadOrder).ToList();

            return result;
        }
        #endregion

        #region Remote playsets

        /// <inheritdoc/>
        public async Task<CreatePlaysetResult> CreatePlayset(string playsetName, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.CreatePlayset", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<CreatePlaysetResult>("create a remote playset");
            }

            // The playset is created for the current game namespace under the given name; the id
            // is read from the reply.
            CreatePlaysetRequest request = new CreatePlaysetRequest()
            {
                game = _context.Namespace,
                name = playsetName,
            };

            // POST to mods/sets with an explicit JSON content type.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/sets")
                .SetAuthHeader()
                .SetBody(request)
                .SetContentType(ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<CreatePlaysetResponse> parser = this.CreateResponseParser<CreatePlaysetResponse>(response, fd, true);
            CreatePlaysetResponse createPlaysetResponse = parser.GetResponse();
            CreatePlaysetResult result = parser.GetResultObject<CreatePlaysetResult>();
            if (!result.Success)
            {
                return result;
            }

            // Both the id and the name are read from the reply, not from playsetName.
            result.PlaysetId = createPlaysetResponse.id;
            result.Name = createPlaysetResponse.name;

            return result;
        }

        /// <inheritdoc/>
        public async Task<RenamePlaysetResult> RenamePlayset(int playsetId, string playsetName, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.RenamePlayset", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<RenamePlaysetResult>("rename a remote playset");
            }

            // Only the new name goes in the body, and the playset id goes into the path, e.g. id
            // 12 gives mods/sets/12.
            RenamePlaysetRequest request = new RenamePlaysetRequest()
            {
                name = playsetName,
            };

            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.PUT)
                .SetPath($"mods/sets/{playsetId}")
                .SetAuthHeader()
                .SetBody(request)
                .SetContentType(ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<RenamePlaysetResponse> parser = this.CreateResponseParser<RenamePlaysetResponse>(response, fd, true);
            RenamePlaysetResponse renamePlaysetResponse = parser.GetResponse();
            RenamePlaysetResult result = parser.GetResultObject<RenamePlaysetResult>();
            if (!result.Success)
            {
                return result;
            }

            // As in CreatePlayset, the id and name are read from the reply.
            result.PlaysetId = renamePlaysetResponse.id;
            result.Name = renamePlaysetResponse.name;

            return result;
        }

        /// <inheritdoc/>
        public async Task<Result> DeletePlayset(int playsetId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.DeletePlayset", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<CreatePlaysetResult>("delete a remote playset");
            }

            // DELETE on the same mods/sets/{id} path that renaming uses, with no body.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.DELETE)
                .SetPath($"mods/sets/{playsetId}")
                .SetAuthHeader()
                .SetContentType(ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        /// <inheritdoc/>
        public async Task<ListAllPlaysetsResult> ListAllPlaysets(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.ListAllPlaysets", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ListAllPlaysetsResult>("retrieve the remote list of playsets");
            }

            // GET on mods/sets/list, with the namespace added through AddNamespaceToPath.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("mods/sets/list")
                .AddNamespaceToPath()
                .SetAuthHeader()
                .SetContentType(ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<ListAllPlaysetsResponse> parser = this.CreateResponseParser<ListAllPlaysetsResponse>(response, fd, true);
            ListAllPlaysetsResponse playsets = parser.GetResponse();
            ListAllPlaysetsResult result = parser.GetResultObject<ListAllPlaysetsResult>();
            if (!result.Success)
            {
                return result;
            }

            result.AllPlaysets = new List<Playset>();
            // A null sets array is treated as empty, so a successful call always yields a non-null
            // AllPlaysets list, possibly with no entries.
            foreach (ListPlaysetResponse playset in playsets.sets ?? new ListPlaysetResponse[0])
            {
                result.AllPlaysets.Add(PlaysetMapper.ToPlayset(playset));
            }

            return result;
        }

        /// <inheritdoc/>
        public async Task<ListSubscribedModsInPlaysetResult> ListModsInPlayset(int playsetId, int? limit = null, int? page = null, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.ListModsInPlayset", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ListSubscribedModsInPlaysetResult>("retrieve the playset's mods");
            }

            // The playset id is formatted into the path. limit and page are added only when
            // non-null, so leaving them out keeps them out of the request.
            RequestBuilder requestBuilder = CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath(string.Format("mods/sets/{0}/mods", playsetId))
                .SetAuthHeader();

            if (limit != null)
            {
                requestBuilder = requestBuilder.AddParameterToPath("limit", limit.ToString());
            }

            if (page != null)
            {
                requestBuilder = requestBuilder.AddParameterToPath("page", page.ToString());
            }

            PRILALIO.SDK.Network.Models.Response response = await requestBuilder.Send().ConfigureAwait(false);

            PRILALIOResponseParser<ListModsInPlaysetResponse> parser = this.CreateResponseParser<ListModsInPlaysetResponse>(response, fd, true);
            ListModsInPlaysetResponse modsInPlayset = parser.GetResponse();
            ListSubscribedModsInPlaysetResult result = parser.GetResultObject<ListSubscribedModsInPlaysetResult>();
            if (!result.Success)
            {
                return result;
            }

            // Count, page and limit are copied from the reply, not from the arguments.
            result.TotalCount = modsInPlayset.count;
            result.Page = modsInPlayset.page;
            result.Limit = modsInPlayset.limit;
            result.Mods = new List<PlaysetSubscribedMod>();

            // Mods are mapped by PlaysetMapper.ToPlaysetMod in reply order.
            foreach (ModInPlaysetResponse modInPlayset in modsInPlayset.mods)
            {
                result.Mods.Add(PlaysetMapper.ToPlaysetMod(modInPlayset));
            }

            return result;
        }

        #endregion

        #region Features

        /// <inheritdoc/>
        public async Task<ListOfFeaturedModsResult> GetFeaturedModsLists(int? page, int? limit, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.GetFeaturedModsLists", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ListOfFeaturedModsResult>("retrieve the featured mods");
            }

            // Featured lists require a login and the v2 header, and gameName is the context
            // namespace. As with playset mods, limit and page are added only when non-null.
            RequestBuilder requestBuilder = CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("mods/lists/featured")
                .AddParameterToPath("gameName", _context.Namespace)
                .SetAuthHeader()
                .AddHeader(ModsV2Header.Key, ModsV2Header.Value);

            if (limit != null)
            {
                requestBuilder = requestBuilder.AddParameterToPath("limit", limit.ToString());
            }

            if (page != null)
            {
                requestBuilder = requestBuilder.AddParameterToPath("page", page.ToString());
            }

            PRILALIO.SDK.Network.Models.Response response = await requestBuilder.Send().ConfigureAwait(false);

            PRILALIOResponseParser<ListOfFeaturedModsResponse> parser = this.CreateResponseParser<ListOfFeaturedModsResponse>(response, fd, true);
            ListOfFeaturedModsResponse featuredResponse = parser.GetResponse();
            ListOfFeaturedModsResult result = parser.GetResultObject<ListOfFeaturedModsResult>();
            if (!result.Success)
            {
                return result;
            }

            // Count, page and limit are copied from the reply.
            result.Count = featuredResponse.count;
            result.Page = featuredResponse.page;
            result.Limit = featuredResponse.limit;

            result.Lists = new List<FeaturedModsList>();
            // Each backend list is rebuilt as a FeaturedModsList with its dates and flags copied
            // as they are, and then its mods are mapped one by one. Both the lists and the mods
            // keep reply order.
            foreach (InternalListOfFeaturedModsItem list in featuredResponse.items)
            {
                FeaturedModsList modList = new FeaturedModsList();
                modList.Created = list.created;
                modList.DisplayName = list.displayName;
                modList.Id = list.id;
                modList.Updated = list.updated;
                modList.Published = list.published;
                modList.Archived = list.archived;
                modList.Pinned = list.pinned;

                modList.Mods = new List<FeaturedModsItem>();

                // Every field of a featured item is copied directly, including the editor title
                // and description, the cover and the installed count.
                foreach (InternalFeaturedModsItem mod in list.mods)
                {
                    FeaturedModsItem modInList = new FeaturedModsItem()
                    {
                        Id = mod.id,
                        Name = mod.name,
                        Size = mod.size,
                        Author = mod.author,
                        Rating = mod.rating,
                        DisplayName = mod.displayName,
                        EditorTitle = mod.editorTitle,
                        InstalledCount = mod.installedCount,
                        ShortDescription = mod.shortDescription,
                        EditorDescription = mod.editorDescription,
                        Cover = mod.cover,
                    };

                    modList.Mods.Add(modInList);
                }

                result.Lists.Add(modList);
            }

            return result;
        }
        #endregion

        #region Subscribed endpoints without a playset context

        /// <inheritdoc/>
        public async Task<ListSubscribedResult> GetAllSubscribed(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.GetAllSubscribedMods", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ListSubscribedResult>("get all subscribed mods");
            }

            // GET on mods/installed for the current game, with the platform string from the
            // context and arch Any; no playset is named.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("mods/installed")
                .AddParameterToPath("game", _context.Namespace)
                .AddParameterToPath("os", _context.Platform.GetModsPlatform().ToModsPlatformString())
                .AddParameterToPath("arch", "Any")
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<SubscribedResponse> parser = this.CreateResponseParser<SubscribedResponse>(response, fd, true);
            SubscribedResponse subscribedResponse = parser.GetResponse();
            ListSubscribedResult result = parser.GetResultObject<ListSubscribedResult>();
            // A null mods array returns success with both Mods and LatestUpdate left unset.
            if (!result.Success || subscribedResponse.mods == null)
            {
                return result;
            }

            // latestUpdate is parsed by an extension that is given the method, field and class
            // names plus the logger and the flow.
            result.LatestUpdate = subscribedResponse.latestUpdate.ParseDateTime(nameof(GetAllSubscribed), "latestUpdate", nameof(ModsBackendApiService), _context.Logger, fd);

            result.Mods = new List<ModDetails>();
            // Each reply row yields one playset entry. A row joins an existing ModDetails when its
            // parsed modId and preferredVersion match that entry's Id and Version; otherwise a new
            // entry is created. For example, mod 5 at version v2 in playsets A and B gives one
            // entry with two Playsets.
            foreach (SubscribedModResponse subscribedMod in subscribedResponse.mods)
            {
                // A modId that does not parse becomes -1 for this comparison.
                ModDetails modDetails = result.Mods.Find(x => x.Id == subscribedMod.modId.ParseIntOrDefault(-1) && x.Version == subscribedMod.preferredVersion);
                if (modDetails == null)
                {
                    modDetails = subscribedMod.ToModDetails(_context.Logger, fd);
                    result.Mods.Add(modDetails);
                }

                modDetails.Playsets.Add(subscribedMod.ToPlaysetInMod());
                // After each row, InstalledDate is recomputed as the earliest SubscribedDate
                // across the entry's playsets; subscriptions on day 10 and day 3 give day 3.
                modDetails.InstalledDate = modDetails.Playsets.OrderBy(p => p.SubscribedDate).First().SubscribedDate;
            }

            return result;
        }

        #endregion

        #region Publishing

        /// <inheritdoc/>
        public async Task<PublishResult> Publish(PublishRequest inputData, bool v2 = false, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.PerformPublish", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishResult>("publish a mod");
            }

            // The shared part of the request (method, auth, body, content type) is built first,
            // and the path and header are chosen afterwards from v2.
            RequestBuilder request = CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetAuthHeader()
                .SetBody(inputData)
                .SetContentType(ContentType.JSON);

            // With v2 the request posts to mods with the version header; otherwise it posts to
            // mods/publish with no extra header.
            if (v2)
            {
                request
                    .SetPath("mods")
                    .AddHeader(ModsV2Header.Key, ModsV2Header.Value);
            }
            else
            {
                request.SetPath("mods/publish");
            }

            PRILALIO.SDK.Network.Models.Response response = await request.Send().ConfigureAwait(false);

            PRILALIOResponseParser<PublishResponse> parser = this.CreateResponseParser<PublishResponse>(response, fd, true);
            PublishResponse publishResponse = parser.GetResponse();
            PublishResult result = parser.GetResultObject<PublishResult>();
            if (!result.Success)
            {
                return result;
            }

            // The mod id and the state, converted by GetModState, are read from the reply.
            result.ModId = publishResponse.modId;
            result.State = publishResponse.state.GetModState();

            return result;
        }

        /// <inheritdoc/>
        public async Task<PublishUpdateResult> PublishUpdate(PublishUpdateRequest inputData, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.PublishUpdate", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishUpdateResult>("update a published mod");
            }

            // POST to mods/publishUpdate with the input object as the JSON body.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/publishUpdate")
                .SetAuthHeader()
                .SetBody(inputData)
                .SetContentType(ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<PublishUpdateResponse> parser = this.CreateResponseParser<PublishUpdateResponse>(response, fd, true);
            PublishUpdateResponse publishUpdateResponse = parser.GetResponse();
            PublishUpdateResult result = parser.GetResultObject<PublishUpdateResult>();
            if (!result.Success)
            {
                return result;
            }

            // The mod id comes from the input, not the reply: a string parsed with -1 as the
            // default, so "25" gives 25 and a non-number gives -1. ModVersion and State come from
            // the reply, and UserModVersion echoes the input.
            result.ModId = inputData.modId.ParseIntOrDefault(-1);
            result.ModVersion = publishUpdateResponse.modVersion;
            result.UserModVersion = inputData.userModVersion;
            result.State = publishUpdateResponse.state.GetModState();

            return result;
        }

        /// <inheritdoc/>
        public async Task<PublishUpdateResult> PublishNewModVersion(PublishNewModVersionRequest inputData, int modId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.PublishNewVersion", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishUpdateResult>("publish a new version of a mod");
            }

            // PUT to mods/{modId}/versions with the v2 header, e.g. modId 25 gives
            // mods/25/versions.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.PUT)
                .SetPath(string.Format("mods/{0}/versions", modId))
                .SetAuthHeader()
                .AddHeader(ModsV2Header.Key, ModsV2Header.Value)
                .SetBody(inputData)
                .SetContentType(ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<PublishNewModVersionResponse> parser = this.CreateResponseParser<PublishNewModVersionResponse>(response, fd, true);
            PublishNewModVersionResponse publishNewModVersionResponse = parser.GetResponse();
            PublishUpdateResult result = parser.GetResultObject<PublishUpdateResult>();
            if (!result.Success)
            {
                return result;
            }

            result.ModId = publishNewModVersionResponse.modId;
            result.ModVersion = publishNewModVersionResponse.version;
            // The user-named version from the reply takes precedence; when it is null, the input's
            // userModVersion is used instead.
            result.UserModVersion = publishNewModVersionResponse.userNamedVersion ?? inputData.userModVersion;
            result.State = publishNewModVersionResponse.state.GetModState();

            return result;
        }

        /// <inheritdoc/>
        public async Task<PublishUpdateResult> PatchModVersion(PatchModVersionRequest inputData, int modId, string version, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.PatchModVersion", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishUpdateResult>("update a published mod's version");
            }

            // PATCH to mods/{modId}/versions/{version} with version inserted as given, e.g. 25 and
            // "3" give mods/25/versions/3.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.PATCH)
                .SetPath(string.Format("mods/{0}/versions/{1}", modId, version))
                .SetAuthHeader()
                .AddHeader(ModsV2Header.Key, ModsV2Header.Value)
                .SetBody(inputData)
                .SetContentType(ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<PatchModVersionResponse> parser = this.CreateResponseParser<PatchModVersionResponse>(response, fd, true);
            PatchModVersionResponse patchModVersionResponse = parser.GetResponse();
            PublishUpdateResult result = parser.GetResultObject<PublishUpdateResult>();
            if (!result.Success)
            {
                return result;
            }

            // The id and version are read from the reply, but State is set to Published here
            // rather than taken from it.
            result.ModId = patchModVersionResponse.modId;
            result.ModVersion = patchModVersionResponse.version;
            result.UserModVersion = inputData.userModVersion;
            result.State = ModState.Published;

            return result;
        }

        /// <inheritdoc/>
        public async Task<Result> Unpublish(int modId, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.Unpublish", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("remove the mod");
            }

            // Removal posts the id, as a string inside the body, to mods/delete instead of using
            // the DELETE method.
            UnpublishRequest request = new UnpublishRequest()
            {
                modId = modId.ToString(),
            };

            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/delete")
                .SetAuthHeader()
                .SetBody(request)
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        /// <inheritdoc/>
        public async Task<Result> UploadFile(FileType filetype, string uuid, string absoluteFilePath, TransferStatus transferStatus, System.IO.Stream fileStream, byte[] body = null, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.UploadFile", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("upload the mod");
            }

            // Only the file-name part of the path goes into the URL, e.g. /mods/foo/cover.png
            // gives cover.png.
            string fileName = System.IO.Path.GetFileName(absoluteFilePath);

            // The chunk handler is given the transfer status, the configured chunk size, the
            // stream and the path. It is attached with SetChunkHandler, so no SetBody call is
            // made.
            UploadChunkHandler chunkHandler = new UploadChunkHandler(transferStatus, _context.Config.ChunkSize.Value, fileStream, absoluteFilePath);

            // PUT as an octet stream to mods/content/{namespace}/{uuid}/{file type}/{file name},
            // with the type string from GetFileType; for example, uuid u1 and cover.png give
            // mods/content/{namespace}/u1/{type}/cover.png.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.PUT)
                .SetPath("mods/content/" + _context.Namespace + "/" + uuid + "/" + filetype.GetFileType() + "/" + fileName)
                .SetAuthHeader()
                .SetContentType(ContentType.OctetStream)
                .SetChunkHandler(chunkHandler)
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true).GetResultObject();
        }

        /// <inheritdoc/>
        public async Task<Result> DeleteFile(FileType filetype, string uuid, string filePath, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.DeleteFile", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("remove the mod");
            }

            // Deletion addresses the same content path as UploadFile, built from the namespace,
            // the uuid, the file type and the file-name part of filePath, so a file is removed
            // using the values it was uploaded with.
            string fileName = System.IO.Path.GetFileName(filePath);

            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.DELETE)
                .SetPath("mods/content/" + _context.Namespace + "/" + uuid + "/" + filetype.GetFileType() + "/" + fileName)
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true).GetResultObject();
        }
        #endregion

        #region Presigned URL Upload
        /// <inheritdoc/>
        public async Task<GetPresignedUrlResult> GetPresignedUrl(string modGuid, string fileName, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.GetPresignedUrl", LogLevel.L0_Info, fd);

            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<GetPresignedUrlResult>("get a presigned-url to upload a mod's file");
            }

            // modGuid is sent as modName and the game namespace as gameName, and the reply echoes
            // the mod name and the file name along with the URL.
            GetPresignedUrlRequest request = new GetPresignedUrlRequest()
            {
                gameName = _context.Namespace,
                modName = modGuid,
                fileName = fileName,
            };

            // POST to mods/presigned-urls with auth and the v2 header.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("mods/presigned-urls")
                .SetAuthHeader()
                .AddHeader(ModsV2Header.Key, ModsV2Header.Value)
                .SetBody(request)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<GetPresignedUrlResponse> parser = this.CreateResponseParser<GetPresignedUrlResponse>(response, fd, true, true);
            GetPresignedUrlResponse responseData = parser.GetResponse();
            GetPresignedUrlResult result = parser.GetResultObject<GetPresignedUrlResult>();
            if (!result.Success)
            {
                return result;
            }

            result.ModGuid = responseData.modName;
            result.FileName = responseData.fileName;
            result.PresignedUrl = responseData.presignedUrl;
            // The reply's content-type string is converted to the ContentType enum, the type that
            // UploadFileToPresignedUrl takes.
            result.ContentType = ContentTypeExtensionMethods.GetContentTypeEnum(responseData.contentType);

            return result;
        }

        /// <inheritdoc/>
        public async Task<Result> UploadFileToPresignedUrl(string url, string absolutePath, ContentType contentType, TransferStatus transferStatus, System.IO.Stream fileStream, byte[] body = null, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Mods.UploadFileToPresignedUrl", LogLevel.L0_Info, fd);

            // There is no login check or auth header here; the upload goes to whatever url the
            // caller supplies.
            UploadChunkHandler chunkHandler = new UploadChunkHandler(transferStatus, _context.Config.ChunkSize.Value, fileStream, absolutePath);

            // HostType None is set because the path is a full URL, such as the PresignedUrl
            // returned by GetPresignedUrl, rather than a path relative to the backend. The content
            // type is the one passed in, not a fixed octet stream.
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.PUT)
                .SetHostType(HostTypes.HostType.None)
                .SetPath(url)
                .SetContentType(contentType)
                .SetChunkHandler(chunkHandler)
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, fd, true, true).GetResultObject();
        }
        #endregion
    }
}
