/*
 * End-to-end test that posts a loyalty campaign that has already ended for a unique namespace. It
 * then checks RegisterEvent's refusals in order: not logged in, an event with no rule, and a
 * matching rule in an inactive campaign.
 */
using System;
using System.Threading.Tasks;
using PRILALIO.SDK.Tests.Jobs;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Services
{
    [Collection("Backend")]
    public class LoyaltyRuleTests
    {
        [Fact]
        public async Task EventsNeedALoginARuleAndARunningCampaign()
        {
            var ns = "loyalty-" + Guid.NewGuid().ToString("N");
            // The campaign ran from 30 days ago to yesterday, so a rule that matches still finds
            // it ended.
            await StandIn.Post("standin/loyalty/campaigns/" + ns, new
            {
                name = "Winter", startDate = DateTime.UtcNow.AddDays(-30).ToString("o"), endDate = DateTime.UtcNow.AddDays(-1).ToString("o"),
                rules = new[] { new { @event = "match_won", type = "pvp", pointType = "coins", points = 5 } }
            });
            Assert.Equal(InvalidState.NotLoggedIn, (await (await TestContext.Create()).Loyalty.RegisterEvent("match_won", "pvp")).Error.SubCategory);

            var loyalty = (await StandIn.LoggedIn(ns)).Loyalty;
            // No rule names "unknown", so the event is refused as NoResource before any campaign
            // check.
            Assert.Equal(NotFound.NoResource, (await loyalty.RegisterEvent("unknown", "pvp")).Error.SubCategory);
            Assert.Equal(Forbidden.InactiveCampaign, (await loyalty.RegisterEvent("match_won", "pvp")).Error.SubCategory);
            // No points were awarded, so GetPoints returns an empty collection.
            Assert.Empty((await loyalty.GetPoints()).Points);
        }
    }
}
