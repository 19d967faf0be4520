/*
 * Unit tests of checks that the key-value and telemetry services make before sending anything.
 * SetLoggedIn writes login state straight into the context, so the key-format checks can be
 * reached without a login request.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Services
{
    // Rules the services apply before any request, so no backend runs here.
    public class LocalRuleTests
    {
        [Fact]
        public async Task KeyValueNeedsALoginThenRefusesMalformedKeys()
        {
            var context = await TestContext.Create();
            var keyValue = context.DataStorage.KeyValue;
            // "a b" is a malformed key, but the login check runs first, so the error is
            // NotLoggedIn.
            Assert.Equal(InvalidState.NotLoggedIn, (await keyValue.Get("a b")).Error.SubCategory);

            // The arguments are user id, session, refresh token, trust level and namespace, with
            // no request made.
            await context.SetLoggedIn("user-1", "session", "refresh", TrustLevel.Full, "ns");
            // Keys containing spaces are refused as InvalidFormat on Get, and a key of a single
            // space is refused on Delete.
            Assert.Equal(InvalidInput.InvalidFormat, (await keyValue.Get("a b")).Error.SubCategory);
            Assert.Equal(InvalidInput.InvalidFormat, (await keyValue.Delete(" ")).Error.SubCategory);
            // One bad key in a batch refuses the whole batch.
            var batch = await keyValue.Set(new[] { new Entry("saves/slot1", "1"), new Entry("a b", "2") });
            Assert.Equal(InvalidInput.InvalidFormat, batch.Error.SubCategory);
        }

        [Fact]
        public async Task TelemetryRefusesEventsUntilItIsEnabled()
        {
            var context = await TestContext.Create();
            // A new context starts with telemetry disabled, and nothing in this test enables it.
            Assert.False(context.Telemetry.IsEnabled);

            var events = new KeyValueBuilder().AddEvent("level_start").AddKeyValue("level", "1").Build();
            // Sending the whole built list fails with TelemetryDisabled rather than dropping
            // events one by one.
            var result = await context.Telemetry.Send(events);
            Assert.False(result.Success);
            Assert.Equal(InvalidState.TelemetryDisabled, result.Error.SubCategory);
        }
    }
}
