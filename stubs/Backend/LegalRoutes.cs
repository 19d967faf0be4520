// Stand-in of the game's backend server: legal documents and the ones each player viewed.
namespace PRILALIO.Backend;

public static class LegalRoutes
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/legal/documents/list", () =>
        {
            lock (store.Documents)
                return BackendServer.Ok(new
                {
                    documents = store.Documents.GroupBy(d => d.Title).Select(g => g.First())
                        .Select(d => new { title = d.Title, type = d.Type, required = d.Required, showOncePerInstall = d.ShowOncePerInstall }).ToList()
                });
        });

        app.MapGet("/legal/documents/viewed", (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var viewed = store.Viewed.GetOrAdd(account.Id, _ => new HashSet<string>());
            lock (viewed) return BackendServer.Ok(new { viewed = viewed.ToArray() });
        });

        app.MapPut("/legal/documents/viewed", (HttpRequest request, string title) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            var viewed = store.Viewed.GetOrAdd(account.Id, _ => new HashSet<string>());
            lock (viewed) viewed.Add(title);
            return BackendServer.Ok();
        });

        // Every document of a type in a language ("en" or "en-US" name the same language).
        app.MapGet("/legal/documents/{type}", (string type, string language) =>
        {
            if (string.IsNullOrEmpty(language)) return MissingLanguage();
            lock (store.Documents)
                return BackendServer.Ok(new
                {
                    documents = store.Documents.Where(d => d.Type == type && SameLanguage(d.Language, language)).Select(Reply).ToList()
                });
        });

        app.MapGet("/legal/documents/{type}/{title}", (string type, string title, string language) =>
        {
            if (string.IsNullOrEmpty(language)) return MissingLanguage();
            Store.Document document;
            lock (store.Documents)
                document = store.Documents.FirstOrDefault(d => d.Type == type && d.Title == title && SameLanguage(d.Language, language));
            if (document == null)
                return BackendServer.Fail(404, "Not-Found", "No-Document", $"No {type} document '{title}' in {language}");
            return BackendServer.Ok(new { document = Reply(document) });
        });

        // Stand-in only (no such route on the real server): the documents are published here,
        // one entry a title and language, e.g. by the tests.
        app.MapPost("/standin/legal/documents", async (HttpRequest request) =>
        {
            var body = await BackendServer.ReadBody(request);
            var document = new Store.Document
            {
                Title = (string)body["title"], Type = (string)body["type"], Text = (string)body["text"],
                Language = (string)body["language"], Url = (string)body["url"],
                Required = (bool?)body["required"] ?? false, ShowOncePerInstall = (bool?)body["showOncePerInstall"] ?? false
            };
            if (string.IsNullOrEmpty(document.Title) || string.IsNullOrEmpty(document.Type) || string.IsNullOrEmpty(document.Language))
                return BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "A document needs a title, a type and a language");
            lock (store.Documents)
            {
                if (store.Documents.Any(d => d.Title == document.Title && SameLanguage(d.Language, document.Language)))
                    return BackendServer.Fail(409, "Duplicate-Entry", "Document-Exists", $"'{document.Title}' exists in {document.Language}");
                store.Documents.Add(document);
            }
            return BackendServer.Ok();
        });

        // Stand-in only: withdraws a title in every language.
        app.MapDelete("/standin/legal/documents/{title}", (string title) =>
        {
            lock (store.Documents)
                if (store.Documents.RemoveAll(d => d.Title == title) == 0)
                    return BackendServer.Fail(404, "Not-Found", "No-Document", $"No document '{title}'");
            return BackendServer.Ok();
        });
    }

    private static IResult MissingLanguage() =>
        BackendServer.Fail(400, "Invalid-Input", "Missing-Parameter", "The language parameter is required");

    private static bool SameLanguage(string a, string b) =>
        string.Equals(a.Split('-', '_')[0], b.Split('-', '_')[0], StringComparison.OrdinalIgnoreCase);

    private static object Reply(Store.Document d) => new { title = d.Title, type = d.Type, text = d.Text, language = d.Language, url = d.Url };
}
