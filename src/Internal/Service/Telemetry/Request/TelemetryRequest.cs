/*
 * Body shapes for telemetry requests. TelemetrySendRequest is filled by SendTelemetryEvents and
 * posted as JSON. It holds one TelemetryEventRequest per event after the service-level identity
 * and app fields. The entry and meta shapes hold a timestamp, event name and key-value pairs, and
 * account, universe and session details.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Telemetry.Request
{
    [Preserve]
    internal class TelemetrySendRequest
    {
        [Preserve]
        public string app_ecosystem;

        [Preserve]        
        public string user_id_type;

        [Preserve]
        public string user_id;

        [Preserve]
        public string paradox_account_id;

        [Preserve]
        public string app_version;

        [Preserve]
        public string app_checksum;
        
        [Preserve]
        public string app_session_id;

        /// <summary>
        /// Sized to the number of events being sent, with one entry per event in list order.
        /// </summary>
        [Preserve]
        public TelemetryEventRequest[] events;
    }

    [Preserve]
    internal class TelemetryEventRequest
    {
        [Preserve]
        public string event_name;

        [Preserve]
        public string event_schema_version;

        /// <summary>
        /// Holds the event's payload object as given by the built event.
        /// </summary>
        [Preserve]
        public object event_payload;
    }
    
    [Preserve]
    internal class TelemetryDataEntryRequest
    {
        [Preserve]
        public string timestamp;

        [Preserve]
        public string @event;

        [Preserve]
        public List<System.Tuple<string, string>> key_values;
    }
    
    [Preserve]
    internal class TelemetryMetaRequest
    {
        [Preserve]
        public string paradox_account_id;

        [Preserve]
        public string universe;

        [Preserve]
        public string user_id;

        [Preserve]
        public string application_session_id;

        [Preserve]
        public string application_version;

        [Preserve]
        public string platform_type;
    }
}
