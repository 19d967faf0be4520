/*
 * Chooses the backend base address for a backend environment and a host kind. Test, Staging,
 * Sandbox and Live each have separate telemetry and API hosts, and Local uses one local address
 * for both kinds. HostType.None yields an empty string. A null or unlisted environment is logged
 * at debug level and also yields an empty string, so an empty result can mean either case.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Enums;
using System.Collections.Concurrent;

namespace PRILALIO.SDK.Internal.Util
{
    internal class HostTypes
    {
        /// <summary>
        /// Default selects the API host, Telemetry selects the telemetry host, and None asks for no
        /// host.
        /// </summary>
        public enum HostType
        {
            Default,
            None,
            Telemetry
        }

        internal static string GetHostName(BackendEnvironment? environment, ILogger log, HostType hostType = HostType.Default)
        {
            // Checked before the environment, so None returns empty even for a null environment,
            // and nothing is logged.
            if (hostType == HostType.None)
            {
                return "";
            }
            if (environment != null)
            {
                switch (environment)
                {
                    // Local ignores hostType apart from None and returns the same loopback address
                    // for Default and Telemetry.
                    case BackendEnvironment.Local:
                        return "http://127.0.0.1:8080";
                    case BackendEnvironment.Test:
                        if (hostType == HostType.Telemetry)
                        {
                            return "https://test-telemetry.gamepublisher.example";
                        }
                        else
                        {
                            return "https://test-api.gamepublisher.example";
                        }
                    case BackendEnvironment.Staging:
                        if (hostType == HostType.Telemetry)
                        {
                            return "https://staging-telemetry.gamepublisher.example";
                        }
                        return "https://staging-api.gamepublisher.example";
                    case BackendEnvironment.Sandbox:
                        if (hostType == HostType.Telemetry)
                        {
                            return "https://sandbox-telemetry.gamepublisher.example";
                        }
                        else
                        {
                            return "https://sandbox-api.gamepublisher.example";
                        }
                    case BackendEnvironment.Live:
                        if (hostType == HostType.Telemetry)
                        {
                            return "https://telemetry.gamepublisher.example";
                        }
                        else
                        {
                            return "https://api.gamepublisher.example";
                        }

                }
            }

            // Reached for a null environment or for a value with no case above; the message quotes
            // the value, which is empty for null.
            log.Log(string.Format(StandardConstantValues.Defaults.Culture, "BackendEnvironment: \"{0}\", has not been implemented in PRILALIO.SDK.InternalContext.GetHostname(HostType)", environment), LogLevel.L1_Debug);
            return "";
        }
    }
}
