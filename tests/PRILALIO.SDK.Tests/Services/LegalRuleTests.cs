/*
 * End-to-end tests of legal documents at login. Documents are posted with unique titles and
 * deleted in finally blocks, so they do not leak into other tests in the Backend collection. The
 * first test follows views through ListUnviewed and checks that telemetry stays disabled until
 * every required document is viewed. It also checks how views carry over to another player on the
 * same files root and on a different one. The second test checks that a required document missing
 * in the player's language fails the login.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Tests.Jobs;
using Xunit;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Tests.Services
{
    [Collection("Backend")]
    public class LegalRuleTests
    {
        [Fact]
        public async Task ViewedDocumentsLeaveTheUnviewedListAndTheMachineKeepsThem()
        {
            var id = Guid.NewGuid().ToString("N");
            // A shared Guid suffix keeps these titles apart from other runs' documents.
            string terms = "terms-" + id, rules = "rules-" + id, optional = "optional-" + id, once = "once-" + id;
            await StandIn.Post("standin/legal/documents", new { title = terms, type = "tos", text = "T", language = "en", required = true });
            await StandIn.Post("standin/legal/documents", new { title = rules, type = "tos", text = "R", language = "en", required = true });
            // Without required, this document never appears in the login's LegalDocuments.
            await StandIn.Post("standin/legal/documents", new { title = optional, type = "tos", text = "O", language = "en" });
            // showOncePerInstall ties this document's viewed state to the files root, which the
            // last assertions rely on.
            await StandIn.Post("standin/legal/documents", new { title = once, type = "splash", text = "S", language = "en", required = true, showOncePerInstall = true });
            try
            {
                var machine = TestContext.NewRoot();
                var (context, login) = await StandIn.Login(await StandIn.NewAccount(), root: machine);
                // Login lists only the required documents, in the order they were posted.
                Assert.Equal(new[] { terms, rules, once }, login.LegalDocuments.Select(d => d.Title));
                Assert.False(context.Telemetry.IsEnabled);

                // A document is marked viewed either from the listed object or by title and type.
                await context.Legal.MarkAsViewed(login.LegalDocuments[0]);
                await context.Legal.MarkAsViewed(rules, "tos");
                Assert.Equal(new[] { once }, (await context.Legal.ListUnviewed()).Documents.Select(d => d.Title));
                // Telemetry stays off while "once" is still unviewed. The check after the last
                // view shows it turns on only then.
                Assert.False(context.Telemetry.IsEnabled);
                await context.Legal.MarkAsViewed(once, "splash");
                Assert.True(context.Telemetry.IsEnabled);
                Assert.Empty((await context.Legal.ListUnviewed()).Documents);

                // Another player on this machine finds all viewed; the titles go online for them,
                // except the once-per-install one, which stays with the machine.
                var other = await StandIn.NewAccount();
                Assert.Empty((await StandIn.Login(other, root: machine)).Login.LegalDocuments);
                // Logged in without the machine root, the same player sees only "once", so "terms"
                // and "rules" now count as viewed for them.
                Assert.Equal(new[] { once }, (await StandIn.Login(other)).Login.LegalDocuments.Select(d => d.Title));
            }
            finally
            {
                // All four documents are deleted even when an assertion fails, including the
                // optional one never shown.
                foreach (var title in new[] { terms, rules, optional, once }) await StandIn.Delete("standin/legal/documents/" + title);
            }
        }

        [Fact]
        public async Task ARequiredDocumentMissingInThePlayersLanguageFailsTheLogin()
        {
            var title = "german-only-" + Guid.NewGuid().ToString("N");
            var email = await StandIn.NewAccount();
            await StandIn.Post("standin/legal/documents", new { title, type = "tos", text = "T", language = "de", required = true });
            try
            {
                var (context, login) = await StandIn.Login(email);
                Assert.Equal(NotFound.NoDocument, login.Error.SubCategory);
                // A login failed by a missing document leaves the context logged out.
                Assert.False(await context.GetLoggedIn());
                // Without a language argument the document is looked up in the player's language
                // and not found. Passing Language.de finds the text "T".
                Assert.Equal(NotFound.NoDocument, (await context.Legal.DownloadDocument(title, "tos")).Error.SubCategory);
                Assert.Equal("T", (await context.Legal.DownloadDocument(title, "tos", Contracts.Enums.Language.de)).Document.Text);
            }
            finally
            {
                await StandIn.Delete("standin/legal/documents/" + title);
            }
        }
    }
}
