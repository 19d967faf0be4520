/*
 * Whitelist fetch result; EventNames starts empty and is filled only when the server returns
 * names.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Telemetry.Result
{
    [Preserve]
    internal class EventsWhitelistResult : Contracts.Result
    {
        [Preserve]
        public List<string> EventNames { get; set; } = new List<string>();
    }
}
