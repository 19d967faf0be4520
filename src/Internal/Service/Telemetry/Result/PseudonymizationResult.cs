/*
 * Pseudonymization lookup result; on success, its id and id type are stored into the context's
 * telemetry data.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Telemetry.Result
{
    [Preserve]
    internal class PseudonymizationResult : Contracts.Result
    {
        [Preserve]
        public string PseudonymId { get; set; }

        [Preserve]
        public string PseudonymIdType { get; set; }
    }
}
