/*
 * End-to-end test that registers allowed event names for a unique namespace, logs a player in and
 * sends events from both builders. After Shutdown it reads back what the backend received. It
 * checks the order of events, including the start and exit events the SDK adds around the sent
 * ones. It also checks that every event carries the pseudonymized user id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Internal.Service.Telemetry;
using Xunit;

namespace PRILALIO.SDK.Tests.Jobs
{
    [Collection("Backend")]
    public class TelemetryTests
    {
        [Fact]
        public async Task ALoginEnablesTelemetryThatSendsBuiltEventsUnderThePseudonym()
        {
            // The unique namespace keeps other tests' events out of the received list read at the
            // end.
            var ns = "telemetry-" + Guid.NewGuid().ToString("N");
            await StandIn.Put("standin/telemetry/list/" + ns, new { events = new[] { "level_start", "level_end", "purchase" } });
            var context = await StandIn.LoggedIn(ns);
            Assert.True(context.Telemetry.IsEnabled);

            // The pseudonymization service is reached through the concrete TelemetryService type.
            // Its id is what every received event must carry.
            var pseudonym = await ((TelemetryService)context.Telemetry).PseudonymizationService.GetPseudonymizedUserId();
            Assert.True(pseudonym.Success, pseudonym.Error?.Details);

            // Build returns a list, and [0] sends a single event through the one-event overload.
            var one = await context.Telemetry.Send(new KeyValueBuilder().AddEvent("level_start").AddKeyValue("level", "1").Build()[0]);
            var many = await context.Telemetry.Send(new JsonBuilder()
                .AddEvent("level_end").SetPayload(new Dictionary<string, object> { ["score"] = 3 })
                .AddEvent("purchase").SetPayload(new Dictionary<string, object> { ["sku"] = "sword" }).SetSchemaVersion("2")
                .Build());
            Assert.True(one.Success && many.Success);
            Assert.Empty(many.RejectedEvents);
            // Shutdown must come before reading the received events, because "exit_game" appears
            // only after it, and the order checked is start_game, the three sent events,
            // exit_game.
            Assert.True((await context.Shutdown()).Success);

            var received = await StandIn.ReceivedEvents(ns);
            Assert.Equal(new[] { "start_game", "level_start", "level_end", "purchase", "exit_game" }, received.Select(e => (string)e["event_name"]));
            Assert.All(received, e => Assert.Equal(pseudonym.PseudonymId, (string)e["user_id"]));
            // received[1] is "level_start", whose key-value payload holds level "1".
            Assert.Equal("1", (string)received[1]["event_payload"]["level"]);
        }
    }
}
