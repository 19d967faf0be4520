/*
 * Response body model holding a single pseudonymId string on top of an HTTP body base.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Telemetry.Response
{
    [Preserve]
    internal class PseudonymizationResponse : HTTPBodyBase
    {
        [Preserve]
        public string pseudonymId { get; set; }
    }
}
