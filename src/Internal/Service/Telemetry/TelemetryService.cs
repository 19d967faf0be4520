/*
 * Sends gameplay telemetry to the telemetry host. Every send depends on the enabler's consent
 * state and on a server-provided list of allowed event names. Custom events pass through Send,
 * which drops names missing from that list. SendTelemetryEvents then builds one POST body and
 * appends any server rejections to the result. Required start and exit events go through
 * SendRequiredEvent: while telemetry is disabled they are queued under Context.StandardCallsLock,
 * and SendEventsQueuedWhileDisabled replays them in order. Until FetchWhitelist succeeds the list
 * is empty, so Send forwards no custom events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using static PRILALIO.SDK.Contracts.StandardConstantValues;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
using PRILALIO.SDK.Contracts.Service.Telemetry.Result;
using PRILALIO.SDK.Internal.Service.Telemetry.Enums;
using PRILALIO.SDK.Internal.Service.Telemetry.Request;
using PRILALIO.SDK.Internal.Service.Telemetry.Response;
using PRILALIO.SDK.Internal.Service.Telemetry.Result;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Util;
using ContentType = PRILALIO.SDK.Network.Enums.ContentType;
using BackendEnvironment = PRILALIO.SDK.Contracts.Enums.BackendEnvironment;

namespace PRILALIO.SDK.Internal.Service.Telemetry
{

    internal class TelemetryService : InternalService, ITelemetryService
    {
        /// <summary>
        /// Required calls requested while telemetry was disabled, kept in call order with
        /// duplicates. The shown code only adds to it or drains it while holding
        /// Context.StandardCallsLock.
        /// </summary>
        private readonly List<RequiredTelemetryCall> _eventsQueuedWhileDisabled = new List<RequiredTelemetryCall>();
        /// <summary>
        /// Allowed event names. It starts empty, so nothing passes Send's filter yet. A null value
        /// marks telemetry as no longer collected for this namespace, which changes the error Send
        /// returns.
        /// </summary>
        private List<string> _whitelistedEventNames = new List<string>();

        public bool IsEnabled => TelemetryEnabler.IsEnabled;

        internal IPseudonymizationService PseudonymizationService { get; private set; }
        internal ITelemetryEnabler TelemetryEnabler { get; private set; }

        internal TelemetryService(Context context, IPseudonymizationService pseudonymizationService) : base("Telemetry",
            context)
        {
            PseudonymizationService = pseudonymizationService;
            // The enabler is given this service, and IsEnabled reads the enabler's state, so
            // consent changes take effect through it.
            TelemetryEnabler = new TelemetryEnabler(this);
        }

        public Task<Contracts.Result> Start()
        {
            return Start(null);
        }

        public Task<Contracts.Result> Exit()
        {
            return Exit(null);
        }

        public Task<SendResult> Send<T>(IList<T> events) where T : IEvent
        {
            return Send(events, null);
        }

        /// <summary>
        /// Wraps the single event in a one-element list, so it goes through the same filtering path
        /// as a batch.
        /// </summary>
        public Task<SendResult> Send<T>(T @event) where T: IEvent
        {
            return Send(new List<T> { @event });
        }

        /// <summary>
        /// The queue is copied and cleared inside the lock, and the copy is sent outside it. Any
        /// call that is still disabled when replayed is queued again by SendRequiredEvent.
        /// </summary>
        internal async Task SendEventsQueuedWhileDisabled(FlowData fd)
        {
            _context.Log("Telemetry.SendEventsQueuedWhileDisabled", LogLevel.L0_Info);
            List<RequiredTelemetryCall> standardCallsCopy;
            lock (Context.StandardCallsLock)
            {
                standardCallsCopy = new List<RequiredTelemetryCall>(_eventsQueuedWhileDisabled);
                _eventsQueuedWhileDisabled.Clear();
            }

            await SendStandardTelemetry(standardCallsCopy, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// On success the cached allow-list is replaced, and on TelemetryNotCollected it is set to
        /// null. Any other failure keeps the previous list. The response is returned as is.
        /// </summary>
        internal async Task<EventsWhitelistResult> FetchWhitelist(FlowData fd)
        {
            var response = await GetEventsWhitelist(fd).ConfigureAwait(false);
            if (response.Success)
            {
                _whitelistedEventNames = response.EventNames;
            }
            else if (response.Error == Errors.Forbidden.TelemetryNotCollected)
            {
                _whitelistedEventNames = null;
            }
            return response;
        }

        /// <summary>
        /// Only a successful lookup stores the id and its type into the context, which later sends
        /// read as user_id and user_id_type. The result is returned either way.
        /// </summary>
        internal async Task<PseudonymizationResult> PerformPseudonymization()
        {
            var getPseudonymizedIdResult = await PseudonymizationService.GetPseudonymizedUserId().ConfigureAwait(false);
            if (getPseudonymizedIdResult.Success)
            {
                await _context.SetTelemetryData(getPseudonymizedIdResult.PseudonymId, getPseudonymizedIdResult.PseudonymIdType).ConfigureAwait(false);
            }
            return getPseudonymizedIdResult;
        }

        /// <summary>
        /// Replays each queued call in order through the private Start or Exit. A failure is logged
        /// and the loop continues, so one failed call does not skip the rest.
        /// </summary>
        private async Task SendStandardTelemetry(List<RequiredTelemetryCall> standardCallsCopy, FlowData fd)
        {
            foreach (var call in standardCallsCopy)
            {
                // Defaults to success, so a call value that matches neither case is passed over
                // without an error log.
                Contracts.Result result = new Contracts.Result
                {
                    Success = true
                };

                switch (call)
                {
                    case RequiredTelemetryCall.Start:
                        result = await Start(fd).ConfigureAwait(false);
                        break;
                    case RequiredTelemetryCall.Exit:
                        result = await Exit(fd).ConfigureAwait(false);
                        break;
                }

                // A call that was queued again lands here too, because SendRequiredEvent returns a
                // TelemetryDisabled failure after queuing it.
                if (!result.Success)
                {
                    _context.Log(string.Format(Defaults.Culture, "Could not auto send Standard Telemetry {0}: \"{1}\"",
                        call.ToString(), 
                        result.Error != null ? result.Error.Raw : ""), LogLevel.L3_Error, fd);
                }
            }
        }

        /// <summary>
        /// Seconds since the context's session start; for example, a session that began a minute
        /// and a half ago gives 90.0.
        /// </summary>
        private double GetSessionLength()
        {
            return (DateTime.UtcNow - _context.SessionStart).TotalSeconds;
        }

        /// <summary>
        /// Builds one start_game event with loadtype cold and sends it as a required call.
        /// </summary>
        private async Task<Contracts.Result> Start(FlowData fd = null)
        {
            var startGameEventPayload = new Dictionary<string, string>
            {
                {"loadtype", "cold"},
            };

            var startEvents = new JsonBuilder()
                .AddEvent("start_game")
                .SetPayload(startGameEventPayload)
                .Build();

            return await SendRequiredEvent(RequiredTelemetryCall.Start, startEvents, fd).ConfigureAwait(false);
        }

        private async Task<Contracts.Result> Exit(FlowData fd = null)
        {
            // session_length is computed each time Exit runs. A queued exit that is later replayed
            // therefore reports the length at replay time, not at the original call.
            var exitGameEventPayload = new Dictionary<string, object>
            {
                {"exit_type", "exit"},
                {"session_length", GetSessionLength()}
            };

            var exitEvents = new JsonBuilder()
                .AddEvent("exit_game")
                .SetPayload(exitGameEventPayload)
                .Build();

            return await SendRequiredEvent(RequiredTelemetryCall.Exit, exitEvents, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// IsEnabled is checked under the lock that guards the queue, so the check and the enqueue
        /// happen together with respect to a flush. When enabled, the events go straight to
        /// SendTelemetryEvents without the allow-list filter.
        /// </summary>
        private async Task<Contracts.Result> SendRequiredEvent(RequiredTelemetryCall telemetryCall, IList<JsonEventBuilder> events, FlowData fd = null)
        {
            lock (Context.StandardCallsLock)
            {
                if (!IsEnabled)
                {
                    return OnTelemetryDisabledStandard(telemetryCall);
                }
            }
        
            Log($"Sending required telemetry event \"{telemetryCall}\"", LogLevel.L1_Debug, fd);
            return await SendTelemetryEvents(events, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Mutates the shared queue, so Context.StandardCallsLock is expected to be held, as
        /// SendRequiredEvent does.
        /// </summary>
        private Contracts.Result OnTelemetryDisabledStandard(RequiredTelemetryCall callType)
        {
            _eventsQueuedWhileDisabled.Add(callType);

            return new Contracts.Result
            {
                Success = false,
                Error = new Error(Errors.InvalidState.TelemetryDisabled, "Telemetry is disabled. This call will be sent when it is Enabled.")
            };
        }
        
        /// <summary>
        /// Send telemetry events and receive a result containing potential information about rejected events or errors.
        /// </summary>
        /// <param name="events">The events you intend to send.</param>
        /// <returns><see cref="SendResult"/></returns>
        private async Task<SendResult> Send<T>(IList<T> events, FlowData flowData = null) where T : IEvent
        {
            // Check if telemetry is Enabled
            if (!IsEnabled)
            {
                // Custom events sent while disabled are not queued. The error depends on whether a
                // TelemetryNotCollected fetch has set the allow-list to null.
                var error = new Error(Errors.InvalidState.TelemetryDisabled, "Telemetry is disabled, enable it manually through the Login flow and viewing the Legal Documents");
                // Check if Telemetry is no more collected for this universe
                if (_whitelistedEventNames == null)
                {
                    error = new Error(Errors.Forbidden.TelemetryNotCollected, "Telemetry is no longer collected for " + _context.Namespace + ". If it should not be the case, please contact the Data/Analytics team.");
                }

                return new SendResult
                {
                    Success = false,
                    Error = error
                };
            }

            var fd = new FlowData(flowData);
            Log("Telemetry.Send", LogLevel.L1_Debug, fd);
            // Events are split by exact, case-sensitive name match. For example, events A and B
            // with list [A] send only A, and B is left for the debug report.
            var whitelistedEvents = events?.Where(e => _whitelistedEventNames.Contains(e.Name)).ToList();
            var notWhitelistedEvents = events?.Where(e => !_whitelistedEventNames.Contains(e.Name)).ToList();

            var jsonEventsList = new List<JsonEvent>();
            jsonEventsList = whitelistedEvents?.ToEventsList();
            // If no event passes the filter, SendTelemetryEvents returns success with an empty
            // rejected list and makes no request.
            var result = await SendTelemetryEvents(jsonEventsList, fd).ConfigureAwait(false);

            // Tell User which event names are discarded as they are not whitelisted
            if (_context.Config.TelemetryDebugEnabled == true)
            {
                // Filtered-out names are reported only in debug mode; otherwise they are absent
                // from the result.
                foreach (var invalidEvent in notWhitelistedEvents)
                {
                    result.RejectedEvents.Add(new RejectedEvent
                    {
                        Field = invalidEvent.Name,
                        Error = $"The event name {invalidEvent.Name} is not whitelisted."
                    });
                }
            }
            return result;
        }
        
        /// <summary>
        /// Sends already-built events as one POST to the telemetry host, under the v3 path followed
        /// by the namespace. Every request carries the account id, the pseudonymized id and its
        /// type, the session id and app details from config.
        /// </summary>
        internal async Task<SendResult> SendTelemetryEvents<T>(IList<T> events, FlowData flowData = null) where T : JsonEvent
        {
            var fd = new FlowData(flowData);

            Log("Telemetry.SendTelemetryEvents", LogLevel.L0_Info, fd);

            // An empty list returns success at once, so no request is built or sent.
            if (events.Count < 1)
            {
                return new SendResult
                {
                    Success = true,
                    RejectedEvents = new List<RejectedEvent>(0)
                };
            }

            var playerData = await _context.StateCache.GetPlayerData().ConfigureAwait(false);

            // A null GameVersion becomes an empty string; the other values are copied as they are.
            var request = new TelemetrySendRequest
            {
                paradox_account_id = playerData.UserId,
                user_id_type = _context.TelemetryUserIdType,
                user_id = _context.PseudonymizedId,
                app_session_id = _context.ApplicationSessionId,
                app_version = _context.Config.GameVersion ?? "",
                app_ecosystem = _context.Config.Ecosystem.ToEcosystemString(),
                app_checksum = _context.Config.GameChecksum,
                events = new TelemetryEventRequest[events.Count]
            };

            // Copies each event's name, schema version and payload, by index, into the
            // preallocated array.
            for (var i = 0; i < events.Count; i++)
            {
                request.events[i] = new TelemetryEventRequest
                {
                    event_name = events[i].Name,
                    event_schema_version = events[i].SchemaVersion,
                    event_payload = events[i].Payload
                };
            }

            var sendRequestBuilder = CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.POST)
                .SetHostType(HostTypes.HostType.Telemetry)
                .AddToPath("v3")
                .AddNamespaceToPath()
                .SetBody(request)
                .SetContentType(ContentType.JSON);
            
            // Per Architecture request, we want to rely on the x-prilalio-development header when the debug is enabled, and the Environment is different from Live. (SDK-2682)
            if (_context.Config.TelemetryDebugEnabled == true && _context.Config.Environment != BackendEnvironment.Live)
            {
                sendRequestBuilder.AddHeader("x-prilalio-development", "true");
            }

            var response = await sendRequestBuilder.Send().ConfigureAwait(false);

            var responseParser = CreateResponseParser<TelemetrySendResponse>(response, fd, true, true);
            
            var responseObject = responseParser.GetResponse();
            var sendEventResult = responseParser.GetResultObject<SendResult>();
            
            // A failed result from the parser is returned as is, without any server rejections.
            if (!sendEventResult.Success)
            {
                return sendEventResult;
            }

            // Each server-side rejection is appended after any entries already in the result. Its
            // field becomes Field and its value becomes Error.
            if (responseObject != null)
            {
                if (responseObject.rejected?.Length > 0)
                {
                    foreach (var rejected in responseObject.rejected)
                    {
                        sendEventResult.RejectedEvents.Add(new RejectedEvent
                        {
                            Field = rejected.field,
                            Error = rejected.value
                        });
                    }
                }
            }

            return sendEventResult;
        }

        internal async Task SetAgeCheckStatus(bool isUserNotUnderAge)
        {
            // IsEnabled reads the enabler's state, so this can change whether later sends go out.
            await TelemetryEnabler.SetAgeCheckStatus(isUserNotUnderAge).ConfigureAwait(false);
        }

        internal async Task SetAllLegalDocumentsViewedDone()
        {
            await TelemetryEnabler.SetAllLegalDocumentsViewedDone().ConfigureAwait(false);
        }

        /// <summary>
        /// If the cached player data holds a non-empty pseudonymized id, it is stored into the
        /// context with its type and the method returns true. Otherwise it returns false and leaves
        /// the context unchanged.
        /// </summary>
        internal async Task<bool> TrySetPseudonymizedUserIdFromCache()
        {
            var playerData = await _context.StateCache.GetPlayerData().ConfigureAwait(false);
            var pseudonymizedUserData = playerData.PseudonymizedUserData;

            if (!string.IsNullOrEmpty(pseudonymizedUserData.PseudonymizedUserId))
            {
                await _context.SetTelemetryData(pseudonymizedUserData.PseudonymizedUserId, pseudonymizedUserData.IdType).ConfigureAwait(false);
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// A successful response with a null events array becomes a TelemetryNotCollected failure,
        /// which FetchWhitelist turns into a null allow-list. Otherwise the names are copied into a
        /// new list.
        /// </summary>
        internal async Task<EventsWhitelistResult> GetEventsWhitelist(FlowData flowData = null)
        {
            var fd = new FlowData(flowData);

            Log("Telemetry.RetrieveEventsWhitelist", LogLevel.L0_Info, fd);

            var response = await CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetHostType(HostTypes.HostType.Telemetry)
                .SetPath("list")
                .AddNamespaceToPath()
                .Send()
                .ConfigureAwait(false);

            var responseParser =
                CreateResponseParser<EventsWhitelistResponse>(response, fd, true, true);

            var eventsWhitelistResponse = responseParser.GetResponse();
            var result = responseParser.GetResultObject<EventsWhitelistResult>();

            if (!result.Success)
            {
                return result;
            }

            if (eventsWhitelistResponse.events == null)
            {
                // If Telemetry is no more collected for this universe
                result.Success = false;
                result.Error = new Error(Errors.Forbidden.TelemetryNotCollected, $"Telemetry is no longer relevant for {_context.Namespace}, it will be disabled", string.Empty);
                return result;
            }

            result.EventNames = new List<string>(eventsWhitelistResponse.events);

            return result;
        }
    }
}
