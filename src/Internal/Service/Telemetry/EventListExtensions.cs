/*
 * Turns the events a game passes to Send into JSON events: a JSON event is kept as it is, and a
 * key-value event becomes a JSON event whose payload maps each key to its value.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;

namespace PRILALIO.SDK.Internal.Service.Telemetry
{
    internal static class EventListExtensions
    {
        /// <summary>
        /// Keeps the order of the events. When a key-value event repeats a key, the last value
        /// wins. Any other event is sent with its name and no payload.
        /// </summary>
        internal static List<JsonEvent> ToEventsList<T>(this IList<T> events) where T : IEvent
        {
            var jsonEvents = new List<JsonEvent>(events.Count);
            foreach (var @event in events)
            {
                if (@event is JsonEvent jsonEvent)
                {
                    jsonEvents.Add(jsonEvent);
                }
                else if (@event is KeyValueEvent keyValueEvent)
                {
                    var payload = new Dictionary<string, string>();
                    if (keyValueEvent.KeyValues != null)
                    {
                        foreach (var keyValue in keyValueEvent.KeyValues)
                        {
                            payload[keyValue.Key] = keyValue.Value;
                        }
                    }
                    jsonEvents.Add(new JsonEvent { Name = keyValueEvent.Name, Payload = payload });
                }
                else
                {
                    jsonEvents.Add(new JsonEvent { Name = @event.Name });
                }
            }
            return jsonEvents;
        }
    }
}
