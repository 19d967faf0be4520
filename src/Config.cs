/*
 * Settings of a context. Unset (null) members take their defaults when the context is made, and
 * UpdateConfig copies only the members that are set.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Util;

namespace PRILALIO.SDK
{
        /// <summary>
        /// Every setting is nullable or a reference, so null can mean unset. SetIfNotNull lays one
        /// Config over another member by member, and the nested config objects merge their own
        /// members the same way.
        /// </summary>
        public class Config
        {
            public BackendEnvironment? Environment;
            public string GameVersion;
            public string Universe;
            public string UniverseId;
            public LogLevel? LogLevel;
            public ILogger Logger;
            public string DiskIORoot;
            public IDiskIO DiskIOHandler;
            /// <summary>
            /// Nullable, so an unset chunk size is told apart from an explicit 0.
            /// </summary>
            public int? ChunkSize;
            public Language? Language;
            /// <summary>
            /// A set dictionary replaces the whole current reference when merged; its entries are
            /// not merged into the existing ones.
            /// </summary>
            public Dictionary<string, string> DefaultHeaders;
            public ThirdPartyConfig ThirdParty;
            public CloudSavesConfig CloudSaves;
            public AchievementsConfig Achievements;
            public ModsConfig Mods;
            public bool? StandardTelemetryEnabled;
            public bool? SkipLegalChecksAndEnableTelemetry;
            public Ecosystem? Ecosystem;
            public string GameChecksum;
            public bool? TelemetryDebugEnabled;
            public string UserId;
            public string UserIdType;

            /// <summary>
            /// Works for nullable value types and for reference types: a Nullable&lt;T&gt; without
            /// a value compares equal to null, so it leaves the field alone. Only null is skipped,
            /// so an explicit false or 0 still overwrites. Example: with local ChunkSize 1024, an
            /// external null keeps 1024, but an external 0 makes it 0.
            /// </summary>
            static void setIfNotNull<T>(ref T local, T external)
            {
                if (external != null)
                {
                    local = external;
                }
            }

            /// <summary>
            /// The nested configs are created here so SetIfNotNull can call into them without null
            /// checks on this side.
            /// </summary>
            public Config()
            {
                ThirdParty = new ThirdPartyConfig();
                CloudSaves = new CloudSavesConfig();
                Achievements = new AchievementsConfig();
                Mods = new ModsConfig();
            }

            /// <summary>
            /// cfg and each of its nested configs must be non-null, because their members are read
            /// directly. Example: a cfg that sets only ThirdParty.Google.ClientId changes just that
            /// one field and leaves every other setting as it was.
            /// </summary>
            public void SetIfNotNull(Config cfg)
            {
                setIfNotNull(ref this.Environment, cfg.Environment);
                setIfNotNull(ref this.GameVersion, cfg.GameVersion);
                setIfNotNull(ref this.Universe, cfg.Universe);
                setIfNotNull(ref this.UniverseId, cfg.UniverseId);
                setIfNotNull(ref this.LogLevel, cfg.LogLevel);
                setIfNotNull(ref this.Logger, cfg.Logger);
                setIfNotNull(ref this.DiskIORoot, cfg.DiskIORoot);
                setIfNotNull(ref this.DiskIOHandler, cfg.DiskIOHandler);
                setIfNotNull(ref this.ChunkSize, cfg.ChunkSize);
                setIfNotNull(ref this.Language, cfg.Language);
                setIfNotNull(ref this.DefaultHeaders, cfg.DefaultHeaders);
                setIfNotNull(ref this.StandardTelemetryEnabled, cfg.StandardTelemetryEnabled);
                setIfNotNull(ref this.SkipLegalChecksAndEnableTelemetry, cfg.SkipLegalChecksAndEnableTelemetry);
                setIfNotNull(ref this.Ecosystem, cfg.Ecosystem);
                setIfNotNull(ref this.GameChecksum, cfg.GameChecksum);
                setIfNotNull(ref this.TelemetryDebugEnabled, cfg.TelemetryDebugEnabled);
                setIfNotNull(ref this.UserId, cfg.UserId);
                setIfNotNull(ref this.UserIdType, cfg.UserIdType);
                // The nested objects are never replaced. Their members are merged in place, so
                // this Config keeps its own ThirdParty, CloudSaves, Achievements and Mods
                // instances.
                ThirdParty.SetIfNotNull(cfg.ThirdParty);
                CloudSaves.SetIfNotNull(cfg.CloudSaves);
                Achievements.SetIfNotNull(cfg.Achievements);
                Mods.SetIfNotNull(cfg.Mods);
            }

            /// <summary>
            /// Groups the provider configs. Like Config, its constructor fills every provider slot,
            /// so merging can descend into them without null checks.
            /// </summary>
            public class ThirdPartyConfig
            {
                public XboxConfig Xbox;
                public PsnConfig Psn;
                public NintendoConfig Nintendo;
                public AppleConfig Apple;
                public GoogleConfig Google;
                public StadiaConfig Stadia;
                public bool? AutoLogin;
                public bool? CheckForThirdPartyAutoLoginPrompt;

                public ThirdPartyConfig()
                {
                    Xbox = new XboxConfig();
                    Psn = new PsnConfig();
                    Nintendo = new NintendoConfig();
                    Apple = new AppleConfig();
                    Google = new GoogleConfig();
                    Stadia = new StadiaConfig();
                }

                /// <summary>
                /// Merges the two flags first, then each of the six provider configs in turn.
                /// </summary>
                public void SetIfNotNull(ThirdPartyConfig cfg)
                {
                    setIfNotNull(ref this.AutoLogin, cfg.AutoLogin);
                    setIfNotNull(ref this.CheckForThirdPartyAutoLoginPrompt, cfg.CheckForThirdPartyAutoLoginPrompt);
                    Xbox.SetIfNotNull(cfg.Xbox);
                    Psn.SetIfNotNull(cfg.Psn);
                    Nintendo.SetIfNotNull(cfg.Nintendo);
                    Apple.SetIfNotNull(cfg.Apple);
                    Google.SetIfNotNull(cfg.Google);
                    Stadia.SetIfNotNull(cfg.Stadia);
                }

                public class PsnConfig
                {
                    public bool? Enabled;
                    public bool? DoNpInit;

                    public void SetIfNotNull(PsnConfig cfg)
                    {
                        setIfNotNull(ref this.Enabled, cfg.Enabled);
                        setIfNotNull(ref this.DoNpInit, cfg.DoNpInit);
                    }
                }

                public class XboxConfig
                {
                    public bool? Enabled;
                    public bool? SilentSignInOnly;

                    public void SetIfNotNull(XboxConfig cfg)
                    {
                        setIfNotNull(ref this.Enabled, cfg.Enabled);
                        setIfNotNull(ref this.SilentSignInOnly, cfg.SilentSignInOnly);
                    }
                }

                public class NintendoConfig
                {
                    public bool? Enabled;

                    public void SetIfNotNull(NintendoConfig cfg)
                    {
                        setIfNotNull(ref this.Enabled, cfg.Enabled);
                    }
                }

                public class AppleConfig
                {
                    public bool? Enabled;

                    public void SetIfNotNull(AppleConfig cfg)
                    {
                        setIfNotNull(ref this.Enabled, cfg.Enabled);
                    }
                }

                /// <summary>
                /// ClientId is a string, so any non-null value replaces the current one, while the
                /// two flags follow the nullable rule.
                /// </summary>
                public class GoogleConfig
                {
                    public bool? Enabled;
                    public string ClientId;
                    public bool? SilentSignInOnly;

                    public void SetIfNotNull(GoogleConfig cfg)
                    {
                        setIfNotNull(ref this.Enabled, cfg.Enabled);
                        setIfNotNull(ref this.ClientId, cfg.ClientId);
                        setIfNotNull(ref this.SilentSignInOnly, cfg.SilentSignInOnly);
                    }
                }

                public class StadiaConfig
                {
                    public bool? Enabled;

                    public void SetIfNotNull(StadiaConfig cfg)
                    {
                        setIfNotNull(ref this.Enabled, cfg.Enabled);
                    }
                }
            }

            /// <summary>
            /// RootPath merges like the other members: only a non-null path replaces the current
            /// one.
            /// </summary>
            public class CloudSavesConfig
            {
                public string RootPath;

                public void SetIfNotNull(CloudSavesConfig cfg)
                {
                    setIfNotNull(ref this.RootPath, cfg.RootPath);
                }
            }

            /// <summary>
            /// Same merge rule as CloudSavesConfig.
            /// </summary>
            public class AchievementsConfig
            {
                public string RootPath;

                public void SetIfNotNull(AchievementsConfig cfg)
                {
                    setIfNotNull(ref this.RootPath, cfg.RootPath);
                }
            }

            /// <summary>
            /// Same merge rule as CloudSavesConfig.
            /// </summary>
            public class ModsConfig
            {
                public string RootPath;

                public void SetIfNotNull(ModsConfig cfg)
                {
                    setIfNotNull(ref this.RootPath, cfg.RootPath);
                }
            }
        }
}
