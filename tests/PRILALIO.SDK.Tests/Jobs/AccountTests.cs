/*
 * Runs account jobs and third-party account linking against the backend through StandIn. The
 * "Backend" collection keeps xUnit from running these classes in parallel with the other classes
 * in that collection. Emails come from StandIn.NewAccount and tokens are fresh GUIDs, so runs
 * don't see each other's accounts or links. Several tests make a new context on an existing disk
 * root to check what survives a restart and what logout clears.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Jobs
{
    [Collection("Backend")]
    public class AccountTests
    {
        [Fact]
        public async Task DetailsSessionsAndLogout()
        {
            var email = await StandIn.NewAccount();
            var root = TestContext.NewRoot();
            // Logging in on an explicit root lets the later contexts on the same root start from
            // this session.
            var (context, _) = await StandIn.Login(email, root: root);

            // Only city and country are passed; the language is left alone and still reads en
            // afterwards.
            Assert.True((await context.Account.UpdateDetails(city: "Malmo", country: Country.DK)).Success);
            var details = await context.Account.GetDetails();
            Assert.Equal(email, details.Email);
            Assert.Equal("Malmo", details.City);
            Assert.Equal(Country.DK, details.Country);
            Assert.Equal(Language.en, details.Language);
            // Exists answers through AccountExists: true for the signed-up email and false for an
            // unknown one, not an error.
            Assert.True((await context.Account.Exists(new EmailAndPasswordCredential(email, "secret"))).AccountExists);
            Assert.False((await context.Account.Exists(new EmailAndPasswordCredential("nobody@example.com", "secret"))).AccountExists);
            Assert.True((await context.Account.ResetPassword(email)).Success);

            // A new context on the same files starts from the cached session.
            var restarted = await TestContext.Create(root);
            // The restarted context never logged in, yet Startup reports a login, taken from the
            // session cached under the shared root.
            var startup = await restarted.Account.Startup();
            Assert.True(startup.IsLoggedIn);
            // The RefreshToken credential is built empty, and the login still succeeds on the
            // restarted context that holds the cached session.
            Assert.True((await restarted.Account.Login(new RefreshToken())).Success);

            // After Logout, jobs that need a login fail with NotLoggedIn, as GetDetails shows
            // next.
            Assert.True((await restarted.Account.Logout()).Success);
            Assert.False(await restarted.GetLoggedIn());
            Assert.Equal(InvalidState.NotLoggedIn, (await restarted.Account.GetDetails()).Error.SubCategory);
            // A further context on the same root finds no session, so logout also cleared the
            // stored one, not only the in-memory state.
            Assert.False((await (await TestContext.Create(root)).Account.Startup()).IsLoggedIn);
        }

        [Fact]
        public async Task ThirdPartyAccountsAreLinkedLoggedInWithAndUnlinked()
        {
            var context = await StandIn.LoggedIn();
            // A GUID token makes this Xbox identity new on every run, so it starts unlinked.
            var xbox = new XboxLiveCredential(System.Guid.NewGuid().ToString("N"), "signature");
            // Before linking, a fresh context cannot log in with the Xbox credential and gets
            // InvalidAuthentication.
            Assert.Equal(NotAuthorized.InvalidAuthentication, (await (await TestContext.Create()).Account.Login(xbox)).Error.SubCategory);

            Assert.True((await context.ThirdParty.Link(xbox)).Success);
            var links = await context.ThirdParty.GetAccountLinks();
            // Assert.Single checks that there is exactly one link and returns it, so its provider
            // can be compared.
            Assert.Equal(Provider.XboxLive, Assert.Single(links.AccountLinks).Provider);

            var viaXbox = await TestContext.Create();
            var login = await viaXbox.Account.Login(xbox);
            // The error details become the assertion message when the login fails.
            Assert.True(login.Success, login.Error?.Details);
            Assert.Equal(TrustLevel.ThirdParty, login.TrustLevel);

            Assert.True((await context.ThirdParty.Unlink(Provider.XboxLive)).Success);
            Assert.Empty((await context.ThirdParty.GetAccountLinks()).AccountLinks);
            // A GoogleCredential with no token cannot be linked.
            Assert.False((await context.ThirdParty.Link(new GoogleCredential())).Success);
            // ResolveNetworkIssues is synchronous and reports failure here.
            Assert.False(context.ThirdParty.NintendoSwitch.ResolveNetworkIssues().Success);
        }

        [Fact]
        public async Task EachProviderCredentialLinksSignsInAndUnlinks()
        {
            var context = await StandIn.LoggedIn();
            // Each call gives a new 32-character hex token, so every provider credential is unique
            // to this run.
            string Token() => System.Guid.NewGuid().ToString("N");
            var apple = new AppleSignInCredential(Token());
            var google = new GoogleCredential(Token());
            var stadia = new StadiaCredential(Token());
            var nintendo = new NintendoAccountCredential(Token());
            var psn = new PsnCredential(Token(), 1);
            Assert.True((await context.ThirdParty.Link(apple)).Success);
            Assert.True((await context.ThirdParty.Link(google)).Success);
            Assert.True((await context.ThirdParty.Link(stadia)).Success);
            Assert.True((await context.ThirdParty.Link(nintendo)).Success);
            Assert.True((await context.ThirdParty.Link(psn)).Success);
            // Five links, one for each credential linked above.
            Assert.Equal(5, (await context.ThirdParty.GetAccountLinks()).AccountLinks.Count);

            foreach (ICredential credential in new ICredential[] { apple, google, stadia, nintendo, psn })
                Assert.True((await (await TestContext.Create()).Account.Login(credential)).Success, credential.GetType().Name);

            // Unlink takes the credential itself as well as a Provider value, as used in the test
            // before.
            Assert.True((await context.ThirdParty.Unlink(apple)).Success);
            Assert.True((await context.ThirdParty.Unlink(google)).Success);
            Assert.True((await context.ThirdParty.Unlink(stadia)).Success);
            Assert.True((await context.ThirdParty.Unlink(nintendo)).Success);
            Assert.True((await context.ThirdParty.Unlink(psn)).Success);
            Assert.Empty((await context.ThirdParty.GetAccountLinks()).AccountLinks);
        }
    }
}
