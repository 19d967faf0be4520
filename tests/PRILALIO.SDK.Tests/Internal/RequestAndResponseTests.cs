/*
 * Exercises the request and response plumbing on its own. RequestBuilder joins path pieces, query
 * parameters, headers and body into one request. PRILALIOResponseParser turns canned replies into
 * success, a typed backend error or a malformed-JSON error, and its strict variant differs on a
 * 2xx reply without result "OK". The last test shows that login state written by one context is
 * read back by a second context on the same disk root.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Models;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Internal
{
    public class RequestAndResponseTests
    {
        /// <summary>
        /// Builds a Response in memory from a status code and a UTF-8 body, so the parser tests
        /// need no server.
        /// </summary>
        private static Response Reply(int status, string body)
        {
            return new Response { StatusCode = status, Body = Encoding.UTF8.GetBytes(body) };
        }

        [Fact]
        public async Task BuilderJoinsHostPathQueryHeadersAndBody()
        {
            var context = await TestContext.Create();
            // The path is "account/v1/" plus "users". Query parameters are appended in the order
            // added and joined with '&', giving "?a=1&b=2".
            var builder = new RequestBuilder(context)
                .SetPath("account/v1/").AddToPath("users")
                .AddParameterToPath("a", "1").AddParameterToPath("b", "2")
                .AddHeader("X-Test", "yes").SetBody("{}");

            // The host and port in the expected URL are the ones the TestContext configuration
            // points the builder at.
            Assert.Equal("http://127.0.0.1:8080/account/v1/users?a=1&b=2", builder.GetURL());
            Assert.Contains(builder.GetRequest().Headers, h => h.Key == "X-Test" && h.Value == "yes");
            Assert.Equal("{}", Encoding.UTF8.GetString(builder.GetRequest().Body));
        }

        [Fact]
        public async Task ParserReadsSuccessBackendErrorAndMalformedBodies()
        {
            var context = await TestContext.Create();

            // A 200 reply with result "OK" counts as success, and the requestId from the body
            // stays readable on the parsed response.
            var ok = new PRILALIOResponseParser(context, Reply(200, "{\"result\":\"OK\",\"requestId\":\"r1\"}"));
            Assert.True(ok.GetResultObject().Success);
            Assert.Equal("r1", ok.GetResponse().requestId);

            // The kebab-case category and subCategory strings in the error object must map onto
            // the matching enum members.
            var failed = new PRILALIOResponseParser(context,
                Reply(401, "{\"result\":\"Failure\",\"error\":{\"category\":\"Not-Authorized\",\"subCategory\":\"Expired-Session-Token\"}}"));
            var error = failed.GetResultObject().Error;
            Assert.Equal(BaseCategory.NotAuthorized, error.Category);
            Assert.Equal(NotAuthorized.ExpiredSessionToken, error.SubCategory);

            // A truncated body gives a MalformedJSON error instead of an exception.
            var malformed = new PRILALIOResponseParser(context, Reply(200, "{\"result\":"));
            Assert.Equal(InvalidNetworkResponse.MalformedJSON, malformed.GetResultObject().Error.SubCategory);

            // A 2xx reply without result "OK" fails the base parser and passes the strict one.
            Assert.False(new PRILALIOResponseParser(context, Reply(200, "{}")).GetResultObject().Success);
            Assert.True(new StrictHttpCodePRILALIOResponseParser(context, Reply(200, "{}")).GetResultObject().Success);
        }

        [Fact]
        public async Task LoginSessionOutlivesTheContext()
        {
            // Both contexts share one disk root, so the second one reads what the first one
            // stored.
            var root = TestContext.NewRoot();
            var first = await TestContext.Create(root);
            await first.SetLoggedIn("user-1", "session", "refresh", TrustLevel.Full, "ns");

            var second = await TestContext.Create(root);
            // The second context never logged in itself, so true here can only come from state
            // restored from the shared root.
            Assert.True(await second.GetLoggedIn());
            var session = await second.StateCache.GetSessionData();
            Assert.Equal("session", session.SessionToken);
            Assert.Equal("refresh", session.RefreshToken);
            Assert.Equal("user-1", (await second.StateCache.GetPlayerData()).UserId);
        }
    }
}
