/*
 * Seeds a loyalty campaign in its own namespace and drives it through the Loyalty job of a user
 * logged in there. Registered events add points by the campaign rules. The points are then read in
 * total and by type, and campaign status shows rewards received and thresholds reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Loyalty.Enums;
using Xunit;

namespace PRILALIO.SDK.Tests.Jobs
{
    [Collection("Backend")]
    public class LoyaltyTests
    {
        [Fact]
        public async Task EventsRegisteredGivePointsAndCampaignStatus()
        {
            // A new namespace per run keeps this campaign apart from those of earlier runs.
            var ns = "loyalty-" + Guid.NewGuid().ToString("N");
            // The campaign runs from one day before now to one day after, in UTC with round-trip
            // ("o") timestamps, so it is active during the test.
            await StandIn.Post("standin/loyalty/campaigns/" + ns, new
            {
                name = "Spring", description = "Spring campaign",
                startDate = DateTime.UtcNow.AddDays(-1).ToString("o"), endDate = DateTime.UtcNow.AddDays(1).ToString("o"),
                rules = new[]
                {
                    new { @event = "match_won", type = "pvp", pointType = "coins", points = 5 },
                    new { @event = "daily_login", type = "daily", pointType = "gems", points = 1 }
                },
                thresholds = new[] { new { pointType = "coins", limit = 10, rewardType = "Item" } }
            });
            // The user is logged in within the campaign's namespace so the events fall under it.
            var loyalty = (await StandIn.LoggedIn(ns)).Loyalty;

            Assert.True((await loyalty.RegisterEvent("match_won", "pvp")).Success);
            Assert.True((await loyalty.RegisterEvent("match_won", "pvp")).Success);
            Assert.True((await loyalty.RegisterEvent("daily_login", "daily")).Success);

            // Worked: two match_won events at 5 coins each give 10 coins, and one daily_login at 1
            // gem gives 1 gem.
            Assert.Equal(new Dictionary<string, int> { ["coins"] = 10, ["gems"] = 1 }, (await loyalty.GetPoints()).Points);
            // Asking for one point type returns only that entry.
            Assert.Equal(new Dictionary<string, int> { ["coins"] = 10 }, (await loyalty.GetPoints("coins")).Points);

            var status = await loyalty.GetStatus("match_won");
            var rule = Assert.Single(Assert.Single(status.Campaigns).Rules);
            // Received is 2 because match_won was registered twice.
            Assert.Equal(("match_won", RewardType.Point, 2), (rule.Event, rule.Rewards[0].Type, rule.Rewards[0].Received));
            var reached = Assert.Single(status.ThresholdsReached);
            // The 10 coins earned meet the coins threshold of exactly 10, so it counts as reached
            // and carries an Item reward.
            Assert.Equal(("coins", 10, RewardType.Item), (reached.PointType, reached.Thresholds[0].Limit, reached.Thresholds[0].Rewards[0].Type));
        }
    }
}
