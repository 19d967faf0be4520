/*
 * Logger interface: a message, a level that defaults to debug, and optional flow data.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;

namespace PRILALIO.SDK.Contracts.Logging
{
    public interface ILogger
    {
        void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug, FlowData flowData = null);
    }
}
