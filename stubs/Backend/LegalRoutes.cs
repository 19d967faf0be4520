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
    }
}
