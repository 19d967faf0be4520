/*
 * Checks how RequestBuilder turns credentials into request headers and JSON bodies, and how a
 * refused credential comes back as a parsed error. Each test makes its own context with
 * TestContext.Create and builds requests. Most are inspected through GetRequest without being
 * sent; only the refused Google credential and the session header are sent with Send. Headers are
 * read through Header, which expects the key exactly once.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Util;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Internal
{
    public class CredentialRequestTests
    {
        /// <summary>
        /// Single throws when the key is missing and when it occurs more than once, so a duplicated
        /// header fails the test as surely as an absent one.
        /// </summary>
        private static string Header(RequestBuilder builder, string key)
        {
            return builder.GetRequest().Headers.Single(h => h.Key == key).Value;
        }

        [Fact]
        public async Task EmailAndPasswordSendsTheEmailAndAHexHashOfThePassword()
        {
            var context = await TestContext.Create();
            // The Authorization value is JSON, and the email credential is placed under a "hawk"
            // object in it.
            var auth = JObject.Parse(Header(new RequestBuilder(context).SetAuthHeader(new EmailAndPasswordCredential("a@b.c", "pw")), "Authorization"));

            Assert.Equal("a@b.c", (string)auth["hawk"]["email"]);
            var hash = (string)auth["hawk"]["sha256(password+salt)"];
            // A SHA-256 digest is 32 bytes, so written as lowercase hex it is exactly 64
            // characters of 0-9 and a-f.
            Assert.Matches("^[0-9a-f]{64}$", hash);
            // Same email but a different password must give a different hash, which shows the
            // password is part of what gets hashed.
            var other = JObject.Parse(Header(new RequestBuilder(context).SetAuthHeader(new EmailAndPasswordCredential("a@b.c", "pw2")), "Authorization"));
            Assert.NotEqual(hash, (string)other["hawk"]["sha256(password+salt)"]);
        }

        [Fact]
        public async Task ThirdPartyCredentialGoesToHeaderOrBodyAndAMissingTokenIsRefused()
        {
            var context = await TestContext.Create();
            var xbox = new XboxLiveCredential("xsts", "sig");
            // In header form the token goes into Authorization and the signature into its own
            // Signature header.
            var header = new RequestBuilder(context).SetAuthHeader(xbox);
            Assert.Equal("xsts", Header(header, "Authorization"));
            Assert.Equal("sig", Header(header, "Signature"));
            // The same credential in body form puts the signature into the UTF-8 JSON body as
            // xsts_signature.
            var body = JObject.Parse(Encoding.UTF8.GetString(new RequestBuilder(context).SetBody(xbox).GetRequest().Body));
            Assert.Equal("sig", (string)body["xsts_signature"]);

            // A GoogleCredential built with no arguments is actually sent, and the reply must
            // parse as a ThirdPartyException error instead of a success.
            var refused = await new RequestBuilder(context).SetBody(new GoogleCredential()).Send();
            var error = new PRILALIOResponseParser(context, refused).GetResultObject().Error;
            Assert.Equal(InternalError.ThirdPartyException, error.SubCategory);
        }

        [Fact]
        public async Task SessionHeaderTakesTheCachedSessionWhenSent()
        {
            var context = await TestContext.Create();
            // The session is cached before the builder exists, so it is already in place when the
            // request is sent.
            await context.SetLoggedIn("user-1", "cached-session", "refresh", TrustLevel.Full, "ns");
            var builder = new RequestBuilder(context).SetRestMethod(Network.Enums.RESTMethod.GET).SetAuthHeader();
            // SetAuthHeader with no credential adds nothing at build time: the header list is
            // still empty before Send.
            Assert.Empty(builder.GetRequest().Headers);

            await builder.Send();
            // After Send the Authorization header carries the cached token under session.token, so
            // the session header is filled in when the request is sent.
            Assert.Equal("cached-session", (string)JObject.Parse(Header(builder, "Authorization"))["session"]["token"]);
        }
    }
}
