using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Net.Http;
using PRILALIO.Network;
using PRILALIO.Network.Unity;
using PRILALIO.Telemetry;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ISO;

namespace PRILALIO
{
    public static partial class SDK
    {
        #region Error


        #region Transform Error to New Error

        private partial class OldErrorToNewErrorTransformer
        {
            // ReSharper disable once UnusedMember.Local
            static OldErrorToNewErrorTransformer()
            {
                WildCardTransform = new List<string>
                {
                    "found no account connected to",
                    "Document ",
                    "Invalid language, must be ISO 639-1:",
                    "missing field",
                    "Invalid name:",
                };
                TransformMap = new Dictionary<Tuple<string, string>, Enum>
                {
                    { new Tuple<string, string>("not-authorized", ""), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "Not authorized"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "Unauthorized"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "Expired session token."), Error.NotAuthorized.ExpiredSessionToken},
                    { new Tuple<string, string>("not-authorized", "Expired refresh token."), Error.NotAuthorized.ExpiredRefreshToken},
                    { new Tuple<string, string>("not-authorized", "No existing account"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "found no account connected to*"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "User is not authorized to access this resource"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "A user is not authorized to manage given activation set."), Error.NotFound.NoModPlayset},
                    { new Tuple<string, string>("forbidden-task-query", "Forbidden task query"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("bad-password-length", ""), Error.InvalidInput.InvalidLength},
                    { new Tuple<string, string>("parse-failure", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-email", ""), Error.BadUserInput.InvalidEmail},
                    { new Tuple<string, string>("not-found", "Could not find document"), Error.NotFound.NoDocument},
                    { new Tuple<string, string>("not-found", "No matching document"), Error.NotFound.NoDocument},
                    { new Tuple<string, string>("not-found", "resource could not be found"), Error.NotFound.NoResource},
                    { new Tuple<string, string>("account-exists", ""), Error.DuplicateEntry.AccountExists },
                    { new Tuple<string, string>("dynamodb-failure", ""), Error.InternalError.DBError},
                    { new Tuple<string, string>("unsupported-account-details-keys", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("missing-required-account-details-keys", ""), Error.InvalidInput.MissingParameter },
                    { new Tuple<string, string>("invalid-country-code", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-language-code", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-script-code", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-ISO-8601-format", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("internal-error", "Provided rating value is not allowed."), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-input-length", ""), Error.InvalidInput.InvalidLength},
                    { new Tuple<string, string>("ua", ""), Error.BadUserInput.UA},
                    { new Tuple<string, string>("third-party-exception", ""), Error.InternalError.ThirdPartyException},
                    { new Tuple<string, string>("duplicate-entry", "Document *"), Error.DuplicateEntry.DocumentExists},
                    { new Tuple<string, string>("session-does-not-exist", "there was no session found for the supplied input"), Error.NotAuthorized.ExpiredSessionToken},
                    { new Tuple<string, string>("internal-error", ""), Error.InternalError.InternalError},
                    { new Tuple<string, string>("bad-input", "Authorization header is not found"), Error.InvalidInput.AuthMissing},
                    { new Tuple<string, string>("bad-input", "Could not parse Authorization header => something wrong with session header"), Error.InvalidInput.AuthMissing},
                    { new Tuple<string, string>("bad-input", "Could not parse credentials from body"), Error.InvalidInput.AuthMissing},
                    { new Tuple<string, string>("bad-input", "Invalid language, must be ISO 639-1:*"), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("bad-input", "Missing required query parameters"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "missing field*"), Error.InvalidInput.AuthMissing},
                    { new Tuple<string, string>("bad-input", "Missing document type"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "Invalid name:*"), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("bad-input", "Invalid header"), Error.InvalidInput.InvalidHeader},
                    { new Tuple<string, string>("bad-input", "User already registered"), Error.DuplicateEntry.AccountExists},
                    { new Tuple<string, string>("bad-input", "Missing email"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "Email is not valid"), Error.BadUserInput.InvalidEmail},
                    { new Tuple<string, string>("bad-input", "Missing password"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "Specified mod could not be found."), Error.NotFound.NoMod},
                    { new Tuple<string, string>("bad-input", "Some of the provided mods do not exist"), Error.NotFound.NoMod},
                    { new Tuple<string, string>("bad-input", "This mod can not be installed"), Error.NotFound.NoModVersion},
                    { new Tuple<string, string>("bad-input", "Attribute fileName.fileExtension is invalid. It should be *"), Error.InvalidInput.InvalidType},
                    { new Tuple<string, string>("bad-input", "Mod content is missing."), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("profile-does-not-exists", "profile username does not exist in table"), Error.NotFound.NoProfile},
                    { new Tuple<string, string>("invalid-mod-state", "Updates are disabled for this mod."), Error.InvalidState.ModDisabled},
                    { new Tuple<string, string>("bad-input", "mods: Must be set"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "activationSetId: Must be a positive integer"), Error.InvalidInput.InvalidFormat},
                };
            }
        }

        #endregion

        public class ErrorMapper<T>
        {
            private Dictionary<Enum, T> categoryMapper = new Dictionary<Enum, T>();

            public void AddMapping(Error.BaseCategory categoryKey, T value)
            {
                categoryMapper.Add(categoryKey, value);
            }

            public void AddMapping(Enum subCategorykey, T value)
            {
                categoryMapper.Add(subCategorykey, value);
            }

            public T this[Error key]
            {
                get
                {
                    if (categoryMapper.ContainsKey(key.SubCategory))
                    {
                        return categoryMapper[key.SubCategory];
                    }
                    if (categoryMapper.ContainsKey(key.Category))
                    {
                        return categoryMapper[key.Category];
                    }
                    return default(T);
                }
            }

            public T this[Enum key]
            {
                get
                {
                    if (key is Error.BaseCategory)
                    {
                        if (categoryMapper.ContainsKey((Error.BaseCategory)key))
                        {
                            return categoryMapper[(Error.BaseCategory)key];
                        }
                        return default(T);
                    }
                    else
                    {
                        if (categoryMapper.ContainsKey(key))
                        {
                            return categoryMapper[key];
                        }
                        return default(T);
                    }
                }
            }
        }
        #endregion

        #region Result


        #endregion

        #region InternalContext
        private class InternalContext
        {
            public static FileLocks DiskFileLocks = new FileLocks();

            public static object StandardCallsLock = new object();

            public static object CacheLock = new object();

            private Cache cache;

            public Context Context { get; private set; }

            public Config Config { get; private set; }

            public Network.HTTP HTTP { get; private set; }

            public FileIO FileIO { get; private set; }

            public DateTime SessionStart { get; private set; }

            public Cache Cache
            {
                get { lock (CacheLock) { return cache; } }
                private set { lock (CacheLock) { cache = value; } }
            }

            public Platform Platform { get; private set; }

            public string Namespace { get; private set; }

            public string ContextId { get; private set; }

            public string TelemetryUniverse { get; private set; }

            public string TelemetryUniverseId { get; private set; }

            public string ApplicationSessionId { get; private set; }

            public string MachineUId { get; private set; }

            public string MachineGeneratedUId { get; private set; }

            public InternalAccount InternalAccount { get; set; }

            public InternalAchievements InternalAchievements { get; set; }

            public InternalDataStorage InternalDataStorage { get; set; }

            public InternalThirdParty InternalThirdParty { get; set; }

            public InternalLegal InternalLegal { get; set; }

            public InternalLoyalty InternalLoyalty { get; set; }

            public InternalProfile InternalProfile { get; set; }

            public InternalTelemetry InternalTelemetry { get; set; }

            public InternalMods InternalMods { get; set; }

            public InternalContext(Context context, Platform platform, string @namespace, string contextId, Config config)
            {
                Platform = platform;
                Namespace = @namespace;
                ContextId = contextId;
                Config = config ?? new Config();
                if(Config.LogLevel == null) { Config.LogLevel = LogLevel.L3_Error; }
                if(Config.Environment == null) { Config.Environment = BackendEnvironment.Sandbox; }
                if(Config.Language == null) { Config.Language = Language.en; }
                if(Config.StandardTelemetryEnabled == null) { Config.StandardTelemetryEnabled = true; }
                if(Config.ChunkSize == null) { Config.ChunkSize = SDK.minRecommendedChunkSize; }
                if(Config.SkipLegalChecksAndEnableTelemetry== null) { Config.SkipLegalChecksAndEnableTelemetry = false; }
                if(Config.ThirdParty.Xbox.Enabled == null) { Config.ThirdParty.Xbox.Enabled = false; }
                if(Config.ThirdParty.Xbox.SilentSignInOnly == null) { Config.ThirdParty.Xbox.SilentSignInOnly = false; }
                if(Config.ThirdParty.Psn.Enabled == null) { Config.ThirdParty.Psn.Enabled = false; }
                if(Config.ThirdParty.Psn.DoNpInit == null) { Config.ThirdParty.Psn.DoNpInit = true; }
                if(Config.ThirdParty.Nintendo.Enabled == null) { Config.ThirdParty.Nintendo.Enabled = false; }
                if(Config.ThirdParty.Apple.Enabled == null) { Config.ThirdParty.Apple.Enabled = false; }
                if(Config.ThirdParty.Google.Enabled == null) { Config.ThirdParty.Google.Enabled = false; }
                if(Config.ThirdParty.Google.SilentSignInOnly == null) { Config.ThirdParty.Google.SilentSignInOnly = false; }
                if(Config.ThirdParty.AutoLogin == null) { Config.ThirdParty.AutoLogin = false; }
                if(Config.ThirdParty.CheckForThirdPartyAutoLoginPrompt == null) { Config.ThirdParty.CheckForThirdPartyAutoLoginPrompt = true; }
                Context = context;
                HTTP = new UnityWebRequest(context);
                FileIO = new FileIO(this);
                if(Config.DiskIOHandler != null) { OnDiskIOUpdated(); }
                if(Config.DiskIORoot != null) { OnRootPathUpdated(); }
                if(Config.CloudSaves.RootPath != null) { OnCloudSavesRootPathUpdated(); }
                if(Config.Achievements.RootPath != null) { OnAchievementsRootPathUpdated(); }
                if(Config.Mods.RootPath != null) { OnModsRootPathUpdated(); }
                SessionStart = DateTime.UtcNow;
                ApplicationSessionId = SDK.GenerateUUId();
                SetTelemetryUUId();
                SetMachineUid();
                OnUniverseUpdated();
                OnDefaultHeadersUpdated();
                Cache = new Cache(this);
                switch (platform)
                {
                    case Platform.Windows:
                    case Platform.MacOS:
                    case Platform.Linux:
                        WriteSDKInfoFile();
                        break;
                }
            }

            public bool LoggedIn { get { return Cache.Player.LoggedIn; } }

            public string GetPlatform() { return SDK.GetPlatform(Platform); }

            public string GetHostname(HostType hostType = HostType.Default)
            {
                if(hostType == HostType.None) { return ""; }
                switch (Config.Environment)
                {
                    case BackendEnvironment.Local:
                        return "http://127.0.0.1:8080";
                    case BackendEnvironment.Test:
                        if(hostType == HostType.Telemetry) { return "https://test-telemetry.backend.example/v2"; }
                        return "https://test-api.backend.example";
                    case BackendEnvironment.Staging:
                        if(hostType == HostType.Telemetry) { return "https://staging-telemetry.backend.example/v2"; }
                        return "https://staging-api.backend.example";
                    case BackendEnvironment.Sandbox:
                        if(hostType == HostType.Telemetry) { return "https://sandbox-telemetry.backend.example/v2"; }
                        return "https://sandbox-api.backend.example";
                    case BackendEnvironment.Live:
                        if(hostType == HostType.Telemetry) { return "https://prod-telemetry.backend.example/v2"; }
                        return "https://api.backend.example";
                }
                Log(string.Format(Culture, "BackendEnvironment: \"{0}\", has not been implemented in PRILALIO.SDK.InternalContext.GetHostname(HostType)", Config.Environment), LogLevel.L1_Debug);
                return "";
            }

            public void SetLoggedIn(string userId, string sessionToken, string refreshToken, TrustLevel.Level trustLevel, string @namespace, FlowData flowData = null)
            {
                Log(string.Format(Culture, "Account logged in.\nUserId: {0}", userId), LogLevel.L1_Debug, flowData);
                if(Config.StandardTelemetryEnabled == true) { Forget(InternalTelemetry.AccountLogin(flowData)); }
                Cache.Player.SetLoggedIn(userId);
                cache.Session.SetSession(sessionToken, refreshToken, trustLevel, @namespace);
                if (trustLevel != TrustLevel.Level.Undefined)
                {
                    cache.Session.SaveCacheToDisk();
                }
            }

            public void ClearLoginSession(bool hardClear = false)
            {
                cache.Player.SetLoggedOut(hardClear);
                if (hardClear)
                {
                    Cache.Session.ClearSession();
                    Cache.Session.SaveCacheToDisk();
                    Cache.Player.SaveCacheToDisk();
                }
            }

            public void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug, FlowData flowData = null)
            {
                // ReSharper disable PossibleInvalidOperationException
                if(logLevel < Config.LogLevel || Config.LogLevel == LogLevel.L9_None || logLevel == LogLevel.L9_None ) { return; }
                // ReSharper restore PossibleInvalidOperationException
                msg = string.Format(Culture, "{0} {1}", flowData == null ? "" : flowData.Id, msg);
                if (Config.Logger != null)
                {
                    Config.Logger(msg, logLevel);
                }
                else
                {
                    UnityEngine.Debug.Log(string.Format(Culture, "[{0}]{1}", LogNames[(int) logLevel], msg));
                }
            }

            public void UpdateConfig(Config cfg)
            {
                Config.SetIfNotNull(cfg);
                OnConfigUpdated(cfg);
            }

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

            private void OnRootPathUpdated()
            {
                if(Config.DiskIORoot != null)
                {
                    FileIO.RootPath = Config.DiskIORoot;
                }

            }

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
                    FileIO.CloudSavesRootPath = Config.CloudSaves.RootPath;
                }
            }

            private void OnAchievementsRootPathUpdated()
            {
                if(Config.Achievements.RootPath != null)
                {
                    FileIO.AchievementsRootPath = Config.Achievements.RootPath;
                }
            }

            private void OnModsRootPathUpdated()
            {
                if(Config.Mods.RootPath != null)
                {
                    FileIO.ModsRootPath = Config.Mods.RootPath;
                }
            }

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
            
            private bool SetMachineUid()
            {
                MachineUId = SystemInfo.deviceUniqueIdentifier;
                return true;
            }

            private void SetTelemetryUUId()
            {
                string sessionId;
                if(FileIO.ReadText(FileIO.FilePath.SessionId, out sessionId).Success && sessionId != null)
                {
                    MachineGeneratedUId = sessionId;
                    return;
                }
                MachineGeneratedUId = SDK.GenerateUUId();
                var error = FileIO.Write(FileIO.FilePath.SessionId, MachineGeneratedUId);
            }

            private void WriteSDKInfoFile()
            {
                var fileName = FileIO.GetPath("prilalio_sdk_info.txt");
                var strBuilder = new StringBuilder(64).Append(GetVersion()).Append("|").Append(GetRevisionVersion()).Append("|").Append(GetBuildTime());
                var contentStream = new MemoryStream(Encoding.UTF8.GetBytes(strBuilder.ToString()));
                var error = FileIO.Write(fileName, contentStream);
            }
        }
        #endregion
    }
}
