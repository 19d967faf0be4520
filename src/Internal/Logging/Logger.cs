/*
 * Writes SDK log lines to the Unity console, dropping those below the configured level.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using UnityEngine;
using ILogger = PRILALIO.SDK.Contracts.Logging.ILogger;

namespace PRILALIO.SDK.Internal.Logging
{
    /// <summary>
    /// Internal helper logging class.
    /// </summary>
    internal class Logger: ILogger
    {
        private readonly LogLevel _logLevel;
        private static string[] LogNames = new string[] { "L0_Info___", "L1_Debug__", "L2_Warning", "L3_Error__", "L4_Fatal__" };

        public Logger(LogLevel? logLevel)
        {
            // When no level is given, only errors and above are written.
            _logLevel = logLevel ?? LogLevel.L3_Error;
        }

        public void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug, FlowData flowData = null)
        {
            if ( logLevel < _logLevel || _logLevel == LogLevel.L9_None || logLevel == LogLevel.L9_None )
                return;

            msg = string.Format(StandardConstantValues.Defaults.Culture, "{0} {1}", flowData == null? "" : flowData.Id, msg);
            // LogNames is indexed by the level's integer value. An empty flow id leaves a leading
            // space: an error "Disk full" with no flow prints "[L3_Error__] Disk full".
            Debug.Log(string.Format(StandardConstantValues.Defaults.Culture, "[{0}]{1}", LogNames[(int)logLevel], msg));
        }
    }
}
