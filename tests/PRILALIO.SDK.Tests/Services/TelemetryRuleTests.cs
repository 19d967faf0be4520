using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
using PRILALIO.SDK.Internal.Service.Telemetry;
using PRILALIO.SDK.Tests.Jobs;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Services
{
    [Collection("Backend")]
    public class TelemetryRuleTests
    {
        [Fact]
        public async Task RequiredCallsQueuedWhileDisabledAreSentOnceWhenEnabled()
        {
            var ns = "telemetry-" + Guid.NewGuid().ToString("N");
            var email = await StandIn.NewAccount();
            var context = await Context.Create(Platform.Linux, ns, new Config { Environment = BackendEnvironment.Local, DiskIORoot = TestContext.NewRoot() });
            // Before any login telemetry is disabled, so Shutdown reports that, yet the test
            // expects its exit_game to be queued rather than lost.
            Assert.Equal(InvalidState.TelemetryDisabled, (await context.Shutdown()).Error.SubCategory);

            Assert.True((await context.Account.Login(new Contracts.Credential.EmailAndPasswordCredential(email, "secret"))).Success);
            Assert.True(context.Telemetry.IsEnabled);
            // After login the queued start and exit arrive, each once, in the order they were
            // made.
            Assert.Equal(new[] { "start_game", "exit_game" }, (await StandIn.ReceivedEvents(ns)).Select(e => (string)e["event_name"]));
        }

        [Fact]
        public async Task BuiltEventsTheBackendRefusesOrThatAreNotCollectedAreReported()
        {
            var ns = "telemetry-" + Guid.NewGuid().ToString("N");
            // Only level_start and level_end are listed for collection in this namespace.
            await StandIn.Put("standin/telemetry/list/" + ns, new { events = new[] { "level_start", "level_end" } });
            var context = await StandIn.LoggedIn(ns, new Config { TelemetryDebugEnabled = true });

            var json = new JsonBuilder()
                .AddEvent("level_end").SetPayload("not an object")
                .AddEvent("level_end").SetPayload(new Dictionary<string, object> { ["score"] = 3 })
                .AddEvent("cheat").SetPayload(new Dictionary<string, object> { ["god"] = true })
                .Build();
            var keyValue = new KeyValueBuilder().AddEvent("level_start").AddKeyValue("", "1").Build();
            // JSON-built and key-value-built events go out in one Send, JSON events first.
            var result = await context.Telemetry.Send(json.Cast<IEvent>().Concat(keyValue).ToList());

            Assert.True(result.Success, result.Error?.Details);
            // Send still succeeds overall, and the refusals come back per event, keyed by field
            // path or event name.
            Assert.Equal(new[] { "events[0].event_payload", "events[2].event_payload", "cheat" }, result.RejectedEvents.Select(r => r.Field));
            // Of the events sent, only the valid level_end arrives after the session's start_game.
            Assert.Equal(new[] { "start_game", "level_end" }, (await StandIn.ReceivedEvents(ns)).Select(e => (string)e["event_name"]));
        }

        [Fact]
        public async Task TheConfiguredIdIsPseudonymizedElseTheMachineId()
        {
            // Each context gets its own root, so nothing saved by one run, a generated id
            // included, is shared.
            Task<Context> Create(Config config)
            {
                config.Environment = BackendEnvironment.Local;
                config.DiskIORoot = TestContext.NewRoot();
                return Context.Create(Platform.Linux, "ns", config);
            }
            var xbox = await ((TelemetryService)(await Create(new Config { UserId = "token-1", UserIdType = "xsts_token" })).Telemetry).PseudonymizationService.GetPseudonymizedUserId();
            var noId = await ((TelemetryService)(await Create(new Config { UserIdType = "psn" })).Telemetry).PseudonymizationService.GetPseudonymizedUserId();

            Assert.True(xbox.Success && noId.Success);
            // An xsts_token id is pseudonymized as xbox_xsts, while psn with no UserId falls back
            // to an SDK-generated id.
            Assert.Equal(("xbox_xsts", "sdk_generated_id"), (xbox.PseudonymIdType, noId.PseudonymIdType));
            Assert.NotEqual(xbox.PseudonymId, noId.PseudonymId);
        }
    }
}
