/*
 * Result of sending telemetry that lists the rejected events by field and error. The list starts
 * empty, not null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;

namespace PRILALIO.SDK.Contracts.Service.Telemetry.Result
{
    [Preserve]
    public class SendResult : Contracts.Result
    {
        [Preserve] public List<RejectedEvent> RejectedEvents { get; set; } = new List<RejectedEvent>();
    }
}
