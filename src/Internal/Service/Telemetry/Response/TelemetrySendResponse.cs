/*
 * Telemetry send response bodies. accepted holds a count. Each rejected entry's field and value
 * are copied into a RejectedEvent's Field and Error respectively.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Telemetry.Response
{
    [Preserve]
    internal class TelemetryRejectedResponse
    {
        [Preserve]
        public string field;

        [Preserve]
        public string value;
    }
    
    [Preserve]
    internal class TelemetrySendResponse : HTTPBodyBase
    {
        [Preserve]
        public int accepted;
        
        [Preserve]
        public TelemetryRejectedResponse[] rejected;
    }
}
