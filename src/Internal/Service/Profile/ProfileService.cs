/*
 * Gives signed-in access to the backend's "profiles" endpoint. Both display-name creators go
 * through CreateDisplayName, which checks login, logs under a caller-supplied area and POSTs a
 * JSON body naming the target namespace. The game profile uses the context's own namespace and the
 * social profile uses the fixed "social" namespace. Get checks login, then sends two GETs in turn
 * through GetProfileForNamespace, game first and social second, with one FlowData shared by both.
 * Each GET's username and string flags are copied into a UserProfile, and both profiles are
 * returned in one result.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Profile;
using PRILALIO.SDK.Contracts.Service.Profile.Models;
using PRILALIO.SDK.Contracts.Service.Profile.Result;
using PRILALIO.SDK.Internal.Service.Profile.Request;
using PRILALIO.SDK.Internal.Service.Profile.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using Errors = PRILALIO.SDK.Contracts.Enums.Errors.NotFound;
using GetProfileResult = PRILALIO.SDK.Contracts.Service.Profile.Result.GetProfileResult;
using GetProfileInternalResult = PRILALIO.SDK.Internal.Service.Profile.Result.GetProfileResult;

#pragma warning disable CS1998
namespace PRILALIO.SDK.Internal.Service.Profile
{
    /// <inheritdoc cref="IProfileService" />
    internal class ProfileService : InternalService, IProfileService
    {
        /// <summary>
        /// Passes the service name "Profile" and the context to the base class; the context
        /// supplies the Namespace and the login state used by the methods below.
        /// </summary>
        internal ProfileService(Context context) : base("Profile", context) { }

        /// <inheritdoc />
        public async Task<PRILALIO.SDK.Contracts.Result> CreateGameDisplayName(string displayName)
        {
            return await CreateDisplayName(_context.Namespace, displayName, "Profile.CreateGameDisplayName", "create a game profile").ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<PRILALIO.SDK.Contracts.Result> CreateSocialDisplayName(string displayName)
        {
            return await CreateDisplayName("social", displayName, "Profile.CreateSocialDisplayName", "create a social profile").ConfigureAwait(false);
        }

        /// <summary>
        /// The namespace decides which profile gets the name, and notLoggedInReturnMessage is used
        /// only to build the NotLoggedIn result.
        /// </summary>
        internal async Task<PRILALIO.SDK.Contracts.Result> CreateDisplayName(string @namespace, string displayName, string logArea, string notLoggedInReturnMessage)
        {
            // Login is checked before any logging or request, so a signed-out call returns the
            // NotLoggedIn result and sends nothing.
            if (!await _context.GetLoggedIn().ConfigureAwait(false)) return NotLoggedIn(notLoggedInReturnMessage);

            var flowData = new FlowData();
            Log(logArea, LogLevel.L1_Debug, flowData);
            // Game and social names use the same request type; only @namespace differs.
            var createRequest = new CreateSocialDisplayNameRequest
            {
                username = displayName,
                @namespace = @namespace
            };
            return await PerformCreateProfileDisplayName(createRequest, flowData).ConfigureAwait(false);
        }

        /// <summary>
        ///     Fetches the player's profile.
        /// </summary>
        /// <returns>GetProfileResult</returns>
        public async Task<GetProfileResult> Get()
        {
            if (!await _context.GetLoggedIn().ConfigureAwait(false)) return NotLoggedIn<GetProfileResult>("retrieve a game profile");

            var flowData = new FlowData();
            Log("Profile.Get", LogLevel.L1_Debug, flowData);
            // The game profile is fetched first; if that fails for any reason other than
            // NoProfile, the social request is never sent.
            var gameProfileResult = await GetProfileForNamespace(_context.Namespace, flowData).ConfigureAwait(false);
            // NoProfile is tolerated. For example, a player with a social profile but no game
            // profile still gets Success, and Game is built from a result whose fields
            // GetProfileForNamespace never filled.
            if (!gameProfileResult.Success && !Equals(gameProfileResult.Error, Errors.NoProfile)) return gameProfileResult.CastTo<GetProfileResult>();

            var socialProfileResult = await GetProfileForNamespace("social", flowData).ConfigureAwait(false);
            if (!socialProfileResult.Success && !Equals(socialProfileResult.Error, Errors.NoProfile)) return socialProfileResult.CastTo<GetProfileResult>();

            var gameProfile = new UserProfile
            {
                DisplayName = gameProfileResult.DisplayName,
                Developer = gameProfileResult.Developer,
                IsBanned = gameProfileResult.IsBanned
            };

            var socialProfile = new UserProfile
            {
                DisplayName = socialProfileResult.DisplayName,
                Developer = socialProfileResult.Developer,
                IsBanned = socialProfileResult.IsBanned
            };

            // Success is reported even when one or both lookups returned NoProfile.
            return new GetProfileResult
            {
                Success = true,
                Error = null,
                Game = gameProfile,
                Social = socialProfile
            };
        }

        /// <summary>
        /// Sends an authenticated GET to "profiles" with the namespace added as a path parameter,
        /// then copies the parsed body onto the internal result.
        /// </summary>
        private async Task<GetProfileInternalResult> GetProfileForNamespace(string @namespace, FlowData flowData = null)
        {
            var builder = CreateRequestBuilder(flowData)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("profiles")
                .SetAuthHeader()
                .AddParameterToPath("namespace", @namespace);

            var response = await builder.Send(null).ConfigureAwait(false);
            var parser = CreateResponseParser<GetProfileResponse>(response, flowData, true, false);
            var serviceResponse = parser.GetResponse();
            var result = parser.GetResultObject<GetProfileInternalResult>();
            // On failure the parser's result is returned as-is, and the body is never read.
            if (!result.Success) return result;

            result.DisplayName = serviceResponse.username;
            // The response carries both flags as strings, so each one goes through ParseBool
            // rather than being read as a bool.
            result.IsBanned = serviceResponse.isBanned.ParseBool();
            result.Developer = serviceResponse.developer.ParseBool();
            return result;
        }

        private async Task<PRILALIO.SDK.Contracts.Result> PerformCreateProfileDisplayName(CreateSocialDisplayNameRequest createRequest, FlowData fd = null)
        {
            // CreateDisplayName always passes its FlowData; the fallback serves only callers that
            // leave it out.
            var flowData = fd ?? new FlowData();
            var builder = CreateRequestBuilder(flowData)
                .SetRestMethod(RESTMethod.POST)
                .SetPath("profiles")
                .SetAuthHeader()
                .SetBody(createRequest).SetContentType(ContentType.JSON);

            var response = await builder.Send(null).ConfigureAwait(false);
            // Returns the parser's base Result, so callers learn success or error but get no
            // profile data back.
            return CreateResponseParser(response, flowData, true, false).GetResultObject();
        }
    }
}
#pragma warning restore CS1998
