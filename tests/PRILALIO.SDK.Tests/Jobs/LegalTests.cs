/*
 * Seeds legal documents through StandIn and reads them back with the Legal job of a context that
 * is not logged in. Each title carries a GUID so runs don't collide. The finally block deletes
 * every seeded document even when an assertion fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using Xunit;

namespace PRILALIO.SDK.Tests.Jobs
{
    [Collection("Backend")]
    public class LegalTests
    {
        [Fact]
        public async Task DocumentsAreReadInTheConfiguredLanguageOrTheGivenOne()
        {
            var id = Guid.NewGuid().ToString("N");
            string eula = "eula-" + id, privacy = "privacy-" + id, notice1 = "notice1-" + id, notice2 = "notice2-" + id;
            // The same eula title is posted in English and in German, giving one document with two
            // languages.
            await StandIn.Post("standin/legal/documents", new { title = eula, type = "eula", text = "Licence", language = "en" });
            await StandIn.Post("standin/legal/documents", new { title = eula, type = "eula", text = "Lizenz", language = "de" });
            await StandIn.Post("standin/legal/documents", new { title = privacy, type = "privacy", text = "Privacy", language = "en", url = "https://example.com/p" });
            await StandIn.Post("standin/legal/documents", new { title = notice1, type = "notice", text = "One", language = "en" });
            await StandIn.Post("standin/legal/documents", new { title = notice2, type = "notice", text = "Two", language = "en" });
            try
            {
                var legal = (await TestContext.Create()).Legal;
                // With no language given the English text comes back, the language the test
                // context is set up with.
                Assert.Equal("Licence", (await legal.GetEula()).Document.Text);
                var german = await legal.GetEula(Language.de);
                Assert.Equal(("Lizenz", Language.de), (german.Document.Text, german.Document.Language));
                Assert.Equal("https://example.com/p", (await legal.GetPrivacy()).Document.URL);
                // Assert.Equal on sequences compares order too, so the notices must come back in
                // the order they were posted.
                Assert.Equal(new[] { "One", "Two" }, (await legal.GetNotices()).Documents.Select(d => d.Text));
                // DownloadDocument fetches a single document by title, type and language.
                Assert.Equal("Lizenz", (await legal.DownloadDocument(eula, "eula", Language.de)).Document.Text);
            }
            finally
            {
                // Deletes each seeded title, including documents a failed assertion left behind.
                foreach (var title in new[] { eula, privacy, notice1, notice2 }) await StandIn.Delete("standin/legal/documents/" + title);
            }
        }
    }
}
