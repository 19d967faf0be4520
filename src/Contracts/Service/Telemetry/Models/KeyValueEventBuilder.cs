/*
 * Fluent builder for one key-value event. AddKeyValue appends pairs to this event. AddEvent and
 * Build delegate to the parent KeyValueBuilder, which owns the list of events.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Telemetry.Models
{
    public class KeyValueEventBuilder : KeyValueEvent, IBuilder<KeyValueEventBuilder>
    {
        private KeyValueBuilder Parent;

        public KeyValueEventBuilder(string name, KeyValueBuilder parent)
        {
            Name = name;
            Parent = parent;
            KeyValues = new List<KeyValuePair<string, string>>();
        }

        public KeyValueEventBuilder AddEvent(string name)
        {
            return Parent.AddEvent(name);
        }

        /// <summary>
        /// Appends without checking keys, so adding the same key twice keeps both pairs, in order.
        /// </summary>
        public KeyValueEventBuilder AddKeyValue(string key, string value)
        {
            KeyValues.Add(new KeyValuePair<string, string>(key, value));
            return this;
        }

        public List<KeyValueEventBuilder> Build()
        {
            return Parent.Build();
        }
    }
}
