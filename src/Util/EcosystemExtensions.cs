/*
 * Converts the Ecosystem enum to the string the telemetry backend reads.
 */
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Util
{
    public static class EcosystemExtensions
    {
        /// <summary>
        /// The lower-case member name, e.g. "steam"; null when no ecosystem is set.
        /// </summary>
        public static string ToEcosystemString(this Ecosystem? ecosystem)
        {
            return ecosystem?.ToString().ToLowerInvariant();
        }
    }
}
