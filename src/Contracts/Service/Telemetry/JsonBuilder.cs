/*
 * Collects JSON telemetry events in creation order. AddEvent creates a child builder that links
 * back here, and Build hands back the same live list rather than a copy.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;

namespace PRILALIO.SDK.Contracts.Service.Telemetry
{
    public class JsonBuilder : IBuilder<JsonEventBuilder>
    {
        public List<JsonEventBuilder> Events;

        public JsonBuilder()
        {
            Events = new List<JsonEventBuilder>();
        }

        public JsonEventBuilder AddEvent(string name)
        {
            var builder = new JsonEventBuilder(name, this);
            Events.Add(builder);
            return builder;
        }

        public List<JsonEventBuilder> Build()
        {
            return Events;
        }
    }
}
