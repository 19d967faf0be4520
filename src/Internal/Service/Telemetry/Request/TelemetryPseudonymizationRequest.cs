/*
 * Request model pairing an id type with a thirdPartyId value, both plain strings.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Telemetry.Request
{
    [Preserve]
    internal class TelemetryPseudonymizationRequest
    {
        [Preserve]
        public string idType;

        [Preserve]
        public string thirdPartyId;
    }
}
