/*
 * The context a game makes once: it holds the config, namespace and platform, and makes and joins
 * the HTTP layer, file IO and paths, the state cache and the event hub that the services share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Service.Account;
using PRILALIO.SDK.Contracts.Service.Achievements;
using PRILALIO.SDK.Contracts.Service.DataStorage;
using PRILALIO.SDK.Contracts.Service.Inventory;
using PRILALIO.SDK.Contracts.Service.Legal;
using PRILALIO.SDK.Contracts.Service.Loyalty;
using PRILALIO.SDK.Contracts.Service.Profile;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Contracts.Service.ThirdParty;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Enums;
using PRILALIO.SDK.Internal.Events;
using PRILALIO.SDK.Internal.Credential;
using PRILALIO.SDK.Internal.Logging;
using PRILALIO.SDK.Internal.Service.Account;
using PRILALIO.SDK.Internal.Service.Achievements;
using PRILALIO.SDK.Internal.Service.DataStorage;
using PRILALIO.SDK.Internal.Service.Inventory;
using PRILALIO.SDK.Internal.Service.Legal;
using PRILALIO.SDK.Internal.Service.Loyalty;
using PRILALIO.SDK.Internal.Service.Profile;
using PRILALIO.SDK.Internal.Service.Telemetry;
using PRILALIO.SDK.Internal.Service.ThirdParty;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network;
using static PRILALIO.SDK.Contracts.StandardConstantValues.Defaults;
using ILogger = PRILALIO.SDK.Contracts.Logging.ILogger;

namespace PRILALIO.SDK
{
        public partial class Context : IContext
        {
            /// <summary>
            /// Static, so one set of file locks is shared by every context in the process rather
            /// than kept per instance.
            /// </summary>
            internal static FileLocks DiskFileLocks = new FileLocks();

            /// <summary>
            /// Static lock object shared by all contexts, so any code that locks on it is
            /// serialized across every instance, not just within one.
            /// </summary>
            internal static object StandardCallsLock = new object();

            /// <summary>
            /// Built once in the constructor with the logger. Its default headers are cleared and
            /// rebuilt from the merged config each time OnDefaultHeadersUpdated runs.
            /// </summary>
            internal HTTP HTTP { get; private set; }

            /// <summary>
            /// Created with this context and the path factory. Its DiskIO is replaced whenever a
            /// config supplies a DiskIOHandler, at construction or later through UpdateConfig.
            /// </summary>
            internal IFileIO FileIO { get; private set; }

            /// <summary>
            /// Receives the namespace at construction. Its root, cloud-save, achievements and mods
            /// paths are overwritten from the config only when those values are non-null.
            /// </summary>
            internal PathFactory PathFactory { get; private set; }

            /// <summary>
            /// Created in the constructor but initialized only in Init, before Create's task
            /// completes. Login and session state should be read only after that.
            /// </summary>
            internal IStateCache StateCache { get; private set; }

            public IEventHub Events { get; private set; }

            /// <summary>
            /// The logger from the config if one was given, otherwise a new Logger at the
            /// configured level. Log filters by level before calling it.
            /// </summary>
            internal ILogger Logger { get; private set; }

            /// <summary>
            /// UTC time taken during construction, after the config hooks ran but before the
            /// machine ids are set.
            /// </summary>
            internal DateTime SessionStart { get; private set; }

            public Platform Platform { get; private set; }

            public string Namespace { get; private set; }

            /// <summary>
            /// Passed through from Create unchanged, so it is null when the caller gave none.
            /// </summary>
            internal string ContextId { get; private set; }

            /// <summary>
            /// Composed by OnUniverseUpdated as prefix, code and universe, for example "pops_uu_id"
            /// when neither Universe nor UniverseId is configured and only the generated machine id
            /// exists.
            /// </summary>
            internal string TelemetryUniverse { get; private set; }

            /// <summary>
            /// Config.UniverseId when set; otherwise the device id, or the generated id when the
            /// device id is empty. It is left unchanged when all of these are empty.
            /// </summary>
            internal string TelemetryUniverseId { get; private set; }

            /// <summary>
            /// A fresh GUID for each constructed context, so two contexts in one process never
            /// share an application session id.
            /// </summary>
            internal string ApplicationSessionId { get; private set; }

            internal string MachineUId { get; private set; }

            /// <summary>
            /// Read back from the session-id file when a previous run stored one. Otherwise it is a
            /// new GUID that is written there, so it stays stable across runs as long as the write
            /// succeeds.
            /// </summary>
            internal string MachineGeneratedUId { get; private set; }

            internal ICredentialFactory CredentialFactory { get; private set; }

            /// <summary>
            /// Each service below is constructed once at the end of the constructor with a
            /// reference to this context. All of them therefore see the HTTP layer, file IO and
            /// state cache built before them.
            /// </summary>
            public IAccountService Account { get; private set; }

            public IAchievementsService Achievements { get; private set; }

            public IDataStorageService DataStorage { get; private set; }

            public IInventoryService Inventory { get; private set; }

            public ILegalService Legal { get; private set; }

            public ILoyaltyService Loyalty { get; private set; }

            public IProfileService Profile { get; private set; }

            public ITelemetryService Telemetry { get; private set; }

            public IThirdPartyService ThirdParty { get; private set; }

            // The pseudonymized id and its type that telemetry sends as user_id and user_id_type.
            internal string PseudonymizedId { get; private set; }

            internal string TelemetryUserIdType { get; private set; }

            /// <summary>
            /// The two achievements caches are owned here rather than by the service, so Init can
            /// await their Init calls before Create returns.
            /// </summary>
            private AchievementsMetadataCache achievementsMetadataCache;

            private AchievementsImageCache achievementsImageCache;

            private Config config;

            /// <summary>
            /// Assigning Config does not swap the object. The setter passes the value to
            /// UpdateConfig, which calls SetIfNotNull on the current config and then reapplies only
            /// the settings whose fields are non-null in the value given.
            /// </summary>
            public Config Config
            {
                get { return config; }
                set { UpdateConfig(value); }
            }

            /// <summary>
            /// Private, so a context is only made through Create, which also runs the asynchronous
            /// Init steps. The order matters: the logger before HTTP, which takes it; the path
            /// factory before file IO; file IO and its hooks before the state cache and
            /// achievements caches; and all infrastructure before the services that receive this
            /// context.
            /// </summary>
            private Context(Platform platform, string @namespace, string contextId, Config config)
            {
                Platform = platform;
                Namespace = @namespace;
                ContextId = contextId;
                // A null config becomes an empty one, so every default below applies.
                this.config = config ?? new Config();
                // Each setting that is still null gets a default, while a value the caller set is
                // kept, including an explicit false. For example, a null StandardTelemetryEnabled
                // becomes true, so Init starts telemetry.
                if(Config.LogLevel == null) { Config.LogLevel = LogLevel.L3_Error; }
                if(Config.Environment == null) { Config.Environment = BackendEnvironment.Sandbox; }
                if(Config.Language == null) { Config.Language = Language.en; }
                if(Config.StandardTelemetryEnabled == null) { Config.StandardTelemetryEnabled = true; }
                if(Config.ChunkSize == null) { Config.ChunkSize = Network.Models.ChunkHandler.MinRecommendedChunkSize; }
                if(Config.SkipLegalChecksAndEnableTelemetry== null) { Config.SkipLegalChecksAndEnableTelemetry = false; }
                // Config.ThirdParty and its provider sections are read directly here, so any
                // config passed in must carry these objects.
                if(Config.ThirdParty.Xbox.Enabled == null) { Config.ThirdParty.Xbox.Enabled = false; }
                if(Config.ThirdParty.Xbox.SilentSignInOnly == null) { Config.ThirdParty.Xbox.SilentSignInOnly = false; }
                if(Config.ThirdParty.Psn.Enabled == null) { Config.ThirdParty.Psn.Enabled = false; }
                if(Config.ThirdParty.Psn.DoNpInit == null) { Config.ThirdParty.Psn.DoNpInit = true; }
                if(Config.ThirdParty.Nintendo.Enabled == null) { Config.ThirdParty.Nintendo.Enabled = false; }
                if(Config.ThirdParty.Apple.Enabled == null) { Config.ThirdParty.Apple.Enabled = false; }
                if(Config.ThirdParty.Google.Enabled == null) { Config.ThirdParty.Google.Enabled = false; }
                if(Config.ThirdParty.Stadia.Enabled == null) { Config.ThirdParty.Stadia.Enabled = false; }
                if(Config.ThirdParty.Google.SilentSignInOnly == null) { Config.ThirdParty.Google.SilentSignInOnly = false; }
                if(Config.ThirdParty.AutoLogin == null) { Config.ThirdParty.AutoLogin = false; }
                if(Config.ThirdParty.CheckForThirdPartyAutoLoginPrompt == null) { Config.ThirdParty.CheckForThirdPartyAutoLoginPrompt = true; }
                Logger = Config.Logger ?? new Logger(Config.LogLevel);
                // HTTP and the event hub both receive SynchronizationContext.Current of the thread
                // that calls Create, because everything up to the first await in Init runs
                // synchronously on that thread. On a thread without a context this is null.
                HTTP = new Network.Unity.UnityWebRequest(SynchronizationContext.Current, Logger);
                PathFactory = new PathFactory(@namespace);
                FileIO = new FileIO(this, PathFactory);
                Events = new InternalEventHub(SynchronizationContext.Current);
                // The initial disk handler and root paths go through the same hooks that
                // UpdateConfig uses. This happens before the state cache and achievements caches
                // are created, so they see the configured file IO and paths.
                if(Config.DiskIOHandler != null) { OnDiskIOUpdated(); }
                if(Config.DiskIORoot != null) { OnRootPathUpdated(); }
                if(Config.CloudSaves.RootPath != null) { OnCloudSavesRootPathUpdated(); }
                if(Config.Achievements.RootPath != null) { OnAchievementsRootPathUpdated(); }
                if(Config.Mods.RootPath != null) { OnModsRootPathUpdated(); }
                SessionStart = DateTime.UtcNow;
                ApplicationSessionId = Guid.NewGuid().ToString();
                // The device id must exist before OnUniverseUpdated runs in Init, since it is the
                // first fallback for the telemetry universe id.
                SetMachineUid();
                // Called even when no headers are configured, so the error-version header is
                // present from the first request.
                OnDefaultHeadersUpdated();
                StateCache = new StateCache(FileIO, Logger);
                CredentialFactory = new CredentialFactory(this);
                Account = new AccountService(this);
                achievementsMetadataCache = new AchievementsMetadataCache(FileIO, Logger);
                achievementsImageCache = new AchievementsImageCache(FileIO, Logger);
                Achievements = new AchievementsService(this, achievementsMetadataCache, achievementsImageCache);
                DataStorage = new DataStorageService(this, PathFactory);
                Inventory = new InventoryService(this);
                Legal = new LegalService(this);
                Loyalty = new LoyaltyService(this);
                Profile = new ProfileService(this);
                // Telemetry gets its own pseudonymization service, which is built here with this
                // context.
                Telemetry = new TelemetryService(this, new PseudonymizationService(this));
                ThirdParty = new ThirdPartyService(this);
            }

            /// <summary>
            /// The only public way to get a context. The returned task completes after the caches,
            /// mods services and machine ids are ready and, if enabled, telemetry has started.
            /// </summary>
            public static Task<Context> Create(Platform platform, string @namespace, Config config = null, string contextId = null)
            {
                return Init(platform, @namespace, config, contextId);
            }

            /// <summary>
            /// Steps run strictly one after another. The state cache and both achievements caches
            /// load first, then the mods services, then the generated machine id. The telemetry
            /// universe is computed only after that, because it may fall back on that id.
            /// </summary>
            private static async Task<Context> Init(Platform platform, string @namespace, Config config, string contextId)
            {
                var context = new Context(platform, @namespace, contextId, config ?? new Config());
                await context.StateCache.Init().ConfigureAwait(false);
                await context.achievementsMetadataCache.Init().ConfigureAwait(false);
                await context.achievementsImageCache.Init().ConfigureAwait(false);
                await context.InitModsServices().ConfigureAwait(false);
                await context.SetTelemetryUUId().ConfigureAwait(false);
                context.OnUniverseUpdated();
                // StandardTelemetryEnabled is a nullable bool, so comparing with true treats null
                // as off. The constructor has already defaulted null to true.
                if (true == context.Config.StandardTelemetryEnabled)
                {
                    await context.Telemetry.Start().ConfigureAwait(false);
                }
                return context;
            }

            /// <summary>
            /// Requests a clean shutdown of the Telemetry system if <see cref="Config.StandardTelemetryEnabled"/> is true.
            /// Otherwise returns a successful result right away.
            /// </summary>
            public async Task<Result> Shutdown()
            {
                // Checks the current config value, so turning telemetry off through UpdateConfig
                // after start means Exit is never called.
                if (true == Config.StandardTelemetryEnabled)
                {
                    return await Telemetry.Exit().ConfigureAwait(false);
                }
                return new Result { Success = true };
            }

            /// <summary>
            /// Reads the player data from the state cache on every call, so it reflects the latest
            /// SetLoggedIn or ClearLoginSession.
            /// </summary>
            internal async Task<bool> GetLoggedIn()
            {
                return (await StateCache.GetPlayerData().ConfigureAwait(false)).LoggedIn;
            }

            /// <summary>
            /// The player id is stored before the session tokens. The user id is logged only at
            /// debug level, which the default L3_Error level filters out.
            /// </summary>
            internal async Task SetLoggedIn(string userId, string sessionToken, string refreshToken, TrustLevel trustLevel, string @namespace, FlowData flowData = null)
            {
                Log(string.Format(Culture, "Account logged in.\nUserId: {0}", userId), LogLevel.L1_Debug, flowData);
                await StateCache.Player.SetLoggedIn(userId).ConfigureAwait(false);
                await StateCache.Session.SetSession(sessionToken, refreshToken, trustLevel, @namespace).ConfigureAwait(false);
            }

            /// <summary>
            /// Sets the id and id type that telemetry sends, and keeps them in the player cache,
            /// where a later failed pseudonymization finds them.
            /// </summary>
            internal async Task SetTelemetryData(string pseudonymizedId, string userIdType)
            {
                PseudonymizedId = pseudonymizedId;
                TelemetryUserIdType = userIdType;
                await StateCache.Player.SetPseudonymizedUserId(pseudonymizedId, userIdType).ConfigureAwait(false);
            }

            /// <summary>
            /// Clears what was synced for the previous player when another logs in or the player
            /// logs out.
            /// </summary>
            internal Task CleanUpSyncedState()
            {
                // When modsCache is null a completed task is returned, so callers can always await
                // the result.
                return modsCache?.CleanUpSyncedModState() ?? Task.CompletedTask;
            }

            /// <summary>
            /// Drops the session; unless the auto-login prompt state is kept, the user id and that
            /// state are cleared too.
            /// </summary>
            internal async Task ClearLoginSession(bool keepThirdPartyAutoLoginPrompState = false)
            {
                // The keep flag is inverted into hardClear, so the default call clears hard. The
                // player is marked logged out before the session is dropped.
                await StateCache.Player.SetLoggedOut(hardClear: !keepThirdPartyAutoLoginPrompState).ConfigureAwait(false);
                await StateCache.Session.ClearSession().ConfigureAwait(false);
            }

            /// <summary>
            /// A message is dropped when its level is below the configured level, or when either
            /// level is L9_None. The constructor guarantees Config.LogLevel is non-null; with null,
            /// the lifted comparisons would be false and the message would be logged.
            /// </summary>
            public void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug, FlowData flowData = null)
            {
                // ReSharper disable PossibleInvalidOperationException
                if(logLevel < Config.LogLevel || Config.LogLevel == LogLevel.L9_None || logLevel == LogLevel.L9_None ) { return; }
                // ReSharper restore PossibleInvalidOperationException
                Logger.Log(msg, logLevel, flowData);
            }

            /// <summary>
            /// cfg must be non-null, because OnConfigUpdated reads its fields directly after the
            /// merge.
            /// </summary>
            public void UpdateConfig(Config cfg)
            {
                Config.SetIfNotNull(cfg);
                OnConfigUpdated(cfg);
            }

            /// <summary>
            /// Decides from the fields set in cfg, but each hook reads the merged Config. For
            /// example, a cfg carrying only DiskIORoot updates PathFactory.RootPath and leaves the
            /// headers and universe untouched. cfg.CloudSaves, cfg.Achievements and cfg.Mods must
            /// be non-null.
            /// </summary>
            private void OnConfigUpdated(Config cfg)
            {
               
                if(cfg.DefaultHeaders != null) { OnDefaultHeadersUpdated(); }
                if(cfg.Universe != null || cfg.UniverseId != null) { OnUniverseUpdated(); }
                if(cfg.DiskIORoot != null) { OnRootPathUpdated(); }
                if(cfg.DiskIOHandler != null) { OnDiskIOUpdated(); }
                if(cfg.CloudSaves.RootPath != null) { OnCloudSavesRootPathUpdated(); }
                if(cfg.Achievements.RootPath != null) { OnAchievementsRootPathUpdated(); }
                if(cfg.Mods.RootPath != null) { OnModsRootPathUpdated(); }
            }

            /// <summary>
            /// Cases: with both Universe and UniverseId set, the universe is just Universe. With
            /// only UniverseId set it is "pops_invalid_universe". With only Universe "abc" set it
            /// is "pops_abc", or "pops_uu_abc" when the generated id had to stand in for an empty
            /// device id. With neither set it is "pops_id" or "pops_uu_id".
            /// </summary>
            private void OnUniverseUpdated()
            {
                string universeType = "";
                string universeCode = "";
                string universeId = "";
                bool hasUniverse = !string.IsNullOrEmpty(Config.Universe);
                bool hasUniverseId = !string.IsNullOrEmpty(Config.UniverseId);
                if(hasUniverseId)
                {
                    TelemetryUniverseId = Config.UniverseId;
                }
                else
                {
                    universeType = "pops_";
                    if (!string.IsNullOrEmpty(MachineUId))
                    {
                        TelemetryUniverseId = MachineUId;
                    }
                    else if (!string.IsNullOrEmpty(MachineGeneratedUId))
                    {
                        TelemetryUniverseId = MachineGeneratedUId;
                        universeCode = "uu_";
                    }
                }
                if(hasUniverse)
                {
                    universeId = Config.Universe;
                }
                else
                {
                    universeType = "pops_";
                    if(hasUniverseId)
                    {
                        universeCode = "invalid_universe";
                    }
                    else
                    {
                        universeId = "id";
                    }
                }
                TelemetryUniverse = string.Format(Culture, "{0}{1}{2}", universeType, universeCode, universeId);
            }

            /// <summary>
            /// This hook and the three path hooks below re-check their value, so they are safe to
            /// call unconditionally. A null config value never clears a path that was already set.
            /// </summary>
            private void OnRootPathUpdated()
            {
                if(Config.DiskIORoot != null)
                {
                    PathFactory.RootPath = Config.DiskIORoot;
                }

            }

            /// <summary>
            /// Replaces the disk handler used by the shared FileIO, and so by every cache and
            /// service that reads or writes through it.
            /// </summary>
            private void OnDiskIOUpdated()
            {
                if(Config.DiskIOHandler != null)
                {
                    FileIO.DiskIO = Config.DiskIOHandler;
                }
            }

            private void OnCloudSavesRootPathUpdated()
            {
                if(Config.CloudSaves.RootPath != null)
                {
                    PathFactory.CloudSavesRootPath = Config.CloudSaves.RootPath;
                }
            }

            private void OnAchievementsRootPathUpdated()
            {
                if(Config.Achievements.RootPath != null)
                {
                    PathFactory.AchievementsRootPath = Config.Achievements.RootPath;
                }
            }

            private void OnModsRootPathUpdated()
            {
                if(Config.Mods.RootPath != null)
                {
                    PathFactory.ModsRootPath = Config.Mods.RootPath;
                }
            }

            /// <summary>
            /// Clearing first makes headers removed from the merged config disappear. The fixed
            /// error-version header is added after the configured ones on every rebuild.
            /// </summary>
            private void OnDefaultHeadersUpdated()
            {
                HTTP.ClearDefaultHeaders();
                if (Config.DefaultHeaders != null)
                {
                    foreach (var pair in Config.DefaultHeaders)
                    {
                        HTTP.AddDefaultHeader(pair.Key, pair.Value);
                    }
                }
                HTTP.AddDefaultHeader("X-PRILALIO-Error-Version", "v2");
            }
            
            /// <summary>
            /// Always returns true. The value comes from Unity's device identifier on each call.
            /// </summary>
            private bool SetMachineUid()
            {
                MachineUId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
                return true;
            }

            /// <summary>
            /// Reuses the stored id when the read succeeds with non-null text. Otherwise it
            /// generates a new id and writes it for later runs. If the write fails, the new id
            /// still holds for this session, and a different one is made on the next run.
            /// </summary>
            private async Task SetTelemetryUUId()
            {
                var sessionId = await FileIO.ReadText(FilePath.SessionId).ConfigureAwait(false);
                if(sessionId.Status.Success && sessionId.Result != null)
                {
                    MachineGeneratedUId = sessionId.Result;
                    return;
                }
                MachineGeneratedUId = Guid.NewGuid().ToString();
                var error = await FileIO.Write(FilePath.SessionId, MachineGeneratedUId).ConfigureAwait(false);
            }

            /// <summary>
            /// A null filter means "any", and all given filters must match together. For example,
            /// only a state filter returns every transfer in that state whatever its type. With no
            /// filters the list from HTTP.GetTransfers is returned as is; otherwise a new list is
            /// built.
            /// </summary>
            public List<ITransferStatus> GetTransfers(ETransferType? transferType = null, ETransferState? state = null, ETransferServiceType? serviceType = null, string transferId = null)
            {
                List<ITransferStatus> all = HTTP.GetTransfers();
                if (!(transferType.HasValue || state.HasValue || serviceType.HasValue || transferId != null))
                {
                    // No filtering the list
                    return all;
                }

                List<ITransferStatus> filtered = new List<ITransferStatus>();
                foreach (var t in all)
                {
                    if (transferType.HasValue && transferType.Value != t.Type)
                    {
                        continue;
                    }
                    if (state.HasValue && t.State != state.Value)
                    {
                        continue;
                    }
                    if (serviceType.HasValue && t.ServiceType != serviceType)
                    {
                        continue;
                    }
                    if (transferId != null && t.Id != transferId)
                    {
                        continue;
                    }
                    filtered.Add(t);
                }
                return filtered;
            }
        }
}
