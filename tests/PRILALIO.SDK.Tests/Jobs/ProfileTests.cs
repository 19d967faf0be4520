/*
 * Checks through context.Profile on a new account that game and social display names are stored
 * and read back by Get, that a social profile can be added after the game one, and that an empty
 * game display name is refused with MissingParameter.
 */
using System.Threading.Tasks;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Jobs
{
    [Collection("Backend")]
    public class ProfileTests
    {
        [Fact]
        public async Task DisplayNamesAreCreatedAndReadBack()
        {
            var context = await StandIn.LoggedIn();
            Assert.True((await context.Profile.CreateGameDisplayName("Gamer")).Success);

            // A missing social profile is no failure.
            var profile = await context.Profile.Get();
            Assert.True(profile.Success);
            Assert.Equal("Gamer", profile.Game.DisplayName);
            Assert.Null(profile.Social.DisplayName);

            Assert.True((await context.Profile.CreateSocialDisplayName("Social")).Success);
            Assert.Equal("Social", (await context.Profile.Get()).Social.DisplayName);

            var refused = await context.Profile.CreateGameDisplayName("");
            Assert.Equal(InvalidInput.MissingParameter, refused.Error.SubCategory);
        }
    }
}
