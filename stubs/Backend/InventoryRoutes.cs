// Stand-in of the game's backend server: the players' inventory items per namespace.
using System.Collections.Concurrent;

namespace PRILALIO.Backend;

public static class InventoryRoutes
{
    // Items by account id and namespace, then item to value.
    private static readonly ConcurrentDictionary<(string, string), ConcurrentDictionary<string, string>> Items = new();

    public static void Map(WebApplication app, Store store)
    {
        // Stand-in only: the SDK has no call that grants items (the game's server does), so tests
        // give a player items here. Body: {item: value}.
        app.MapPut("/standin/inventory/{userId}/{ns}", async (HttpRequest request, string userId, string ns) =>
        {
            if (!store.AccountsById.ContainsKey(userId)) return BackendServer.Fail(404, "Not-Found", "No-Resource", "No account " + userId);
            var body = await BackendServer.ReadBody(request);
            var items = Items.GetOrAdd((userId, ns), _ => new ConcurrentDictionary<string, string>());
            foreach (var (item, value) in body) items[item] = value?.ToString();
            return BackendServer.Ok();
        });

        // Answers the items of the namespace asked for, keyed by that namespace.
        app.MapGet("/inventory", (HttpRequest request) =>
        {
            var account = BackendServer.SessionAccount(request, store);
            if (account == null) return BackendServer.NotAuthorized();
            string ns = request.Query["namespace"], category = request.Query["category"];
            if (string.IsNullOrEmpty(ns) || category != "items")
                return BackendServer.Fail(400, "Bad-Input", "Bad-Input", "namespace and category=items are required");
            var items = new Dictionary<string, Dictionary<string, string>>();
            if (Items.TryGetValue((account.Id, ns), out var owned) && !owned.IsEmpty) items[ns] = new Dictionary<string, string>(owned);
            return BackendServer.Ok(new { items });
        });
    }
}
