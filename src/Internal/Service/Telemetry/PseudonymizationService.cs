/*
 * Turns the player's store or device identity into a pseudonymous id through the telemetry
 * backend. GetPseudonymizedUserId first asks RetrievePseudonymizationRequestParameter for an id
 * type and id, which comes from the config, from a Steam lookup, or from the machine-id fallback.
 * It rejects a request still missing either field, then passes the request to
 * PerformGetPseudonymizedUserId. That method posts the request and maps the backend response onto
 * a PseudonymizationResult.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Service.Telemetry.Request;
using PRILALIO.SDK.Internal.Service.Telemetry.Response;
using PRILALIO.SDK.Internal.Service.Telemetry.Result;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using System;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Service.Telemetry
{

    /// <summary>
    /// This service deal with a unique
    /// identifier to help the developer to identify unique user.
    /// </summary>
    internal class PseudonymizationService : InternalService, IPseudonymizationService
    {
        /// <summary>
        /// Request id type that is reported back as "xbox_xsts" in the result's PseudonymIdType.
        /// </summary>
        private const string XboxIdType = "xsts_token";

        internal PseudonymizationService(Context context)
            : base("Pseudonymization", context)
        {
        }

        public async Task<PseudonymizationResult> GetPseudonymizedUserId()
        {
            // The cast binds the call to the FlowData overload, so the parameterless method does
            // not call itself.
            return await GetPseudonymizedUserId((FlowData)null).ConfigureAwait(false);
        }

        internal async Task<PseudonymizationResult> GetPseudonymizedUserId(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Telemetry.GetPseudonymizedUserId", LogLevel.L1_Debug, fd);

            TelemetryPseudonymizationRequest pseudonymizationRequest = await RetrievePseudonymizationRequestParameter(fd).ConfigureAwait(false);

            // This can still fail after the fallback, because the fallback id is null when both
            // MachineUId and MachineGeneratedUId are null.
            if (string.IsNullOrEmpty(pseudonymizationRequest.idType) || string.IsNullOrEmpty(pseudonymizationRequest.thirdPartyId))
            {
                // We haven't found a valid user id to pseudonymize.
                Log("No valid user id could be retrieved, return before pseudonymization call.", LogLevel.L3_Error, null);
                return new PseudonymizationResult()
                {
                    Success = false,
                    Error = new Error(Errors.InvalidInput.MissingParameter, "Failed to get a pseudonymized id because the user id or id type is missing.", string.Empty)
                };
            }

            return await PerformGetPseudonymizedUserId(pseudonymizationRequest, fd).ConfigureAwait(false);
        }

        internal async Task<PseudonymizationResult> PerformGetPseudonymizedUserId(TelemetryPseudonymizationRequest requestBody, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);

            Log("Telemetry.PerformGetPseudonymizedUserId", LogLevel.L0_Info, fd);
            // Sends the request body as JSON in a POST to /pseudonymise/single on the telemetry
            // host.
            Network.Models.Response response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetHostType(HostTypes.HostType.Telemetry)
                .SetPath("/pseudonymise/single")
                .SetBody(requestBody)
                .SetContentType(ContentType.JSON)
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<PseudonymizationResponse> parser = CreateResponseParser<PseudonymizationResponse>(response, fd, true);
            PseudonymizationResponse pseudonymizationResponse = parser.GetResponse();
            PseudonymizationResult result = parser.GetResultObject<PseudonymizationResult>();

            // A transport-level success is not enough: a missing response or an empty pseudonymId
            // also counts as failure. Any error the parser already set is kept, and the generic
            // internal error is added only when none exists.
            if (!result.Success || pseudonymizationResponse == null || string.IsNullOrEmpty(pseudonymizationResponse.pseudonymId))
            {
                result.Success = false;
                if (result.Error == null)
                {
                    result.Error = new Error(Errors.InternalError.InternalError, "Could not pseudonymize the user id", string.Empty);
                }
                return result;
            }

            result.PseudonymId = pseudonymizationResponse.pseudonymId;

            // The type is taken from the request rather than the response, so it reflects
            // whichever source (config, Steam or fallback) supplied the id.
            result.PseudonymIdType = requestBody.idType;
            // API mapping for the XBox id type as enum value for xbox_xsts has been registered in titles already.
            if (requestBody.idType == XboxIdType)
            {
                result.PseudonymIdType = "xbox_xsts";
            }
            
            return result;
        }

        internal async Task<TelemetryPseudonymizationRequest> RetrievePseudonymizationRequestParameter(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Telemetry.RetrievePseudonymizationRequestParameter", LogLevel.L0_Info, fd);

            string userId = _context.Config.UserId;
            string idType = _context.Config.UserIdType;

            // Case-insensitive, so "Steam" or "STEAM" in the config also triggers the native Steam
            // lookup.
            if (idType?.ToLower() == "steam")
            {
                try
                {
                    // The outcomes differ. If Steam runs and returns an id, that id is used. If
                    // Steam runs but gives an empty id, the config id is used. If Steam is not
                    // running or its DLL is missing, the id becomes null and the sdk_generated_id
                    // fallback applies. Any other exception falls back to the config id.
                    bool steamRunning = SteamNativeMethods.SteamAPI_IsSteamRunning();

                    if (steamRunning)
                    {
                        userId = ThirdPartyHelper.GetSteamUserId();

                        if (string.IsNullOrEmpty(userId))
                        {
                            userId = _context.Config.UserId;
                        }
                    }
                    else
                    {
                        // steam app is not running, we use the fallback
                        userId = null;
                    }
                }
                catch (DllNotFoundException e)
                {
                    Log("Steam dll not found: " + e.Message, LogLevel.L2_Warning, fd);
                    userId = null;
                }
                catch (Exception e)
                {
                    Log("Steam exception: " + e.Message, LogLevel.L2_Warning, fd);
                    userId = _context.Config.UserId;
                }

                return GetPseudonymizationRequestBody(userId, idType);
            }

            return GetPseudonymizationRequestBody(userId, idType);
        }

        private TelemetryPseudonymizationRequest GetPseudonymizationRequestBody(string userId, string idType)
        {
            // If no userId or no idType should be sent, we need to send the fallback
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(idType))
            {
                // The fallback is used even when only idType is missing, so a configured userId is
                // then discarded.
                return RetrieveFallbackUserIdAndIdType();
            }

            return new TelemetryPseudonymizationRequest()
            {
                idType = idType,
                thirdPartyId = userId
            };
        }

        private TelemetryPseudonymizationRequest RetrieveFallbackUserIdAndIdType()
        {
            // MachineUId takes precedence, and MachineGeneratedUId is used only when MachineUId is
            // null.
            return new TelemetryPseudonymizationRequest
            {
                idType = "sdk_generated_id",
                thirdPartyId = _context.MachineUId ?? _context.MachineGeneratedUId
            };
        }
    }
}
