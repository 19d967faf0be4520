/*
 * Exposes the SDK's profile, telemetry and third-party account features as public facades whose
 * methods mostly forward to private internal services built on the same context object. Each
 * internal service builds an HTTP request with the fluent Request builder, awaits Send, and turns
 * the response into an SDK.Result through Parse. Profile creates and reads display names in two
 * namespaces: the game's configured namespace and a fixed "social" one. Telemetry sends only while
 * enabled. Standard events requested while it is disabled are queued under the context's
 * StandardCallsLock, and Enable replays them in order. ThirdParty lists, links and unlinks
 * external accounts, and maps auto-login prompt states to and from their string names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using PRILALIO.Network;
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
    public static partial class SDK
    {
        private partial class InternalMods : SDK.InternalService
        {
            private static partial class _Result
            {
                public partial class ListSubscribed : SDK.Result
                {
                }
            }
        }

        /// <summary>
        /// Public profile facade. Each method awaits the matching InternalProfile call and returns
        /// its result unchanged, so the login checks and error shaping happen in the internal
        /// service.
        /// </summary>
        public class Profile : SDK.Service
        {
            private InternalProfile InternalProfile;

            /// <summary>
            /// Internal, so only SDK code creates it. The context goes to InternalProfile, whose
            /// constructor registers that instance on the context.
            /// </summary>
            internal Profile(object context)
            {
                InternalProfile = new InternalProfile(context);
            }

            public async Task<SDK.Result> CreateGameDisplayName(string displayName)
            {
                return await InternalProfile.CreateGameDisplayName(displayName);
            }

            public async Task<SDK.Result> CreateSocialDisplayName(string displayName)
            {
                return await InternalProfile.CreateSocialDisplayName(displayName);
            }

            public async Task<Result.Get> Get()
            {
                return await InternalProfile.Get();
            }

            /// <summary>
            /// Result types handed to callers. Get carries one Profile per namespace.
            /// </summary>
            public static class Result
            {
                public class Profile
                {
                    public String DisplayName { get; set; }
                    public bool IsBanned { get; set; }
                    public bool Developer { get; set; }
                }

                /// <summary>
                /// Success and Error come from SDK.Result. Game and Social are both filled whenever
                /// Success is true, even when the server has no profile in one of the namespaces.
                /// </summary>
                public class Get : SDK.Result
                {
                    public Profile Social { get; set; }
                    public Profile Game { get; set; }
                }
            }
        }

        /// <summary>
        /// Internal counterpart that performs the profile HTTP calls, registered under the service
        /// name "Profile".
        /// </summary>
        private class InternalProfile : SDK.InternalService
        {
            public InternalProfile(object internalContext) : base("Profile", internalContext)
            {
                // Stores this instance on the shared context so that code holding the context can
                // reach the profile service. With a null context the registration is skipped.
                if (InternalContext != null)
                {
                    InternalContext.InternalProfile = this;
                }
            }

            public async Task<Result> CreateGameDisplayName(String displayName)
            {
                // Login is checked before anything else, so a logged-out call returns the
                // NotLoggedIn result without logging or touching the network.
                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn("create a game profile");
                }

                FlowData fd = new FlowData();
                Log("Profile.CreateGameDisplayName", LogLevel.L1_Debug, fd);

                // The game profile is keyed by the context's Namespace, unlike the social profile
                // below.
                var createRequest = new _Request._Create()
                {
                    username = displayName,
                    @namespace = InternalContext.Namespace
                };

                return await PerformCreateProfileDisplayName(createRequest, fd);
            }

            public async Task<Result> CreateSocialDisplayName(String displayName)
            {
                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn("create a social profile");
                }

                FlowData fd = new FlowData();
                Log("Profile.CreateSocialDisplayName", LogLevel.L1_Debug, fd);

                // Social profiles always use the literal namespace "social", whatever the
                // configured game namespace is.
                var createRequest = new _Request._Create()
                {
                    username = displayName,
                    @namespace = "social"
                };

                return await PerformCreateProfileDisplayName(createRequest, fd);
            }

            /// <summary>
            /// Shared by both create methods: it POSTs the username/namespace pair as JSON to
            /// "profiles" with the auth header. A null fd is replaced by a new FlowData, so the
            /// request and Parse always have a flow to log against.
            /// </summary>
            private async Task<Result> PerformCreateProfileDisplayName(InternalProfile._Request._Create createRequest,
                FlowData fd = null)
            {
                FlowData flowData = fd ?? new FlowData();

                Response response = await Request(flowData)
                    .SetRestMethod(RESTMethod.POST)
                    .SetPath("profiles")
                    .SetAuthHeader()
                    .SetBody(createRequest)
                    .SetContentType(ContentType.JSON)
                    .Send();

                // Only the status is returned. No profile data is read back from the create
                // response.
                return Parse(response, flowData, parseResponse: true).GetResultObject();
            }

            /// <summary>
            /// Fetches the game profile first and then the social one, one after the other, sharing
            /// one FlowData so both requests log under the same flow.
            /// </summary>
            public async Task<Profile.Result.Get> Get()
            {
                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn<Profile.Result.Get>("retrieve a game profile");
                }

                FlowData fd = new FlowData();
                Log("Profile.Get", LogLevel.L1_Debug, fd);
                _Profile gameProfileResult = await GetProfileForNamespace(InternalContext.Namespace, fd);
                // A NoProfile error is tolerated, so a player missing one profile still gets a
                // successful result. Any other failure returns here, and the social request is
                // then never sent.
                if (!gameProfileResult.Success && gameProfileResult.Error != SDK.Error.NotFound.NoProfile)
                {
                    return CastResult<Profile.Result.Get>(gameProfileResult);
                }

                _Profile socialProfileResult = await GetProfileForNamespace("social", fd);
                if (!socialProfileResult.Success && socialProfileResult.Error != SDK.Error.NotFound.NoProfile)
                {
                    return CastResult<Profile.Result.Get>(socialProfileResult);
                }

                // When a lookup ended in NoProfile, these fields hold whatever
                // GetProfileForNamespace left on that result object.
                Profile.Result.Profile gameProfile = new Profile.Result.Profile()
                {
                    DisplayName = gameProfileResult.DisplayName,
                    Developer = gameProfileResult.Developer,
                    IsBanned = gameProfileResult.IsBanned
                };
                Profile.Result.Profile socialProfile = new Profile.Result.Profile()
                {
                    DisplayName = socialProfileResult.DisplayName,
                    Developer = socialProfileResult.Developer,
                    IsBanned = socialProfileResult.IsBanned
                };

                // Error is set to null explicitly, so a tolerated NoProfile from either lookup is
                // not passed on to the caller.
                return new Profile.Result.Get()
                {
                    Success = true,
                    Error = null,
                    Game = gameProfile,
                    Social = socialProfile
                };
            }

            /// <summary>
            /// GETs "profiles" with the namespace added as a path parameter. flowData is passed
            /// through as given, with no fallback to a new FlowData.
            /// </summary>
            private async Task<_Profile> GetProfileForNamespace(String @namespace, FlowData flowData = null)
            {
                FlowData fd = flowData;
                Response response = await Request(fd)
                    .SetRestMethod(RESTMethod.GET)
                    .SetPath("profiles")
                    .SetAuthHeader()
                    .AddParameterToPath("namespace", @namespace)
                    .Send();

                _PRILALIOResponseParser<_Response._Get> parser =
                    Parse<_Response._Get>(response, fd, parseResponse: true);

                _Response._Get parsedResponse = parser.ParseResponse();

                // The result object carries the Success and Error of the HTTP call. The display
                // fields are then copied onto it from the parsed body.
                _Profile result = parser.GetResultObject<_Profile>();
                result.DisplayName = parsedResponse.username;
                // The server sends isBanned and developer as strings, so ParseBool converts them
                // before they reach the result.
                result.IsBanned = ParseBool(parsedResponse.isBanned);
                result.Developer = ParseBool(parsedResponse.developer);

                return result;
            }

            /// <summary>
            /// Per-namespace result that combines the Result status with the three fields Get
            /// copies into Profile.Result.Profile.
            /// </summary>
            private class _Profile : Result
            {
                public String DisplayName;
                public bool IsBanned;
                public bool Developer;
            }

            /// <summary>
            /// Serialized as the JSON body of the create request. The member names are the field
            /// names on the wire.
            /// </summary>
            private static class _Request
            {
                public class _Create
                {
                    public String username;
                    public String @namespace;
                }
            }

            private static class _Response
            {
                /// <summary>
                /// Deserialization target for the profile GET body. Only username, isBanned and
                /// developer are copied into _Profile.
                /// </summary>
                public class _Get : _defaultHTTPBody
                {
                    public String guid { get; set; }
                    public String franchise { get; set; }
                    public String username { get; set; }
                    public String isBanned { get; set; }
                    public String developer { get; set; }
                }
            }
        }

        /// <summary>
        /// Common base for the public service facades. The protected constructor means only
        /// subclasses create instances.
        /// </summary>
        public abstract class Service
        {
            protected Service()
            {
            }
        }

        // ReSharper disable once InconsistentNaming
        public class Telemetry : Service
        {
            private InternalTelemetry InternalTelemetry;

            internal Telemetry(object context)
            {
                InternalTelemetry = new InternalTelemetry(context);
            }

            /// <summary>
            /// T may be Event or BuilderEvent, so the list returned by Builder.Build can be passed
            /// straight in.
            /// </summary>
            public async Task<Result> Send<T>(IList<T> events) where T : Event
            {
                return await InternalTelemetry.Send(events);
            }

            /// <summary>
            /// Start, Exit, AccountLogin and AccountCreate return a failed TelemetryDisabled result
            /// while telemetry is disabled. Each such call is also queued and sent later, when
            /// Enable runs.
            /// </summary>
            public async Task<Result> Start()
            {
                return await InternalTelemetry.Start();
            }

            public async Task<Result> Exit()
            {
                return await InternalTelemetry.Exit();
            }

            public async Task<Result> AccountLogin()
            {
                return await InternalTelemetry.AccountLogin();
            }

            public async Task<Result> AccountCreate()
            {
                return await InternalTelemetry.AccountCreate();
            }

            /// <summary>
            /// Enable also replays standard events queued while disabled. Because the internal
            /// Enable is async void, this call can return before that replay has finished.
            /// </summary>
            public void Enable()
            {
                InternalTelemetry.Enable();
            }

            /// <summary>
            /// Only clears the flag. Standard calls made afterwards start queuing again.
            /// </summary>
            public void Disable()
            {
                InternalTelemetry.Disable();
            }

            public bool IsEnabled
            {
                get { return InternalTelemetry.IsEnabled; }
            }

            /// <summary>
            /// Fluent builder: AddEvent appends a new BuilderEvent and returns it, so AddKeyValue
            /// calls attach to the latest event. For example,
            /// AddEvent("a").AddKeyValue("k","v").AddEvent("b").Build() yields two events: "a" with
            /// one pair and "b" with none.
            /// </summary>
            public class Builder : IBuilder
            {
                public List<BuilderEvent> Events;

                public Builder()
                {
                    Events = new List<BuilderEvent>();
                }

                public BuilderEvent AddEvent(String name)
                {
                    BuilderEvent e = new BuilderEvent(name, this);
                    Events.Add(e);
                    return e;
                }

                /// <summary>
                /// Returns the builder's own list rather than a copy, so events added later also
                /// appear in a list already returned.
                /// </summary>
                public List<BuilderEvent> Build()
                {
                    return Events;
                }
            }

            /// <summary>
            /// Payload unit for Send: Name becomes the "event" field and each KeyValues pair
            /// becomes one key/value tuple. KeyValues must be non-null, because Send reads its
            /// Count.
            /// </summary>
            public class Event
            {
                public String Name;
                public IList<KeyValuePair<String, String>> KeyValues;
            }

            /// <summary>
            /// Event that keeps a reference to its Builder, so AddEvent and Build can be called
            /// mid-chain. Both delegate to the parent, which keeps every event in the one list.
            /// </summary>
            public class BuilderEvent : Event, IBuilder
            {
                private Builder Parent;

                public BuilderEvent(String name, Builder parent) : base()
                {
                    Name = name;
                    Parent = parent;
                    // KeyValues starts empty so that Send can read Count on events that have no
                    // pairs.
                    KeyValues = new List<KeyValuePair<String, String>>();
                }

                public BuilderEvent AddEvent(String name)
                {
                    return Parent.AddEvent(name);
                }

                /// <summary>
                /// Pairs keep insertion order, and duplicate keys stay as separate entries.
                /// </summary>
                public BuilderEvent AddKeyValue(String key, String value)
                {
                    KeyValues.Add(new KeyValuePair<String, String>(key, value));
                    return this;
                }

                public List<BuilderEvent> Build()
                {
                    return Parent.Build();
                }
            }

            // ReSharper disable once InconsistentNaming
            private interface IBuilder
            {
                BuilderEvent AddEvent(string name);
                List<BuilderEvent> Build();
            }
        }

        /// <summary>
        /// Holds the enabled flag and the queue of standard calls made while disabled. The
        /// standard-call methods and Enable read and change both only while holding the context's
        /// StandardCallsLock.
        /// </summary>
        private class InternalTelemetry : InternalService
        {
            /// <summary>
            /// Starts false, so custom sends fail and standard calls are queued until Enable runs.
            /// </summary>
            private bool _enabled = false;

            private struct _StandardCall
            {
                public Call call;
            }

            /// <summary>
            /// First-in, first-out queue of standard call kinds requested while disabled. Enable
            /// drains it.
            /// </summary>
            private List<_StandardCall> standardCalls;

            public InternalTelemetry(object internalContext) : base("Telemetry", internalContext)
            {
                // Registers on the context in the same way InternalProfile does, skipping a null
                // context.
                if (InternalContext != null)
                {
                    InternalContext.InternalTelemetry = this;
                }

                standardCalls = new List<_StandardCall>();
            }

            /// <summary>
            /// Sends the whole batch in one POST. Unlike the standard calls, a custom send while
            /// disabled fails and is not queued.
            /// </summary>
            public async Task<Result> Send<T>(IList<T> events, FlowData flowData = null) where T : Telemetry.Event
            {
                if (!_enabled)
                {
                    return new Result()
                    {
                        Success = false,
                        Error = new Error(Error.InvalidState.TelemetryDisabled,
                            "Telemetry is disabled, enable it manually through Telemetry.Enable(), or successfully complete the Login flow.")
                    };
                }

                FlowData fd = new FlowData(flowData);
                Log("Telemetry.Send", LogLevel.L1_Debug, fd);

                // The meta block identifies the player, telemetry universe, session, game version
                // and platform once per batch. A null GameVersion is sent as an empty string.
                _Request._Send req = new _Request._Send()
                {
                    meta = new _Request._Send._Meta()
                    {
                        renmeza_account_id = InternalContext.Cache.Player.UserId,
                        universe = InternalContext.TelemetryUniverse,
                        user_id = InternalContext.TelemetryUniverseId,
                        application_session_id = InternalContext.ApplicationSessionId,
                        application_version = InternalContext.Config.GameVersion ?? "",
                        platform_type = InternalContext.GetPlatform()
                    },
                    data = new _Request._Send._DataEntry[events.Count]
                };

                // One timestamp serves the whole batch, so all events in one send carry the same
                // second. The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss string, and since
                // the time is UTC, "Z" is appended to mark it.
                DateTime dt = DateTime.UtcNow;
                String timestamp = dt.ToString("s", SDK.Culture) + "Z";

                for (int i = 0; i < events.Count; i++)
                {
                    T e = events[i];
                    // key_values is presized to the pair count, and each KeyValuePair is converted
                    // to a Tuple for serialization.
                    _Request._Send._DataEntry entry = new _Request._Send._DataEntry()
                    {
                        timestamp = timestamp,
                        @event = e.Name,
                        key_values = new List<Tuple<String, String>>(e.KeyValues.Count)
                    };

                    foreach (var kv in e.KeyValues)
                    {
                        entry.key_values.Add(new Tuple<string, string>(kv.Key, kv.Value));
                    }

                    // Filling data by index keeps the caller's event order.
                    req.data[i] = entry;
                }


                // Targets the telemetry host and adds the namespace to the path. No auth header is
                // set on this request.
                Response response = await Request(fd)
                    .SetRestMethod(RESTMethod.POST)
                    .SetHostType(HostType.Telemetry)
                    .AddNamespaceToPath()
                    .SetBody(req)
                    .SetContentType(ContentType.JSON)
                    .Send();

                return Parse(response, fd, parseResponse: true).GetResultObject();
            }


            /// <summary>
            /// Every caller in this class invokes it while holding StandardCallsLock, so the flag
            /// check and queue append cannot interleave with Enable's drain. It returns a failed
            /// TelemetryDisabled result; when the call was queued, the message says it will be sent
            /// on Enable.
            /// </summary>
            private Result OnTelemetryDisabledStandard(_StandardCall.Call callType)
            {
                string msg = "Telemetry is disabled.";

                if (!_enabled)
                {
                    standardCalls.Add(new _StandardCall() {call = callType});
                    msg += " This call will be sent when it is Enabled.";
                }

                return new Result()
                {
                    Success = false,
                    Error = new Error(Error.InvalidState.TelemetryDisabled, msg)
                };
            }

            // ReSharper disable once InconsistentNaming
            public async Task<Result> Start(FlowData fd = null)
            {
                // Checking the flag under the lock means a call either sees Enable's flag or lands
                // in the queue before Enable copies it, so no standard call falls between the two.
                lock (InternalContext.StandardCallsLock)
                {
                    if (!_enabled)
                    {
                        return OnTelemetryDisabledStandard(_StandardCall.Call.Start);
                    }
                }

                Log("Sending standard telemetry \"Start\"", LogLevel.L1_Debug, fd);

                // Start always reports a cold load.
                var events = new Telemetry.Builder()
                    .AddEvent("start_game")
                    .AddKeyValue("loadtype", "cold")
                    .Build();

                // No FlowData is passed, so Send builds its own flow for this batch.
                return await Send(events);
            }

            // ReSharper disable once InconsistentNaming
            public async Task<Result> Exit(FlowData fd = null)
            {
                lock (InternalContext.StandardCallsLock)
                {
                    if (!_enabled)
                    {
                        return OnTelemetryDisabledStandard(_StandardCall.Call.Exit);
                    }
                }

                Log("Sending standard telemetry \"Exit\"", LogLevel.L1_Debug, fd);

                // Session length is the number of seconds since SessionStart. F0 rounds it to a
                // whole number: 125.6 seconds is sent as "126".
                double sessionLength = (DateTime.UtcNow - InternalContext.SessionStart).TotalSeconds;

                var events = new Telemetry.Builder()
                    .AddEvent("exit_game")
                    .AddKeyValue("exit_type", "exit")
                    .AddKeyValue("session_length", sessionLength.ToString("F0", SDK.Culture))
                    .Build();
                return await Send(events);
            }

            // ReSharper disable once InconsistentNaming
            public async Task<Result> AccountLogin(FlowData fd = null)
            {
                lock (InternalContext.StandardCallsLock)
                {
                    if (!_enabled)
                    {
                        return OnTelemetryDisabledStandard(_StandardCall.Call.Login);
                    }
                }

                Log("Sending standard telemetry \"Account Login\"", LogLevel.L1_Debug, fd);
                // Login and account creation each send one event with no key/values.
                var events = new Telemetry.Builder().AddEvent("login").Build();
                return await Send(events);
            }

            // ReSharper disable once InconsistentNaming
            public async Task<Result> AccountCreate(FlowData fd = null)
            {
                lock (InternalContext.StandardCallsLock)
                {
                    if (!_enabled)
                    {
                        return OnTelemetryDisabledStandard(_StandardCall.Call.Create);
                    }
                }

                Log("Sending standard telemetry \"Account Create\"", LogLevel.L1_Debug, fd);
                var events = new Telemetry.Builder().AddEvent("create_account").Build();
                return await Send(events);
            }

            /// <summary>
            /// The flag is set and the queue is copied and cleared under the lock, and the replay
            /// then runs outside it. The network calls therefore do not hold the lock, and standard
            /// calls arriving meanwhile are sent directly instead of queued. Being async void, it
            /// cannot be awaited, and replay errors do not reach the caller.
            /// </summary>
            public async void Enable(FlowData flowData = null)
            {
                List<_StandardCall> pendingCalls;
                lock (InternalContext.StandardCallsLock)
                {
                    _enabled = true;
                    pendingCalls = new List<_StandardCall>(standardCalls);
                    standardCalls.Clear();
                }

                FlowData fd = new FlowData(flowData);
                Log("Telemetry.Enable", LogLevel.L1_Debug, fd);

                // Replays one call at a time in the order the calls were queued. Each replay goes
                // through the normal method, so if Disable runs meanwhile, that call is queued
                // again instead of sent.
                foreach (var call in pendingCalls)
                {
                    // Defaults to success, so a kind matched by no case logs nothing.
                    Result res = new Result() {Success = true};
                    switch (call.call)
                    {
                        case _StandardCall.Call.Start:
                            res = await Start(fd);
                            break;
                        case _StandardCall.Call.Exit:
                            res = await Exit(fd);
                            break;
                        case _StandardCall.Call.Create:
                            res = await AccountCreate(fd);
                            break;
                        case _StandardCall.Call.Login:
                            res = await AccountLogin(fd);
                            break;
                    }

                    // A failed replay is only logged at error level. It is not queued again.
                    if (!res.Success)
                    {
                        InternalContext.Log(
                            String.Format(SDK.Culture, "Could not auto send Standard Telemetry {0}: \"{1}\"",
                                call.call.ToString(), res.Error != null ? res.Error.Raw : ""), LogLevel.L3_Error, fd);
                    }
                }
            }

            /// <summary>
            /// Takes no lock and leaves the queue untouched. Only the flag changes.
            /// </summary>
            public void Disable()
            {
                _enabled = false;
            }

            public bool IsEnabled
            {
                get { return _enabled; }
            }

            /// <summary>
            /// Serialized body of Send. The member names are the field names on the wire.
            /// </summary>
            private class _Request
            {
                public class _Send
                {
                    public class _Meta
                    {
                        public String renmeza_account_id;
                        public String universe;
                        public String user_id;
                        public String application_session_id;
                        public String application_version;
                        public String platform_type;
                    }

                    public class _DataEntry
                    {
                        public String timestamp;
                        public String @event;
                        public List<Tuple<String, String>> key_values;
                    }

                    public _Meta meta;
                    public _DataEntry[] data;
                }
            }
        }

        /// <summary>
        /// Third-party account facade. Most calls forward to InternalThirdParty, and the class also
        /// owns the static mapping between AutoLoginPromptState values and their string names.
        /// </summary>
        public class ThirdParty : Service
        {
            /// <summary>
            /// One string per mapped enum value. PromptNotShown's string is
            /// "AutoLoginPromptNotShown", not the enum member name.
            /// </summary>
            private static Dictionary<String, AutoLoginPromptState> autoLoginPromptStates
                = new Dictionary<string, AutoLoginPromptState>()
                {
                    {
                        "AutoLoginAccepted", AutoLoginPromptState.AutoLoginAccepted
                    },
                    {
                        "AutoLoginRejected", AutoLoginPromptState.AutoLoginRejected
                    },
                    {
                        "AutoLoginPromptNotShown", AutoLoginPromptState.PromptNotShown
                    }
                };


            public NintendoSwitchService NintendoSwitch { get; set; }
            /// <summary>
            /// Builds both the internal service and the Nintendo Switch sub-service on the same
            /// context.
            /// </summary>
            internal ThirdParty(object context)
            {
                InternalThirdParty = new InternalThirdParty(context);
                NintendoSwitch = new NintendoSwitchService(context);
            }


            public class NintendoSwitchService : Service
            {
                private InternalThirdParty.InternalNintendoSwitchService InternalNintendoSwitch;

                internal NintendoSwitchService(object context)
                {
                    InternalNintendoSwitch = new InternalThirdParty.InternalNintendoSwitchService(context);
                }

                public SDK.Result ResolveNetworkIssues()
                {
                    return InternalNintendoSwitch.ResolveNetworkIssues();
                }
            }


            private InternalThirdParty InternalThirdParty;

            /// <summary>
            /// Without a credential, the call requires login and authenticates with the session
            /// token.
            /// </summary>
            public async Task<Result.GetAccountLinks> GetAccountLinks()
            {
                return await InternalThirdParty.GetAccountLinks();
            }

            /// <summary>
            /// With a credential, the call skips the login check and authenticates with that
            /// credential.
            /// </summary>
            public async Task<Result.GetAccountLinks> GetAccountLinks(Credential credential)
            {
                return await InternalThirdParty.GetAccountLinks(credential);
            }

            public async Task<SDK.Result> Link(Credential.ThirdParty.AppleSignIn credential)
            {
                return await InternalThirdParty.Link(credential);
            }

            public async Task<SDK.Result> Unlink(Credential.ThirdParty.AppleSignIn credential)
            {
                return await InternalThirdParty.Unlink(credential);
            }

            public async Task<SDK.Result> Unlink(Provider provider)
            {
                return await InternalThirdParty.Unlink(provider);
            }

            /// <summary>
            /// Reverse lookup by a linear scan over the map. A value not in the map falls back to
            /// "AutoLoginPromptNotShown"; for example, AutoLoginRejected gives "AutoLoginRejected".
            /// </summary>
            public static String GetAutoLoginPromptState(AutoLoginPromptState promptState)
            {
                String str = "AutoLoginPromptNotShown";
                foreach (var kvPair in autoLoginPromptStates)
                {
                    if (kvPair.Value == promptState)
                    {
                        return kvPair.Key;
                    }
                }

                return str;
            }

            /// <summary>
            /// A null or unknown name maps to PromptNotShown. The lookup uses the dictionary's
            /// default case-sensitive comparer, so "autologinaccepted" also gives PromptNotShown.
            /// </summary>
            public static AutoLoginPromptState GetAutoLoginPromptState(String promptState)
            {
                if (promptState == null)
                {
                    return AutoLoginPromptState.PromptNotShown;
                }
                if (autoLoginPromptStates.ContainsKey(promptState))
                {
                    return autoLoginPromptStates[promptState];
                }
                return AutoLoginPromptState.PromptNotShown;
            }


            public void SetAutoLoginPromptState(AutoLoginPromptState autoLoginPromptState)
            {
                InternalThirdParty.SetAutoLoginPromptState(autoLoginPromptState);
            }

            public async Task<SDK.Result> Link(Credential.ThirdParty.Google credential)
            {
                return await InternalThirdParty.Link(credential);
            }

            public async Task<SDK.Result> Unlink(Credential.ThirdParty.Google credential)
            {
                return await InternalThirdParty.Unlink(credential);
            }

            public async Task<SDK.Result> Link(Credential.ThirdParty.NintendoAccount credential)
            {
                return await InternalThirdParty.Link(credential);
            }

            public async Task<SDK.Result> Unlink(Credential.ThirdParty.NintendoAccount credential)
            {
                return await InternalThirdParty.Unlink(credential);
            }

            public async Task<SDK.Result> Link(Credential.ThirdParty.PSN credential)
            {
                return await InternalThirdParty.Link(credential);
            }

            public async Task<SDK.Result> Unlink(Credential.ThirdParty.PSN credential)
            {
                return await InternalThirdParty.Unlink(credential);
            }


            public async Task<SDK.Result> Link(Credential.ThirdParty.XboxLive credential)
            {
                return await InternalThirdParty.Link(credential);
            }

            public async Task<SDK.Result> Unlink(Credential.ThirdParty.XboxLive credential)
            {
                return await InternalThirdParty.Unlink(credential);
            }
        }

        private partial class InternalThirdParty : SDK.InternalService
        {
            public async Task<ThirdParty.Result.GetAccountLinks> GetAccountLinks(Credential credential = null,
                FlowData flowData = null)
            {
                FlowData fd = new FlowData(flowData);
                Log("ThirdParty.GetAccountLinks", LogLevel.L1_Debug, fd);

                // A caller-supplied credential bypasses the login check. Only the credential-less
                // path needs an active session.
                if (credential == null && !InternalContext.LoggedIn)
                {
                    return NotLoggedIn<ThirdParty.Result.GetAccountLinks>("get the list of linked accounts");
                }

                Response response = await Request(fd)
                    .SetRestMethod(RESTMethod.GET)
                    .SetPath("/accounts/connections/u")
                    .SetAuthHeader(credential ?? new Credential.SessionToken()) // Get with session token when null
                    .Send();

                var parser = Parse<_Response._GetAccountLinks>(response, fd, parseResponse: true);
                var results = parser.ParseResponse();
                var getAccountLinksResult = parser.GetResultObject<ThirdParty.Result.GetAccountLinks>();

                // On failure, returns before reading connections from the parsed body.
                if (!getAccountLinksResult.Success)
                {
                    return getAccountLinksResult;
                }

                // Only connections whose universe maps to a known provider are kept, and the
                // others are dropped. An empty connections list yields an empty, non-null
                // AccountLinks.
                getAccountLinksResult.AccountLinks = new List<ThirdParty.Result.AccountLink>();
                foreach (var r in results.connections)
                {
                    if (ThirdParty.Provider.Unknown != ThirdParty.GetProvider(r.universe))
                    {
                        getAccountLinksResult.AccountLinks.Add(new ThirdParty.Result.AccountLink()
                        {
                            RenmezaUserId = r.accountId,
                            ThirdPartyUserId = r.userid,
                            Provider = ThirdParty.GetProvider(r.universe)
                        });
                    }
                }

                return getAccountLinksResult;
            }

            /// <summary>
            /// Requires login even though a credential is supplied. The Apple credential goes as
            /// the JSON body of a PUT to "accounts/apple/connect", while the default auth header
            /// authenticates the request.
            /// </summary>
            public async Task<Result> Link(Credential.ThirdParty.AppleSignIn credential, FlowData flowData = null)
            {
                FlowData fd = new FlowData(flowData);
                Log("ThirdParty.Link", LogLevel.L1_Debug, fd);
                if (!InternalContext.LoggedIn)
                {
                    return NotLoggedIn("link a third party account");
                }

                Response response = await Request(fd)
                    .SetRestMethod(RESTMethod.PUT)
                    .SetPath("accounts/apple/connect")
                    .SetAuthHeader()
                    .SetBody(credential)
                    .SetContentType(ContentType.JSON)
                    .Send();

                return Parse(response, fd, parseResponse: true).GetResultObject();
            }
        }
    }
}
