/*
 * Tests that backend refusals come back as the SDK's error subcategories and that player-only
 * calls are refused while logged out. Each test builds its own context with TestContext.Create,
 * which starts logged out.
 */
using System;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Tests.Jobs;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Services
{
    [Collection("Backend")]
    public class AccountRuleTests
    {
        [Fact]
        public async Task BackendRefusalsComeBackAsTheSdkErrors()
        {
            var context = await TestContext.Create();
            var email = await StandIn.NewAccount();
            // StandIn.NewAccount already registered this email, so creating it again must give
            // AccountExists.
            var again = await context.Account.Create(new EmailAndPasswordCredential(email, "secret"), Language.en, Country.SE, new DateTime(1990, 1, 2));
            Assert.Equal(DuplicateEntry.AccountExists, again.Error.SubCategory);
            // An email without an "@" is refused as InvalidEmail.
            var invalid = await context.Account.Create(new EmailAndPasswordCredential("no-at-sign", "secret"), Language.en, Country.SE, new DateTime(1990, 1, 2));
            Assert.Equal(BadUserInput.InvalidEmail, invalid.Error.SubCategory);
            // An unknown refresh token is reported as ExpiredRefreshToken, with no separate
            // unknown-token error.
            Assert.Equal(NotAuthorized.ExpiredRefreshToken, (await context.Account.Login(new RefreshToken("unknown"))).Error.SubCategory);
        }

        [Fact]
        public async Task CallsNeedingAPlayerAreRefusedWhenLoggedOut()
        {
            var context = await TestContext.Create();
            Assert.Equal(InvalidState.NotLoggedIn, (await context.Account.UpdateDetails(city: "x")).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await context.Profile.Get()).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await context.ThirdParty.GetAccountLinks()).Error.SubCategory);
            Assert.Equal(InvalidState.NotLoggedIn, (await context.ThirdParty.Link(new GoogleCredential("token"))).Error.SubCategory);
            // Startup with no saved session still succeeds but reports IsLoggedIn false.
            var startup = await context.Account.Startup();
            Assert.True(startup.Success);
            Assert.False(startup.IsLoggedIn);

            // Auto login with no provider enabled finds no credential and stays logged out.
            var noProvider = await TestContext.Create();
            // The flag is changed before Startup runs, so this Startup works without the
            // third-party prompt.
            noProvider.Config.ThirdParty.CheckForThirdPartyAutoLoginPrompt = false;
            Assert.False((await noProvider.Account.Startup()).IsLoggedIn);
        }
    }
}
