/*
 * Collects key-value telemetry events in the order they are added. Each AddEvent call appends a
 * new child builder that points back to this collector.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;

namespace PRILALIO.SDK.Contracts.Service.Telemetry
{
    public class KeyValueBuilder : IBuilder<KeyValueEventBuilder>
    {
        public List<KeyValueEventBuilder> Events;

        public KeyValueBuilder()
        {
            Events = new List<KeyValueEventBuilder>();
        }

        public KeyValueEventBuilder AddEvent(string name)
        {
            var builder = new KeyValueEventBuilder(name, this);
            Events.Add(builder);
            return builder;
        }

        /// <summary>
        /// Returns the Events list itself, so events added later also appear in a list obtained
        /// earlier.
        /// </summary>
        public List<KeyValueEventBuilder> Build()
        {
            return Events;
        }
    }
}
