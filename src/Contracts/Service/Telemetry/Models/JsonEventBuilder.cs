/*
 * Fluent builder for one JSON event that is itself the event. Its setters return this for
 * chaining. AddEvent and Build forward to the parent JsonBuilder, so one chain can move from event
 * to event and end with the full list.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Telemetry.Models
{
    public class JsonEventBuilder : JsonEvent, IBuilder<JsonEventBuilder>
    {
        /// <summary>
        /// Set by every constructor and used by AddEvent and Build, so it must be non-null for
        /// either call to work.
        /// </summary>
        private JsonBuilder Parent;

        public JsonEventBuilder(string name, JsonBuilder parent)
        {
            Name = name;
            Parent = parent;
            Payload = null;
            SchemaVersion = null;
        }

        public JsonEventBuilder(string name, object payload, JsonBuilder parent)
        {
            Name = name;
            Parent = parent;
            Payload = payload;
            SchemaVersion = null;
        }

        public JsonEventBuilder(string name, object payload, string schemaVersion, JsonBuilder parent)
        {
            Name = name;
            Parent = parent;
            Payload = payload;
            SchemaVersion = schemaVersion;
        }

        /// <summary>
        /// Returns the new sibling builder, not this one, so any setters chained after it apply to
        /// the new event.
        /// </summary>
        public JsonEventBuilder AddEvent(string name)
        {
            return Parent.AddEvent(name);
        }

        public JsonEventBuilder SetPayload(object payload)
        {
            Payload = payload;
            return this;
        }

        public JsonEventBuilder SetSchemaVersion(string schemaVersion)
        {
            SchemaVersion = schemaVersion;
            return this;
        }

        /// <summary>
        /// Returns the parent's whole list, which includes every event added through any sibling
        /// builder.
        /// </summary>
        public List<JsonEventBuilder> Build()
        {
            return Parent.Build();
        }
    }
}
