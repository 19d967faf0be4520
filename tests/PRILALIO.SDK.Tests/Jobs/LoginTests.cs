/*
 * Creates an email account through one context and logs in through a second, fresh one. A good
 * login gives the same user id with full trust and leaves the context logged in. A wrong password
 * is refused and leaves the context logged out. The GUID in the email keeps each run's account
 * new.
 */
using System;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Jobs
{
    [Collection("Backend")]
    public class LoginTests
    {
        [Fact]
        public async Task AnAccountIsCreatedAndLogsInThroughTheContext()
        {
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            // Create takes language, country and birth date along with the credential; the
            // creating context is thrown away afterwards.
            var created = await (await TestContext.Create()).Account.Create(new EmailAndPasswordCredential(email, "secret"), Language.en, Country.SE, new DateTime(1990, 1, 2));
            Assert.True(created.Success, created.Error?.Details);

            var context = await TestContext.Create();
            var login = await context.Account.Login(new EmailAndPasswordCredential(email, "secret"));
            Assert.True(login.Success, login.Error?.Details);
            // The id returned when the account was created must be the one the login reports.
            Assert.Equal(created.UserId, login.UserId);
            Assert.Equal(TrustLevel.Full, login.TrustLevel);
            Assert.True(await context.GetLoggedIn());
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            await (await TestContext.Create()).Account.Create(new EmailAndPasswordCredential(email, "secret"), Language.en, Country.SE, new DateTime(1990, 1, 2));

            var context = await TestContext.Create();
            var login = await context.Account.Login(new EmailAndPasswordCredential(email, "wrong"));
            Assert.False(login.Success);
            // A wrong password maps to InvalidAuthentication, not a generic failure.
            Assert.Equal(NotAuthorized.InvalidAuthentication, login.Error.SubCategory);
            Assert.False(await context.GetLoggedIn());
        }
    }
}
