/*
 * Whitelist response body; a null events array is treated as telemetry no longer collected.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Telemetry.Response
{
    [Preserve]
    internal class EventsWhitelistResponse : HTTPBodyBase
    {
        [Preserve]
        public string[] events { get; set; }
    }
}
